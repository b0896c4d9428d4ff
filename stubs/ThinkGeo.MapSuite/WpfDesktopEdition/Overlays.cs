/*
 * Stand-in for the WpfDesktopEdition of the ThinkGeo MapSuite host library, which no registry
 * serves. The map control is not rebuilt: these types hold what the map would set and hand on,
 * so that the library's overlays compile and join; WPF does not run here.
 */
using System.Windows.Controls;
using ThinkGeo.MapSuite.Core;

namespace ThinkGeo.MapSuite.WpfDesktopEdition
{
    /// <summary>Why an overlay is drawn.</summary>
    public enum OverlayRefreshType
    {
        Redraw,
        Pan
    }

    /// <summary>How tiles of a layer overlay are laid.</summary>
    public enum TileType
    {
        MultipleTile,
        SingleTile
    }

    /// <summary>What the mouse wheel does.</summary>
    public enum MapMouseWheelMode
    {
        ZoomInAndOut,
        ZoomInOnly,
        Disabled
    }

    /// <summary>How the extent last changed.</summary>
    public enum ExtentChangedType
    {
        None,
        Pan
    }

    /// <summary>Whether an interactive overlay is drawn after an interaction.</summary>
    public enum InteractiveOverlayDrawType
    {
        DoNotDraw,
        RefreshAll
    }

    /// <summary>Which other overlays see an interaction.</summary>
    public enum ProcessOtherOverlaysMode
    {
        Default,
        ProcessActiveOnly
    }

    /// <summary>
    /// The map's extent and size, as the map hands them to its overlays.
    /// </summary>
    public class MapArguments
    {
        private RectangleShape _currentExtent;
        private double _actualWidth;
        private double _actualHeight;

        /// <summary>The extent shown.</summary>
        public RectangleShape CurrentExtent
        {
            get { return _currentExtent; }
            set { _currentExtent = value; }
        }

        /// <summary>Width of the map in pixels.</summary>
        public double ActualWidth
        {
            get { return _actualWidth; }
            set { _actualWidth = value; }
        }

        /// <summary>Height of the map in pixels.</summary>
        public double ActualHeight
        {
            get { return _actualHeight; }
            set { _actualHeight = value; }
        }

        /// <summary>World units a pixel.</summary>
        public double CurrentResolution
        {
            get { return CurrentExtent.Width / ActualWidth; }
        }

        /// <summary>The screen point of a world point.</summary>
        public PointShape ToScreenCoordinate(PointShape worldPoint)
        {
            var point = ExtentHelper.ToScreenCoordinate(CurrentExtent, worldPoint, (float)ActualWidth, (float)ActualHeight);
            return new PointShape(point.X, point.Y);
        }

        /// <summary>The world point of a screen point.</summary>
        public PointShape ToWorldCoordinate(PointShape screenPoint)
        {
            return ExtentHelper.ToWorldCoordinate(CurrentExtent, new ScreenPointF((float)screenPoint.X, (float)screenPoint.Y), (float)ActualWidth, (float)ActualHeight);
        }
    }

    /// <summary>
    /// A layer of the map with its own WPF canvas.
    /// </summary>
    public abstract class Overlay
    {
        private Canvas _overlayCanvas = new Canvas();
        private MapArguments _mapArguments;
        private RectangleShape _previousExtent;

        /// <summary>The canvas the overlay draws on.</summary>
        public Canvas OverlayCanvas
        {
            get { return _overlayCanvas; }
            protected set { _overlayCanvas = value; }
        }

        /// <summary>The map's extent and size, set by the map.</summary>
        public MapArguments MapArguments
        {
            get { return _mapArguments; }
            set { _mapArguments = value; }
        }

        /// <summary>The extent of the last draw; null before the first.</summary>
        public RectangleShape PreviousExtent
        {
            get { return _previousExtent; }
        }

