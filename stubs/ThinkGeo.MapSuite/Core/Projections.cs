/*
 * Stand-in for the projections of the ThinkGeo MapSuite host library, which no registry serves.
 * Proj4Projection hands the work on to ProjNET for the ids it knows.
 */
using System;
using NetTopologySuite.Geometries;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace ThinkGeo.MapSuite.Core
{
    /// <summary>
    /// Converts coordinates between an internal and an external system.
    /// </summary>
    public abstract class Projection
    {
        private bool _isOpen;

        /// <summary>Whether Open was called and Close was not.</summary>
        public bool IsOpen
        {
            get { return _isOpen; }
        }

        /// <summary>Makes the projection ready to convert.</summary>
        public void Open()
        {
            OpenCore();
            _isOpen = true;
        }

        /// <summary>Releases what Open made.</summary>
        public void Close()
        {
            _isOpen = false;
        }

        /// <summary>Makes the projection ready to convert.</summary>
        protected virtual void OpenCore()
        {
        }

        /// <summary>Converts one internal coordinate to the external system.</summary>
        protected abstract Vertex ConvertToExternalProjectionCore(double x, double y);

        /// <summary>Converts one external coordinate to the internal system.</summary>
        protected abstract Vertex ConvertToInternalProjectionCore(double x, double y);

        /// <summary>The internal coordinate (x, y) in the external system.</summary>
        public Vertex ConvertToExternalProjection(double x, double y)
        {
            return ConvertToExternalProjectionCore(x, y);
        }

        /// <summary>A converted copy of the shape, of the same kind.</summary>
        public BaseShape ConvertToExternalProjection(BaseShape shape)
        {
            return Convert(shape, ConvertToExternalProjectionCore);
        }

        /// <summary>The box round the rectangle's corners converted to the internal system.</summary>
        public RectangleShape ConvertToInternalProjection(RectangleShape rectangle)
        {
            return (RectangleShape)Convert(rectangle, ConvertToInternalProjectionCore);
        }

        private static BaseShape Convert(BaseShape shape, Func<double, double, Vertex> convert)
        {
            var geometry = shape.ToGeometry().Copy();
            geometry.Apply(new CoordinateConverter(convert));
            var converted = shape.CloneDeep();
            converted.SetGeometry(geometry);
            return converted;
        }

        private sealed class CoordinateConverter : ICoordinateSequenceFilter
        {
            private readonly Func<double, double, Vertex> _convert;

            public CoordinateConverter(Func<double, double, Vertex> convert)
            {
                _convert = convert;
            }

            public bool Done
            {
                get { return false; }
            }

            public bool GeometryChanged
            {
                get { return true; }
            }

            public void Filter(CoordinateSequence sequence, int index)
            {
                var vertex = _convert(sequence.GetX(index), sequence.GetY(index));
                sequence.SetX(index, vertex.X);
                sequence.SetY(index, vertex.Y);
            }
        }
    }

    /// <summary>
    /// Turns coordinates round (0, 0): internal to external counter-clockwise by Angle, external
    /// to internal back.
    /// </summary>
    public class RotationProjection : Projection
    {
        private double _angle;

        /// <summary>The turn in degrees, counter-clockwise.</summary>
        public double Angle
        {
            get { return _angle; }
            set { _angle = value; }
        }

        protected override Vertex ConvertToExternalProjectionCore(double x, double y)
        {
            return Rotate(x, y, Angle);
        }

        protected override Vertex ConvertToInternalProjectionCore(double x, double y)
        {
            return Rotate(x, y, -Angle);
        }

        private static Vertex Rotate(double x, double y, double degrees)
        {
            double radians = degrees * Math.PI / 180.0;
            double cos = Math.Cos(radians), sin = Math.Sin(radians);
            return new Vertex(x * cos - y * sin, x * sin + y * cos);
        }
    }

    /// <summary>
    /// Projects between EPSG ids through ProjNET: 4326, 3857 (and 900913), and WGS 84 UTM
    /// 326zz/327zz.
    /// </summary>
    public class Proj4Projection : Projection
    {
        private readonly CoordinateSystem _internalSystem;
        private readonly CoordinateSystem _externalSystem;
        private MathTransform _toExternal;
        private MathTransform _toInternal;

        /// <summary>A projection from <paramref name="internalEpsg"/> to <paramref name="externalEpsg"/>.</summary>
        public Proj4Projection(int internalEpsg, int externalEpsg)
        {
            _internalSystem = GetCoordinateSystem(internalEpsg);
            _externalSystem = GetCoordinateSystem(externalEpsg);
        }

        private static CoordinateSystem GetCoordinateSystem(int epsg)
        {
            if (epsg == 4326) return GeographicCoordinateSystem.WGS84;
            if (epsg == 3857 || epsg == 900913) return ProjectedCoordinateSystem.WebMercator;
            int zone = epsg % 100;
            if (zone >= 1 && zone <= 60 && (epsg / 100 == 326 || epsg / 100 == 327))
            {
                return ProjectedCoordinateSystem.WGS84_UTM(zone, epsg / 100 == 326);
            }
            throw new NotSupportedException("EPSG " + epsg + " is not supported.");
        }

        protected override void OpenCore()
        {
            var factory = new CoordinateTransformationFactory();
            _toExternal = factory.CreateFromCoordinateSystems(_internalSystem, _externalSystem).MathTransform;
            _toInternal = factory.CreateFromCoordinateSystems(_externalSystem, _internalSystem).MathTransform;
        }

        protected override Vertex ConvertToExternalProjectionCore(double x, double y)
        {
            var result = _toExternal.Transform(x, y);
            return new Vertex(result.x, result.y);
        }

        protected override Vertex ConvertToInternalProjectionCore(double x, double y)
        {
            var result = _toInternal.Transform(x, y);
            return new Vertex(result.x, result.y);
        }
    }
}
