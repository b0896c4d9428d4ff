/*
 * Stand-in for the shapes of the ThinkGeo MapSuite host library, which no registry serves. Each
 * shape keeps or builds a NetTopologySuite geometry, which does the geometry work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.IO;

namespace ThinkGeo.MapSuite.Core
{
    /// <summary>
    /// The kinds of geometry that a shape or feature holds.
    /// </summary>
    public enum WellKnownType
    {
        Invalid,
        Point,
        Line,
        Polygon,
        Multipoint,
        Multiline,
        Multipolygon,
        GeometryCollection
    }

    /// <summary>
    /// A shape; its geometry work is handed on to NetTopologySuite.
    /// </summary>
    public abstract class BaseShape
    {
        internal static readonly GeometryFactory Factory = new GeometryFactory();

        private Geometry _geometry;

        /// <summary>
        /// Reads well-known text; null, empty or unparsable text throws ArgumentException.
        /// </summary>
        public static BaseShape CreateShapeFromWellKnownData(string wellKnownText)
        {
            if (string.IsNullOrWhiteSpace(wellKnownText)) throw new ArgumentException("No well-known text was given.", "wellKnownText");
            try
            {
                return FromGeometry(new WKTReader(Factory.GeometryServices).Read(wellKnownText));
            }
            catch (Exception exception)
            {
                throw new ArgumentException("The well-known text could not be read.", "wellKnownText", exception);
            }
        }

        internal static BaseShape FromGeometry(Geometry geometry)
        {
            BaseShape shape;
            if (geometry is Point) shape = new PointShape(0, 0);
            else if (geometry is LineString) shape = new LineShape(new Vertex[0]);
            else if (geometry is Polygon) shape = new PolygonShape();
            else shape = new GeometryShape();
            shape.SetGeometry(geometry);
            return shape;
        }

        internal virtual Geometry ToGeometry()
        {
            return _geometry;
        }

        internal virtual void SetGeometry(Geometry geometry)
        {
            _geometry = geometry;
        }

        /// <summary>The shape as well-known text.</summary>
        public string GetWellKnownText()
        {
            return new WKTWriter().Write(ToGeometry());
        }

        /// <summary>The shape as well-known binary.</summary>
        public byte[] GetWellKnownBinary()
        {
            return new WKBWriter().Write(ToGeometry());
        }

        /// <summary>The smallest rectangle that holds the shape.</summary>
        public RectangleShape GetBoundingBox()
        {
            var envelope = ToGeometry().EnvelopeInternal;
            return new RectangleShape(envelope.MinX, envelope.MaxY, envelope.MaxX, envelope.MinY);
        }

        /// <summary>
        /// The area within <paramref name="distance"/> of the shape; the distance is in
        /// <paramref name="distanceUnit"/> and the shape in <paramref name="shapeUnit"/>.
        /// </summary>
        public BaseShape Buffer(double distance, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            double meters = Conversion.ConvertMeasureUnits(distance, distanceUnit, DistanceUnit.Meter);
            double mapDistance = shapeUnit == GeographyUnit.DecimalDegree
                ? meters / DecimalDegreesHelper.MetersPerDegree
                : Conversion.ConvertMeasureUnits(meters, DistanceUnit.Meter, shapeUnit == GeographyUnit.Feet ? DistanceUnit.Feet : DistanceUnit.Meter);
            return FromGeometry(ToGeometry().Buffer(mapDistance));
        }

        /// <summary>Whether the shape lies within <paramref name="targetShape"/>.</summary>
        public bool IsWithin(BaseShape targetShape)
        {
            return ToGeometry().Within(targetShape.ToGeometry());
        }

        /// <summary>A copy that shares nothing with this shape.</summary>
        public BaseShape CloneDeep()
        {
            var clone = (BaseShape)MemberwiseClone();
            clone.SetGeometry(ToGeometry().Copy());
            return clone;
        }

        /// <summary>Moves the shape, in place, by the offsets in map units.</summary>
        public void TranslateByOffset(double xOffsetDistance, double yOffsetDistance)
        {
            SetGeometry(AffineTransformation.TranslationInstance(xOffsetDistance, yOffsetDistance).Transform(ToGeometry()));
        }
    }

    /// <summary>
    /// A point.
    /// </summary>
    public class PointShape : BaseShape
    {
        private double _x;
        private double _y;

        /// <summary>A point at (x, y).</summary>
        public PointShape(double x, double y)
        {
            _x = x;
            _y = y;
        }

        /// <summary>The point in well-known binary; of several points, the first.</summary>
        public PointShape(byte[] wellKnownBinary)
        {
            SetGeometry(new WKBReader().Read(wellKnownBinary));
        }

        /// <summary>Horizontal coordinate.</summary>
        public double X
        {
            get { return _x; }
            set { _x = value; }
        }

        /// <summary>Vertical coordinate.</summary>
        public double Y
        {
            get { return _y; }
            set { _y = value; }
        }

        internal override Geometry ToGeometry()
        {
            return Factory.CreatePoint(new Coordinate(X, Y));
        }

        internal override void SetGeometry(Geometry geometry)
        {
            X = geometry.Coordinate.X;
            Y = geometry.Coordinate.Y;
        }

        /// <summary>
        /// Distance to <paramref name="targetShape"/>: a great circle for decimal degrees, a plane
        /// distance otherwise.
        /// </summary>
        public double GetDistanceTo(PointShape targetShape, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            if (shapeUnit == GeographyUnit.DecimalDegree)
            {
                return DecimalDegreesHelper.GetDistanceFromDecimalDegrees(X, Y, targetShape.X, targetShape.Y, distanceUnit);
            }
            double distance = Math.Sqrt((targetShape.X - X) * (targetShape.X - X) + (targetShape.Y - Y) * (targetShape.Y - Y));
            return Conversion.ConvertMeasureUnits(distance, shapeUnit == GeographyUnit.Feet ? DistanceUnit.Feet : DistanceUnit.Meter, distanceUnit);
        }
    }

    /// <summary>
    /// A rectangle whose sides run along the axes.
    /// </summary>
    public class RectangleShape : BaseShape
    {
        private Envelope _envelope;

        /// <summary>A rectangle from its upper-left and lower-right corners.</summary>
        public RectangleShape(double upperLeftX, double upperLeftY, double lowerRightX, double lowerRightY)
        {
            _envelope = new Envelope(upperLeftX, lowerRightX, lowerRightY, upperLeftY);
        }

        /// <summary>Upper-left corner.</summary>
        public PointShape UpperLeftPoint
        {
            get { return new PointShape(_envelope.MinX, _envelope.MaxY); }
        }

        /// <summary>Upper-right corner.</summary>
        public PointShape UpperRightPoint
        {
            get { return new PointShape(_envelope.MaxX, _envelope.MaxY); }
        }

        /// <summary>Lower-left corner.</summary>
        public PointShape LowerLeftPoint
        {
            get { return new PointShape(_envelope.MinX, _envelope.MinY); }
        }

        /// <summary>Lower-right corner.</summary>
        public PointShape LowerRightPoint
        {
            get { return new PointShape(_envelope.MaxX, _envelope.MinY); }
        }

        /// <summary>Width in map units.</summary>
        public double Width
        {
            get { return _envelope.Width; }
        }

        /// <summary>Height in map units.</summary>
        public double Height
        {
            get { return _envelope.Height; }
        }

        /// <summary>The centre of the rectangle.</summary>
        public PointShape GetCenterPoint()
        {
            return new PointShape(_envelope.Centre.X, _envelope.Centre.Y);
        }

        /// <summary>The part shared with <paramref name="targetShape"/>; null when they are apart.</summary>
        public RectangleShape GetIntersection(RectangleShape targetShape)
        {
            var intersection = _envelope.Intersection(targetShape._envelope);
            return intersection.IsNull ? null : new RectangleShape(intersection.MinX, intersection.MaxY, intersection.MaxX, intersection.MinY);
        }

        internal override Geometry ToGeometry()
        {
            return Factory.ToGeometry(_envelope);
        }

        internal override void SetGeometry(Geometry geometry)
        {
            _envelope = geometry.EnvelopeInternal.Copy();
        }
    }

    /// <summary>
    /// A line through vertices.
    /// </summary>
    public class LineShape : BaseShape
    {
        /// <summary>A line through <paramref name="vertices"/> in order.</summary>
        public LineShape(IEnumerable<Vertex> vertices)
        {
            SetGeometry(Factory.CreateLineString(vertices.Select(v => new Coordinate(v.X, v.Y)).ToArray()));
        }

        internal Coordinate[] Coordinates
        {
            get { return ToGeometry().Coordinates; }
        }
    }

    /// <summary>
    /// A polygon, read from well-known data.
    /// </summary>
    public class PolygonShape : BaseShape
    {
    }

    /// <summary>
    /// Any other kind of geometry, read from well-known data.
    /// </summary>
    internal sealed class GeometryShape : BaseShape
    {
    }

    /// <summary>
    /// A pair of coordinates.
    /// </summary>
    public struct Vertex
    {
        private double _x;
        private double _y;

        /// <summary>The vertex at (x, y).</summary>
        public Vertex(double x, double y)
        {
            _x = x;
            _y = y;
        }

        /// <summary>The vertex at the point's coordinates.</summary>
        public Vertex(PointShape point)
            : this(point.X, point.Y)
        {
        }

        /// <summary>Horizontal coordinate.</summary>
        public double X
        {
            get { return _x; }
        }

        /// <summary>Vertical coordinate.</summary>
        public double Y
        {
            get { return _y; }
        }
    }

    /// <summary>
    /// A shape with an id and named column values.
    /// </summary>
    public class Feature
    {
        private readonly BaseShape _shape;
        private readonly string _id;
        private readonly Dictionary<string, string> _columnValues = new Dictionary<string, string>();

        /// <summary>A feature of the shape in <paramref name="wellKnownText"/>, with a new id.</summary>
        public Feature(string wellKnownText)
            : this(wellKnownText, Guid.NewGuid().ToString())
        {
        }

        /// <summary>A feature of the shape in <paramref name="wellKnownText"/>.</summary>
        public Feature(string wellKnownText, string id)
            : this(BaseShape.CreateShapeFromWellKnownData(wellKnownText), id)
        {
        }

        internal Feature(BaseShape shape, string id)
        {
            _shape = shape;
            _id = id;
        }

        /// <summary>The feature's id.</summary>
        public string Id
        {
            get { return _id; }
        }

        /// <summary>Column values by column name.</summary>
        public Dictionary<string, string> ColumnValues
        {
            get { return _columnValues; }
        }

        /// <summary>A copy of the feature's shape.</summary>
        public BaseShape GetShape()
        {
            return _shape.CloneDeep();
        }

        /// <summary>The kind of the feature's shape.</summary>
        public WellKnownType GetWellKnownType()
        {
            switch (_shape.ToGeometry().OgcGeometryType)
            {
                case OgcGeometryType.Point: return WellKnownType.Point;
                case OgcGeometryType.LineString: return WellKnownType.Line;
                case OgcGeometryType.Polygon: return WellKnownType.Polygon;
                case OgcGeometryType.MultiPoint: return WellKnownType.Multipoint;
                case OgcGeometryType.MultiLineString: return WellKnownType.Multiline;
                case OgcGeometryType.MultiPolygon: return WellKnownType.Multipolygon;
                case OgcGeometryType.GeometryCollection: return WellKnownType.GeometryCollection;
                default: return WellKnownType.Invalid;
            }
        }

        /// <summary>The feature's shape as well-known binary.</summary>
        public byte[] GetWellKnownBinary()
        {
            return _shape.GetWellKnownBinary();
        }

        internal BaseShape Shape
        {
            get { return _shape; }
        }
    }
}
