/*
 * Computes MD5 digests of files, streams or byte arrays, as raw bytes or as uppercase hex text.
 * Verification recomputes the digest and compares it byte by byte. GetByteArray accepts hex in
 * either letter case, so the string overloads of VerifyMD5 match regardless of case.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;


namespace WELNEVEL.MapSuiteEx
{
    public static class HashUtils
    {
        public static string GetMD5AsString(string fileName) { 
            return GetMD5(fileName).GetString();
        }

        public static string GetMD5AsString(System.IO.Stream input)
        {
            return GetMD5(input).GetString();
        }

        public static string GetMD5AsString(byte[] input)
        {
            return GetMD5(input).GetString();
        }

        public static byte[] GetMD5(string fileName)
        {
            // FileShare.Read lets other readers open the file while it is hashed but keeps writers
            // out.
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return GetMD5(fileStream);
            }
        }

        public static byte[] GetMD5(Stream input)
        {
            var md5 = MD5.Create();
            // The hash covers the stream from its current position to its end.
            return md5.ComputeHash(input);
        }

        public static byte[] GetMD5(byte[] input)
        {
            var md5 = MD5.Create();
            return md5.ComputeHash(input);
        }

        public static bool VerifyMD5(string fileName, byte[] hash)
        {
            // SequenceEqual is false whenever the lengths differ, so a truncated or empty expected
            // hash never verifies.
            return GetMD5(fileName).SequenceEqual(hash);
        }
        public static bool VerifyMD5(Stream stream, byte[] hash)
        {
            return GetMD5(stream).SequenceEqual(hash);
        }

        public static bool VerifyMD5(byte[] input, byte[] hash)
        {
            return GetMD5(input).SequenceEqual(hash);
        }

        public static bool VerifyMD5(byte[] input, string hash)
        {
            return VerifyMD5(input, hash.GetByteArray());
        }

        public static bool VerifyMD5(string fileName, string hash)
        {
            return VerifyMD5(fileName, hash.GetByteArray());
        }

        public static bool VerifyMD5(Stream stream, string hash)
        {
            return VerifyMD5(stream, hash.GetByteArray());
        }

        public static string GetString(this byte[] barray)
        {
            char[] c = new char[barray.Length * 2];
            byte b;
            for (int i = 0; i < barray.Length; i++)
            {
                // Each byte becomes two characters, high nibble first. For example, 0x3C gives 3C.
                b = ((byte)(barray[i] >> 4));
                c[i * 2] = (char)(b > 9 ? b + 0x37 : b + 0x30);
                b = ((byte)(barray[i] & 0xF));
                c[i * 2 + 1] = (char)(b > 9 ? b + 0x37 : b + 0x30);
            }
            return new string(c);
        }

        public static byte[] GetByteArray(this string hex)
        {
            // An odd-length string drops its last character, and an empty string gives an empty
            // array.
            byte[] bytesArray = new byte[hex.Length / 2];
            for (int i = 0, length = bytesArray.Length; i < length; i++)
            {
                // Characters above F are read as lowercase letters, characters above 9 as
                // uppercase letters, and the rest as digits, so both a and A give 10.
                bytesArray[i] = (byte)(((hex[2 * i] > 'F' ? hex[2 * i] - 0x57 : hex[2 * i] > '9' ? hex[2 * i] - 0x37 : hex[2 * i] - 0x30)) << 4);
                bytesArray[i] |= (byte)(hex[2 * i + 1] > 'F' ? hex[2 * i + 1] - 0x57 : hex[2 * i + 1] > '9' ? hex[2 * i + 1] - 0x37 : hex[2 * i + 1] - 0x30);
            }
            return bytesArray;
        }
    }
}
