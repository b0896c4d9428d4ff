/*
 * Keeps a catalog of basemap images as a polygon shapefile: each feature's shape is an image's
 * region, and its DBF columns hold the item's id, hash, name, file, SRS codes, description, map id
 * and scale. Every query or edit opens a new ShapeFileFeatureSource on CatalogSource under one
 * instance lock and closes it before returning, so Open and Close have nothing to do. Reads turn
 * features into BasemapCatalogItem through FeatureToBasemapCatalogItem, and writes build features
 * through FeatureFromBasemapCatalogItem. The two static builders create a new catalog file from
 * XML descriptions or from the .tif images in a folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using WELNEVEL.SystemEx.Extension.StringExtensions;
using ThinkGeo.MapSuite.Core;

namespace WELNEVEL.MapSuiteEx
{
    /// <summary>
    /// The Shared creation policy makes a MEF container hand out a single instance, so that
    /// instance's _writeLocker serializes its threads' access to the catalog file.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShpBasemapCatalog : BasemapCatalog
    {
        /// <summary>
        /// Column layout passed to CreateShapeFile by both build methods. These names are the keys
        /// every mapping method reads and writes, and MAP_SCALE keeps three decimal places in a
        /// 12-wide float field.
        /// </summary>
        private static readonly DbfColumn[] CATALOG_COLUMNS =
        {
            new DbfColumn("IMG_ID", DbfColumnType.Character, 36, 0), 
            new DbfColumn("IMG_HASH", DbfColumnType.Character, 32, 0), 
            new DbfColumn("IMG_NAME", DbfColumnType.Character, 255, 0), 
            new DbfColumn("IMG_FILE", DbfColumnType.Character, 255, 0), 
            new DbfColumn("IMG_SRS", DbfColumnType.Numeric, 10, 0), 
            new DbfColumn("IMG_DESC", DbfColumnType.Character, 255, 0), 
            new DbfColumn("MAP_ID", DbfColumnType.Character, 255, 0),
            new DbfColumn("MAP_SCALE", DbfColumnType.Float, 12, 3), 
            new DbfColumn("UNITS_SRS", DbfColumnType.Numeric, 10, 0), 
        };
        /// <summary>
        /// Taken around every open of the catalog file, reads included, because each call creates
        /// its own feature source on the same path.
        /// </summary>
        private object _writeLocker = new object();

        public ShpBasemapCatalog()
            : base() { }

        public ShpBasemapCatalog(string catalogSource)
            : base(catalogSource) { }

        /// <summary>
        /// Empty because no source stays open between calls; each method opens and closes its own.
        /// </summary>
        public override void Open(){ }
        public override void Close(){}

        public override IEnumerable<BasemapCatalogItem> Find(RectangleShape extent, double scale, bool checkScaleRange = true)
        {
            Collection<Feature> features;
            lock (_writeLocker)
            {
                var featureSource = new ShapeFileFeatureSource(CatalogSource);
                featureSource.Open();
                // Only features inside the extent's bounding box, as the source reports them, are
                // read. The filtering and sorting below run on the in-memory list outside the
                // lock.
                features = featureSource.GetFeaturesInsideBoundingBox(extent, ReturningColumnsType.AllColumns);
                featureSource.Close();
            }

            var basemapItems = FeaturesToBasemapCatalogItemList(features);

            var centerPoint = extent.GetCenterPoint();

            // Keeps the items whose scale range covers the request: with both factors at 2 and
            // MapScale 5000, scales from 2500 to 10000 pass. The result is then sorted on whether
            // the region contains the extent's center, then by larger MapScale first. The query is
            // deferred, so BasemapContainsPoint parses each region's WKT only when the caller
            // enumerates the result.
            var rows = basemapItems
                .Where(row => checkScaleRange ? (row.MapScale/LowScaleRangeFactor <= scale && scale <= row.MapScale*HighScaleRangeFactor) : true)
                .OrderBy(row => BasemapContainsPoint(row, centerPoint)).ThenByDescending(row => row.MapScale);


            return rows;
        }

        public override IEnumerable<BasemapCatalogItem> FindAll()
        {
            Collection<Feature> features;
            lock (_writeLocker)
            {
                var featureSource = new ShapeFileFeatureSource(CatalogSource);
                featureSource.Open();
                features = featureSource.GetAllFeatures(ReturningColumnsType.AllColumns);
                featureSource.Close();
            }

            var basemapItems = FeaturesToBasemapCatalogItemList(features);
            return basemapItems;
        }

        public override IEnumerable<BasemapCatalogItem> Find(string fulltext, bool inCurrentExtent)
        {
            lock (_writeLocker)
            {
                var featureSource = new ShapeFileFeatureSource(CatalogSource);
                try
                {
                    featureSource.Open();
                    Collection<Feature> features;

                    var extent = CurrentExtent;

                    // With inCurrentExtent set but no CurrentExtent yet, an empty list comes back
                    // without any rows being read, and finally still closes the source.
                    if (inCurrentExtent)
                    {
                        if (extent == null)
                            return new List<BasemapCatalogItem>();
                        features = featureSource.GetFeaturesInsideBoundingBox(CurrentExtent, ReturningColumnsType.AllColumns);
                    }
                    else
                        features = featureSource.GetAllFeatures(ReturningColumnsType.AllColumns);

                    // A case-sensitive substring match on name, description or map id. An empty
                    // fulltext matches every row, and a null one throws from Contains.
                    var matchFeatures = features.Where(f => f.ColumnValues["IMG_NAME"].Contains(fulltext) || f.ColumnValues["IMG_DESC"].Contains(fulltext) || f.ColumnValues["MAP_ID"].Contains(fulltext));

                    // The list is built here, before finally closes the source, so no lazy query
                    // outlives the lock.
                    return FeaturesToBasemapCatalogItemList(matchFeatures);
                }
                finally
                {
                    featureSource.Close();
                }
            }

        }

        /// <summary>
        /// Works as an upsert keyed on IMG_ID: a new id adds a feature, and a known id rewrites the
        /// first matching feature's shape and columns while keeping its feature id.
        /// </summary>
        public override void AddBasemapCatalogueItem(BasemapCatalogItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("Item is null.");
            }
            lock (_writeLocker)
            {
                Feature feature;
                var featureSource = new ShapeFileFeatureSource(CatalogSource, ShapeFileReadWriteMode.ReadWrite);
                try
                {
                    featureSource.Open();
                    var features = featureSource.GetFeaturesByColumnValue("IMG_ID", item.ImageId);
                    // The lookup happens before the transaction starts; the add or update and the
                    // commit share one transaction.
                    featureSource.BeginTransaction();
                    if(features == null || features.Count == 0)
                    {
                        feature = FeatureFromBasemapCatalogItem(item);
                        featureSource.AddFeature(feature);
                    }
                    else if (features.Count > 0)
                    {
                        feature = features.FirstOrDefault();
                        // A new Feature built from the item's WKT carries the stored id, so
                        // UpdateFeature replaces that row and MapFeatureFromBasemapCatalogItem can
                        // Add columns without clashing with the old values.
                        feature = new Feature(item.RegionWkt, feature.Id);
                        MapFeatureFromBasemapCatalogItem(item, feature);
                        featureSource.UpdateFeature(feature);
                    }
                    featureSource.CommitTransaction();
                }
                finally
                {
                    featureSource.Close();
                }
            }
        }

        /// <summary>
        /// Deletes only the first row whose IMG_ID matches, and nothing when none does.
        /// FeatureFromBasemapCatalogItem runs first, so an item without RegionWkt throws before the
        /// file is opened.
        /// </summary>
        public override void RemoveBasemapCatalogueItem(BasemapCatalogItem item)
        {
            var feature = FeatureFromBasemapCatalogItem(item);
            lock (_writeLocker)
            {
                var featureSource = new ShapeFileFeatureSource(CatalogSource, ShapeFileReadWriteMode.ReadWrite);
                featureSource.Open();
                featureSource.BeginTransaction();
                var features = featureSource.GetFeaturesByColumnValue("IMG_ID", item.ImageId);
                var originalFeature = features.FirstOrDefault();
                if (originalFeature != null) featureSource.DeleteFeature(originalFeature.Id);
                featureSource.CommitTransaction();
                featureSource.Close();
            }
        }

        public override RectangleShape GetBoundingBox()
        {
            RectangleShape boundingBox;
            lock (_writeLocker)
            {
                var featureSource = new ShapeFileFeatureSource(CatalogSource);
                featureSource.Open();

                // The extent the shapefile reports for all of its shapes.
                boundingBox = featureSource.GetBoundingBox();

                featureSource.Close();
            }
            return boundingBox;
        }

        /// <summary>
        /// Overwrites catalogFile with an empty polygon shapefile using the Windows-1252 code page,
        /// then adds one feature for each .xml description found directly in sourcePath; subfolders
        /// are not searched.
        /// </summary>
        public static void BuildCatalogFile(string catalogFile, string sourcePath, bool imageIsRelativeToCatalog)
        {
            if (!Directory.Exists(sourcePath))
                throw new DirectoryNotFoundException("The path containing the image files could not be found.");
            ShapeFileFeatureSource.CreateShapeFile(ShapeFileType.Polygon, catalogFile, CATALOG_COLUMNS, Encoding.GetEncoding(1252), OverwriteMode.Overwrite);
            var featureSource = new ShapeFileFeatureSource(catalogFile, ShapeFileReadWriteMode.ReadWrite);
            try
            {
                featureSource.Open();
                var xmlFiles = Directory.GetFiles(sourcePath, "*.xml");
                foreach ( var xmlFile in xmlFiles)
                {
                    var basemapItem = BasemapCatalogItem.ReadFromFile(xmlFile);
                    // An image path that stays unrooted after environment expansion is taken as
                    // relative to its XML file, so img\a.tif beside C:\src\a.xml becomes
                    // C:\src\img\a.tif, which MakeRelativePath then rewrites against the catalog
                    // file. Rooted paths are stored as written.
                    if (!Path.IsPathRooted(basemapItem.ImageFileName.ExpandEnvironmentVariables()))
                    {
                        var imagePath = Path.Combine(Path.GetDirectoryName(xmlFile), basemapItem.ImageFileName);
                        basemapItem.ImageFileName = imagePath.MakeRelativePath(catalogFile);
                    }
                    // Throws when a description has no RegionWkt, and the rows added before it
                    // stay in the file.
                    var basemapFeature = FeatureFromBasemapCatalogItem(basemapItem);
                    // Each feature gets its own transaction, so the earlier rows are committed
                    // before a later file fails.
                    featureSource.BeginTransaction();
                    featureSource.AddFeature(basemapFeature);
                    featureSource.CommitTransaction();
                }
            }
            finally
            {
                featureSource.Close();
            }
        }

        /// <summary>
        /// Each image's bounding box becomes its polygon, its file name without extension becomes
        /// IMG_ID and its bare file name becomes IMG_FILE; the other columns take the item's
        /// defaults. No encoding is passed, so the library default applies.
        /// </summary>
        public static void BuildCatalogFileFromImages(string fileName, string imagesPath)
        {
            if (!Directory.Exists(imagesPath))
                throw new DirectoryNotFoundException("The path containing the image files could not be found.");

            ShapeFileFeatureSource.CreateShapeFile(ShapeFileType.Polygon, fileName, CATALOG_COLUMNS);
            var featureSource = new ShapeFileFeatureSource(fileName, ShapeFileReadWriteMode.ReadWrite);
            featureSource.Open();
            var filePaths = Directory.GetFiles(imagesPath, "*.tif");
            foreach (var filePath in filePaths)
            {
                // The raster is opened only long enough to read its bounding box.
                var rasterLayer = RasterLayerFactory.Create(filePath);
                rasterLayer.Open();
                var region = rasterLayer.GetBoundingBox();
                rasterLayer.Close();

                var basemapItem = new BasemapCatalogItem
                {
                    ImageId = Path.GetFileNameWithoutExtension(filePath),
                    ImageFileName = Path.GetFileName(filePath),
                    RegionWkt = region.GetWellKnownText()
                };
                var feature = FeatureFromBasemapCatalogItem(basemapItem);

                featureSource.BeginTransaction();
                featureSource.AddFeature(feature);
                featureSource.CommitTransaction();
            }
            featureSource.Close();
        }


        /// <summary>
        /// The reverse of MapFeatureFromBasemapCatalogItem: string columns are copied as stored,
        /// numeric ones go through the ParseInt and ParseDouble string extensions, and RegionWkt is
        /// rebuilt from the feature's shape.
        /// </summary>
        public static BasemapCatalogItem FeatureToBasemapCatalogItem(Feature feature)
        {
            var catalogItem = new BasemapCatalogItem
            {
                ImageId = feature.ColumnValues["IMG_ID"],
                ImageHash = feature.ColumnValues["IMG_HASH"],
                ImageName = feature.ColumnValues["IMG_NAME"],
                ImageFileName = feature.ColumnValues["IMG_FILE"],
                ImageSRS = feature.ColumnValues["IMG_SRS"].ParseInt(0),
                ImageDescription = feature.ColumnValues["IMG_DESC"],
                MapId = feature.ColumnValues["MAP_ID"],
                MapScale = feature.ColumnValues["MAP_SCALE"].ParseDouble(0),
                UnitsSRS = feature.ColumnValues["UNITS_SRS"].ParseInt(0),
                RegionWkt = feature.GetShape().GetWellKnownText()
            };

            return catalogItem;
        }

        /// <summary>
        /// Rejects a null or empty RegionWkt with ArgumentException before any geometry is built
        /// from it.
        /// </summary>
        public static Feature FeatureFromBasemapCatalogItem(BasemapCatalogItem catalogItem)
        {
            if (string.IsNullOrEmpty(catalogItem.RegionWkt))
                throw new ArgumentException("Valid geometry must be specified", "RegionWkt");
            var feature = new Feature(catalogItem.RegionWkt);
            MapFeatureFromBasemapCatalogItem(catalogItem,feature);
            return feature ;
        }

        /// <summary>
        /// Uses Add, so the feature must not already hold these columns; both callers pass a newly
        /// built Feature. Numbers are stored through ToString, because every column value is a
        /// string.
        /// </summary>
        private static void MapFeatureFromBasemapCatalogItem(BasemapCatalogItem catalogItem, Feature feature)
        {
            feature.ColumnValues.Add("IMG_ID", catalogItem.ImageId);
            feature.ColumnValues.Add("IMG_HASH", catalogItem.ImageHash);
            feature.ColumnValues.Add("IMG_NAME", catalogItem.ImageName);
            feature.ColumnValues.Add("IMG_FILE", catalogItem.ImageFileName);
            feature.ColumnValues.Add("IMG_SRS", catalogItem.ImageSRS.ToString());
            feature.ColumnValues.Add("IMG_DESC", catalogItem.ImageDescription);
            feature.ColumnValues.Add("MAP_ID", catalogItem.MapId);
            feature.ColumnValues.Add("MAP_SCALE", catalogItem.MapScale.ToString());
            feature.ColumnValues.Add("UNITS_SRS", catalogItem.UnitsSRS.ToString());
        }

        /// <summary>
        /// Converts eagerly into a new List, so callers can enumerate the result after the feature
        /// source is closed.
        /// </summary>
        public static List<BasemapCatalogItem> FeaturesToBasemapCatalogItemList(IEnumerable<Feature> features)
        {
            var basemaps = new List<BasemapCatalogItem>();
            foreach (var feature in features)
            {
                basemaps.Add(FeatureToBasemapCatalogItem(feature));
            }
            return basemaps;
        }

        /// <summary>
        /// Parses the region's WKT on every call, so sorting a result parses each item's region at
        /// least once.
        /// </summary>
        private static bool BasemapContainsPoint(BasemapCatalogItem catalogItem, PointShape point)
        {
            var regionShape = BaseShape.CreateShapeFromWellKnownData(catalogItem.RegionWkt);
            return point.IsWithin(regionShape);
        }
    }
}
