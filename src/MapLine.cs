/*
 * Draws a WPF shape as a straight segment between (X1,Y1) and (X2,Y2). When its direct parent is a
 * MapCanvas with map arguments, the ends are treated as map coordinates. They are reprojected from
 * SRS into the canvas's CurrentSRS when SRS is nonzero, then converted to screen points. Otherwise
 * the raw values are drawn as local pixel coordinates. One LineGeometry is rebuilt on every
 * DefiningGeometry read, and all five properties affect measure and render, so a change redraws
 * the line.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;

using ThinkGeo.MapSuite.Core;
using WELNEVEL.MapSuiteEx.ProjectionExtensions;

namespace WELNEVEL.MapSuiteEx
{
    public class MapLine : System.Windows.Shapes.Shape
    {
        /// <summary>
        /// A single instance is mutated on each DefiningGeometry read, so a previously returned
        /// geometry changes with it.
        /// </summary>
        LineGeometry linegeo = new LineGeometry();
        
        public MapLine() { }

        public MapLine(double x1, double y1, double x2, double y2)
        {
            // BeginInit and EndInit group the four coordinate assignments into one initialization.
            this.BeginInit();
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
            this.EndInit();
        }
		#region Projection
		/// <summary>
		/// Zero means the coordinates are already in the canvas's current system, and no
		/// reprojection happens.
		/// </summary>
		public static readonly DependencyProperty SRSProperty =
			DependencyProperty.Register("SRS",
									typeof(int),
									typeof(MapLine),
									new FrameworkPropertyMetadata(0,
										FrameworkPropertyMetadataOptions.AffectsMeasure |
										FrameworkPropertyMetadataOptions.AffectsRender |
										FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public int SRS
		{
			get { return (int)GetValue(SRSProperty); }
			set { SetValue(SRSProperty, value); }
		}
		#endregion

		public static readonly DependencyProperty X1Property = DependencyProperty.Register("X1",
                                typeof(double),
                                typeof(MapLine),
                                new FrameworkPropertyMetadata(0.0,
                                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                                    FrameworkPropertyMetadataOptions.AffectsRender |
                                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        
        /// <summary>
        /// 线条第一个x坐标
        /// </summary>
        public double X1
        {
            get { return (double)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }

        public static readonly DependencyProperty Y1Property = DependencyProperty.Register("Y1",
                                typeof(double),
                                typeof(MapLine),
                                new FrameworkPropertyMetadata(0.0,
                                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                                    FrameworkPropertyMetadataOptions.AffectsRender |
                                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// 线条第一个y坐标
        /// </summary>
        public double Y1
        {
            get { return (double)GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }

        public static readonly DependencyProperty X2Property = DependencyProperty.Register("X2",
                                typeof(double),
                                typeof(MapLine),
                                new FrameworkPropertyMetadata(
                                    0.0,
                                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                                    FrameworkPropertyMetadataOptions.AffectsRender |
                                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// 线条第二个x坐标
        /// </summary>
        public double X2
        {
            get { return (double)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }

        public static readonly DependencyProperty Y2Property = DependencyProperty.Register("Y2",
                                typeof(double),
                                typeof(MapLine),
                                new FrameworkPropertyMetadata(0.0,
                                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                                    FrameworkPropertyMetadataOptions.AffectsRender |
                                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// 线条第二个y坐标
        /// </summary>
        public double Y2
        {
            get { return (double)GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }
		protected override Geometry DefiningGeometry
		{
			get
			{
				// Fallback when the line is not directly in a MapCanvas or the overlay has no map
				// arguments yet: the coordinates are used as plain pixels.
				if (Parent as MapCanvas == null || (Parent as MapCanvas).MapArguments == null)
				{
					linegeo.StartPoint = new Point(X1, Y1);
					linegeo.EndPoint = new Point(X2, Y2);
				}
				else
				{
					PointShape startPointShape = new PointShape(X1, Y1);
					PointShape endPointShape = new PointShape(X2, Y2);
					var canvas = Parent as MapCanvas;
                    // With a nonzero SRS both ends are projected from SRS into canvas.CurrentSRS
                    // before screen conversion.
                    if (SRS != 0)
                    {
                        startPointShape = startPointShape.Project(SRS, canvas.CurrentSRS);
                        endPointShape = endPointShape.Project(SRS, canvas.CurrentSRS);
                    }
					// Screen conversion uses the current map extent; MapCanvas.MeasureOverride
					// invalidates Shape children each pass, so the line follows pans and zooms.
					startPointShape = canvas.MapArguments.ToScreenCoordinate(startPointShape);

					endPointShape = canvas.MapArguments.ToScreenCoordinate(endPointShape);
					linegeo.StartPoint = new Point(startPointShape.X, startPointShape.Y);
					linegeo.EndPoint = new Point(endPointShape.X, endPointShape.Y);
				}
				return linegeo;
			}
		}
    }
}
