/*
 * Draws a basemap catalog as one map layer. Each draw asks the catalog for the items in the
 * canvas's current extent and scale, opens a raster for each new item and draws them in the order
 * Find returns them. Opened rasters are cached by ImageId across draws. After each draw, rasters
 * whose items were not returned are closed and dropped. A failure on one item is reported and
 * marked on the canvas without stopping the other items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ThinkGeo.MapSuite.WpfDesktopEdition;
using System.Linq;
using ThinkGeo.MapSuite.Core;

namespace WELNEVEL.MapSuiteEx
{


    public class BasemapCatalogLayer : Layer
    {
        /// <summary>
        /// This event is raised for each caught exception, whether from a single item or from a
        /// whole failed draw.
        /// </summary>
        public event Action<Exception> DrawingErrorOccurred;

        /// <summary>
        /// Rasters opened while drawing are kept by ImageId so they are reused across redraws, and
        /// closed once their items leave the view or the layer is closed.
        /// </summary>
        private Dictionary<string, RasterLayer> _openedRasters = new Dictionary<string, RasterLayer>();

        public BasemapCatalogLayer()
        { }

        public BasemapCatalogLayer(string basemapCatalogPath)
        {
            this.BasemapCatalog = new ShpBasemapCatalog(basemapCatalogPath);
        }

        public BasemapCatalogLayer(BasemapCatalog basemapCatalog)
        {
            this.BasemapCatalog = basemapCatalog;
        }

        private BasemapCatalog _basemapCatalog;

        public BasemapCatalog BasemapCatalog
        {
            get { return _basemapCatalog; }
            set
            {
                _basemapCatalog = value;
            }
        }

        /// <summary>
        /// This property and HighScaleRangeFactor throw when no catalog is set, because the factor
        /// is stored only on the catalog.
        /// </summary>
        public double LowScaleRangeFactor
        {
            get
            {
                if (this.BasemapCatalog == null)
                    throw new ArgumentNullException("BasemapCatalog");

                return this.BasemapCatalog.LowScaleRangeFactor;
            }
            set
            {
                if (this.BasemapCatalog == null)
                    throw new ArgumentNullException("BasemapCatalog");

                this.BasemapCatalog.LowScaleRangeFactor = value;
            }
        }

        public double HighScaleRangeFactor
        {
            get
            {
                if (this.BasemapCatalog == null)
                    throw new ArgumentNullException("BasemapCatalog");

                return this.BasemapCatalog.HighScaleRangeFactor;
            }
            set
            {
                if (this.BasemapCatalog == null)
                    throw new ArgumentNullException("BasemapCatalog");

                this.BasemapCatalog.HighScaleRangeFactor = value;
            }
        }

        public override bool HasBoundingBox
        {
            get { return true; }
        }

        protected override RectangleShape GetBoundingBoxCore()
        {
            if (this.BasemapCatalog == null)
                throw new ArgumentNullException("BasemapCatalog");

            // A deep copy is returned so that callers changing the rectangle cannot alter the
            // catalog's own box.
            return (RectangleShape)this.BasemapCatalog.GetBoundingBox().CloneDeep();
        }

        protected override void OpenCore()
        {
            // The catalog opens before base.OpenCore runs, so if the catalog fails to open, the
            // base call is skipped.
            this.BasemapCatalog.Open();
            base.OpenCore();
        }

        protected override void CloseCore()
        {
            // Closes every cached raster; the next draw opens what it needs again.
            CloseOutscopedRasters(Enumerable.Empty<BasemapCatalogItem>());
            this.BasemapCatalog.Close();
            base.CloseCore();
        }

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            try
            {
                // With no catalog set, the layer draws nothing and raises no error.
                if (this.BasemapCatalog == null) return;

                RectangleShape extent = canvas.CurrentWorldExtent;
                double scale = canvas.CurrentScale;
                var catalogItems = BasemapCatalog.Find(extent, scale, true);
                foreach (var item in catalogItems)
                {
                    try
                    {
                        // If Open throws, the raster is not cached, so the next draw tries to open
                        // it again.
                        if (!_openedRasters.ContainsKey(item.ImageId))
                        {
                            RasterLayer raster = RasterLayerFactory.Create(BasemapCatalog.ExpandImageFileName(item.ImageFileName));
                            raster.Open();
                            _openedRasters.Add(item.ImageId, raster);
                        }

                        var rasterLayer = _openedRasters[item.ImageId];
                        rasterLayer.Draw(canvas, labelsInAllLayers);
                    }
                    catch (Exception ex)
                    {
                        if (DrawingErrorOccurred != null) DrawingErrorOccurred(ex);
                        // The failure is marked with a red message at the canvas centre, and the
                        // loop goes on with the remaining items.
                        canvas.DrawTextWithScreenCoordinate("Item draw failed: " + item.ImageId, new GeoFont("Arial", 12), new GeoSolidBrush(new GeoColor(120, GeoColor.StandardColors.Red)), canvas.Width / 2, canvas.Height / 2, DrawingLevel.LevelOne);
                    }
                }
                // catalogItems is enumerated again here; rasters of items that are still returned
                // stay open for the next draw.
                CloseOutscopedRasters(catalogItems);
            }
            catch (Exception ex)
            {
                // Failures outside the item loop, such as one thrown by Find, end the draw with
                // the layer's exception rendering and raise the event.
                DrawExceptionCore(canvas, ex);
                if (DrawingErrorOccurred != null) DrawingErrorOccurred(ex);
            }
        }

        private void CloseOutscopedRasters(IEnumerable<BasemapCatalogItem> availableCatalogItems)
        {
            IEnumerable<string> availableImageIds = availableCatalogItems.Select(q => q.ImageId);
            // The keys are copied with ToList because the loop removes entries. Example: cached A,
            // B and C with items A and C available leaves only B to close.
            var outscopedRastersId = _openedRasters.Keys.Except(availableImageIds).ToList();
            foreach (var id in outscopedRastersId)
            {
                RasterLayer raster;
                if (_openedRasters.TryGetValue(id, out raster))
                {
                    // Only open rasters are closed, but every listed entry is removed from the
                    // cache.
                    if (raster.IsOpen) raster.Close();
                    _openedRasters.Remove(id);
                }
            }
        }
    }
}
