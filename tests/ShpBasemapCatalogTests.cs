/*
 * Tests ShpBasemapCatalog over four XML descriptors. The constructor writes A to D into src,
 * builds cat/catalog.shp from them with BuildCatalogFile and opens it, so every test starts from
 * the same four rows. xUnit makes a new instance for each test, so scale factors, CurrentExtent
 * and rows added or removed in one test do not reach another. The regions are chosen so that A, B
 * and D overlap around (75, 75) while C lies far away, and their scales differ so that ordering
 * and scale windows can be checked.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using ThinkGeo.MapSuite.Core;
using Xunit;

namespace WELNEVEL.MapSuiteEx.Tests
{
    /// <summary>
    /// Each test builds a catalogue in a temporary folder: descriptors in src/, the catalogue in
    /// cat/catalog.shp.
    /// </summary>
    public sealed class ShpBasemapCatalogTests : TemporaryFolderTest
    {
        private readonly string _source;
        private readonly string _catalogFile;
        private readonly ShpBasemapCatalog _catalog;

        public ShpBasemapCatalogTests()
        {
            _source = Directory.CreateDirectory(Path.Combine(Folder, "src")).FullName;
            _catalogFile = Path.Combine(Directory.CreateDirectory(Path.Combine(Folder, "cat")).FullName, "catalog.shp");
            // Arguments are left, bottom, right, top, then scale. A spans 0..100, B 50..200, D
            // 80..300 and C 1000..1100. A's file path is relative with a subfolder, while C's is
            // rooted.
            Describe("A", 0, 0, 100, 100, 12345.678, "Harbour", "north pier", "MAP-A", "img/a.tif");
            Describe("B", 50, 50, 200, 200, 50000, "Bay", "deep water", "MAP-B", "b.tif");
            Describe("C", 1000, 1000, 1100, 1100, 2000, "Küste", "cape", "MAP-C", "/data/c.tif");
            Describe("D", 80, 80, 300, 300, 4000, "Dock", "east quay", "MAP-D", "d.tif");
            ShpBasemapCatalog.BuildCatalogFile(_catalogFile, _source, true);
            _catalog = new ShpBasemapCatalog(_catalogFile);
        }

        /// <summary>
        /// RectangleShape takes left, top, right, bottom, so the arguments are reordered here;
        /// every test region is an axis-aligned rectangle.
        /// </summary>
        internal static BasemapCatalogItem Item(string id, double left, double bottom, double right, double top, double scale, string name, string description, string mapId, string file)
        {
            return new BasemapCatalogItem
            {
                ImageId = id,
                ImageName = name,
                ImageDescription = description,
                MapId = mapId,
                MapScale = scale,
                ImageFileName = file,
                RegionWkt = new RectangleShape(left, top, right, bottom).GetWellKnownText()
            };
        }

        private void Describe(string id, double left, double bottom, double right, double top, double scale, string name, string description, string mapId, string file)
        {
            BasemapCatalogItem.WriteToFile(Item(id, left, bottom, right, top, scale, name, description, mapId, file), Path.Combine(_source, id + ".xml"));
        }

        /// <summary>
        /// Joins the ids in the order the catalogue returns them, so assertions on this string also
        /// check ordering.
        /// </summary>
        private static string Ids(System.Collections.Generic.IEnumerable<BasemapCatalogItem> items)
        {
            return string.Join(",", items.Select(i => i.ImageId));
        }

        private BasemapCatalogItem Get(string id)
        {
            // Single fails the test if the id is missing or appears twice.
            return _catalog.FindAll().Single(i => i.ImageId == id);
        }

        [Fact]
        public void BuildCatalogFileStoresOnePolygonADescriptor()
        {
            Assert.Equal("A,B,C,D", Ids(_catalog.FindAll().OrderBy(i => i.ImageId)));
            var a = Get("A");
            Assert.Equal("Harbour", a.ImageName);
            Assert.Equal("north pier", a.ImageDescription);
            Assert.Equal("MAP-A", a.MapId);
            Assert.Equal(12345.678, a.MapScale);
            // A descriptor with no hash is stored as an empty string.
            Assert.Equal("", a.ImageHash);
            // The descriptor's relative path img/a.tif is rewritten relative to the catalogue
            // folder, which from cat gives ../src/img/a.tif.
            Assert.Equal(Path.Combine("..", "src", "img", "a.tif"), a.ImageFileName);
            Assert.Equal("/data/c.tif", Get("C").ImageFileName);
            Assert.Equal("Küste", Get("C").ImageName);
            var bounds = BaseShape.CreateShapeFromWellKnownData(a.RegionWkt).GetBoundingBox();
            Assert.Equal(new[] { 0.0, 100, 100, 0 }, new[] { bounds.UpperLeftPoint.X, bounds.UpperLeftPoint.Y, bounds.LowerRightPoint.X, bounds.LowerRightPoint.Y });
        }

        [Fact]
        public void BuildCatalogFileWritesCodePage1252AndReplacesTheCatalogue()
        {
            var dbf = File.ReadAllBytes(Path.ChangeExtension(_catalogFile, ".dbf"));
            // 0xFC is ü in code page 1252, coming from the name Küste.
            Assert.Contains((byte)0xFC, dbf);
            // Building over an existing catalogue replaces its rows, so the count stays 4 rather
            // than 8.
            ShpBasemapCatalog.BuildCatalogFile(_catalogFile, _source, true);
            Assert.Equal(4, _catalog.FindAll().Count());
        }

        [Fact]
        public void BuildCatalogFileOfAMissingFolderThrows()
        {
            Assert.Throws<DirectoryNotFoundException>(() => ShpBasemapCatalog.BuildCatalogFile(_catalogFile, Path.Combine(Folder, "none"), true));
        }

        [Fact]
        public void FindKeepsTheScaleWindowWithFactors()
        {
            var extent = new RectangleShape(60, 90, 90, 60);
            // A, B and D all meet the extent and C does not, but with the default factors no
            // region's scale window holds 15000.
            Assert.Empty(_catalog.Find(extent, 15000, true));
            // Each window runs from MapScale divided by LowScaleRangeFactor to MapScale times
            // HighScaleRangeFactor, as the numbers below show.
            _catalog.LowScaleRangeFactor = 2;
            _catalog.HighScaleRangeFactor = 2;
            // A: 6172.839..24691.356 holds 15000; B: 25000..100000 is above it; D: 2000..8000 below it.
            Assert.Equal("A", Ids(_catalog.Find(extent, 15000, true)));
        }

        [Fact]
        public void FindPutsRegionsWithoutTheCentreFirstThenLargerScales()
        {
            // The extent's centre (75, 75) lies in A and B but not in D (80..300), so D comes
            // first. B (50000) then precedes A (12345.678) because its scale is larger, and C does
            // not meet the extent.
            Assert.Equal("D,B,A", Ids(_catalog.Find(new RectangleShape(60, 90, 90, 60), 0, false)));
        }

        [Fact]
        public void FindAroundAPointUsesTheScaleWindow()
        {
            _catalog.LowScaleRangeFactor = 2;
            _catalog.HighScaleRangeFactor = 2;
            // With scale 15000 and both factors at 2, only A's window holds the scale.
            Assert.Equal("A", Ids(_catalog.Find(new TPointShape(new PointShape(75, 75), 3857), 15000)));
            // The point lies outside D and C, so only B and A remain, with the larger scale first.
            Assert.Equal("B,A", Ids(_catalog.Find(new TPointShape(new PointShape(75, 75), 3857), 0, false)));
        }

        [Fact]
        public void ScaleFactorUnderOneThrows()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => _catalog.LowScaleRangeFactor = 0.5);
            Assert.Throws<ArgumentOutOfRangeException>(() => _catalog.HighScaleRangeFactor = 0.5);
        }

        [Theory]
        [InlineData("Harb", "A")]
        [InlineData("pier", "A")]
        [InlineData("MAP-B", "B")]
        [InlineData("tif", "")]
        public void FullTextMatchesNameDescriptionAndMapIdOnly(string text, string expected)
        {
            // Matches are substrings, as Harb and pier show. tif appears in every file name yet
            // matches nothing, so ImageFileName is not searched.
            Assert.Equal(expected, Ids(_catalog.Find(text, false)));
        }

        [Fact]
        public void FullTextInCurrentExtentNeedsAnExtent()
        {
            // Every MapId contains MAP, but with no CurrentExtent set the extent-limited search
            // returns nothing.
            Assert.Empty(_catalog.Find("MAP", true));
            _catalog.CurrentExtent = new RectangleShape(900, 1200, 1200, 900);
            // Only C's region lies within 900..1200.
            Assert.Equal("C", Ids(_catalog.Find("MAP", true)));
        }

        [Fact]
        public void BoundingBoxHoldsEveryRegion()
        {
            var box = _catalog.GetBoundingBox();
            // The box is the union of all regions: A gives the minimum 0 and C gives the maximum
            // 1100.
            Assert.Equal(new[] { 0.0, 1100, 1100, 0 }, new[] { box.UpperLeftPoint.X, box.UpperLeftPoint.Y, box.LowerRightPoint.X, box.LowerRightPoint.Y });
        }

        [Fact]
        public void AddingANewIdAddsARowAndAKnownIdReplacesIt()
        {
            _catalog.AddBasemapCatalogueItem(Item("E", 5, 5, 6, 6, 100, "Eel", "e", "MAP-E", "e.tif"));
            Assert.Equal(5, _catalog.FindAll().Count());

            var replacement = Item("A", 500, 500, 600, 600, 7000.125, "New", "new desc", "MAP-N", "n.tif");
            replacement.ImageHash = "HASH";
            replacement.ImageSRS = 4326;
            replacement.UnitsSRS = 3857;
            // An existing ImageId is replaced in place, so the count stays 5.
            _catalog.AddBasemapCatalogueItem(replacement);
            Assert.Equal(5, _catalog.FindAll().Count());
            var a = Get("A");
            Assert.Equal(new object[] { "New", "new desc", "MAP-N", "n.tif", "HASH", 4326, 3857, 7000.125 },
                new object[] { a.ImageName, a.ImageDescription, a.MapId, a.ImageFileName, a.ImageHash, a.ImageSRS, a.UnitsSRS, a.MapScale });
            Assert.Equal("A", Ids(_catalog.Find(new RectangleShape(540, 560, 560, 540), 0, false)));
            // The rectangle 1..4 lay inside A's old region and misses E at 5..6, so finding
            // nothing shows the old geometry was replaced as well.
            Assert.Empty(_catalog.Find(new RectangleShape(1, 4, 4, 1), 0, false));
        }

        [Fact]
        public void RemovingAnItemDropsItsRow()
        {
            _catalog.RemoveBasemapCatalogueItem(Get("B"));
            Assert.Equal("A,C,D", Ids(_catalog.FindAll().OrderBy(i => i.ImageId)));
            _catalog.RemoveBasemapCatalogueItem(Item("Z", 0, 0, 1, 1, 0, "", "", "", "z.tif"));
            // Removing an id that is not present leaves the rows unchanged and does not throw.
            Assert.Equal("A,C,D", Ids(_catalog.FindAll().OrderBy(i => i.ImageId)));
        }

        [Fact]
        public void ExpandImageFileNameReadsVariablesAndTheCatalogueFolder()
        {
            Environment.SetEnvironmentVariable("MAPSUITEEX_TEST_DIR", Folder);
            Assert.Equal(Path.Combine(Folder, "x.tif"), _catalog.ExpandImageFileName(Path.Combine("%MAPSUITEEX_TEST_DIR%", "x.tif")));
            var stored = Get("A").ImageFileName;
            // The stored ../src/img/a.tif is resolved against the catalogue folder, and
            // GetFullPath removes the .. so the two paths can be compared.
            Assert.Equal(Path.Combine(_source, "img", "a.tif"), Path.GetFullPath(_catalog.ExpandImageFileName(stored)));
        }

        [Fact]
        public void MefExportsOneSharedCatalog()
        {
            using (var container = new CompositionContainer(new TypeCatalog(typeof(ShpBasemapCatalog))))
            {
                var first = container.GetExportedValue<BasemapCatalog>();
                Assert.IsType<ShpBasemapCatalog>(first);
                // Two requests return the same instance, so the export is shared.
                Assert.Same(first, container.GetExportedValue<BasemapCatalog>());
            }
        }
    }
}
