/*
 * Defines the abstract base for catalogs of georeferenced images. Subclasses supply opening,
 * lookup, persistence and extent of BasemapCatalogItem records. The base resolves image paths,
 * builds and checks JPEG thumbnails, and reads image extents through RasterLayerFactory. Every
 * image path goes through ExpandImageFileName before any file access. CreateThumbnail hashes the
 * image, reuses or rewrites its thumbnail, then passes the item with its new hash to
 * AddBasemapCatalogueItem.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WELNEVEL.SystemEx.Extension.StringExtensions;
using WELNEVEL.SystemEx.Extension.ObjectExtensions;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.WpfDesktopEdition;

namespace WELNEVEL.MapSuiteEx
{
    /// <summary>
    /// InheritedExport exports every concrete subclass to MEF under the BasemapCatalog contract, so
    /// subclasses need no Export attribute of their own.
    /// </summary>
    [InheritedExport(typeof(BasemapCatalog))]
    public abstract class BasemapCatalog : IDisposable
    {
        public BasemapCatalog()
        {
        }

        public BasemapCatalog(string catalogSource)
        {
            CatalogSource = catalogSource;
        }

        private string _catalogSource;

        /// <summary>
        /// ExpandImageFileName uses the full directory of this path as the base for relative image
        /// paths, and Dispose(true) resets it to null.
        /// </summary>
        public string CatalogSource
        {
            get { return _catalogSource; }
            set { _catalogSource = value; }
        }

        private RectangleShape _currentExtent;

        public RectangleShape CurrentExtent
        {
            get { return _currentExtent; }
            set { _currentExtent = value; }
        }

        private double _lowScaleRangeFactor = 1.0;

        /// <summary>
        /// The value must be at least 1.0, which is also the default; a smaller value throws and
        /// keeps the previous factor.
        /// </summary>
        public double LowScaleRangeFactor
        {
            get { return _lowScaleRangeFactor; }
            set
            {
                if (value < 1.0) throw new ArgumentOutOfRangeException("LowScaleRangeFactor");
                _lowScaleRangeFactor = value;
            }
        }

        private double _highScaleRangeFactor = 1.0;

        public double HighScaleRangeFactor
        {
            get { return _highScaleRangeFactor; }
            set
            {
                if (value < 1.0) throw new ArgumentOutOfRangeException("HighScaleRangeFactor");
                _highScaleRangeFactor = value;
            }
        }

        /// <summary>
        /// Environment variables are expanded first; a path that is still relative is joined to the
        /// catalog's full directory, and with no CatalogSource it stays relative to the working
        /// directory.
        /// </summary>
        public string ExpandImageFileName(string imageFileName)
        {
            if (imageFileName == null) return null;

            var expanded = imageFileName.EvaluateEnvironmentVariables();
            if (!Path.IsPathRooted(expanded) && !string.IsNullOrEmpty(CatalogSource))
            {
                // Example: with CatalogSource data\cat.shp and working directory C:\maps, image
                // img\a.tif resolves to C:\maps\data\img\a.tif.
                expanded = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(CatalogSource)), expanded);
            }
            return expanded;
        }

        public Uri GetThumbnail(BasemapCatalogItem item)
        {
            item.ThrowIfNull(() => item);

            var imageFileName = ExpandImageFileName(item.ImageFileName);
            // This throws FileNotFoundException when the image itself is missing, so a missing
            // image fails here instead of returning null.
            var thumbnailFullName = GetThumbnailFullName(imageFileName);
            // The thumbnail is returned only if it exists and the image still matches the stored
            // hash. A changed image yields null, and CreateThumbnail is the method that rebuilds
            // it.
            if (File.Exists(thumbnailFullName) && VerifyHash(imageFileName, item.ImageHash))
            {
                return new Uri(@"file:///" + thumbnailFullName, UriKind.RelativeOrAbsolute);
            }

            return null;
        }

        public Uri CreateThumbnail(BasemapCatalogItem item, int size)
        {
            item.ThrowIfNull(() => item);
            var imageFileName = ExpandImageFileName(item.ImageFileName);
            var thumbnailFullName = GetThumbnailFullName(imageFileName);
            // The whole image is hashed on every call, even when the cached thumbnail ends up
            // being reused.
            var imageHash = GetHash(imageFileName);

            // Reuse needs a non-blank stored hash, an existing thumbnail and a fresh hash equal to
            // the stored one. GetHash yields uppercase hex and Equals is case-sensitive, so a
            // lowercase stored hash always forces a rebuild.
            if (!string.IsNullOrWhiteSpace(item.ImageHash) && File.Exists(thumbnailFullName) && imageHash.Equals(item.ImageHash))
            {
                return new Uri(@"file:///" + thumbnailFullName, UriKind.RelativeOrAbsolute);
            }

            var rasterLayer = RasterLayerFactory.Create(imageFileName);
            try
            {
                rasterLayer.Open();

                int originImageHeight = rasterLayer.ImageSource.GetImageHeight();
                int originImageWidth = rasterLayer.ImageSource.GetImageWidth();
                // The longer side gets size and the other side keeps the aspect ratio. A 2000 by
                // 1000 (width by height) image with size 200 gives ratio 2, width 200 and height
                // 100. A 1000 by 2000 image gives height 200 and width 100. A square image takes
                // the second branch and comes out 200 by 200.
                double ratio = originImageWidth * 1.0 / originImageHeight;
                int height = (originImageHeight > originImageWidth ? size : (int)(size / ratio));
                int width = (originImageHeight > originImageWidth ? (int)(size * ratio) : size);

                var geoImage = rasterLayer.ImageSource.GetImage(rasterLayer.GetBoundingBox(), width, height);

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = geoImage.GetImageStream(new WpfGeoCanvas());
                bitmapImage.EndInit();

                var jpgEncoder = new JpegBitmapEncoder();
                jpgEncoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                // The thumbnail sits beside the image as its path plus .thumb, and FileMode.Create
                // overwrites a stale one.
                using (var jpgFile = new FileStream(thumbnailFullName, FileMode.Create))
                {
                    jpgEncoder.Save(jpgFile);
                }

                // The hash is stored only after the thumbnail is written, so a failed render keeps
                // the old hash and the next call tries again.
                item.ImageHash = imageHash;

                // The updated item goes to the subclass's AddBasemapCatalogueItem; what storing it
                // means depends on the subclass.
                AddBasemapCatalogueItem(item);
                return new Uri(@"file:///" + thumbnailFullName, UriKind.RelativeOrAbsolute);
            }
            finally
            {
                rasterLayer.Close();
            }
        }

        protected static bool VerifyHash(string fileName, string hash)
        {
            return HashUtils.VerifyMD5(fileName, hash);
        }

        protected static string GetHash(string fileName)
        {
            return HashUtils.GetMD5AsString(fileName);
        }

        /// <summary>
        /// Expanding again leaves an already rooted path unchanged. The existence check means no
        /// thumbnail name is produced for a missing image.
        /// </summary>
        protected string GetThumbnailFullName(string imageFileName)
        {
            imageFileName = ExpandImageFileName(imageFileName);
            if (!File.Exists(imageFileName))
            {
                throw new System.IO.FileNotFoundException(string.Format("Image File Name with path {0} does not exist.", imageFileName));
            }

            return imageFileName + ".thumb";
        }

        public string GetImageBoundingBoxAsWkt(
            string imagePath
            )
        {
            string expandedImageFile = ExpandImageFileName(imagePath);

            // A missing image raises FileNotFoundException carrying the expanded path. A raster
            // without a bounding box gives null instead of WKT.
            if (File.Exists(expandedImageFile))
            {
                var rasterLayer = RasterLayerFactory.Create(expandedImageFile);
                try
                {
                    rasterLayer.Open();

                    var boundingBox = rasterLayer.GetBoundingBox();
                    if (boundingBox == null) return null;
                    return boundingBox.GetWellKnownText();
                }
                finally
                {
                    rasterLayer.Close();
                }
            }

            throw new System.IO.FileNotFoundException(expandedImageFile);
        }

        public virtual IEnumerable<BasemapCatalogItem> Find(TPointShape point, double scale = 0, bool checkScaleRange = true)
        {
            // The point is buffered by one meter, with coordinates treated as meters, and the
            // resulting box goes to the extent-based Find.
            var boundingBox = point.Buffer(1, GeographyUnit.Meter, DistanceUnit.Meter).GetBoundingBox();
            return Find(boundingBox, scale, checkScaleRange);
        }

        public abstract void Open();

        public abstract void Close();

        public abstract IEnumerable<BasemapCatalogItem> Find(RectangleShape extent, double scale, bool checkScaleRange = true);

        public abstract IEnumerable<BasemapCatalogItem> FindAll();

        public abstract IEnumerable<BasemapCatalogItem> Find(string fulltext, bool inCurrentExtent);

        public abstract void AddBasemapCatalogueItem(BasemapCatalogItem item);

        public abstract void RemoveBasemapCatalogueItem(BasemapCatalogItem item);

        public abstract RectangleShape GetBoundingBox();

        /// <summary>
        /// The finalizer passes false, so Close and the reset of CatalogSource run only on an
        /// explicit Dispose.
        /// </summary>
        ~BasemapCatalog()
        {
            DisposeImpl(false);
        }

        protected bool disposed = false;

        public void Dispose()
        {
            DisposeImpl(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Overrides should call this base version so that Close still runs and the disposed flag
        /// is still set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
                CatalogSource = null;
            }

            disposed = true;
        }

        private void DisposeImpl(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first one.
            if (!disposed)
            {
                Dispose(disposing);
            }

            disposed = true;
        }


    }
}
