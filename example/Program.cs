/*
 * Builds a catalog file from a folder of image descriptors, prints each catalog item, then renders
 * the catalog's whole extent into a 512 by 512 PNG with one ship marker at its centre. The layer
 * is opened before its bounding box is read. The canvas is begun before any drawing, because
 * BeginDrawing creates the Graphics the draw calls use, and ended before the bitmap is saved,
 * because EndDrawing disposes it. Main returns 1 on bad arguments and 0 after saving.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ThinkGeo.MapSuite.Core;
using WELNEVEL.MapSuiteEx.Styles;

namespace WELNEVEL.MapSuiteEx.Example
{
    /// <summary>
    /// Builds catalog.shp from the descriptors in a folder, lists its items and draws them, with
    /// one own ship at the centre, into a 512 x 512 PNG.
    /// </summary>
    public static class Program
    {
        private const int Size = 512;

        public static int Main(string[] args)
        {
            // Needs a folder that exists and an output path; any further arguments are ignored.
            if (args.Length < 2 || !Directory.Exists(args[0]))
            {
                Console.WriteLine("Usage: mono WELNEVEL.MapSuiteEx.Example.exe FOLDER OUTPUT.png");
                Console.WriteLine("FOLDER holds *.xml descriptors and their GeoTIFF images with .tfw world files (metres).");
                return 1;
            }

            var catalogFile = Path.Combine(args[0], "catalog.shp");
            ShpBasemapCatalog.BuildCatalogFile(catalogFile, args[0], true);
            var layer = new BasemapCatalogLayer(catalogFile);
            foreach (var item in layer.BasemapCatalog.FindAll())
            {
                Console.WriteLine("{0}  {1}  {2}  {3}", item.ImageId, item.ImageName, item.ImageFileName, item.RegionWkt);
            }

            // An item is drawn when its MapScale window, MapScale / 4 to MapScale * 4, holds the scale.
            layer.LowScaleRangeFactor = 4;
            layer.HighScaleRangeFactor = 4;
            layer.DrawingErrorOccurred += e => Console.WriteLine("Drawing error: " + e.Message);
            layer.Open();

            var extent = layer.GetBoundingBox();
            var center = extent.GetCenterPoint();
            var ship = new Feature(center.GetWellKnownText());
            ship.ColumnValues.Add("Course", "45");

            using (var bitmap = new Bitmap(Size, Size))
            {
                // A new Bitmap starts transparent, so it is filled white first; this Graphics is
                // disposed before the canvas makes its own.
                using (var graphics = Graphics.FromImage(bitmap)) graphics.Clear(Color.White);
                var canvas = new GdiPlusGeoCanvas();
                canvas.BeginDrawing(bitmap, extent, GeographyUnit.Meter);
                // The scale is the extent's width in metres over the 512 pixels at 96 dpi, which
                // is 0.135 m: an extent 13,547 m wide prints 1:100000.
                Console.WriteLine("Scale: 1:{0:0}", canvas.CurrentScale);
                layer.Draw(canvas, new Collection<SimpleCandidate>());
                new OwnShipStyle().Draw(new[] { ship }, canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());
                canvas.EndDrawing();
                bitmap.Save(args[1], ImageFormat.Png);
            }
            layer.Close();
            Console.WriteLine("Saved " + args[1]);
            return 0;
        }
    }
}
