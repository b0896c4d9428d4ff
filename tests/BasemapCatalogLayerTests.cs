/*
 * Draws a shapefile catalog of three rasters on a 100 x 100 canvas and checks where they land, the
 * layer's bounding box, the reuse and release of open rasters, and error reporting. Each test gets
 * a fresh temporary folder holding rasters a and b, metadata for items A, B and C (C names a file
 * that is never saved), and a catalog built from those files, with the layer opened before the
 * test runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using ThinkGeo.MapSuite.Core;
using Xunit;

namespace WELNEVEL.MapSuiteEx.Tests
{
    public sealed class BasemapCatalogLayerTests : TemporaryFolderTest
    {
        private readonly BasemapCatalogLayer _layer;

        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts with its own files and a
        /// newly opened layer.
        /// </summary>
        public BasemapCatalogLayerTests()
        {
            Painting.SaveRaster(Folder, "a", 0, 0, Color.Blue);
            Painting.SaveRaster(Folder, "b", 1000, 0, Color.Blue);
            BasemapCatalogItem.WriteToFile(ShpBasemapCatalogTests.Item("A", 0, 0, 100, 100, 4000, "a", "", "MAP-A", "a.tif"), Path.Combine(Folder, "a.xml"));
            BasemapCatalogItem.WriteToFile(ShpBasemapCatalogTests.Item("B", 1000, 0, 1100, 100, 4000, "b", "", "MAP-B", "b.tif"), Path.Combine(Folder, "b.xml"));
            BasemapCatalogItem.WriteToFile(ShpBasemapCatalogTests.Item("C", 2000, 0, 2100, 100, 4000, "c", "", "MAP-C", "missing.tif"), Path.Combine(Folder, "c.xml"));
            var catalogFile = Path.Combine(Folder, "catalog.shp");
            ShpBasemapCatalog.BuildCatalogFile(catalogFile, Folder, true);
            _layer = new BasemapCatalogLayer(catalogFile);
            _layer.Open();
        }

        /// <summary>
        /// Draws the layer with an empty label candidate collection; a caller may pass its own
        /// canvas to capture the text written on it.
        /// </summary>
        private Bitmap Draw(RectangleShape extent, GeoCanvas canvas = null)
        {
            return Painting.Draw(extent, c => _layer.Draw(c, new Collection<SimpleCandidate>()), canvas);
        }

        [Fact]
        public void DrawPutsTheRasterWhereTheExtentPutsIt()
        {
            // The catalog's Find gives no item for this extent at scale 7559, yet the draw below
            // shows the raster once both scale range factors are 10.
            Assert.Empty(_layer.BasemapCatalog.Find(new RectangleShape(-100, 100, 100, -100), 7559, true));
            _layer.LowScaleRangeFactor = 10;
            _layer.HighScaleRangeFactor = 10;
            // 200 m across 100 pixels: the raster (0..100, 0..100) fills the upper-right quarter.
            var bitmap = Draw(new RectangleShape(-100, 100, 100, -100));
            // The red corner of the raster covers world x 0..20 and y 80..100, which is pixels
            // 50..60 across and 0..10 down at 2 m per pixel.
            Assert.True(Painting.IsRed(bitmap.GetPixel(54, 4)));
            Assert.True(Painting.IsBlue(bitmap.GetPixel(80, 30)));
            Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(25, 75).ToArgb());
            // The bounding box spans all three items, C included, even though C's raster file is
            // missing.
            Assert.Equal(new RectangleShape(0, 100, 2100, 0).GetWellKnownText(), _layer.GetBoundingBox().GetWellKnownText());
        }

        [Fact]
        public void RastersAreReusedInViewAndClosedOutOfView()
        {
            _layer.LowScaleRangeFactor = 10;
            _layer.HighScaleRangeFactor = 10;
            var overA = new RectangleShape(0, 100, 100, 0);
            Assert.True(Painting.IsBlue(Draw(overA).GetPixel(50, 50)));

            Painting.SaveRaster(Folder, "a", 0, 0, Color.Green);
            // The file now holds green, but blue is still drawn: the raster opened by the first
            // draw is kept and reused while it stays in view.
            Assert.True(Painting.IsBlue(Draw(overA).GetPixel(50, 50)));

            // A draw over B alone leaves A out of view, so A's raster is let go and the next draw
            // over A reads the green file.
            Draw(new RectangleShape(1000, 100, 1100, 0));
            Assert.True(Painting.IsGreen(Draw(overA).GetPixel(50, 50)));

            // Closing the layer lets go of its rasters, so the next draw reads the file again.
            Painting.SaveRaster(Folder, "a", 0, 0, Color.Blue);
            _layer.Close();
            _layer.Open();
            Assert.True(Painting.IsBlue(Draw(overA).GetPixel(50, 50)));
        }

        [Fact]
        public void FailingItemRaisesTheEventAndWritesItsId()
        {
            _layer.LowScaleRangeFactor = 10;
            _layer.HighScaleRangeFactor = 10;
            Exception error = null;
            _layer.DrawingErrorOccurred += e => error = e;
            var canvas = new Painting.TextRecordingCanvas();
            Draw(new RectangleShape(2000, 100, 2100, 0), canvas);
            // C's missing.tif raises a FileNotFoundException that reaches DrawingErrorOccurred
            // without escaping Draw, and the canvas gets exactly one text naming the item's id.
            Assert.IsType<FileNotFoundException>(error);
            Assert.Equal(new[] { "Item draw failed: C" }, canvas.Texts);
        }
    }
}
