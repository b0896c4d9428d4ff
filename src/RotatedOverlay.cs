/*
 * Overlay drawn as a single tile whose canvas carries a WPF matrix built from a rotation followed
 * by a translation. Setting Angle turns the canvas and gives the RotationProjection the opposite
 * angle, so extents can be mapped back into the unrotated frame. A single-tile pan shifts the
 * translation instead of redrawing. Other refreshes reset the translation and redraw around the
 * recentered extent.
 */
using System.Linq;
using ThinkGeo.MapSuite.WpfDesktopEdition;
using ThinkGeo.MapSuite.Core;
using System.Windows.Media;

namespace WELNEVEL.MapSuiteEx
{
    public class RotatedOverlay : LayerOverlay
    {
        private RotationProjection projection;

        private RotateTransform _rotateTransform = new RotateTransform();
        private TranslateTransform _translateTransform = new TranslateTransform();
        private MatrixTransform _matrixTransform = new MatrixTransform();
        private bool _isRotated = false;

        public RotatedOverlay()
            : base()
        {
            // The canvas keeps this one MatrixTransform. RefreshMatrix replaces its Matrix in
            // place, so later changes show up without assigning the transform again.
            OverlayCanvas.RenderTransform = _matrixTransform;
            TileType = TileType.SingleTile;
            TileBuffer = 1;
            projection = new RotationProjection();
            projection.Open();
        }

        public RotationProjection Projection
        {
            get { return projection; }
            set { projection = value; }
        }

        public double Angle
        {
            get
            {
                return _rotateTransform.Angle;
            }
            set
            {
                _rotateTransform.Angle = value;
                // The next DrawCore only clears this flag and draws nothing. The new angle reaches
                // the canvas when RefreshMatrix runs, for example from RefreshCore.
                _isRotated = true;
                // The projection gets the negated angle. With Angle 30 the canvas turns by 30 and
                // the projection by -30, so converting an extent undoes the screen rotation.
                projection.Angle = -value;
            }
        }

        /// <summary>
        /// The center is in screen pixels and takes effect at the next RefreshMatrix.
        /// </summary>
        public void SetRotationCenter(double screenX, double screenY)
        {
            _rotateTransform.CenterX = screenX;
            _rotateTransform.CenterY = screenY;
        }

        protected override void DrawCore(RectangleShape targetExtent, OverlayRefreshType overlayRefreshType)
        {
            // Same extent size, moved so its center is the center of the target extent after
            // conversion to the internal projection.
            RectangleShape targetExtentCopy = ExtentHelper.CenterAt(targetExtent, projection.ConvertToInternalProjection(targetExtent).GetCenterPoint(), (float)MapArguments.ActualWidth, (float)MapArguments.ActualHeight);

            if (_isRotated)
            {
                _isRotated = false;
            }
            else if (TileType == TileType.SingleTile && overlayRefreshType == OverlayRefreshType.Pan)
            {
                //update the transform locally rather than refresh every pixel
                _isRotated = false;
                // The pan offset builds up in the translation, and the existing image is moved
                // instead of drawn again.
                TranslatePan(targetExtent);
                RefreshMatrix();

                OverlayCanvas.RenderTransform = _matrixTransform;
            } 
            else 
            {
                //refresh every pixel even in panning
                _translateTransform.X = 0;
                // A full redraw places the image afresh, so the built-up pan offset is cleared
                // first.
                _translateTransform.Y = 0;
                RefreshMatrix();
                base.DrawCore(targetExtentCopy, overlayRefreshType);
            }
        }

        public void RefreshMatrix()
        {
            Matrix m = new Matrix();
            // Append applies rotation first and translation second. Pan offsets therefore move the
            // image along screen axes. The reverse order would turn the pan offset by the angle.
            m.Append(_rotateTransform.Value);
            m.Append(_translateTransform.Value);
            _matrixTransform.Matrix = m;
        }

        protected override void RefreshCore()
        {
            RefreshMatrix();
            base.RefreshCore();
        }

        private void TranslatePan(RectangleShape extent)
        {
            // On the first draw there is no previous extent, so no shift is applied.
            if (PreviousExtent != null)
            {
                double currentResolution = MapArguments.CurrentResolution;

                double changeX = extent.UpperLeftPoint.X - PreviousExtent.UpperLeftPoint.X;
                double changeY = extent.UpperLeftPoint.Y - PreviousExtent.UpperLeftPoint.Y;

                // World-coordinate change divided by resolution gives pixels. With a resolution of
                // 2 and the upper-left X going from 100 to 120, the offset is 10 pixels.
                double offsetXOnScreen = changeX / currentResolution;
                double offsetYOnScreen = changeY / currentResolution;

                // X is subtracted because moving the map right moves content left. Y is added
                // because screen Y grows downward while world Y grows upward.
                _translateTransform.X = _translateTransform.X - offsetXOnScreen;
                _translateTransform.Y = _translateTransform.Y + offsetYOnScreen;
            }
        }
    }
}
