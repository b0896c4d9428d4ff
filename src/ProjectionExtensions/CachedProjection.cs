/*
 * Projects coordinates between spatial reference ids, keeping one opened Proj4Projection for each
 * (from, to) pair so that a projection is built only once. Equal ids, or an id of 0 (not set),
 * leave the coordinates as they are.
 */
namespace WELNEVEL.MapSuiteEx.ProjectionExtensions
{
    using System.Collections.Generic;
    using ThinkGeo.MapSuite.Core;

    /// <summary>
    /// Projection between spatial reference ids with the opened projections cached by pair.
    /// </summary>
    public class CachedProjection
    {
        private readonly Dictionary<KeyValuePair<int, int>, Proj4Projection> _projections = new Dictionary<KeyValuePair<int, int>, Proj4Projection>();

        /// <summary>
        /// Projects a vertex from <paramref name="fromSRS"/> to <paramref name="toSRS"/>.
        /// </summary>
        public Vertex Project(Vertex vertex, int fromSRS, int toSRS)
        {
            return Project(fromSRS, toSRS, vertex.X, vertex.Y);
        }

        /// <summary>
        /// Projects bare coordinates from <paramref name="fromSRS"/> to <paramref name="toSRS"/>.
        /// </summary>
        public Vertex Project(int fromSRS, int toSRS, double x, double y)
        {
            var projection = GetProjection(fromSRS, toSRS);
            return projection == null ? new Vertex(x, y) : projection.ConvertToExternalProjection(x, y);
        }

        /// <summary>
        /// The box round the projected corners of <paramref name="bbox"/>.
        /// </summary>
        public RectangleShape Project(RectangleShape bbox, int fromSRS, int toSRS)
        {
            return Project<RectangleShape>(bbox, fromSRS, toSRS);
        }

        /// <summary>
        /// Projects the point from its own SRS; the result carries <paramref name="toSRS"/>.
        /// </summary>
        public TPointShape Project(TPointShape point, int toSRS)
        {
            var projected = Project(point.SRS, toSRS, point.X, point.Y);
            return new TPointShape(new PointShape(projected.X, projected.Y), toSRS);
        }

        /// <summary>
        /// Projects a copy of any shape; the result has the shape's own type.
        /// </summary>
        public T Project<T>(T geometry, int fromSRS, int toSRS) where T : BaseShape
        {
            var projection = GetProjection(fromSRS, toSRS);
            return projection == null ? (T)geometry.CloneDeep() : (T)projection.ConvertToExternalProjection(geometry);
        }

        private Proj4Projection GetProjection(int fromSRS, int toSRS)
        {
            if (fromSRS == toSRS || fromSRS == 0 || toSRS == 0) return null;
            var key = new KeyValuePair<int, int>(fromSRS, toSRS);
            lock (_projections)
            {
                Proj4Projection projection;
                if (!_projections.TryGetValue(key, out projection))
                {
                    projection = new Proj4Projection(fromSRS, toSRS);
                    projection.Open();
                    _projections.Add(key, projection);
                }
                return projection;
            }
        }
    }
}
