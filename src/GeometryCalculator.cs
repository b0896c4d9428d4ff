using System;
using ThinkGeo.MapSuite.Core;

namespace WELNEVEL.MapSuiteEx
{
    public static class GeometryCalculator
    {
        /// <summary>
        /// Gets the angle in degrees of point2 as seen from point1.
        /// When point2 lies to the right of point1 the angle is 90 - atan (in degrees),
        /// when it lies to the left the angle is 270 - atan, where atan is the arc tangent
        /// of the slope between the points. On a vertical line the angle is 0 when point2
        /// is above point1 and 180 when it is below.
        /// </summary>
        /// <param name="point1">The point1.</param>
        /// <param name="point2">The point2.</param>
        /// <returns></returns>
        public static double GetAngleFromTwoVertices(PointShape point1, PointShape point2)
        {
            double angle = 0;
            // Division by zero gives an infinite or NaN value when the X values are equal, but
            // that case is handled by the vertical branch instead.
            double slope = (point2.Y - point1.Y) / (point2.X - point1.X);

            double atan = Math.Atan(slope);

            // Example: point2 at (1,1) from the origin gives atan 45 degrees and an angle of 45.
            // Results are compass bearings from 0 (up) clockwise, in the range 0 to 360.
            if (point2.X > point1.X)
            {
                angle = 90 - atan * (180 / Math.PI);
            }
            else if (point2.X < point1.X)
            {
                angle = 270 - atan * (180 / Math.PI);
            }
            else
            {
                // When the two points are identical the angle stays 0.
                if (point2.Y > point1.Y)
                    angle = 0;
                if (point2.Y < point1.Y)
                    angle = 180;
            }
            return angle;
        }

        /// <summary>
        /// Returns the distance from p3 to the closest point on segment p1-p2, measured in
        /// distUnit.
        /// </summary>
        public static double DistanceToSegment(PointShape p1, PointShape p2, PointShape p3, GeographyUnit shapeUnit, DistanceUnit distUnit)
        {
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;

            if (dx == 0 && dy == 0)
            {
                throw new ArgumentException("p1 and p2 cannot be the same point");
            }

            // u is p3's projection onto the line, as a fraction of the segment length; 0 is p1 and
            // 1 is p2.
            double u = ((p3.X - p1.X) * dx + (p3.Y - p1.Y) * dy) / (dx * dx + dy * dy);

            PointShape nearest;

            // Projections beyond either end are clamped to the nearer endpoint.
            if (u < 0)
            {
                nearest = p1;
            }
            else if (u > 1)
            {
                nearest = p2;
            }
            else
            {
                nearest = new PointShape(p1.X + u * dx, p1.Y + u * dy);
            }

            return nearest.GetDistanceTo(p3, shapeUnit, distUnit);
        }
    }
}
