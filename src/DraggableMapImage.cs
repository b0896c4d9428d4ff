/*
 * Makes an Image that can always be dragged across a MapCanvas by the left mouse button. A press
 * captures the mouse and sets _down. Each move while held shifts the map Position by the screen
 * offset since the previous move, through the same screen and world round trip as
 * DraggableContainer. Release ends the drag. Unlike that class, there is no enable flag and no
 * check that the pointer actually moved.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.WpfDesktopEdition;
using WELNEVEL.MapSuiteEx.ProjectionExtensions;
using WELNEVEL.SystemEx.Extension.ObjectExtensions;

namespace WELNEVEL.MapSuiteEx
{
    public class DraggableMapImage : Image, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        Point _previousLocation;
        bool _down = false;
        static DraggableMapImage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DraggableMapImage),
                new FrameworkPropertyMetadata(typeof(DraggableMapImage)));
        }

        public TPointShape Position
        {
            get { return MapCanvas.GetPosition(this); }
            set
            {
                MapCanvas.SetPosition(this, value);
                PropertyChanged.Raise(() => Position);
            }
        }
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			// The press is captured and marked handled before the base handler runs, so the base
			// code sees an already handled event.
			this.CaptureMouse();
			e.Handled = true;
			base.OnMouseLeftButtonDown(e);
			_down = true;
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			this.ReleaseMouseCapture();
			e.Handled = true;
			base.OnMouseLeftButtonUp(e);
			_down = false;
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// This runs on every move, including hover without a press, so an Image without a
			// UIElement parent throws at once.
			var uiElement = Parent as UIElement;
			if (uiElement == null) throw new InvalidOperationException();
			var pos = e.MouseDevice.GetPosition(uiElement);
			// Even a move event at an unchanged point reassigns Position, with a zero offset.
			if (_down && e.LeftButton == MouseButtonState.Pressed)
			{
				var canvas = Parent as MapCanvas;
                if (canvas == null) throw new NotSupportedException("Control must be placed MapCanvas");
                MapArguments mapArgs = canvas.MapArguments;
				// Round trip: project Position into the canvas SRS, convert to screen, add the
				// mouse delta, convert back to world, then project back to the original SRS.
				var pointShape = mapArgs.ToScreenCoordinate(Position.Project(canvas.CurrentSRS));

				var newScreenPoint = new PointShape(
					pos.X - _previousLocation.X + pointShape.X,
					pos.Y - _previousLocation.Y + pointShape.Y);
				var worldPos = mapArgs.ToWorldCoordinate(newScreenPoint);

                Position = new TPointShape(worldPos, canvas.CurrentSRS).Project(Position.SRS);
				e.Handled = true;
			}
			// Recorded on every move, so each step uses only the latest delta; moves at (5,5) then
			// (8,9) shift the image 3 right and 4 down.
			_previousLocation = pos;
			base.OnMouseMove(e);
		}

		protected virtual void OnPropertyChanged(System.Reflection.MethodBase methodBase)
		{
			// Takes the name after its first four characters, e.g. "set_Position" becomes
			// "Position".
			OnPropertyChanged(methodBase.Name.Substring(4));
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
