/*
 * Picks a raster layer class from a file name's extension. The match ignores case and drops the
 * leading dot, so "Photo.TIF" becomes "tif" and gives a GeoTiffRasterLayer. An extension not in
 * the switch, or no extension at all, ends in NotSupportedException. SupportedFileTypes exposes
 * the same extension list for file dialogs or filters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ThinkGeo.MapSuite.Core;

namespace WELNEVEL.MapSuiteEx
{
    public static class RasterLayerFactory
    {
        /// <summary>
        /// This list must match the case labels in Create. An entry that appears only here would be
        /// advertised as supported but would throw.
        /// </summary>
        static string[] _supportedExtensions = new string[] { "ecw", "jp2", "tif", "tiff" };

        public static IEnumerable<string> SupportedFileTypes
        {
            get { return _supportedExtensions; }
        }

        public static RasterLayer Create(string imagePathFileName)
        {
            string ext = Path.GetExtension(imagePathFileName).ToLower().TrimStart(new char[] { '.' });
            switch (ext)
            {
                case "ecw":
                    return new EcwRasterLayer(imagePathFileName);
                case "jp2": //jpeg2000
                    return new Jpeg2000RasterLayer(imagePathFileName);
                case "tif":
                case "tiff": //geotiff
                    // GeoTIFF layers are set to the unmanaged LibTiff reader, thresholds from 0 to
                    // Double.MaxValue, and color rather than grayscale rendering.
                    GeoTiffRasterLayer geotiff = new GeoTiffRasterLayer(imagePathFileName);
                    geotiff.LibraryType = GeoTiffLibraryType.UnmanagedLibTiff;
                    geotiff.UpperThreshold = Double.MaxValue;
                    geotiff.LowerThreshold = 0;
                    geotiff.IsGrayscale = false;
                    return geotiff;
            }

            throw new NotSupportedException("File type creation is not supported.");
        }
    }
}
