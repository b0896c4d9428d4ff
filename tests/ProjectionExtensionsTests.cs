/*
 * Checks the Project and ProjectMe extensions on Coordinate, Vertex, PointShape, TPointShape,
 * RectangleShape and PolygonShape, mostly between 4326 longitude/latitude and 3857 Web Mercator.
 */
using ThinkGeo.MapSuite.Core;
using WELNEVEL.MapSuiteEx.ProjectionExtensions;
using WELNEVEL.SystemEx;
using Xunit;

namespace WELNEVEL.MapSuiteEx.Tests
{
    public class ProjectionExtensionsTests
    {
        [Fact]
        public void CoordinateProjectsToWebMercatorAndBack()
        {
            // Web Mercator x is 6378137 times the longitude in radians: 6378137 × 10π/180 ≈
            // 1113194.91.
            var mercator = new Coordinate { Longitude = 10, Latitude = 50 }.Project(3857);
            Assert.Equal(1113194.91, mercator.X, 2);
            Assert.Equal(6446275.84, mercator.Y, 2);

            // Projecting back to 4326 must recover the input to six decimals.
            var back = new Vertex(mercator.X, mercator.Y).Project(3857, 4326);
            Assert.Equal(10, back.X, 6);
            Assert.Equal(50, back.Y, 6);
        }

        [Fact]
        public void PointProjectsIntoUtmZone32North()
        {
            var utm = new PointShape(10, 50).Project(4326, 32632);
            // Projection keeps the concrete shape type, not just BaseShape.
            Assert.IsType<PointShape>(utm);
            Assert.Equal(571666.45, utm.X, 1);
            Assert.Equal(5539109.82, utm.Y, 1);
        }

        [Fact]
        public void TPointShapeComesBackInTheTargetSrs()
        {
            // Project with one id takes the source from the point's own SRS.
            var point = new TPointShape(new PointShape(10, 50), 4326);
            var projected = point.Project(3857);
            Assert.Equal(3857, projected.SRS);
            Assert.Equal(1113194.91, projected.X, 2);
            // With two ids the given source is used, so a point whose SRS is 0 is still moved.
            Assert.Equal(3857, point.Project(4326, 3857).SRS);
            Assert.Equal(1113194.91, new TPointShape(new PointShape(10, 50), 0).Project(4326, 3857).X, 2);
        }

        [Fact]
        public void ProjectMeChangesTheSameInstance()
        {
            var point = new PointShape(10, 50);
            // The PointShape itself is changed; the test reads the projected X from the same
            // instance.
            point.ProjectMe(4326, 3857);
            Assert.Equal(1113194.91, point.X, 2);
        }

        [Fact]
        public void RectangleAndPolygonProjectEveryCorner()
        {
            // Upper-left (0, 50) and lower-right (10, 0) are projected separately; latitude 0
            // keeps y at 0.
            var box = new RectangleShape(0, 50, 10, 0).Project(4326, 3857);
            Assert.Equal(0, box.UpperLeftPoint.X, 2);
            Assert.Equal(6446275.84, box.UpperLeftPoint.Y, 2);
            Assert.Equal(1113194.91, box.LowerRightPoint.X, 2);

            // The top of the projected polygon's bounding box reaches the y of latitude 50.
            var polygon = (PolygonShape)BaseShape.CreateShapeFromWellKnownData("POLYGON ((0 0, 10 0, 10 50, 0 0))");
            var projected = polygon.Project(4326, 3857);
            Assert.Equal(6446275.84, projected.GetBoundingBox().UpperLeftPoint.Y, 2);
        }

        [Fact]
        public void IdZeroOrEqualIdsLeaveCoordinates()
        {
            // A source id of 0, or a target equal to the source, leaves the coordinates as they
            // were.
            Assert.Equal(10, new PointShape(10, 50).Project(0, 3857).X);
            Assert.Equal(10, new PointShape(10, 50).Project(3857, 3857).X);
            Assert.Equal(50, new TPointShape(new PointShape(10, 50), 0).Project(3857).Y);
        }
    }
}
