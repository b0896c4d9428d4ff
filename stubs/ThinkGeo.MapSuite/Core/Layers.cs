/*
 * Stand-in for the layers, styles and rasters of the ThinkGeo MapSuite host library, which no
 * registry serves. Rasters are read with System.Drawing and placed by their world file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ThinkGeo.MapSuite.Core
{
    /// <summary>
    /// Something drawn on a canvas, opened before and closed after.
    /// </summary>
    public abstract class Layer
    {
        private bool _isOpen;

        /// <summary>Whether Open was called and Close was not.</summary>
        public bool IsOpen
        {
            get { return _isOpen; }
        }

        /// <summary>Whether GetBoundingBox gives an extent.</summary>
        public virtual bool HasBoundingBox
        {
            get { return false; }
        }

        /// <summary>Makes the layer ready to draw.</summary>
        public void Open()
        {
            OpenCore();
            _isOpen = true;
        }

        /// <summary>Releases what Open took.</summary>
        public void Close()
        {
            CloseCore();
            _isOpen = false;
        }

        /// <summary>Draws the layer on <paramref name="canvas"/>.</summary>
        public void Draw(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            DrawCore(canvas, labelsInAllLayers);
        }

        /// <summary>The extent of what the layer draws.</summary>
        public RectangleShape GetBoundingBox()
        {
            return GetBoundingBoxCore();
        }

        protected virtual void OpenCore()
        {
        }

        protected virtual void CloseCore()
        {
        }

        protected abstract void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers);

        protected virtual RectangleShape GetBoundingBoxCore()
        {
            throw new NotSupportedException("This layer has no bounding box.");
        }

        /// <summary>Writes the exception's message in the middle of the canvas.</summary>
        protected virtual void DrawExceptionCore(GeoCanvas canvas, Exception e)
        {
            canvas.DrawTextWithScreenCoordinate(e.Message, new GeoFont("Arial", 10), new GeoSolidBrush(GeoColor.StandardColors.Red), canvas.Width / 2, canvas.Height / 2, DrawingLevel.LevelOne);
        }
    }

    /// <summary>
    /// Draws features on a canvas.
    /// </summary>
    public abstract class Style
    {
        /// <summary>Draws <paramref name="features"/> on <paramref name="canvas"/>.</summary>
        public void Draw(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            DrawCore(features, canvas, labelsInThisLayer, labelsInAllLayers);
        }

        /// <summary>The columns that the style reads, which the map host fetches.</summary>
        public Collection<string> GetRequiredColumnNames()
        {
            return GetRequiredColumnNamesCore();
        }

        protected abstract void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers);

        protected abstract Collection<string> GetRequiredColumnNamesCore();
    }

    /// <summary>
    /// A picture read with System.Drawing and placed by the world file beside it.
    /// </summary>
    public class RasterSource
    {
        private readonly string _pathFilename;
        private Bitmap _bitmap;
        private RectangleShape _extent;

        /// <summary>The raster in <paramref name="pathFilename"/>.</summary>
        public RasterSource(string pathFilename)
        {
            _pathFilename = pathFilename;
        }

        /// <summary>Width in pixels.</summary>
        public int GetImageWidth()
        {
            return _bitmap.Width;
        }

        /// <summary>Height in pixels.</summary>
        public int GetImageHeight()
        {
            return _bitmap.Height;
        }

        /// <summary>
        /// The part of the raster inside <paramref name="worldExtent"/>, at
        /// width/worldExtent.Width pixels a unit across and height/worldExtent.Height down; null
        /// where they don't meet.
        /// </summary>
        public GeoImage GetImage(RectangleShape worldExtent, int width, int height)
        {
            var part = _extent.GetIntersection(worldExtent);
            if (part == null) return null;
            int partWidth = Math.Max(1, (int)Math.Round(part.Width * width / worldExtent.Width));
            int partHeight = Math.Max(1, (int)Math.Round(part.Height * height / worldExtent.Height));
            double pixelsX = _bitmap.Width / _extent.Width, pixelsY = _bitmap.Height / _extent.Height;
            var source = new RectangleF(
                (float)((part.UpperLeftPoint.X - _extent.UpperLeftPoint.X) * pixelsX),
                (float)((_extent.UpperLeftPoint.Y - part.UpperLeftPoint.Y) * pixelsY),
                (float)(part.Width * pixelsX),
                (float)(part.Height * pixelsY));
            var result = new Bitmap(partWidth, partHeight);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                graphics.PixelOffsetMode = PixelOffsetMode.Half;
                graphics.DrawImage(_bitmap, new Rectangle(0, 0, partWidth, partHeight), source, GraphicsUnit.Pixel);
            }
            return new GeoImage(result);
        }

        internal RectangleShape GetBoundingBox()
        {
            return _extent;
        }

        /// <summary>
        /// Reads the picture and, from the world file (.tfw) beside it, the pixel width, two
        /// rotation terms, the negative pixel height and the centre of the upper-left pixel.
        /// </summary>
        internal void Open()
        {
            var terms = File.ReadAllLines(Path.ChangeExtension(_pathFilename, ".tfw"))
                .Where(line => line.Trim().Length > 0)
                .Select(line => double.Parse(line, CultureInfo.InvariantCulture)).ToArray();
            using (var image = Image.FromFile(_pathFilename))
            {
                _bitmap = new Bitmap(image);
            }
            double left = terms[4] - terms[0] / 2, top = terms[5] - terms[3] / 2;
            _extent = new RectangleShape(left, top, left + terms[0] * _bitmap.Width, top + terms[3] * _bitmap.Height);
        }

        internal void Close()
        {
            if (_bitmap != null) _bitmap.Dispose();
            _bitmap = null;
        }
    }

    /// <summary>
    /// A layer that draws a raster in its place.
    /// </summary>
    public abstract class RasterLayer : Layer
    {
        private RasterSource _imageSource;

        /// <summary>A layer of the raster in <paramref name="pathFilename"/>.</summary>
        protected RasterLayer(string pathFilename)
        {
            _imageSource = new RasterSource(pathFilename);
        }

        /// <summary>The raster the layer draws.</summary>
        public RasterSource ImageSource
        {
            get { return _imageSource; }
            set { _imageSource = value; }
        }

        public override bool HasBoundingBox
        {
            get { return true; }
        }

        protected override void OpenCore()
        {
            ImageSource.Open();
        }

        protected override void CloseCore()
        {
            ImageSource.Close();
        }

        protected override RectangleShape GetBoundingBoxCore()
        {
            return ImageSource.GetBoundingBox();
        }

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            var extent = canvas.CurrentWorldExtent;
            var image = ImageSource.GetImage(extent, (int)canvas.Width, (int)canvas.Height);
            if (image == null) return;
            var center = GetBoundingBox().GetIntersection(extent).GetCenterPoint();
            canvas.DrawWorldImage(image, center.X, center.Y, image.GetWidth(), image.GetHeight(), DrawingLevel.LevelOne, 0, 0, 0);
        }
    }

    /// <summary>Readers of GeoTIFF files.</summary>
    public enum GeoTiffLibraryType
    {
        UnmanagedLibTiff
    }

    /// <summary>
    /// A GeoTIFF raster, read with System.Drawing and placed by its .tfw world file.
    /// </summary>
    public class GeoTiffRasterLayer : RasterLayer
    {
        private GeoTiffLibraryType _libraryType;
        private double _upperThreshold;
        private double _lowerThreshold;
        private bool _isGrayscale;

        /// <summary>A layer of the GeoTIFF in <paramref name="imagePathFilename"/>.</summary>
        public GeoTiffRasterLayer(string imagePathFilename)
            : base(imagePathFilename)
        {
        }

        /// <summary>The reader asked for.</summary>
        public GeoTiffLibraryType LibraryType
        {
            get { return _libraryType; }
            set { _libraryType = value; }
        }

        /// <summary>Upper value threshold, kept as set.</summary>
        public double UpperThreshold
        {
            get { return _upperThreshold; }
            set { _upperThreshold = value; }
        }

        /// <summary>Lower value threshold, kept as set.</summary>
        public double LowerThreshold
        {
            get { return _lowerThreshold; }
            set { _lowerThreshold = value; }
        }

        /// <summary>Whether to draw in grey, kept as set.</summary>
        public bool IsGrayscale
        {
            get { return _isGrayscale; }
            set { _isGrayscale = value; }
        }
    }

    /// <summary>
    /// An ECW raster; no served package decodes ECW, so Open throws NotSupportedException.
    /// </summary>
    public class EcwRasterLayer : RasterLayer
    {
        /// <summary>A layer of the ECW file <paramref name="imagePathFilename"/>.</summary>
        public EcwRasterLayer(string imagePathFilename)
            : base(imagePathFilename)
        {
        }

        protected override void OpenCore()
        {
            throw new NotSupportedException("ECW images cannot be decoded here.");
        }
    }

    /// <summary>
    /// A JPEG 2000 raster; no served package decodes it, so Open throws NotSupportedException.
    /// </summary>
    public class Jpeg2000RasterLayer : RasterLayer
    {
        /// <summary>A layer of the JPEG 2000 file <paramref name="imagePathFilename"/>.</summary>
        public Jpeg2000RasterLayer(string imagePathFilename)
            : base(imagePathFilename)
        {
        }

        protected override void OpenCore()
        {
            throw new NotSupportedException("JPEG 2000 images cannot be decoded here.");
        }
    }
}
