using System;

namespace WELNEVEL.SystemEx.Extension.DoubleExtensions
{
    /// <summary>
    /// Angle helpers for doubles.
    /// </summary>
    public static class DoubleExtensions
    {
        /// <summary>
        /// The angle in radians of <paramref name="degrees"/> degrees.
        /// </summary>
        public static double DegreesToRadians(this double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
