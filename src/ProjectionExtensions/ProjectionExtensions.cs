/*
 * Extension methods that project points, vertices, rectangles and any BaseShape between spatial
 * reference ids. Every call goes through the one instance that Singleton<CachedProjection> hands
 * out, so all callers share it. ProjectMe changes the given point in place and returns nothing.
 * The other methods return the projected result. The Coordinate overload assumes the coordinate is
 * longitude/latitude in EPSG 4326.
 */
namespace WELNEVEL.MapSuiteEx.ProjectionExtensions
{
    using WELNEVEL.SystemEx;
    using ThinkGeo.MapSuite.Core;

    /// <summary>
    /// Provides a friendly syntax for getting a projected point.
    /// <para>Requires a reference to the SystemEx library.</para>
    /// </summary>
    public static class ProjectionExtensions
    {
        /// <summary>
        /// Projects the specified point to the specified coordinate system.
        /// <para>Requires a reference to the SystemEx library.</para>
        /// </summary>
        /// <remarks>
        /// <para>Syntax: <c>MyPoint.ProjectMe(FromSRS, ToSRS)</c>.</para>
        /// <para>No value is returned as we return the projected value back to the same For this to work properly, you can not use 
        /// a literal as in 110.2, -125.4.ProjectMe() --this would not compile.</para>
        /// </remarks>
        /// <param name="p">Point to project.</param>
        /// <param name="fromSRS">Original coordinate system.</param>
        /// <param name="toSRS">Coordinate system to project to.</param>
        public static void ProjectMe(this PointShape p, int fromSRS, int toSRS)
        {
            // The private raw-coordinate helper does the projection. Its X and Y are then copied
            // back onto the same PointShape, so every other holder of that reference sees the new
            // values. For this reason the method extends an instance and cannot take a literal.
            var projected = Project(fromSRS, toSRS, p.X, p.Y);
            p.X = projected.X;
            p.Y = projected.Y;
        }

        /// <summary>
        /// Creates a point from a coordinate and projects to the specified spatial reference id.
        /// </summary>
        /// <param name="toSRS">The destination spatial reference id.</param>
        public static PointShape Project(this Coordinate coordinate, int toSRS)
        {
            // Longitude becomes X and Latitude becomes Y. Swapping them would give the wrong
            // point, because 4326 is read here in X = longitude order. The generic overload below
            // then projects from 4326 to toSRS.
            return new PointShape(coordinate.Longitude, coordinate.Latitude).Project<PointShape>(4326, toSRS);
        }

        /// <summary>
        /// Projects the specified vertex to the specified spatial reference id.
        /// </summary>
        /// <param name="fromSRS">The source spatial reference id.</param>
        /// <param name="toSRS">The destination spatial reference id.</param>
        public static Vertex Project(this Vertex vertex, int fromSRS, int toSRS)
        {
            // Projects the vertex by handing it to the shared CachedProjection with both ids.
            return Singleton<CachedProjection>.Instance.Project(vertex, fromSRS, toSRS);
        }

        /// <summary>
        /// Convenience method to invoke projection methods.
        /// </summary>
        /// <param name="fromSRS">The source spatial reference id.</param>
        /// <param name="toSRS">The destination spatial reference id.</param>
        private static Vertex Project(int fromSRS, int toSRS, double x, double y)
        {
            // Takes bare x and y and returns a Vertex. ProjectMe depends on this so it can write
            // the values back without making a new shape.
            return Singleton<CachedProjection>.Instance.Project(fromSRS, toSRS, x, y);
        }

        /// <summary>
        /// Projects the specified rectangle to the specified spatial reference id.
        /// </summary>
        /// <param name="fromSRS">The source spatial reference id.</param>
        /// <param name="toSRS">The destination spatial reference id.</param>
        public static RectangleShape Project(this RectangleShape bbox, int fromSRS, int toSRS)
        {
            // The rectangle is given whole to the shared projection, which returns a new
            // RectangleShape.
            return Singleton<CachedProjection>.Instance.Project(bbox, fromSRS, toSRS);
        }

        /// <summary>
        /// Projects the specified <see cref="TPointShape"/> to the specified spatial reference id.
        /// </summary>
        /// <param name="fromSRS">The source spatial reference id.</param>
        /// <param name="toSRS">The destination spatial reference id.</param>
        public static TPointShape Project(this TPointShape point, int fromSRS, int toSRS)
        {
            return Singleton<CachedProjection>.Instance.Project(new TPointShape(point, fromSRS), toSRS);
        }

        /// <summary>
        /// Projects the specified <see cref="TPointShape"/> to the specified spatial reference id.
        /// </summary>
        /// <param name="toSRS">The destination spatial reference id.</param>
        public static TPointShape Project(this TPointShape point, int toSRS)
        {
            return Singleton<CachedProjection>.Instance.Project(point, toSRS);
        }

        /// <summary>
        /// Projects the specified <see cref="BaseShape"/> to the specified spatial reference id.
        /// </summary>
        /// <param name="fromSRS">The source spatial reference id.</param>
        /// <param name="toSRS">The destination spatial reference id.</param>
        public static T Project<T>(this T geometry, int fromSRS, int toSRS) where T : BaseShape
        {
            // The BaseShape constraint together with the T return type lets a caller get back its
            // own shape type, for example a PolygonShape, without a cast.
            return Singleton<CachedProjection>.Instance.Project<T>(geometry, fromSRS, toSRS);
        }
    }
}
