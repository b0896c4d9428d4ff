/*
 * Lays out child elements by map coordinates rather than pixels. Each child may carry a Position
 * (TPointShape) and a PositionOrigin attached property. On every arrange, and when either property
 * changes, the position is projected into CurrentSRS and converted to screen through the owning
 * overlay's MapArguments. It is then written to Canvas.Left and Canvas.Top, shifted by the origin
 * fraction of the child's desired size. Without an Overlay, or with null MapArguments, nothing is
 * placed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.WpfDesktopEdition;
using WELNEVEL.MapSuiteEx.ProjectionExtensions;

namespace WELNEVEL.MapSuiteEx
{
    public class MapCanvas :
        Canvas
    {
        public MapCanvas()
        {
        }

        /// <summary>
        /// Source of MapArguments; it stays null until assigned, as GraphicsOverlay's constructor
        /// does.
        /// </summary>
        public ThinkGeo.MapSuite.WpfDesktopEdition.Overlay Overlay { get; set; }

        public ThinkGeo.MapSuite.WpfDesktopEdition.MapArguments MapArguments
        {
            get
            {
                if (Overlay == null) return null;
                return Overlay.MapArguments;
            }
        }

        #region Projection

        /// <summary>
        /// Flagged to affect measure, so changing the SRS re-runs layout and ArrangeOverride
        /// re-places all children in the new system.
        /// </summary>
        public static readonly DependencyProperty CurrentSRSProperty =
			 DependencyProperty.Register("CurrentSRS",
									 typeof(int),
									 typeof(MapCanvas),
									 new FrameworkPropertyMetadata(0,
										 FrameworkPropertyMetadataOptions.AffectsMeasure |
										 FrameworkPropertyMetadataOptions.AffectsRender |
										 FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        	public int CurrentSRS
		{
			get { return (int)GetValue(CurrentSRSProperty); }
			set { SetValue(CurrentSRSProperty, value); }
        }
        #endregion

        #region Position

        public static readonly DependencyProperty PositionProperty =
             DependencyProperty.RegisterAttached("Position",
                 typeof(TPointShape),
                 typeof(MapCanvas),
                 new PropertyMetadata(null, OnPositionChanged, OnPositionCoerse));

		public static TPointShape GetPosition(DependencyObject dependencyObject)
		{
			return (TPointShape)dependencyObject.GetValue(PositionProperty);
		}

		public static void SetPosition(DependencyObject dependencyObject, TPointShape location)
		{
			dependencyObject.SetValue(PositionProperty, location);
		}

		public static void OnPositionChanged(
			DependencyObject dependencyObject, DependencyPropertyChangedEventArgs ea)
		{
			// Only a direct FrameworkElement.Parent that is a MapCanvas counts; otherwise mapArgs
			// is null and a non-null position is not applied.
			var canvas = GetParentMapCanvas(dependencyObject);
			var mapArgs = canvas == null ? null : canvas.MapArguments;
			var currentSrs = canvas == null ? 0 : canvas.CurrentSRS;
			var uiElement = dependencyObject as UIElement;
			var positionOrigin = GetPositionOrigin(dependencyObject);

			UpdateElementCoordinates(uiElement, ea.NewValue as TPointShape, positionOrigin, mapArgs, currentSrs);
		}

		public static object OnPositionCoerse(DependencyObject dependencyObject, object value)
		{
			return value;
		}
        #endregion

        #region PositionOriginProperty

        public static readonly DependencyProperty PositionOriginProperty =
             DependencyProperty.RegisterAttached("PositionOrigin",
                 typeof(PositionOrigin),
                 typeof(MapCanvas),
                 new PropertyMetadata(OnPositionOriginChanged));

		public static PositionOrigin GetPositionOrigin(DependencyObject dependencyObject)
		{
			return (PositionOrigin)dependencyObject.GetValue(PositionOriginProperty);
		}

		public static void SetPositionOrigin(DependencyObject dependencyObject, PositionOrigin positionOrigin)
		{
			dependencyObject.SetValue(PositionOriginProperty, positionOrigin);
		}

		public static void OnPositionOriginChanged(
			DependencyObject dependencyObject, DependencyPropertyChangedEventArgs ea)
		{
			var mapCanvas = GetParentMapCanvas(dependencyObject);
			var mapArgs = mapCanvas == null ? null : mapCanvas.MapArguments;
			var currentSrs = mapCanvas == null ? 0 : mapCanvas.CurrentSRS;
			var uiElement = dependencyObject as UIElement;
			var position = GetPosition(dependencyObject);

			UpdateElementCoordinates(uiElement, position, ea.NewValue as PositionOrigin, mapArgs, currentSrs);
        }


        #endregion

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement element in Children)
            {
                // Shape children such as MapLine build their geometry from MapArguments, so they
                // are re-measured whenever the canvas is.
                if (element is Shape)
                    element.InvalidateMeasure();
            }
            return base.MeasureOverride(availableSize);
        }

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			// Children are positioned before the base arrange so that Canvas uses the freshly set
			// Left and Top values.
			UpdateCoordinates();
			return base.ArrangeOverride(arrangeSize);
		}

		void UpdateCoordinates()
		{
			// With no overlay or map arguments yet, children keep whatever Left and Top they
			// already have.
			if (Overlay == null || Overlay.MapArguments == null) return;
			foreach (UIElement child in Children)
			{
				UpdateElementCoordinates(child);
			}
		}

		void UpdateElementCoordinates(UIElement child)
		{
			var position = GetPosition(child);
			var positionOrigin = GetPositionOrigin(child);

			UpdateElementCoordinates(child, position, positionOrigin, MapArguments, CurrentSRS);
		}

		public static void UpdateElementCoordinates(
			UIElement child, 
			TPointShape position, 
			PositionOrigin positionOrigin,
			MapArguments mapArguments,
			int currentSRS)
		{
			if (position != null)
			{
				// Example: screen point (200,100), child desired size 20x30, origin BottomCenter
				// (0.5,1) gives Left 190 and Top 70.
				if (positionOrigin == null) positionOrigin = new PositionOrigin();

				// Checked after the origin default, so a missing map state leaves the element
				// where it is.
				if (mapArguments == null) return;

				var pointShape = mapArguments.ToScreenCoordinate(position.Project(currentSRS));
				child.SetValue(Canvas.LeftProperty, pointShape.X - (child.DesiredSize.Width * positionOrigin.X));
				child.SetValue(Canvas.TopProperty, pointShape.Y - (child.DesiredSize.Height * positionOrigin.Y));
			}
			else
			{
				// A cleared position does not move the element; it only requests a new arrange.
				child.InvalidateArrange();
			}
		}

        static MapCanvas GetParentMapCanvas(DependencyObject dependencyObject)
        {
            FrameworkElement element = dependencyObject as FrameworkElement;
            if (element == null) return null;
            // An element nested inside another panel within the MapCanvas gets null here.
            return element.Parent as MapCanvas;
        }
    }
}