        /// <summary>Draws the overlay for <paramref name="targetExtent"/>.</summary>
        public void Draw(RectangleShape targetExtent, OverlayRefreshType refreshType)
        {
            DrawCore(targetExtent, refreshType);
            _previousExtent = targetExtent;
        }

        /// <summary>Draws the overlay again.</summary>
        public void Refresh()
        {
            RefreshCore();
        }

        protected abstract void DrawCore(RectangleShape targetExtent, OverlayRefreshType overlayRefreshType);

        protected virtual void RefreshCore()
        {
        }
    }

    /// <summary>
    /// An overlay of map layers, drawn in tiles by the map.
    /// </summary>
    public class LayerOverlay : Overlay
    {
        private TileType _tileType;
        private int _tileBuffer;

        /// <summary>How tiles are laid.</summary>
        public TileType TileType
        {
            get { return _tileType; }
            set { _tileType = value; }
        }

        /// <summary>Rings of tiles drawn beyond the view.</summary>
        public int TileBuffer
        {
            get { return _tileBuffer; }
            set { _tileBuffer = value; }
        }

        protected override void DrawCore(RectangleShape targetExtent, OverlayRefreshType overlayRefreshType)
        {
        }
    }

    /// <summary>What an interaction asks of the map.</summary>
    public class InteractiveResult
    {
        private RectangleShape _newCurrentExtent;
        private InteractiveOverlayDrawType _drawThisOverlay;
        private ProcessOtherOverlaysMode _processOtherOverlaysMode;

        /// <summary>The extent to show next; null to keep it.</summary>
        public RectangleShape NewCurrentExtent
        {
            get { return _newCurrentExtent; }
            set { _newCurrentExtent = value; }
        }

        /// <summary>Whether this overlay is drawn.</summary>
        public InteractiveOverlayDrawType DrawThisOverlay
        {
            get { return _drawThisOverlay; }
            set { _drawThisOverlay = value; }
        }

        /// <summary>Which other overlays see the interaction.</summary>
        public ProcessOtherOverlaysMode ProcessOtherOverlaysMode
        {
            get { return _processOtherOverlaysMode; }
            set { _processOtherOverlaysMode = value; }
        }
    }

    /// <summary>What the map knows of an interaction.</summary>
    public class InteractionArguments
    {
        private RectangleShape _currentExtent;
        private int _mouseWheelDelta;

        /// <summary>The extent shown.</summary>
        public RectangleShape CurrentExtent
        {
            get { return _currentExtent; }
            set { _currentExtent = value; }
        }

        /// <summary>Wheel turn; positive away from the user.</summary>
        public int MouseWheelDelta
        {
            get { return _mouseWheelDelta; }
            set { _mouseWheelDelta = value; }
        }
    }

    /// <summary>
    /// The overlay that turns mouse interactions into extent changes.
    /// </summary>
    public class ExtentInteractiveOverlay : Overlay
    {
        private MapMouseWheelMode _mouseWheelMode;
        private ExtentChangedType _extentChangedType;

        /// <summary>What the wheel does.</summary>
        public MapMouseWheelMode MouseWheelMode
        {
            get { return _mouseWheelMode; }
            set { _mouseWheelMode = value; }
        }

        /// <summary>How the extent last changed.</summary>
        public ExtentChangedType ExtentChangedType
        {
            get { return _extentChangedType; }
            set { _extentChangedType = value; }
        }

        /// <summary>Handles a wheel turn.</summary>
        public InteractiveResult MouseWheel(InteractionArguments interactionArguments)
        {
            return MouseWheelCore(interactionArguments);
        }

        protected virtual InteractiveResult MouseWheelCore(InteractionArguments interactionArguments)
        {
            return new InteractiveResult();
        }

        protected override void DrawCore(RectangleShape targetExtent, OverlayRefreshType overlayRefreshType)
        {
        }
    }

    /// <summary>
    /// The WPF canvas of the map, not rebuilt here: it draws as GdiPlusGeoCanvas does.
    /// </summary>
    public class WpfGeoCanvas : GdiPlusGeoCanvas
    {
    }
}
