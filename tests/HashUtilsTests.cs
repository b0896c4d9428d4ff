/*
 * Checks that HashUtils hashes a file path, a stream and a byte array to the same MD5 text, and
 * that VerifyMD5 compares without regard to case.
 */
using System.IO;
using System.Text;
using Xunit;

namespace WELNEVEL.MapSuiteEx.Tests
{
    public class HashUtilsTests
    {
        /// <summary>
        /// The MD5 of the three ASCII bytes "abc", written as uppercase hex.
        /// </summary>
        private const string AbcMd5 = "900150983CD24FB0D6963F7D28E17F72";
        private static readonly byte[] Abc = Encoding.ASCII.GetBytes("abc");

        [Fact]
        public void Md5OfFileStreamAndBytesIsUppercaseHex()
        {
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, Abc);
            try
            {
                Assert.Equal(AbcMd5, HashUtils.GetMD5AsString(file));
                Assert.Equal(AbcMd5, HashUtils.GetMD5AsString(new MemoryStream(Abc)));
                Assert.Equal(AbcMd5, HashUtils.GetMD5AsString(Abc));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void VerifyMd5AcceptsEitherCaseAndRejectsAWrongHash()
        {
            Assert.True(HashUtils.VerifyMD5(Abc, AbcMd5));
            Assert.True(HashUtils.VerifyMD5(Abc, AbcMd5.ToLowerInvariant()));
            // This hash differs from the right one only in its first digit, so a prefix or partial
            // comparison would not pass.
            Assert.False(HashUtils.VerifyMD5(Abc, "000150983CD24FB0D6963F7D28E17F72"));
        }
    }
}
