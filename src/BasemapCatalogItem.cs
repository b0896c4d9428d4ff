/*
 * Holds the metadata for one basemap image in a catalog: identifiers, spatial reference codes,
 * scale, file name and a region as WKT. Every setter raises PropertyChanged so that bound views
 * refresh. Items are stored as XML through ReadFromFile and WriteToFile, which hand the work to
 * ObjectUtils helpers. Validation covers four properties, three mandatory strings and a region
 * that must parse as a shape. The same checks feed both the per-property IDataErrorInfo indexer
 * and IsValid, so callers can test an item without a UI.
 */
using System;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Xml.Serialization;
using WELNEVEL.SystemEx.Extension.ObjectExtensions;
using WELNEVEL.SystemEx.Utils;
using WELNEVEL.SystemEx.Localization;

namespace WELNEVEL.MapSuiteEx
{
    [Serializable]
    public class BasemapCatalogItem : INotifyPropertyChanged, IDataErrorInfo
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors
        public BasemapCatalogItem()
        {
            // A new item starts with a GUID string as its ImageId, so it passes ValidateImageId
            // until that value is cleared.
            ImageId = Guid.NewGuid().ToString();
            
        }
        #endregion
       
        #region Properties
        public string ImageId
        {
            get { return _imageId; }
            set { _imageId = value; PropertyChanged.Raise(() => ImageId); }
        }

        public string ImageHash
        {
            get { return _imageHash; }
            set { _imageHash = value; PropertyChanged.Raise(() => ImageHash); }
        }

        public int ImageSRS
        {
            get { return _imageSRS; }
            set { _imageSRS = value; PropertyChanged.Raise(() => ImageSRS); }
        }

        public int UnitsSRS
        {
            get { return _unitsSRS; }
            set { _unitsSRS = value; PropertyChanged.Raise(() => UnitsSRS); }
        }

        public string ImageDescription
        {
            get { return _imageDescription; }
            set { _imageDescription = value; PropertyChanged.Raise(() => ImageDescription); }
        }
       
        public string ImageName
        {
            get { return _imageName; }
            set { _imageName = value; PropertyChanged.Raise(() => ImageName); }
        }

        public double MapScale
        {
            get { return _mapScale; }
            set { _mapScale = value; PropertyChanged.Raise(() => MapScale); }
        }

        public string ImageFileName
        {
            get { return _imageFileName; }
            set { _imageFileName = value; PropertyChanged.Raise(() => ImageFileName); }
        }

        public string MapId
        {
            get { return _mapId; }
            set { _mapId = value; PropertyChanged.Raise(() => MapId); }
        }

        public string RegionWkt
        {
            get { return _regionWkt; }
            set { _regionWkt = value; PropertyChanged.Raise(() => RegionWkt); }
        }
        #endregion

        #region Utilities
        public static BasemapCatalogItem ReadFromFile(string file)
        {
            string xml = File.ReadAllText(file);

            return ObjectUtils.DeserializeXML<BasemapCatalogItem>(xml);
            
        }
        public static void WriteToFile(BasemapCatalogItem catalogItem, string file)
        {
            string xml = catalogItem.SeralizeObjectToXML<BasemapCatalogItem>();

            File.WriteAllText(file, xml);
            
        }
        #endregion

        #region Validations
        public bool IsValid
        {
            get
            {
                // Select is lazy, so All stops at the first property that returns a message. For
                // example, an item with a blank MapId is invalid without the WKT ever being
                // parsed.
                return ValidatedProperties.Select(GetValidationError).All(msg => msg == null);
            }
        }

        /// <summary>
        /// Names outside ValidatedProperties, such as ImageName, return null, so the binding
        /// reports no error for them. The names that pass the filter go to their matching Validate
        /// method.
        /// </summary>
        private string GetValidationError(string propertyName)
        {
            // the code only validate properties that shouold be validated
            if (Array.IndexOf(ValidatedProperties, propertyName) < 0)
                return null;

            string message = null;

            switch (propertyName)
            {
                case "MapId":
                    message = ValidateMapId();
                    break;
                case "ImageFileName":
                    message = ValidateImageFileName();
                    break;
                case "ImageId":
                    message = ValidateImageId();
                    break;
                case "RegionWkt":
                    message = ValidateRegionWkt();
                    break;
                    
                default:
                    break;
            }

            return message;
        }
        private string ValidateMapId()
        {
           

            // IsStringMissing counts null, empty and whitespace-only strings as missing. The
            // localised template gets the property name as its argument.
            return IsStringMissing(MapId) ? string.Format(ATranslator<TH>.Localise("validation_mandatory_field"), "MapId") : null;
        }
        private string ValidateImageFileName()
        {
            

            return IsStringMissing(ImageFileName) ? string.Format(ATranslator<TH>.Localise("validation_mandatory_field"), "ImageFileName") : null;
        }
        private string ValidateImageId()
        {


            return IsStringMissing(ImageId) ? string.Format(ATranslator<TH>.Localise("validation_mandatory_field"), "ImageId") : null;
        }
        private string ValidateRegionWkt()
        {
            try
            {
                // The shape that is built is thrown away, so this call only checks that the WKT
                // parses. Only an ArgumentException turns into a validation message; any other
                // exception leaves the indexer and IsValid.
                ThinkGeo.MapSuite.Core.BaseShape.CreateShapeFromWellKnownData(RegionWkt);
            }
            catch (ArgumentException)
            {
                return ATranslator<TH>.Localise("validation_region_wkt_format");
            }


            return null;
        }
        
        private static bool IsStringMissing(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
        #endregion

        #region IDataErrorInfo Members

        string IDataErrorInfo.this[string propertyName]
        {
            get { return GetValidationError(propertyName); }
        }

        /// <summary>
        /// There is no object-level error; problems are reported only per property through the
        /// indexer.
        /// </summary>
        string IDataErrorInfo.Error
        {
            get { return null; }
        }
        #endregion
        /// <summary>
        /// All ten properties are copied, ImageId included, so the clone's constructor-made GUID is
        /// replaced and the clone shares the source's id. The copied values are strings and
        /// numbers, so sharing the string references is safe because strings are immutable.
        /// </summary>
        public BasemapCatalogItem DeepClone()
        {
            return new BasemapCatalogItem() { ImageDescription = this.ImageDescription, ImageFileName = this.ImageFileName, ImageHash = this.ImageHash, ImageId = this.ImageId, ImageName = this.ImageName, ImageSRS = this.ImageSRS, UnitsSRS = this.UnitsSRS, MapId = this.MapId, MapScale = this.MapScale, RegionWkt = this.RegionWkt };
        }
        private string _imageId;
        private string _imageHash;
        private int _imageSRS;
        private int _unitsSRS;
        private string _imageDescription;
        private string _imageName;
        private double _mapScale;
        private string _imageFileName;
        private string _mapId;
        private string _regionWkt;
        /// <summary>
        /// Each name must match both a property name and a case in GetValidationError. A name
        /// listed here without a case there would always count as valid.
        /// </summary>
        private static readonly string[] ValidatedProperties = new[] { "MapId", "ImageFileName", "ImageId", "RegionWkt" };
    }
}
