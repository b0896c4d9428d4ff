/*
 * Draws one image at each point feature, sized to a fixed real-world width and height rather than
 * a fixed pixel size, so the image grows and shrinks with zoom. DrawCore converts both the image
 * size and the visible map extent to meters, then scales by the canvas size to get pixels. Each
 * image is rotated by RotateAngle less an optional per-feature angle read from AngleColumnName,
 * which GetRequiredColumnNamesCore asks the layer to supply.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using ThinkGeo.MapSuite.Core;
using WELNEVEL.SystemEx.Extension.StringExtensions;

namespace WELNEVEL.MapSuiteEx.Styles
{
    public class ImageRealSizeStyle : Style
    {
        /// <summary>
        /// Nothing is drawn while this is null, which is the state the parameterless constructor
        /// leaves.
        /// </summary>
        GeoImage image = null;
        private GeographyUnit mapUnit;
        private DistanceUnit imageUnit;
        /// <summary>
        /// The image's world size in imageUnit, converted to meters at draw time.
        /// </summary>
        private double imageWorldWidth;
        private double imageWorldHeight;
        private float rotateAngle;
        private string angleColumnName;

        public ImageRealSizeStyle()
            : this(null, GeographyUnit.DecimalDegree, 500, 500, DistanceUnit.Meter, 0, string.Empty)
        {
        }

        /// <summary>
        /// Leaves angleColumnName unset, so features are drawn without a per-feature angle unless
        /// AngleColumnName is set later.
        /// </summary>
        public ImageRealSizeStyle(GeoImage geoImage, GeographyUnit MapUnit, double ImageWorldWidth, double ImageWorldHeight, DistanceUnit ImageUnit, float RotateAngle)
        {
            image = geoImage;
            mapUnit = MapUnit;
            imageWorldWidth = ImageWorldWidth;
            imageWorldHeight = ImageWorldHeight;
            imageUnit = ImageUnit;
            rotateAngle = RotateAngle;
        }

        public ImageRealSizeStyle(GeoImage geoImage, GeographyUnit MapUnit, double ImageWorldWidth, double ImageWorldHeight, DistanceUnit ImageUnit, float RotateAngle, string angleColumnName)
        {
            image = geoImage;
            mapUnit = MapUnit;
            imageWorldWidth = ImageWorldWidth;
            imageWorldHeight = ImageWorldHeight;
            imageUnit = ImageUnit;
            rotateAngle = RotateAngle;
            this.angleColumnName = angleColumnName;
        }

        public string AngleColumnName
        {
            get { return angleColumnName; }
            set
            {
                angleColumnName = value;
            }
        }

        public GeographyUnit MapUnit
        {
            get { return mapUnit; }
            set
            {
                mapUnit = value;
            }
        }

        public double ImageWorldWidth
        {
            get { return imageWorldWidth; }
            set
            {
                imageWorldWidth = value;
            }
        }

        public double ImageWorldHeight
        {
            get { return imageWorldHeight; }
            set
            {
                imageWorldHeight = value;
            }
        }

        public DistanceUnit ImageUnit
        {
            get { return imageUnit; }
            set
            {
                imageUnit = value;
            }
        }

        public GeoImage Image
        {
            get { return image; }
            set
            {
                image = value;
            }
        }

        public float RotateAngle
        {
            get { return rotateAngle; }
            set
            {
                rotateAngle = value;
            }
        }

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            if (image != null)
            {
                double mapW, mapH;

                double imageW = Conversion.ConvertMeasureUnits(imageWorldWidth, imageUnit, DistanceUnit.Meter);
                double imageH = Conversion.ConvertMeasureUnits(imageWorldHeight, imageUnit, DistanceUnit.Meter);

                // On degree maps the extent's top and left edges are measured as ground distances
                // in meters; for other units the extent's width and height are converted instead.
                if (mapUnit == GeographyUnit.DecimalDegree)
                {
                    try
                    {
                        mapW = DecimalDegreesHelper.GetDistanceFromDecimalDegrees(canvas.CurrentWorldExtent.UpperLeftPoint.X, canvas.CurrentWorldExtent.UpperLeftPoint.Y, canvas.CurrentWorldExtent.UpperRightPoint.X, canvas.CurrentWorldExtent.UpperRightPoint.Y, DistanceUnit.Meter);
                        mapH = DecimalDegreesHelper.GetDistanceFromDecimalDegrees(canvas.CurrentWorldExtent.UpperLeftPoint.X, canvas.CurrentWorldExtent.UpperLeftPoint.Y, canvas.CurrentWorldExtent.LowerLeftPoint.X, canvas.CurrentWorldExtent.LowerLeftPoint.Y, DistanceUnit.Meter);
                    }
                    catch
                    {
                        // The whole world: the equator, as twice the half from -180 to 0, since -180
                        // and 180 meet.
                        mapW = 2 * DecimalDegreesHelper.GetDistanceFromDecimalDegrees(-180, 0, 0, 0, DistanceUnit.Meter);
                        // The height falls back to the pole-to-pole length along one meridian.
                        mapH = DecimalDegreesHelper.GetDistanceFromDecimalDegrees(180, 90, 180, -90, DistanceUnit.Meter);
                    }
                }
                else
                {
                    DistanceUnit mapDistanceUnit = DistanceUnit.Meter;

                    // Only Feet is mapped; every other non-degree unit is taken as meters.
                    if (mapUnit == GeographyUnit.Feet)
                        mapDistanceUnit = DistanceUnit.Feet;
                    mapW = Conversion.ConvertMeasureUnits(canvas.CurrentWorldExtent.Width, mapDistanceUnit, DistanceUnit.Meter);
                    mapH = Conversion.ConvertMeasureUnits(canvas.CurrentWorldExtent.Height, mapDistanceUnit, DistanceUnit.Meter);
                }

                // Image meters times pixels per map meter: a 500 m image on a 10,000 m wide extent
                // drawn 800 px wide gives 500 * 800 / 10000 = 40 px. The size is computed once and
                // shared by all features.
                float width = (float)(imageW * canvas.Width / mapW);
                float height = (float)(imageH * canvas.Height / mapH);

                foreach (Feature feature in features)
                {
                    double angle = 0;
                    // A feature that lacks the column, or a style with no column name, uses angle
                    // 0.
                    if (!string.IsNullOrEmpty(AngleColumnName) && feature.ColumnValues.ContainsKey(AngleColumnName))
                         angle = feature.ColumnValues[AngleColumnName].ParseDouble(0);

                    var type = feature.GetWellKnownType();
                    // Features of any other geometry type are skipped.
                    if (type == WellKnownType.Point || type == WellKnownType.Multipoint)
                    {
                        PointShape point = new PointShape(feature.GetWellKnownBinary());
                        // The column's angle is subtracted: RotateAngle 10 with a column value of
                        // 90 gives 10 + 360 - 90 = 280 degrees.
                        canvas.DrawWorldImage(image, point.X, point.Y, width, height, DrawingLevel.LevelOne, 0, 0, rotateAngle + 360 - (float)angle);
                    }
                }
            }
        }

        /// <summary>
        /// The collection is new, so the Contains test always passes and the result holds just the
        /// angle column name, which the layer then loads for DrawCore.
        /// </summary>
        protected override Collection<string> GetRequiredColumnNamesCore()
        {
            Collection<string> collection = new Collection<string>();
            if (!collection.Contains(angleColumnName))
            {
                collection.Add(angleColumnName);
            }
            return collection;
        }
    }
}
