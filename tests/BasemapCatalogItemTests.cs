/*
 * Checks the basemap catalog item model: validity, the IDataErrorInfo messages, writing to a file
 * and reading it back, DeepClone, and change notification. NewItem builds one fully filled item
 * that each test starts from, so any failure points at the single property a test changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Xunit;

namespace WELNEVEL.MapSuiteEx.Tests
{
    public class BasemapCatalogItemTests
    {
        internal static BasemapCatalogItem NewItem()
        {
            return new BasemapCatalogItem
            {
                ImageHash = "ABC",
                ImageSRS = 4326,
                UnitsSRS = 3857,
                ImageDescription = "harbour",
                ImageName = "chart",
                MapScale = 25000,
                ImageFileName = "chart.tif",
                MapId = "M1",
                RegionWkt = "POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))"
            };
        }

        /// <summary>
        /// Compares all ten properties one by one, ImageId included even though NewItem leaves it
        /// at its default, so a round trip that drops or alters any of them fails.
        /// </summary>
        private static void AssertSameFields(BasemapCatalogItem expected, BasemapCatalogItem actual)
        {
            Assert.Equal(expected.ImageId, actual.ImageId);
            Assert.Equal(expected.ImageHash, actual.ImageHash);
            Assert.Equal(expected.ImageSRS, actual.ImageSRS);
            Assert.Equal(expected.UnitsSRS, actual.UnitsSRS);
            Assert.Equal(expected.ImageDescription, actual.ImageDescription);
            Assert.Equal(expected.ImageName, actual.ImageName);
            Assert.Equal(expected.MapScale, actual.MapScale);
            Assert.Equal(expected.ImageFileName, actual.ImageFileName);
            Assert.Equal(expected.MapId, actual.MapId);
            Assert.Equal(expected.RegionWkt, actual.RegionWkt);
        }

        [Fact]
        public void FullItemIsValidAndBlankMapIdIsNot()
        {
            var item = NewItem();
            Assert.True(item.IsValid);
            // A MapId of only white space counts as blank, not as set.
            item.MapId = " ";
            Assert.False(item.IsValid);
        }

        [Fact]
        public void ErrorInfoGivesTheResourceMessages()
        {
            var item = NewItem();
            var errors = (IDataErrorInfo)item;
            // A property without an error gives null, not an empty string.
            Assert.Null(errors["MapId"]);
            item.ImageFileName = "";
            // The text breaks off inside the coordinate list, so it is not parseable Well Known
            // Text.
            item.RegionWkt = "POLYGON ((100 100, 120";
            Assert.Equal("ImageFileName cannot be blank.", errors["ImageFileName"]);
            Assert.Equal("Invalid Well Known Text Format. Format should be like POLYGON ((100 100, 120 120, 150 150)).", errors["RegionWkt"]);
        }

        [Fact]
        public void WriteThenReadGivesEveryFieldBack()
        {
            var item = NewItem();
            // GetTempFileName creates an empty file that WriteToFile then overwrites; the finally
            // block removes it even when an assertion fails.
            var file = Path.GetTempFileName();
            try
            {
                BasemapCatalogItem.WriteToFile(item, file);
                AssertSameFields(item, BasemapCatalogItem.ReadFromFile(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DeepCloneKeepsEveryField()
        {
            var item = NewItem();
            AssertSameFields(item, item.DeepClone());
        }

        [Fact]
        public void PropertyChangedNamesTheProperty()
        {
            var item = NewItem();
            var names = new List<string>();
            object sender = null;
            // The handler records both the sender and the name, so the test can check that exactly
            // one event is raised, for MapScale only, and that the item itself is the sender.
            item.PropertyChanged += (s, e) => { sender = s; names.Add(e.PropertyName); };
            item.MapScale = 5000;
            Assert.Equal(new[] { "MapScale" }, names);
            Assert.Same(item, sender);
        }
    }
}
