/*
 * Builds a map overlay whose drawing surface is a MapCanvas linked back to this overlay, so the
 * canvas and its children can read the overlay's MapArguments. A draw only invalidates the canvas
 * layout. The MapCanvas layout pass then recomputes each child's screen position for the new
 * extent. CurrentSRS passes straight through to the canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.WpfDesktopEdition;

using NLog;

namespace WELNEVEL.MapSuiteEx
{
    public class GraphicsOverlay : Overlay
    {
        private static readonly Logger logger;

        static GraphicsOverlay()
        {
            logger = LogManager.GetCurrentClassLogger();
        }

        public GraphicsOverlay()
        {
            MapCanvas mapCanvas = new MapCanvas();
            mapCanvas.Margin = new Thickness(0.0);
            // MapCanvas reads MapArguments through this back-reference; without it
            // UpdateCoordinates returns early and children are never placed.
            mapCanvas.Overlay = this;
            base.OverlayCanvas = mapCanvas;
        }
        #region Projection
		public int CurrentSRS
		{
			get
			{
				// The as-cast yields null if OverlayCanvas is ever replaced by something other
				// than a MapCanvas, and the property access then throws.
				return (OverlayCanvas as MapCanvas).CurrentSRS;
			}
			set
			{
				(OverlayCanvas as MapCanvas).CurrentSRS = value;
			}
		}

		#endregion
		protected override void DrawCore(RectangleShape targetExtent, OverlayRefreshType overlayRefreshType)
        {
            try
            {
                // Invalidating arrange makes MapCanvas.ArrangeOverride run again, which re-places
                // every child for the new map extent.
                this.OverlayCanvas.InvalidateMeasure();
                this.OverlayCanvas.InvalidateArrange();
            }
            catch (Exception exception)
            {
                logger.ErrorException("GraphicsOverlay refresh problem", exception);
                // Layout errors are logged and then passed back up to the caller of DrawCore.
                throw exception;
            }
        }
    }
}
