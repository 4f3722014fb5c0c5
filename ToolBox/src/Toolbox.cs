using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace ToolBox
{
    /// <summary>
    /// General helpers: hashes, program paths, string similarity and attribute lookup.
    /// </summary>
    public static class Toolbox
    {
        /// <summary>
        /// MD5 of the encoded text as 32 lower-case hex digits.
        /// </summary>
        public static string CalcMD5Hex(string text, Encoding encoding)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(encoding.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// The folder the program started from (with a trailing separator).
        /// </summary>
        public static string GetBasicPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// A relative file name made absolute under the startup folder; a rooted name stays as is.
        /// </summary>
        public static string ExpandRelativeFilenameToStartupDir(string relativeFileName)
        {
            return PathEx.ExpandRelativePath(GetBasicPath(), relativeFileName);
        }

        /// <summary>
        /// Similarity of two strings from their Levenshtein distance: 1 for equal strings, falling
        /// linearly with the distance relative to the longer string, and 0 once the distance is
        /// above <paramref name="maxDistance"/> or a string is null.
        /// </summary>
        public static double StringSimilarity(string a, string b, bool caseSensitive, int maxDistance)
        {
            if (a == null || b == null)
            {
                return 0;
            }
            if (!caseSensitive)
            {
                a = a.ToLowerInvariant();
                b = b.ToLowerInvariant();
            }
            int length = Math.Max(a.Length, b.Length);
            if (length == 0)
            {
                return 1;
            }
            int[] previous = Enumerable.Range(0, b.Length + 1).ToArray();
            for (int i = 1; i <= a.Length; i++)
            {
                int[] current = new int[b.Length + 1];
                current[0] = i;
                for (int j = 1; j <= b.Length; j++)
                {
                    int cost = a[i - 1] == b[j - 1] ? 0 : 1;
                    current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
                }
                previous = current;
            }
            int distance = previous[b.Length];
            return distance > maxDistance ? 0 : 1.0 - (double)distance / length;
        }

        /// <summary>
        /// The types of the assembly that carry the attribute.
        /// </summary>
        public static IEnumerable<Type> GetTypesWith<TAttribute>(Assembly assembly, bool inherit) where TAttribute : Attribute
        {
            return assembly.GetTypes().Where(t => t.IsDefined(typeof(TAttribute), inherit));
        }
    }
}
