/*
 * Stand-in for the shapefile feature source of the ThinkGeo MapSuite host library, which no
 * registry serves. Files are read and written through NetTopologySuite.IO.Esri.Shapefile; records
 * are held in memory between Open and Close, and a committed transaction writes the files anew.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Readers;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;

namespace ThinkGeo.MapSuite.Core
{
    /// <summary>Kinds of shapefile.</summary>
    public enum ShapeFileType
    {
        Polygon
    }

    /// <summary>How a shapefile is opened.</summary>
    public enum ShapeFileReadWriteMode
    {
        ReadOnly,
        ReadWrite
    }

    /// <summary>What to do with files that are already there.</summary>
    public enum OverwriteMode
    {
        Overwrite
    }

    /// <summary>Which columns come back with features.</summary>
    public enum ReturningColumnsType
    {
        AllColumns
    }

    /// <summary>Types of DBF column.</summary>
    public enum DbfColumnType
    {
        Character,
        Numeric,
        Float
    }

    /// <summary>
    /// A column of a shapefile's DBF table.
    /// </summary>
    public class DbfColumn
    {
        private readonly string _columnName;
        private readonly DbfColumnType _columnType;
        private readonly int _length;
        private readonly int _decimalLength;

        /// <summary>A column of that name, type, width and number of decimals.</summary>
        public DbfColumn(string columnName, DbfColumnType columnType, int length, int decimalLength)
        {
            _columnName = columnName;
            _columnType = columnType;
            _length = length;
            _decimalLength = decimalLength;
        }

        internal DbfField ToField()
        {
            switch (_columnType)
            {
                case DbfColumnType.Character: return new DbfCharacterField(_columnName, _length);
                default: return _decimalLength == 0 ? (DbfField)new DbfNumericInt32Field(_columnName, _length) : new DbfNumericDoubleField(_columnName, _length, _decimalLength);
            }
        }
    }

    /// <summary>
    /// Features of a shapefile. Ids are record numbers as text; column values come back as trimmed
    /// text, "" for an empty field.
    /// </summary>
    public class ShapeFileFeatureSource
    {
        private readonly string _shapePathFilename;
        private readonly ShapeFileReadWriteMode _readWriteMode;
        private ShapeType _shapeType;
        private DbfField[] _fields;
        private Encoding _encoding;
        private List<Feature> _features;
        private List<Feature> _transaction;

        /// <summary>A read-only source of the shapefile <paramref name="shapePathFilename"/>.</summary>
        public ShapeFileFeatureSource(string shapePathFilename)
            : this(shapePathFilename, ShapeFileReadWriteMode.ReadOnly)
        {
        }

        /// <summary>A source of the shapefile <paramref name="shapePathFilename"/>.</summary>
        public ShapeFileFeatureSource(string shapePathFilename, ShapeFileReadWriteMode readWriteType)
        {
            _shapePathFilename = shapePathFilename;
            _readWriteMode = readWriteType;
        }

        /// <summary>An empty shapefile with those columns, replacing what is there.</summary>
        public static void CreateShapeFile(ShapeFileType shapeType, string shapePathFilename, IEnumerable<DbfColumn> databaseColumns)
        {
            Write(shapePathFilename, ShapeType.Polygon, databaseColumns.Select(c => c.ToField()).ToArray(), null, new Feature[0]);
        }

        /// <summary>An empty shapefile with those columns in that encoding, replacing what is there.</summary>
        public static void CreateShapeFile(ShapeFileType shapeType, string shapePathFilename, IEnumerable<DbfColumn> databaseColumns, Encoding encoding, OverwriteMode overwriteMode)
        {
            Write(shapePathFilename, ShapeType.Polygon, databaseColumns.Select(c => c.ToField()).ToArray(), encoding, new Feature[0]);
        }

        /// <summary>Reads the records.</summary>
        public void Open()
        {
            _features = new List<Feature>();
            // Each read gets its own options: the reader keeps per-file state on them, and the
            // library's shared default would be written by every reader at once.
            using (var reader = Shapefile.OpenRead(_shapePathFilename, new ShapefileReaderOptions()))
            {
                _shapeType = reader.ShapeType;
                _fields = reader.Fields.ToArray();
                _encoding = reader.Encoding;
                while (reader.Read())
                {
                    // A record of one polygon comes back as that polygon.
                    var geometry = reader.Geometry.NumGeometries == 1 ? reader.Geometry.GetGeometryN(0) : reader.Geometry;
                    var feature = new Feature(BaseShape.FromGeometry(geometry), (_features.Count + 1).ToString(CultureInfo.InvariantCulture));
                    foreach (var field in _fields)
                    {
                        feature.ColumnValues[field.Name] = field.Value == null ? "" : Convert.ToString(field.Value, CultureInfo.CurrentCulture).Trim();
                    }
                    _features.Add(feature);
                }
            }
        }

        /// <summary>Lets go of the records.</summary>
        public void Close()
        {
            _features = null;
            _transaction = null;
        }

        /// <summary>Every feature.</summary>
        public Collection<Feature> GetAllFeatures(ReturningColumnsType returningColumnType)
        {
            return new Collection<Feature>(_features.ToList());
        }

        /// <summary>The features whose shape meets <paramref name="boundingBox"/>.</summary>
        public Collection<Feature> GetFeaturesInsideBoundingBox(RectangleShape boundingBox, ReturningColumnsType returningColumnType)
        {
            var box = boundingBox.ToGeometry();
            return new Collection<Feature>(_features.Where(f => f.Shape.ToGeometry().Intersects(box)).ToList());
        }

        /// <summary>The features whose column holds <paramref name="columnValue"/>.</summary>
        public Collection<Feature> GetFeaturesByColumnValue(string columnName, string columnValue)
        {
            return new Collection<Feature>(_features.Where(f => f.ColumnValues[columnName] == columnValue).ToList());
        }

        /// <summary>The box round every feature; null when there is none.</summary>
        public RectangleShape GetBoundingBox()
        {
            if (_features.Count == 0) return null;
            var envelope = new Envelope();
            foreach (var feature in _features) envelope.ExpandToInclude(feature.Shape.ToGeometry().EnvelopeInternal);
            return new RectangleShape(envelope.MinX, envelope.MaxY, envelope.MaxX, envelope.MinY);
        }

        /// <summary>Starts collecting changes.</summary>
        public void BeginTransaction()
        {
            if (_readWriteMode != ShapeFileReadWriteMode.ReadWrite) throw new InvalidOperationException("The shapefile is open read-only.");
            _transaction = _features.ToList();
        }

        /// <summary>Adds a record.</summary>
        public void AddFeature(Feature feature)
        {
            _transaction.Add(feature);
        }

        /// <summary>Replaces the record of the feature's Id.</summary>
        public void UpdateFeature(Feature feature)
        {
            _transaction[_transaction.FindIndex(f => f.Id == feature.Id)] = feature;
        }

        /// <summary>Removes the record of <paramref name="id"/>.</summary>
        public void DeleteFeature(string id)
        {
            _transaction.RemoveAll(f => f.Id == id);
        }

        /// <summary>Writes the files with the collected changes and reads them again.</summary>
        public void CommitTransaction()
        {
            Write(_shapePathFilename, _shapeType, _fields, _encoding, _transaction);
            Open();
        }

        private static void Write(string shapePathFilename, ShapeType shapeType, DbfField[] fields, Encoding encoding, IEnumerable<Feature> features)
        {
            var options = new ShapefileWriterOptions(shapeType, fields);
            if (encoding != null) options.Encoding = encoding;
            using (var writer = Shapefile.OpenWrite(shapePathFilename, options))
            {
                foreach (var feature in features)
                {
                    writer.Geometry = feature.Shape.ToGeometry();
                    foreach (var field in fields)
                    {
                        string text;
                        feature.ColumnValues.TryGetValue(field.Name, out text);
                        field.Value = ToFieldValue(field, text);
                    }
                    writer.Write();
                }
            }
        }

        private static object ToFieldValue(DbfField field, string text)
        {
            if (field is DbfCharacterField) return text;
            double number;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number)) return null;
            if (field is DbfNumericInt32Field) return (int)Math.Round(number);
            return number;
        }
    }
}
