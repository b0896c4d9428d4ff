using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using ThinkGeo.MapSuite.Core;

namespace WELNEVEL.MapSuiteEx.Tests
{
    /// <summary>
    /// A test that works in its own temporary folder, deleted afterwards.
    /// </summary>
    public abstract class TemporaryFolderTest : IDisposable
    {
        protected readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Test pictures: GeoTIFF files with world files, and drawing on a white GdiPlusGeoCanvas.
    /// </summary>
    internal static class Painting
    {
        /// <summary>
        /// Saves a 100 x 100 TIFF of <paramref name="fill"/> whose upper-left 20 x 20 pixels are
        /// red, with a .tfw that places it at (left..left+100, bottom..bottom+100).
        /// </summary>
        public static string SaveRaster(string folder, string name, double left, double bottom, Color fill)
        {
            var path = Path.Combine(folder, name + ".tif");
            using (var bitmap = new Bitmap(100, 100))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(fill);
                graphics.FillRectangle(Brushes.Red, 0, 0, 20, 20);
                bitmap.Save(path, ImageFormat.Tiff);
            }
            File.WriteAllLines(Path.ChangeExtension(path, ".tfw"), new[] { "1", "0", "0", "-1", (left + 0.5).ToString(CultureInfo.InvariantCulture), (bottom + 99.5).ToString(CultureInfo.InvariantCulture) });
            return path;
        }

        /// <summary>Saves a picture with its upper half red and lower half blue.</summary>
        public static string SaveBowUpPicture(string folder, int width, int height)
        {
            var path = Path.Combine(folder, "ship.png");
            using (var bitmap = new Bitmap(width, height))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.Blue);
                graphics.FillRectangle(Brushes.Red, 0, 0, width, height / 2);
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>Draws on a white 100 x 100 canvas showing <paramref name="extent"/> in metres.</summary>
        public static Bitmap Draw(RectangleShape extent, Action<GeoCanvas> draw, GeoCanvas canvas = null)
        {
            var bitmap = new Bitmap(100, 100);
            using (var graphics = Graphics.FromImage(bitmap)) graphics.Clear(Color.White);
            canvas = canvas ?? new GdiPlusGeoCanvas();
            canvas.BeginDrawing(bitmap, extent, GeographyUnit.Meter);
            draw(canvas);
            canvas.EndDrawing();
            return bitmap;
        }

        public static bool IsRed(Color c)
        {
            return c.R > 200 && c.G < 60 && c.B < 60;
        }

        public static bool IsBlue(Color c)
        {
            return c.B > 200 && c.R < 60 && c.G < 60;
        }

        public static bool IsGreen(Color c)
        {
            return c.G > 100 && c.R < 60 && c.B < 60;
        }

        public static bool IsBlack(Color c)
        {
            return c.R < 60 && c.G < 60 && c.B < 60;
        }

        /// <summary>A canvas that also keeps the texts written on it.</summary>
        public sealed class TextRecordingCanvas : GdiPlusGeoCanvas
        {
            public readonly List<string> Texts = new List<string>();

            public override void DrawTextWithScreenCoordinate(string text, GeoFont font, GeoSolidBrush fillBrush, float upperLeftX, float upperLeftY, DrawingLevel drawingLevel)
            {
                Texts.Add(text);
                base.DrawTextWithScreenCoordinate(text, font, fillBrush, upperLeftX, upperLeftY, drawingLevel);
            }
        }
    }
}
