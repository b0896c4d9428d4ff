/*
 * Stand-in for the drawing types of the ThinkGeo MapSuite host library, which no registry serves.
 * Pictures go through System.Drawing; GdiPlusGeoCanvas draws on a System.Drawing.Bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace ThinkGeo.MapSuite.Core
{
    /// <summary>Drawing order of what goes on a canvas.</summary>
    public enum DrawingLevel
    {
        LevelOne
    }

    /// <summary>Directions in which an extent can be panned.</summary>
    public enum PanDirection
    {
        Up,
        Down
    }

    /// <summary>A label placed on the map.</summary>
    public class SimpleCandidate
    {
    }

    /// <summary>A point on the screen, in pixels.</summary>
    public struct ScreenPointF
    {
        private float _x;
        private float _y;

        /// <summary>The point (x, y) in pixels.</summary>
        public ScreenPointF(float x, float y)
        {
            _x = x;
            _y = y;
        }

        /// <summary>Pixels from the left.</summary>
        public float X
        {
            get { return _x; }
        }

        /// <summary>Pixels from the top.</summary>
        public float Y
        {
            get { return _y; }
        }
    }

    /// <summary>A colour with alpha.</summary>
    public struct GeoColor
    {
        private readonly Color _color;

        private GeoColor(Color color)
        {
            _color = color;
        }

        /// <summary><paramref name="baseColor"/> with the alpha <paramref name="alpha"/>.</summary>
        public GeoColor(int alpha, GeoColor baseColor)
            : this(Color.FromArgb(alpha, baseColor._color))
        {
        }

        internal Color Color
        {
            get { return _color; }
        }

        /// <summary>Named colours.</summary>
        public static class StandardColors
        {
            /// <summary>Black.</summary>
            public static GeoColor Black
            {
                get { return new GeoColor(Color.Black); }
            }

            /// <summary>Red.</summary>
            public static GeoColor Red
            {
                get { return new GeoColor(Color.Red); }
            }
        }
    }

    /// <summary>A pen for outlines.</summary>
    public class GeoPen
    {
        private readonly GeoColor _color;
        private readonly float _width;

        /// <summary>A pen of <paramref name="color"/>, <paramref name="width"/> pixels wide.</summary>
        public GeoPen(GeoColor color, float width)
        {
            _color = color;
            _width = width;
        }

        internal Pen ToPen()
        {
            return new Pen(_color.Color, _width);
        }
    }

    /// <summary>A brush of one colour.</summary>
    public class GeoSolidBrush
    {
        private readonly GeoColor _color;

        /// <summary>A brush of <paramref name="fillColor"/>.</summary>
        public GeoSolidBrush(GeoColor fillColor)
        {
            _color = fillColor;
        }

        internal Brush ToBrush()
        {
            return new SolidBrush(_color.Color);
        }
    }

    /// <summary>A font.</summary>
    public class GeoFont
    {
        private readonly string _fontName;
        private readonly float _size;

        /// <summary>The font <paramref name="fontName"/> at <paramref name="size"/> points.</summary>
        public GeoFont(string fontName, float size)
        {
            _fontName = fontName;
            _size = size;
        }

        internal Font ToFont()
        {
            return new Font(_fontName, _size);
        }
    }

    /// <summary>
    /// A picture, from a file or made while drawing.
    /// </summary>
    public class GeoImage
    {
        private readonly Bitmap _bitmap;

        /// <summary>The picture in the file <paramref name="pathFilename"/>.</summary>
        public GeoImage(string pathFilename)
        {
            using (var image = Image.FromFile(pathFilename))
            {
                _bitmap = new Bitmap(image);
            }
        }

        internal GeoImage(Bitmap bitmap)
        {
            _bitmap = bitmap;
        }

        internal Bitmap Bitmap
        {
            get { return _bitmap; }
        }

        /// <summary>Width in pixels.</summary>
        public int GetWidth()
        {
            return _bitmap.Width;
        }

        /// <summary>Height in pixels.</summary>
        public int GetHeight()
        {
            return _bitmap.Height;
        }

        /// <summary>The picture as PNG bytes.</summary>
        public Stream GetImageStream(GeoCanvas canvas)
        {
            var stream = new MemoryStream();
            _bitmap.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            return stream;
        }
    }

    /// <summary>
    /// Where map drawing goes: the world extent shown and the size in pixels.
    /// </summary>
    public abstract class GeoCanvas
    {
        private const double MetersPerInch = 0.0254;
        private const double Dpi = 96;

        private float _width;
        private float _height;
        private RectangleShape _currentWorldExtent;
        private GeographyUnit _mapUnit;

        /// <summary>Width in pixels.</summary>
        public float Width
        {
            get { return _width; }
        }

        /// <summary>Height in pixels.</summary>
        public float Height
        {
            get { return _height; }
        }

        /// <summary>The world extent that the canvas shows.</summary>
        public RectangleShape CurrentWorldExtent
        {
            get { return _currentWorldExtent; }
        }

        /// <summary>The map scale at 96 dpi: ground metres over screen metres.</summary>
        public double CurrentScale
        {
            get
            {
                double metersAcross = _mapUnit == GeographyUnit.DecimalDegree
                    ? _currentWorldExtent.Width * DecimalDegreesHelper.MetersPerDegree
                    : Conversion.ConvertMeasureUnits(_currentWorldExtent.Width, _mapUnit == GeographyUnit.Feet ? DistanceUnit.Feet : DistanceUnit.Meter, DistanceUnit.Meter);
                return metersAcross / (Width / Dpi * MetersPerInch);
            }
        }

        /// <summary>Starts drawing on <paramref name="nativeImage"/>, showing <paramref name="worldExtent"/>.</summary>
        public void BeginDrawing(object nativeImage, RectangleShape worldExtent, GeographyUnit drawingMapUnit)
        {
            _currentWorldExtent = worldExtent;
            _mapUnit = drawingMapUnit;
            SizeF size = BeginDrawingCore(nativeImage);
            _width = size.Width;
            _height = size.Height;
        }

        /// <summary>Finishes drawing.</summary>
        public abstract void EndDrawing();

        /// <summary>Takes the image to draw on and gives its size in pixels.</summary>
        protected abstract SizeF BeginDrawingCore(object nativeImage);

        /// <summary>An ellipse round a world point, its size in pixels.</summary>
        public abstract void DrawEllipse(PointShape center, float width, float height, GeoPen outlinePen, DrawingLevel drawingLevel);

        /// <summary>A line through world vertices.</summary>
        public abstract void DrawLine(LineShape lineShape, GeoPen outlinePen, DrawingLevel drawingLevel);

        /// <summary>
        /// A picture centred on a screen point, turned counter-clockwise by
        /// <paramref name="rotateAngle"/> degrees.
        /// </summary>
        public abstract void DrawScreenImage(GeoImage image, float centerXInScreen, float centerYInScreen, float widthInScreen, float heightInScreen, DrawingLevel drawingLevel, float xOffset, float yOffset, float rotateAngle);

        /// <summary>Text centred on a screen point.</summary>
        public abstract void DrawTextWithScreenCoordinate(string text, GeoFont font, GeoSolidBrush fillBrush, float upperLeftX, float upperLeftY, DrawingLevel drawingLevel);

        /// <summary>
        /// A picture centred on a world point, turned counter-clockwise by
        /// <paramref name="rotateAngle"/> degrees.
        /// </summary>
        public void DrawWorldImage(GeoImage image, double centerXInWorld, double centerYInWorld, float imageWidthInScreen, float imageHeightInScreen, DrawingLevel drawingLevel, float xOffset, float yOffset, float rotateAngle)
        {
            var center = ExtentHelper.ToScreenCoordinate(CurrentWorldExtent, new PointShape(centerXInWorld, centerYInWorld), Width, Height);
            DrawScreenImage(image, center.X, center.Y, imageWidthInScreen, imageHeightInScreen, drawingLevel, xOffset, yOffset, rotateAngle);
        }

        internal PointF ToScreen(double x, double y)
        {
            var point = ExtentHelper.ToScreenCoordinate(CurrentWorldExtent, new PointShape(x, y), Width, Height);
            return new PointF(point.X, point.Y);
        }
    }

    /// <summary>
    /// A canvas that draws on a System.Drawing.Bitmap (the map host's part).
    /// </summary>
    public class GdiPlusGeoCanvas : GeoCanvas
    {
        private Graphics _graphics;

        protected override SizeF BeginDrawingCore(object nativeImage)
        {
            var bitmap = (Bitmap)nativeImage;
            _graphics = Graphics.FromImage(bitmap);
            _graphics.SmoothingMode = SmoothingMode.None;
            return new SizeF(bitmap.Width, bitmap.Height);
        }

        public override void EndDrawing()
        {
            _graphics.Dispose();
            _graphics = null;
        }

        public override void DrawEllipse(PointShape center, float width, float height, GeoPen outlinePen, DrawingLevel drawingLevel)
        {
            var point = ToScreen(center.X, center.Y);
            using (var pen = outlinePen.ToPen())
            {
                _graphics.DrawEllipse(pen, point.X - width / 2, point.Y - height / 2, width, height);
            }
        }

        public override void DrawLine(LineShape lineShape, GeoPen outlinePen, DrawingLevel drawingLevel)
        {
            using (var pen = outlinePen.ToPen())
            {
                _graphics.DrawLines(pen, lineShape.Coordinates.Select(c => ToScreen(c.X, c.Y)).ToArray());
            }
        }

        public override void DrawScreenImage(GeoImage image, float centerXInScreen, float centerYInScreen, float widthInScreen, float heightInScreen, DrawingLevel drawingLevel, float xOffset, float yOffset, float rotateAngle)
        {
            var state = _graphics.Save();
            _graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            _graphics.PixelOffsetMode = PixelOffsetMode.Half;
            _graphics.TranslateTransform(centerXInScreen + xOffset, centerYInScreen + yOffset);
            _graphics.RotateTransform(-rotateAngle);
            _graphics.DrawImage(image.Bitmap, -widthInScreen / 2, -heightInScreen / 2, widthInScreen, heightInScreen);
            _graphics.Restore(state);
        }

        public override void DrawTextWithScreenCoordinate(string text, GeoFont font, GeoSolidBrush fillBrush, float upperLeftX, float upperLeftY, DrawingLevel drawingLevel)
        {
            using (var drawingFont = font.ToFont())
            using (var brush = fillBrush.ToBrush())
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                _graphics.DrawString(text, drawingFont, brush, upperLeftX, upperLeftY, format);
            }
        }
    }

    /// <summary>
    /// Conversions between world extents and screen pixels.
    /// </summary>
    public static class ExtentHelper
    {
        /// <summary>The screen point of a world point.</summary>
        public static ScreenPointF ToScreenCoordinate(RectangleShape worldExtent, PointShape worldPoint, float screenWidth, float screenHeight)
        {
            return new ScreenPointF(
                (float)((worldPoint.X - worldExtent.UpperLeftPoint.X) / worldExtent.Width * screenWidth),
                (float)((worldExtent.UpperLeftPoint.Y - worldPoint.Y) / worldExtent.Height * screenHeight));
        }

        /// <summary>The screen rectangle of a world rectangle.</summary>
        public static Rectangle ToScreenCoordinate(RectangleShape worldExtent, RectangleShape targetExtent, float screenWidth, float screenHeight)
        {
            var upperLeft = ToScreenCoordinate(worldExtent, targetExtent.UpperLeftPoint, screenWidth, screenHeight);
            var lowerRight = ToScreenCoordinate(worldExtent, targetExtent.LowerRightPoint, screenWidth, screenHeight);
            int left = (int)Math.Round(upperLeft.X), top = (int)Math.Round(upperLeft.Y);
            return new Rectangle(left, top, (int)Math.Round(lowerRight.X) - left, (int)Math.Round(lowerRight.Y) - top);
        }

        /// <summary>The world point of a screen point.</summary>
        public static PointShape ToWorldCoordinate(RectangleShape worldExtent, ScreenPointF screenPoint, float screenWidth, float screenHeight)
        {
            return new PointShape(
                worldExtent.UpperLeftPoint.X + screenPoint.X / screenWidth * worldExtent.Width,
                worldExtent.UpperLeftPoint.Y - screenPoint.Y / screenHeight * worldExtent.Height);
        }

        /// <summary>The extent moved by <paramref name="percentage"/> of its height.</summary>
        public static RectangleShape Pan(RectangleShape currentExtent, PanDirection direction, int percentage)
        {
            double offset = currentExtent.Height * percentage / 100.0 * (direction == PanDirection.Up ? 1 : -1);
            var upperLeft = currentExtent.UpperLeftPoint;
            return new RectangleShape(upperLeft.X, upperLeft.Y + offset, upperLeft.X + currentExtent.Width, upperLeft.Y - currentExtent.Height + offset);
        }

        /// <summary>An extent of the same size centred on <paramref name="worldPoint"/>.</summary>
        public static RectangleShape CenterAt(RectangleShape worldExtent, PointShape worldPoint, float screenWidth, float screenHeight)
        {
            double halfWidth = worldExtent.Width / 2, halfHeight = worldExtent.Height / 2;
            return new RectangleShape(worldPoint.X - halfWidth, worldPoint.Y + halfHeight, worldPoint.X + halfWidth, worldPoint.Y - halfHeight);
        }
    }
}
