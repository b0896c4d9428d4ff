/*
 * Makes a Grid that the user can drag across a MapCanvas while IsDraggingEnabled is true, with its
 * map location kept in the MapCanvas Position attached property. A left press captures the mouse
 * and sets _down. Each move while the button is held converts the current Position to screen
 * coordinates through the canvas MapArguments, adds the mouse offset since the last move, converts
 * back to world coordinates and reprojects into the position's own SRS. Releasing ends the drag.
 * Setting Position also calls the Raise extension on PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.WpfDesktopEdition;
using WELNEVEL.MapSuiteEx.ProjectionExtensions;
using WELNEVEL.SystemEx.Extension.ObjectExtensions;

namespace WELNEVEL.MapSuiteEx
{
    public class DraggableContainer :
        Grid, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;


		public static readonly DependencyProperty IsDraggingEnabledProperty =
			DependencyProperty.Register("IsDraggingEnabled",
				typeof(bool),
				typeof(DraggableContainer),
				new PropertyMetadata(false));
		/// <summary>
		/// True from a handled left press until the matching release; OnMouseMove moves the element
		/// only while it is set.
		/// </summary>
		bool _down = false;
		/// <summary>
		/// Mouse position relative to the parent at the last enabled move, whether or not that move
		/// dragged, so the first drag step measures from the last hover point.
		/// </summary>
		Point _previousLocation;

		static DraggableContainer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DraggableContainer),
				new FrameworkPropertyMetadata(typeof(DraggableContainer)));
		}

		public bool IsDraggingEnabled
		{
			get { return (bool)GetValue(IsDraggingEnabledProperty); }
			set { SetValue(IsDraggingEnabledProperty, value); }
		}


		public TPointShape Position
		{
			get
			{
				return MapCanvas.GetPosition(this);
			}
			set
			{
				MapCanvas.SetPosition(this, value);
				PropertyChanged.Raise(() => Position);
			}
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			// When dragging is off, the base handler still runs but the press stays unhandled and
			// no capture starts.
			if (!IsDraggingEnabled) return;

			// Capture keeps move and release events coming here even if a fast drag leaves the
			// element's bounds.
			this.CaptureMouse();

			e.Handled = true;
			_down = true;
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			// When dragging is off, the method returns before the base handler runs.
			if (!IsDraggingEnabled) return;
			base.OnMouseLeftButtonUp(e);
			this.ReleaseMouseCapture();

			e.Handled = true;
			_down = false;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (!IsDraggingEnabled) return;

			var uiElement = Parent as UIElement;
			// This runs on every enabled move, including plain hovering, so an element without a
			// UIElement parent throws even when no drag is in progress.
			if (uiElement == null) throw new InvalidOperationException();
			var pos = e.MouseDevice.GetPosition(uiElement);
			// A step happens only while pressed, with the button still down, and when the pointer
			// actually moved since the last event.
			if (_down
				&& e.LeftButton == MouseButtonState.Pressed
				&& (_previousLocation.X != pos.X || _previousLocation.Y != pos.Y))
			{
				var canvas = Parent as MapCanvas;
                if (canvas == null) throw new NotSupportedException("Control must be placed MapCanvas");
                MapArguments mapArgs = canvas.MapArguments;
				// Example: element at screen (100,50) and mouse moving from (10,10) to (13,8)
				// gives a new screen point (103,48).
				var pointShape = mapArgs.ToScreenCoordinate(Position.Project(canvas.CurrentSRS));

				var newScreenPoint = new PointShape(
					pos.X - _previousLocation.X + pointShape.X,
					pos.Y - _previousLocation.Y + pointShape.Y);
				var worldPos = mapArgs.ToWorldCoordinate(newScreenPoint);

				// Reprojecting into Position.SRS keeps the stored value in its original system;
				// assigning Position fires MapCanvas.OnPositionChanged, which moves the element on
				// screen.
				Position = new TPointShape(worldPos, canvas.CurrentSRS).Project(Position.SRS);
				e.Handled = true;
			}
			_previousLocation = pos;
			base.OnMouseMove(e);
		}

		protected virtual void OnPropertyChanged(System.Reflection.MethodBase methodBase)
		{
			// Drops the first four characters of the method name, so a setter method named
			// "set_Position" reports "Position"; names shorter than four characters throw.
			OnPropertyChanged(methodBase.Name.Substring(4));
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copying to a local means an unsubscribe between the null check and the call cannot
			// leave a null delegate to invoke.
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
    }
}
