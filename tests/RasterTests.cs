/*
 * Checks the raster side of the library. RasterLayerFactory picks a layer class from the file
 * extension and refuses any other file. A catalogue built from a folder of rasters takes each
 * region from the raster itself. Thumbnails are returned only for an existing image whose MD5
 * matches the item. RotatedRasterLayer turns a wrapped layer by its RotationProjection angle. Each
 * test writes its rasters into the Folder given by TemporaryFolderTest, through the Painting
 * helpers.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using ThinkGeo.MapSuite.Core;
using Xunit;

namespace WELNEVEL.MapSuiteEx.Tests
{
    public sealed class RasterTests : TemporaryFolderTest
    {

        [Theory]
        [InlineData("a.ecw", typeof(EcwRasterLayer))]
        [InlineData("a.jp2", typeof(Jpeg2000RasterLayer))]
        [InlineData("Photo.TIF", typeof(GeoTiffRasterLayer))]
        [InlineData("a.tiff", typeof(GeoTiffRasterLayer))]
        public void FactoryPicksTheLayerByExtension(string file, Type expected)
        {
            // Photo.TIF and a.tiff both give GeoTiffRasterLayer, so the extension is matched
            // without regard to case and both TIFF spellings are accepted.
            Assert.IsType(expected, RasterLayerFactory.Create(file));
        }

        [Fact]
        public void FactorySetsGeoTiffReadingAndListsItsTypes()
        {
            var geotiff = (GeoTiffRasterLayer)RasterLayerFactory.Create("Photo.TIF");
            Assert.Equal(GeoTiffLibraryType.UnmanagedLibTiff, geotiff.LibraryType);
            Assert.Equal(double.MaxValue, geotiff.UpperThreshold);
            Assert.Equal(0, geotiff.LowerThreshold);
            Assert.False(geotiff.IsGrayscale);
            // SupportedFileTypes lists extensions in lower case, without dots and in alphabetical
            // order; Assert.Equal compares the sequence, so the order matters.
            Assert.Equal(new[] { "ecw", "jp2", "tif", "tiff" }, RasterLayerFactory.SupportedFileTypes);
        }

        [Theory]
        [InlineData("a.png")]
        [InlineData("noextension")]
        public void FactoryRefusesOtherFiles(string file)
        {
            // A name with no extension fails with the same exception as an unknown extension.
            Assert.Throws<NotSupportedException>(() => RasterLayerFactory.Create(file));
        }

        [Fact]
        public void BuildCatalogFileFromImagesTakesRegionsFromRasters()
        {
            // The assertions below show this raster covering a 100-unit square whose lower-left
            // corner is (200, 300): x runs 200..300 and y runs 300..400.
            Painting.SaveRaster(Folder, "north", 200, 300, Color.Blue);
            var catalogFile = Path.Combine(Folder, "catalog.shp");
            ShpBasemapCatalog.BuildCatalogFileFromImages(catalogFile, Folder);
            // Single needs exactly one item, so catalog.shp and its companion files in the same
            // folder are not taken as images.
            var item = new ShpBasemapCatalog(catalogFile).FindAll().Single();
            Assert.Equal("north", item.ImageId);
            // The id is the file name without its extension, and the file name is stored relative
            // to the catalogue, which here is just the bare name.
            Assert.Equal("north.tif", item.ImageFileName);
            var region = BaseShape.CreateShapeFromWellKnownData(item.RegionWkt).GetBoundingBox();
            Assert.Equal(new[] { 200.0, 400, 300, 300 }, new[] { region.UpperLeftPoint.X, region.UpperLeftPoint.Y, region.LowerRightPoint.X, region.LowerRightPoint.Y });
            Assert.Equal(new ShpBasemapCatalog(catalogFile).GetImageBoundingBoxAsWkt("north.tif"), new RectangleShape(200, 400, 300, 300).GetWellKnownText());
        }

        [Fact]
        public void ThumbnailNeedsTheImageAndAMatchingHash()
        {
            var image = Painting.SaveRaster(Folder, "a", 0, 0, Color.Blue);
            File.WriteAllText(image + ".thumb", "thumbnail");
            var catalog = new ShpBasemapCatalog(Path.Combine(Folder, "catalog.shp"));
            var item = new BasemapCatalogItem { ImageFileName = "a.tif", ImageHash = HashUtils.GetMD5AsString(image) };
            // The thumbnail is the image path plus .thumb, returned as a file URI, and it is found
            // only because ImageHash equals the image's MD5.
            Assert.Equal(new Uri("file:///" + image + ".thumb"), catalog.GetThumbnail(item));

            // A catalogue named by a relative path with a folder part.
            var local = Directory.CreateDirectory(Guid.NewGuid().ToString()).Name;
            try
            {
                var localImage = Painting.SaveRaster(local, "a", 0, 0, Color.Blue);
                File.WriteAllText(localImage + ".thumb", "thumbnail");
                // The item still carries the first image's MD5, so this passes only because this
                // raster, painted with the same arguments, hashes the same and the relative
                // catalogue folder is resolved.
                Assert.NotNull(new ShpBasemapCatalog(Path.Combine(local, "catalog.shp")).GetThumbnail(item));
            }
            finally
            {
                // This folder is made under the current directory, outside Folder, so it is
                // removed here.
                Directory.Delete(local, true);
            }

            File.AppendAllText(image, "changed");
            // Appending changes the MD5, so a stale thumbnail gives null instead of a URI.
            Assert.Null(catalog.GetThumbnail(item));

            item.ImageFileName = "missing.tif";
            // A missing image throws rather than returning null, which keeps it apart from a hash
            // mismatch.
            Assert.Throws<FileNotFoundException>(() => catalog.GetThumbnail(item));
        }

        [Fact]
        public void RotatedRasterIsTurnedByTheProjectionAngle()
        {
            var layer = new RotatedRasterLayer(RasterLayerFactory.Create(Painting.SaveRaster(Folder, "a", 0, 0, Color.Blue)));
            layer.Projection = new RotationProjection { Angle = 90 };
            layer.Open();
            // Turned a quarter counter-clockwise round (0, 0), the raster covers (-100..0, 0..100)
            // and its red upper-left corner comes to the lower left.
            var bitmap = Painting.Draw(new RectangleShape(-100, 100, 0, 0), c => layer.Draw(c, new Collection<SimpleCandidate>()));
            // Pixel rows grow downward, so row 92 lies near the bottom of the bitmap.
            Assert.True(Painting.IsRed(bitmap.GetPixel(8, 92)));
            Assert.True(Painting.IsBlue(bitmap.GetPixel(8, 8)));
            Assert.True(Painting.IsBlue(bitmap.GetPixel(92, 92)));
            // Panned away from the raster, nothing is drawn.
            bitmap = Painting.Draw(new RectangleShape(500, 600, 600, 500), c => layer.Draw(c, new Collection<SimpleCandidate>()));
            // White is the background that Painting.Draw leaves where nothing is painted.
            Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(50, 50).ToArgb());
        }
    }
}
