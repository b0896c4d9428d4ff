using System;
using System.IO;

namespace WELNEVEL.SystemEx.Extension.StringExtensions
{
    /// <summary>
    /// Parsing and path helpers for strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// The number in the text, read with the current culture, or <paramref name="defaultValue"/>
        /// for null or unparsable text.
        /// </summary>
        public static double ParseDouble(this string text, double defaultValue)
        {
            double result;
            return double.TryParse(text, out result) ? result : defaultValue;
        }

        /// <summary>
        /// The whole number in the text, or <paramref name="defaultValue"/> for null or unparsable
        /// text.
        /// </summary>
        public static int ParseInt(this string text, int defaultValue)
        {
            int result;
            return int.TryParse(text, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Replaces each %NAME% with the value of that environment variable.
        /// </summary>
        public static string EvaluateEnvironmentVariables(this string text)
        {
            return Environment.ExpandEnvironmentVariables(text);
        }

        /// <summary>
        /// Replaces each %NAME% with the value of that environment variable.
        /// </summary>
        public static string ExpandEnvironmentVariables(this string text)
        {
            return Environment.ExpandEnvironmentVariables(text);
        }

        /// <summary>
        /// The path of <paramref name="path"/> relative to the folder of the file
        /// <paramref name="relativeTo"/>; a path on another root comes back in full.
        /// </summary>
        public static string MakeRelativePath(this string path, string relativeTo)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(relativeTo)) + Path.DirectorySeparatorChar;
            var relative = new Uri(folder).MakeRelativeUri(new Uri(Path.GetFullPath(path)));
            return Uri.UnescapeDataString(relative.ToString()).Replace('/', Path.DirectorySeparatorChar);
        }
    }
}
