/*
 * Tests three feature styles on point features that carry a Course column. OwnShipStyle draws a
 * heading line whose length is fixed in pixels. ImageRealSizeStyle draws a picture sized in ground
 * units, and OwnShipRealSizeStyle also turns its picture by the course. Ship builds the point
 * feature, Draw renders one feature over an extent through Painting.Draw, and BlackRun measures a
 * line from the centre pixel.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using ThinkGeo.MapSuite.Core;
using WELNEVEL.MapSuiteEx.Styles;
using Xunit;

namespace WELNEVEL.MapSuiteEx.Tests
{
    public sealed class StyleTests : TemporaryFolderTest
    {

        private static Feature Ship(double x, double y, string course)
        {
            var feature = new Feature("POINT (" + x + " " + y + ")");
            feature.ColumnValues.Add("Course", course);
            return feature;
        }

        private static Bitmap Draw(Style style, RectangleShape extent, Feature feature)
        {
            return Painting.Draw(extent, c => style.Draw(new[] { feature }, c, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>()));
        }

        /// <summary>
        /// Counts consecutive black pixels from (50, 50) in steps of (dx, dy), not counting the
        /// centre pixel itself, and stops at the first pixel that is not black.
        /// </summary>
        private static int BlackRun(Bitmap bitmap, int dx, int dy)
        {
            int length = 0;
            while (Painting.IsBlack(bitmap.GetPixel(50 + (length + 1) * dx, 50 + (length + 1) * dy))) length++;
            return length;
        }

        [Theory]
        [InlineData("0", 0, -1)]
        [InlineData("90", 1, 0)]
        public void OwnShipHeadingLineKeepsItsPixelLengthAtEveryZoom(string course, int dx, int dy)
        {
            var style = new OwnShipStyle { HeadingLineLength = 30 };
            // Near draws one unit per pixel and far draws two, with the ship on the centre pixel
            // in both. The line stays about 30 pixels either way, so its length is set in pixels
            // rather than ground units. Course 0 runs upward (dy -1) because pixel rows grow
            // downward.
            var near = Draw(style, new RectangleShape(0, 100, 100, 0), Ship(50, 50, course));
            var far = Draw(style, new RectangleShape(0, 200, 200, 0), Ship(100, 100, course));
            Assert.InRange(BlackRun(near, dx, dy), 29, 31);
            Assert.Equal(BlackRun(near, dx, dy), BlackRun(far, dx, dy));
        }

        [Fact]
        public void RealSizePictureWidthFollowsTheExtent()
        {
            var style = new ImageRealSizeStyle(new GeoImage(Painting.SaveBowUpPicture(Folder, 10, 10)), GeographyUnit.Meter, 40, 40, DistanceUnit.Meter, 0, "Course");
            Func<double, int> width = size =>
            {
                var bitmap = Draw(style, new RectangleShape(0, size, size, 0), Ship(size / 2, size / 2, "0"));
                int count = 0;
                for (int x = 0; x < 100; x++) if (Painting.IsBlue(bitmap.GetPixel(x, 55))) count++;
                return count;
            };
            // 40 m over a 100-unit extent covers 40 of 100 pixels, and doubling the extent halves
            // that to 20.
            Assert.InRange(width(100), 39, 41);
            Assert.InRange(width(200), 19, 21);
        }

        [Fact]
        public void OwnShipPictureWithCourse90TurnsItsBowEast()
        {
            var style = new OwnShipRealSizeStyle(Painting.SaveBowUpPicture(Folder, 10, 40), GeographyUnit.Meter, 10, 40, DistanceUnit.Meter, 0, "Course");
            var bitmap = Draw(style, new RectangleShape(0, 100, 100, 0), Ship(50, 50, "90"));
            // Turned to course 90, the 40 m long picture spans x 30..70, red on the east side and
            // blue to the west. x 80 lies beyond it, so the black pixel there is drawn in addition
            // to the picture.
            Assert.True(Painting.IsRed(bitmap.GetPixel(65, 53)));
            Assert.True(Painting.IsBlue(bitmap.GetPixel(35, 53)));
            Assert.True(Painting.IsBlack(bitmap.GetPixel(80, 50)));
        }

        [Fact]
        public void StylesSkipFeaturesThatAreNotPointsAndAskForTheAngleColumn()
        {
            var picture = Painting.SaveBowUpPicture(Folder, 10, 10);
            var styles = new Style[]
            {
                new OwnShipStyle(),
                new OwnShipRealSizeStyle(picture, GeographyUnit.Meter, 40, 40, DistanceUnit.Meter, 0, "Course"),
                new ImageRealSizeStyle(new GeoImage(picture), GeographyUnit.Meter, 40, 40, DistanceUnit.Meter, 0, "Course")
            };
            var polygon = new Feature("POLYGON ((50 50, 60 50, 60 60, 50 50))");
            polygon.ColumnValues.Add("Course", "0");
            foreach (var style in styles)
            {
                // Every style reports Course as the only column it needs.
                Assert.Equal(new[] { "Course" }, style.GetRequiredColumnNames());
                var bitmap = Draw(style, new RectangleShape(0, 100, 100, 0), polygon);
                // Sampled every third pixel, the bitmap stays white, so the polygon is skipped
                // rather than drawn.
                for (int x = 0; x < 100; x += 3)
                    for (int y = 0; y < 100; y += 3)
                        Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(x, y).ToArgb());
            }
        }
    }
}
