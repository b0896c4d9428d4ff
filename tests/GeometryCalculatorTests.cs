/*
 * Checks GeometryCalculator's bearing between two vertices and its distance from a point to a
 * segment, both with metre units.
 */
using System;
using ThinkGeo.MapSuite.Core;
using Xunit;

namespace WELNEVEL.MapSuiteEx.Tests
{
    public class GeometryCalculatorTests
    {
        [Theory]
        [InlineData(1, 1, 45)]
        [InlineData(1, -1, 135)]
        [InlineData(-1, -1, 225)]
        [InlineData(-1, 1, 315)]
        [InlineData(0, 1, 0)]
        [InlineData(0, -1, 180)]
        public void BearingRunsClockwiseFromUp(double x, double y, double expected)
        {
            // The bearing is measured clockwise from the positive y axis: (1, -1) lies down and to
            // the right, at 135 degrees.
            var angle = GeometryCalculator.GetAngleFromTwoVertices(new PointShape(0, 0), new PointShape(x, y));
            Assert.Equal(expected, angle, 6);
        }

        [Theory]
        [InlineData(5, 3, 3)]
        [InlineData(-3, 4, 5)]
        [InlineData(13, -4, 5)]
        public void DistanceToSegmentClampsToTheNearerEnd(double x, double y, double expected)
        {
            // For the segment (0,0)-(10,0), (5,3) projects inside it and gives 3; (-3,4) clamps to
            // (0,0) and gives 5; (13,-4) clamps to (10,0) and gives √(9+16) = 5.
            var distance = GeometryCalculator.DistanceToSegment(new PointShape(0, 0), new PointShape(10, 0), new PointShape(x, y), GeographyUnit.Meter, DistanceUnit.Meter);
            Assert.Equal(expected, distance, 6);
        }

        [Fact]
        public void DistanceToSegmentOfOnePointThrows()
        {
            // Equal end points make a zero-length segment, which is rejected with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => GeometryCalculator.DistanceToSegment(new PointShape(1, 1), new PointShape(1, 1), new PointShape(0, 0), GeographyUnit.Meter, DistanceUnit.Meter));
        }
    }
}
