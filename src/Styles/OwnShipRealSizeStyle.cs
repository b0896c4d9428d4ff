/*
 * Draws each point feature as a ship image at true size, scaled to the map's current scale and
 * rotated by a course read from a feature column, with a heading line from the point. DrawCore
 * first turns the ship's world width and height into meters and measures the ground width and
 * height of the visible extent in meters. Their ratio gives one pixel size shared by every feature
 * in the call. For each feature it then reads the course, draws the rotated image, and finds the
 * heading line's end on screen before mapping it back to world coordinates. Nothing is drawn while
 * Image is null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ThinkGeo.MapSuite.Core;
using WELNEVEL.SystemEx.Extension.StringExtensions;
using WELNEVEL.SystemEx.Extension.DoubleExtensions;

namespace WELNEVEL.MapSuiteEx.Styles
{
	public class OwnShipRealSizeStyle : Style
	{
		/// <summary>
		/// Default heading line length, in map units here, since DrawCore moves the point by it in
		/// world coordinates before measuring it on screen.
		/// </summary>
		private const double HEADING_LINE_LENGTH = 50;
		private const string ANGLE_COLUMN_NAME_DEF = "Course";


		#region Private Fields

		private string _angleColumnName;
		private GeographyUnit _mapUnit;
		private double _worldWidth;
		private double _worldHeight;
		private DistanceUnit _imageUnit;
		private GeoImage _image;
		/// <summary>
		/// Degrees added to the rotation of each drawn image, before the course is subtracted.
		/// </summary>
		private float _offsetAngle;
		private double _headingLineLength;

		private GeoPen _headingLineOutlinePen = new GeoPen(GeoColor.StandardColors.Black, 1);

		#endregion Private Fields

		#region Constructors

		/// <summary>
		/// Sets only the heading length (50) and the angle column ("Course"); the other
		/// constructors chain here and then override what they are given.
		/// </summary>
		public OwnShipRealSizeStyle()
		{
			HeadingLineLength = HEADING_LINE_LENGTH;
			AngleColumnName = ANGLE_COLUMN_NAME_DEF;
		}

		public OwnShipRealSizeStyle(string imagePath, GeographyUnit mapUnit, double worldWidth, double worldHeight, DistanceUnit imageUnit, float offsetAngle, string angleColumnName)
			: this(new GeoImage(imagePath), mapUnit, worldWidth, worldHeight, imageUnit, offsetAngle, angleColumnName)
		{
		}

		public OwnShipRealSizeStyle(GeoImage image, GeographyUnit mapUnit, double worldWidth, double worldHeight, DistanceUnit imageUnit, float offsetAngle, string angleColumnName)
			: this()
		{
			Image = image;
			MapUnit = mapUnit;
			WorldWidth = worldWidth;
			WorldHeight = worldHeight;
			ImageUnit = imageUnit;
			OffsetAngle = offsetAngle;
			AngleColumnName = angleColumnName;
		}

		#endregion Constructors

		#region Public Properties

		public string AngleColumnName
		{
			get { return _angleColumnName; }
			set { _angleColumnName = value; }
		}

		public GeographyUnit MapUnit
		{
			get { return _mapUnit; }
			set { _mapUnit = value; }
		}

		public double WorldWidth
		{
			get { return _worldWidth; }
			set { _worldWidth = value; }
		}

		public double WorldHeight
		{
			get { return _worldHeight; }
			set { _worldHeight = value; }
		}

		public DistanceUnit ImageUnit
		{
			get { return _imageUnit; }
			set { _imageUnit = value; }
		}

		public GeoImage Image
		{
			get { return _image; }
			set { _image = value; }
		}

		public float OffsetAngle
		{
			get { return _offsetAngle; }
			set { _offsetAngle = value; }
		}

		/// <summary>Gets or sets the pen used to draw heading lines.</summary>
		public GeoPen HeadingLineOutlinePen
		{
			get { return _headingLineOutlinePen; }
			set { _headingLineOutlinePen = value; }
		}
		/// <summary>Gets or sets the length of heading lines.</summary>
		public double HeadingLineLength
		{
			get { return _headingLineLength; }
			set { _headingLineLength = value; }
		}
		#endregion Public Properties

		#region Protected Methods

		protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
		{
			if (Image != null)
			{
				double width, height;
				double imageWidth = Conversion.ConvertMeasureUnits(WorldWidth, ImageUnit, DistanceUnit.Meter);
				double imageHeight = Conversion.ConvertMeasureUnits(WorldHeight, ImageUnit, DistanceUnit.Meter);
				// In decimal degrees the extent's sides are in degrees, so the ground distance in
				// meters is measured along the top edge and down the left edge instead.
				if (MapUnit == GeographyUnit.DecimalDegree)
				{
					try
					{
						width = DecimalDegreesHelper.GetDistanceFromDecimalDegrees(canvas.CurrentWorldExtent.UpperLeftPoint.X, canvas.CurrentWorldExtent.UpperLeftPoint.Y, canvas.CurrentWorldExtent.UpperRightPoint.X, canvas.CurrentWorldExtent.UpperRightPoint.Y, DistanceUnit.Meter);
						height = DecimalDegreesHelper.GetDistanceFromDecimalDegrees(canvas.CurrentWorldExtent.UpperLeftPoint.X, canvas.CurrentWorldExtent.UpperLeftPoint.Y, canvas.CurrentWorldExtent.LowerLeftPoint.X, canvas.CurrentWorldExtent.LowerLeftPoint.Y, DistanceUnit.Meter);
					}
					catch
					{
						// The whole world: the equator, as twice the half from -180 to 0, since -180
						// and 180 meet.
						width = 2 * DecimalDegreesHelper.GetDistanceFromDecimalDegrees(-180, 0, 0, 0, DistanceUnit.Meter);
						// Pole to pole along the 180th meridian gives the full north-south height.
						height = DecimalDegreesHelper.GetDistanceFromDecimalDegrees(180, 90, 180, -90, DistanceUnit.Meter);
					}
				}
				else
				{
					// Any unit other than Feet is taken as meters.
					DistanceUnit mapDistanceUnit = DistanceUnit.Meter;
					if (MapUnit == GeographyUnit.Feet) mapDistanceUnit = DistanceUnit.Feet;
					width = Conversion.ConvertMeasureUnits(canvas.CurrentWorldExtent.Width, mapDistanceUnit, DistanceUnit.Meter);
					height = Conversion.ConvertMeasureUnits(canvas.CurrentWorldExtent.Height, mapDistanceUnit, DistanceUnit.Meter);
				}

				// Image meters over extent meters, times canvas pixels: a 100 m ship in a 10,000 m
				// wide extent on a 1000 px canvas is 100 * 1000 / 10000 = 10 px wide.
				float pixelWidth = (float)(imageWidth * canvas.Width / width);
				float pixelHeight = (float)(imageHeight * canvas.Height / height);

				foreach (var feature in features)
				{
					var angle = 0.0;
					// The angle stays 0 when the column name is empty or the feature lacks that
					// column.
					if (!string.IsNullOrEmpty(AngleColumnName) && feature.ColumnValues.ContainsKey(AngleColumnName)) angle = feature.ColumnValues[AngleColumnName].ParseDouble(0d);
					var type = feature.GetWellKnownType();
					// Features of any other geometry type are skipped.
					if (type == WellKnownType.Point || type == WellKnownType.Multipoint)
					{
						var point = new PointShape(feature.GetWellKnownBinary());
						// With OffsetAngle 0 and a course of 90 the rotation is 0 + 360 - 90 =
						// 270; the added 360 keeps it non-negative for courses from 0 to 360 when
						// OffsetAngle is not negative.
						canvas.DrawWorldImage(Image, point.X, point.Y, pixelWidth, pixelHeight, DrawingLevel.LevelOne, 0, 0, OffsetAngle + 360 - (float)angle);

						// Finds how many pixels HeadingLineLength map units span, by moving a copy
						// of the point that far along X and comparing the two screen X values.
						var headingPoint = (PointShape)point.CloneDeep();
						headingPoint.TranslateByOffset(HeadingLineLength, 0);
						var headingOnScreen = ExtentHelper.ToScreenCoordinate(canvas.CurrentWorldExtent, headingPoint, canvas.Width, canvas.Height);

						var pointOnScreen = ExtentHelper.ToScreenCoordinate(canvas.CurrentWorldExtent, point, canvas.Width, canvas.Height);
						var lineLength = Math.Abs(pointOnScreen.X - headingOnScreen.X);
						// The course runs clockwise from up: 0 gives (0, lineLength), 90 gives
						// (lineLength, 0); screen Y grows downward, hence the minus on Y below.
						var offsetX = lineLength * Math.Sin(angle.DegreesToRadians());
						var offsetY = lineLength * Math.Cos(angle.DegreesToRadians());
						var pt = new ScreenPointF(pointOnScreen.X + (float)offsetX, pointOnScreen.Y - (float)offsetY);
						PointShape worldPoint = ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, pt, canvas.Width, canvas.Height);
						Vertex result = new Vertex(worldPoint);
						var line = new LineShape(new Vertex[] { new Vertex(point), result });
						canvas.DrawLine(line, HeadingLineOutlinePen, DrawingLevel.LevelOne);
					}
				}
			}
		}

		/// <summary>
		/// The list starts empty, so the result is exactly one entry, AngleColumnName, the only
		/// column this style reads.
		/// </summary>
		protected override Collection<string> GetRequiredColumnNamesCore()
		{
			Collection<string> names = new Collection<string>();
			if (!names.Contains(AngleColumnName))
			{
				names.Add(AngleColumnName);
			}
			return names;
		}
		#endregion Protected Methods
	}
}
