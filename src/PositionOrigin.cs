/*
 * Describes a fractional anchor on an element. MapCanvas subtracts X times the desired width and Y
 * times the desired height from the screen point. So (0,0) puts the top-left corner on the map
 * position and (1,1) puts the bottom-right corner there. Named presets cover the nine combinations
 * of 0, 0.5 and 1.
 */
using System.Windows;

namespace WELNEVEL.MapSuiteEx
{
    public class PositionOrigin
    {
        double x;

        public double X
        {
            get { return x; }
            set { x = value; }
        }

        double y;

        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        /// <summary>
        /// Each preset getter builds a new instance, so changing X or Y on one result never affects
        /// later reads.
        /// </summary>
        public static PositionOrigin TopLeft { get { return new PositionOrigin(0, 0); } }
        public static PositionOrigin TopCenter { get { return new PositionOrigin(0.5, 0); } }
        public static PositionOrigin TopRight { get { return new PositionOrigin(1, 0); } }
        public static PositionOrigin CenterLeft { get { return new PositionOrigin(0, 0.5); } }
        public static PositionOrigin Center { get { return new PositionOrigin(0.5, 0.5); } }
        public static PositionOrigin CenterRight { get { return new PositionOrigin(1, 0.5); } }
        public static PositionOrigin BottomLeft { get { return new PositionOrigin(0, 1); } }
        public static PositionOrigin BottomCenter { get { return new PositionOrigin(0.5, 1); } }
        public static PositionOrigin BottomRight { get { return new PositionOrigin(1, 1); } }

        /// <summary>
        /// Yields (0,0), the same as TopLeft; MapCanvas substitutes this when no origin is set.
        /// </summary>
        public PositionOrigin() { }

        public PositionOrigin(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }
    }
}
