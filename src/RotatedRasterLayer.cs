/*
 * Draws a wrapped RasterLayer rotated by the Angle of a RotationProjection. Both SourceLayer and
 * Projection must be set before Open. Open and Close pass through to them. Each draw converts the
 * visible map extent into the projection's internal, unrotated frame and fetches the source image
 * for that extent. It then draws the image on screen around the converted-back center, rotated by
 * the projection's angle.
 */
using System;
using System.Drawing;
using ThinkGeo.MapSuite.Core;

namespace WELNEVEL.MapSuiteEx
{
    public class RotatedRasterLayer : Layer
    {
        private RasterLayer _sourceLayer;
        public RasterLayer SourceLayer
        {
            get { return _sourceLayer; }
            set { _sourceLayer = value; }
        }

        private RotationProjection _projection;
        public RotationProjection Projection
        {
            get { return _projection; }
            set { _projection = value; }
        }

        public RotatedRasterLayer()
            : base()
        { }

        public RotatedRasterLayer(RasterLayer sourceLayer)
        {
            this.SourceLayer = sourceLayer;
        }

        protected override void OpenCore()
        {
            if (SourceLayer == null) throw new ArgumentNullException("SourceLayer is null. Set SourceLayer before calling Open method.");
            if (Projection == null) throw new ArgumentNullException("Projection is null. Set RotationProjection before calling Open method.");

            // Only parts not already open are opened, so a source layer or projection that is
            // already open can be passed in. CloseCore still closes both without checking.
            if (!SourceLayer.IsOpen) SourceLayer.Open();
            if (!Projection.IsOpen) Projection.Open();
        }

        protected override void CloseCore()
        {
            if (SourceLayer != null) SourceLayer.Close();
            if (Projection != null) Projection.Close();
        }

        protected override void DrawCore(GeoCanvas canvas, System.Collections.ObjectModel.Collection<SimpleCandidate> labelsInAllLayers)
        {
            RectangleShape extent = canvas.CurrentWorldExtent;
            RectangleShape sourceLayerExtent = this.SourceLayer.GetBoundingBox();

            // The extent that is used is the visible extent in the projection's internal frame.
            RectangleShape requestedTargetExtent = Projection.ConvertToInternalProjection(extent);
            // Where the source bounds don't overlap the requested extent, there is nothing to
            // fetch or draw.
            RectangleShape overlap = sourceLayerExtent.GetIntersection(requestedTargetExtent);
            if (overlap == null) return;

            // The requested extent measured in pixels at the canvas's current scale. Fetching the
            // image at this size keeps its resolution matched to the map.
            Rectangle rectArea = ExtentHelper.ToScreenCoordinate(canvas.CurrentWorldExtent, requestedTargetExtent, canvas.Width, canvas.Height);
            GeoImage geoImage = SourceLayer.ImageSource.GetImage(requestedTargetExtent, rectArea.Width, rectArea.Height);

            // The center of the part of the source bounds that overlaps the requested extent is
            // turned back into map coordinates. Its screen point is where the image is placed.
            PointShape center = overlap.GetCenterPoint();
            center = (PointShape)Projection.ConvertToExternalProjection(center);
            ScreenPointF centerScreen = ExtentHelper.ToScreenCoordinate(extent, center, canvas.Width, canvas.Height);
            // Draws at that screen point with the image's own pixel size, rotated by
            // Projection.Angle.
            canvas.DrawScreenImage(geoImage, centerScreen.X, centerScreen.Y, geoImage.GetWidth(), geoImage.GetHeight(), DrawingLevel.LevelOne, 0f, 0, (float)Projection.Angle);
        }
    }
}
