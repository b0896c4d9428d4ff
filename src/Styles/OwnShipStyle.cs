/*
 * Marks each point feature with two concentric circles and a heading line of fixed screen length,
 * turned by a course read from a feature column. Unlike the real-size style, sizes here do not
 * follow the map scale: the heading offset is added to the point's screen position before that is
 * mapped back to world coordinates for DrawLine.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ThinkGeo.MapSuite.Core;
using WELNEVEL.SystemEx.Extension.StringExtensions;
using WELNEVEL.SystemEx.Extension.DoubleExtensions;

namespace WELNEVEL.MapSuiteEx.Styles
{
	public class OwnShipStyle : Style
	{
		/// <summary>
		/// Default circle sizes, passed unchanged as width and height to DrawEllipse.
		/// </summary>
		private const int INNER_CIRCLE_SIZE_DEF = 20;
		private const int OUTER_CIRCLE_SIZE_DEF = 40;
		/// <summary>
		/// Default heading line length, in pixels, since it is added to screen coordinates.
		/// </summary>
		private const double HEADING_LINE_LENGTH = 50;
		private const string ANGLE_COLUMN_NAME_DEF = "Course";

		private string _angleColumnName;
		private int _innerCircleSize, _outerCircleSize;
		private double _headingLineLength;

		private GeoPen _circleOutlinePen = new GeoPen(GeoColor.StandardColors.Black, 2);
		private GeoPen _headingLineOutlinePen = new GeoPen(GeoColor.StandardColors.Black, 1);

		public OwnShipStyle() : this(ANGLE_COLUMN_NAME_DEF)
		{
		}

		/// <summary>
		/// The parameterless constructor chains here with "Course"; sizes and heading length always
		/// start at their defaults.
		/// </summary>
		public OwnShipStyle(string angleColumnName)
		{
			AngleColumnName = angleColumnName;
			InnerCircleSize = INNER_CIRCLE_SIZE_DEF;
			OuterCircleSize = OUTER_CIRCLE_SIZE_DEF;
			HeadingLineLength = HEADING_LINE_LENGTH;
		}

		/// <summary>Gets or sets the column name of angle.</summary> 
		public string AngleColumnName
		{
			get { return _angleColumnName; }
			set { _angleColumnName = value; }
		}
		/// <summary>Gets or sets the size of inner circle.</summary>
		/// <value>The size of inner circle.</value> 
		public int InnerCircleSize
		{
			get { return _innerCircleSize; }
			set { _innerCircleSize = value; }
		}
		/// <summary>Gets or sets the size of outer circle.</summary> 
		public int OuterCircleSize
		{
			get { return _outerCircleSize; }
			set { _outerCircleSize = value; }
		}

		/// <summary>Gets or sets the pen used to draw outline of circles.</summary>
		public GeoPen CircleOutlinePen
		{
			get { return _circleOutlinePen; }
			set { _circleOutlinePen = value; }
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

		protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
		{
			foreach (var feature in features)
			{
				var angle = 0.0;
				// The angle stays 0 when the column name is empty or the feature lacks that
				// column.
				if (!string.IsNullOrEmpty(AngleColumnName) && feature.ColumnValues.ContainsKey(AngleColumnName)) angle = feature.ColumnValues[AngleColumnName].ParseDouble(0d);
				var type = feature.GetWellKnownType();
				// Features of any other geometry type draw nothing.
				if (type == WellKnownType.Point || type == WellKnownType.Multipoint)
				{
					var point = new PointShape(feature.GetWellKnownBinary());
					canvas.DrawEllipse(point, InnerCircleSize, InnerCircleSize, CircleOutlinePen, DrawingLevel.LevelOne);
					// Both circles share CircleOutlinePen and are centred on the same point.
					canvas.DrawEllipse(point, OuterCircleSize, OuterCircleSize, CircleOutlinePen, DrawingLevel.LevelOne);

					var pointOnScreen = ExtentHelper.ToScreenCoordinate(canvas.CurrentWorldExtent, point, canvas.Width, canvas.Height);
					// The course runs clockwise from up: at 90 degrees with length 50 the end lies
					// 50 px right of the point; at 0 it lies 50 px above, because screen Y grows
					// downward and Y is subtracted.
					var offsetX = HeadingLineLength * Math.Sin(angle.DegreesToRadians());
					var offsetY = HeadingLineLength * Math.Cos(angle.DegreesToRadians());
					var pt = new ScreenPointF(pointOnScreen.X + (float)offsetX, pointOnScreen.Y - (float)offsetY);
					PointShape worldPoint = ExtentHelper.ToWorldCoordinate(canvas.CurrentWorldExtent, pt, canvas.Width, canvas.Height);
					Vertex result = new Vertex(worldPoint);
					var line = new LineShape(new Vertex[] { new Vertex(point), result });
					canvas.DrawLine(line, HeadingLineOutlinePen, DrawingLevel.LevelOne);
				}
			}
		}

		/// <summary>
		/// The list starts empty, so the result is exactly one entry, AngleColumnName.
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
	}
}
