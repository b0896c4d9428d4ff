/*
 * Overrides the extent overlay's wheel handling so that, in a zoom wheel mode, each wheel step
 * pans the current extent up or down by a fixed amount instead of zooming. The new extent goes
 * back through the InteractiveResult, and the change is tagged as a pan.
 */
using ThinkGeo.MapSuite.WpfDesktopEdition;
using ThinkGeo.MapSuite.Core;

namespace WELNEVEL.MapSuiteEx
{
    /// <summary>
    /// Extent overlay whose mouse wheel pans the map up and down instead of zooming.
    /// </summary>
    public class MyExtentOverlay : ExtentInteractiveOverlay
    {
        protected override InteractiveResult MouseWheelCore(InteractionArguments interactionArguments)
        {
            InteractiveResult interactiveResult = new InteractiveResult();

            RectangleShape extent = interactionArguments.CurrentExtent;
            // Only the two zoom wheel modes are handled here. In any other mode the result keeps
            // its defaults, so the wheel does nothing.
            if (MouseWheelMode == MapMouseWheelMode.ZoomInAndOut || MouseWheelMode == MapMouseWheelMode.ZoomInOnly)
            {
                // A positive delta pans up and a negative one pans down. A zero delta sets no new
                // extent but still asks for a refresh.
                if (interactionArguments.MouseWheelDelta > 0)
                {
                    //pan the map
                    interactiveResult.NewCurrentExtent = ExtentHelper.Pan(extent, PanDirection.Up, 30);
                }
                else if (interactionArguments.MouseWheelDelta < 0)
                {
                    interactiveResult.NewCurrentExtent = ExtentHelper.Pan(extent, PanDirection.Down, 30);
                }

                interactiveResult.DrawThisOverlay = InteractiveOverlayDrawType.RefreshAll;
                interactiveResult.ProcessOtherOverlaysMode = ProcessOtherOverlaysMode.ProcessActiveOnly;
                // Tagging the change as a pan means listeners see a pan rather than a zoom.
                ExtentChangedType = ExtentChangedType.Pan;
            }

            return interactiveResult;
        }
    }
}
