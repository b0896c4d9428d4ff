/*
 * Stand-in for the units and distance helpers of the ThinkGeo MapSuite host library, which no
 * registry serves.
 */
using System;

namespace ThinkGeo.MapSuite.Core
{
    /// <summary>Units of map coordinates.</summary>
    public enum GeographyUnit
    {
        DecimalDegree,
        Meter,
        Feet
    }

    /// <summary>Units of distance.</summary>
    public enum DistanceUnit
    {
        Meter,
        Feet
    }

    /// <summary>
    /// Conversion between distance units.
    /// </summary>
    public static class Conversion
    {
        /// <summary>The amount in <paramref name="fromUnit"/> given in <paramref name="toUnit"/>.</summary>
        public static double ConvertMeasureUnits(double amount, DistanceUnit fromUnit, DistanceUnit toUnit)
        {
            return amount * MetersPer(fromUnit) / MetersPer(toUnit);
        }

        private static double MetersPer(DistanceUnit unit)
        {
            return unit == DistanceUnit.Feet ? 0.3048 : 1.0;
        }
    }

    /// <summary>
    /// Distances between positions in decimal degrees.
    /// </summary>
    public static class DecimalDegreesHelper
    {
        internal const double EarthRadius = 6378137.0;
        internal const double MetersPerDegree = EarthRadius * Math.PI / 180.0;

        /// <summary>
        /// The great-circle distance between two longitude/latitude positions.
        /// </summary>
        public static double GetDistanceFromDecimalDegrees(double fromX, double fromY, double toX, double toY, DistanceUnit returnUnit)
        {
            double lat1 = fromY * Math.PI / 180.0, lat2 = toY * Math.PI / 180.0;
            double dLat = lat2 - lat1, dLon = (toX - fromX) * Math.PI / 180.0;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double meters = 2 * EarthRadius * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
            return Conversion.ConvertMeasureUnits(meters, DistanceUnit.Meter, returnUnit);
        }
    }
}
