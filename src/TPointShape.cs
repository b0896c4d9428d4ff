using ThinkGeo.MapSuite.Core;

namespace WELNEVEL.MapSuiteEx
{
    /// <summary>
    /// A point that knows the spatial reference id of its coordinates.
    /// </summary>
    public class TPointShape : PointShape
    {
        private int _srs;

        /// <summary>
        /// Copies the coordinates of <paramref name="point"/>, taken to be in <paramref name="srs"/>.
        /// </summary>
        public TPointShape(PointShape point, int srs)
            : base(point.X, point.Y)
        {
            _srs = srs;
        }

        /// <summary>
        /// The spatial reference id of X and Y; 0 when not set.
        /// </summary>
        public int SRS
        {
            get { return _srs; }
            set { _srs = value; }
        }
    }
}
