namespace ToolBox
{
    using System;
    using System.IO;
    using System.Collections.Specialized;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Windows;
    using System.Linq;
    using System.Runtime.InteropServices;

    public class PathEx
    {
        public PathEx()
        {
        }

        /// <summary>
        /// RelativePathTo((absolute)"c:\program files\stuff\where\i\want\", (absolute)"c:\windows\test\another_test\it.xml"); -> "..\..\..\..\..\windows\test\another_test\it.xml"
        /// </summary>
        public static string RelativePathTo(string BaseDirectory,
                                            string AFullPath)
        {
            if (BaseDirectory == null)
                throw new ArgumentNullException("BaseDirectory");

            if (AFullPath == null)
                throw new ArgumentNullException("AFullPath");

            // Roots are compared only when both paths are rooted, ignoring case. "c:\a" and "d:\b"
            // throw here.
            if (IsRootedPath(BaseDirectory) && IsRootedPath(AFullPath) && string.Compare(Path.GetPathRoot(BaseDirectory), Path.GetPathRoot(AFullPath), true) != 0)
                throw new ArgumentException(String.Format("Path [{0}] and [{1}] are having different root path", BaseDirectory, AFullPath));

            StringCollection Result = new StringCollection();

            int CommonPath;
            // Only the platform separator splits, so "/" stays inside a segment. A trailing
            // separator yields an empty last segment.
            string[] BasePath = BaseDirectory.Split(Path.DirectorySeparatorChar);
            string[] DestPath = AFullPath.Split(Path.DirectorySeparatorChar);


            // Find largest common path (If EXISTS)
            int ShortestPath = Math.Min(BasePath.Length, DestPath.Length);
            CommonPath = -1;
            // Segments compare ignoring case. The common part must start at the first segment, so
            // two relative paths with different first folders throw below.
            for (int i = 0; i < ShortestPath; i++)
            {
                // Stop here for non-equals strings
                if (string.Compare(BasePath[i], DestPath[i], true) != 0)
                    break;

                // Common path found
                CommonPath = i;
            }
            // No common path founds
            if (CommonPath == -1)
                throw new ArgumentException(String.Format("Path [{0}] and [{1}] do not have any common path", BaseDirectory, AFullPath));


            // Navigate up, up to common path (If any)
            for (int i = CommonPath + 1; i < BasePath.Length; i++)
            {
                // Omit empty folder (for example "\\foo\bar\")
                if (BasePath[i].Length > 0)
                    Result.Add("..");
            }

            // Copy needed structure to reach destination
            for (int i = CommonPath + 1; i < DestPath.Length; i++)
                Result.Add(DestPath[i]);

            // E.g. base "c:\a\b" and "c:\a\c\d.txt" share "c:" and "a"; "b" becomes "..", giving
            // "..\c\d.txt". Equal paths give an empty string. A trailing separator on AFullPath is
            // kept in the result.
            string[] ResultTabWeb = new string[Result.Count];
            Result.CopyTo(ResultTabWeb, 0);
            return string.Join(Path.DirectorySeparatorChar.ToString(), ResultTabWeb);
        }

        /// <summary>
        /// Доплняет относительный путь до Base path
        /// 
        /// ExpandRelativePath("c:\test", ".\1.jpg") -> "c:\test\1.jpg"
        /// </summary>
        /// <exception cref="ArgumentNullException">IF BasePath = non rooted (IsRelative(BasePath)==True) => exception</exception>
        public static string ExpandRelativePath(string BasePath,
                                                string RelativePath)
        {
            // Null or empty RelativePath counts as relative. An empty one yields BasePath itself,
            // and null makes Path.Combine throw.
            if (IsRelative(RelativePath))
            {
                // BasePath is checked only when it is needed, so a rooted RelativePath comes back
                // even with a relative BasePath. Argument errors here surface as
                // ArgumentNullException.
                if (!IsRootedPath(BasePath))
                    throw new ArgumentNullException("BasePath must be rooted");

                // Обработка исключительных случаев (.\foo\bar.jpg)
                if (RelativePath.StartsWith(@".\", StringComparison.InvariantCultureIgnoreCase))
                {
                    RelativePath = RelativePath.Remove(0, 2);
                }
                // GetFullPath resolves "..", e.g. ("c:\test", "..\1.jpg") gives "c:\1.jpg".
                return Path.GetFullPath(Path.Combine(BasePath, RelativePath));
            }

            // Если путь уже содержит Path root, то результат будет таким же как и передан path
            return RelativePath;
        }

        /// <summary>
        /// The result is relative to NewBasePath, e.g. ("c:\a", "c:\b", "x.jpg") gives
        /// "..\a\x.jpg". Both bases must share a root, or RelativePathTo throws.
        /// </summary>
        public static string ChangeBasePath(string OldBasePath,
                                            string NewBasePath,
                                            string RelativePath)
        {
            //
            // Проверяем все базовые пути, должны быть rooted
            //
            if (!IsRootedPath(OldBasePath))
                throw new ArgumentNullException("Old Base Path must be rooted");

            if (!IsRootedPath(NewBasePath))
                throw new ArgumentNullException("New Base Path must be rooted");

            // A null or empty RelativePath passes this check.
            if (!IsRelative(RelativePath))
                throw new ArgumentNullException("RelativePath must be relative");

            //
            // Запоняем полный путь
            //
            string FullPath = ExpandRelativePath(OldBasePath, RelativePath);
            
            //
            // Возвращаем относительный путь до основного пути
            //
            return RelativePathTo(NewBasePath, FullPath);
        }

        /// <summary>
        /// Проверяем, является ли путь относительным
        /// </summary>
        public static bool IsRelative(string aPath)
        {
            // Null and empty count as relative, so IsRootedPath is false for them.
            if (string.IsNullOrEmpty(aPath)) return true;
            try
            {
                // A path that starts with a single separator, like "\foo", has the root "\" and
                // counts as rooted even though it names no drive.
                var root = Path.GetPathRoot(aPath);
                return string.IsNullOrEmpty(root) || root.Equals(@".\", StringComparison.InvariantCultureIgnoreCase);
            }
            catch 
            {
                // Paths that GetPathRoot rejects, such as ones with invalid characters, are
                // treated as relative.
                return true;
            }
               
        }

        public static bool IsRootedPath(string aPath)
        {
            return !IsRelative(aPath);
        }

        #region IncludePathDelimiter

        /// <summary>
        /// define is current path is directory, and "include" the "\" end char
        /// </summary>
        /// <param name="path"></param>
        public static void IncludePathDelimiter(ref string path)
        {
            path = PathEx.IncludePathDelimiter(path);
        }

        /// <summary>
        /// define is current path is directory, and "include" the "\" end char
        /// </summary>
        /// <param name="path"></param>
        /// <returns><c>string</c></returns>
        public static string IncludePathDelimiter(string path)
        {
            // Null and empty come back unchanged. Only the platform separator is checked, so
            // "c:/a/" still gets one appended.
            if (!string.IsNullOrEmpty(path))
            {
                if (!path.EndsWith((Path.DirectorySeparatorChar).ToString()))
                {
                    return path + Path.DirectorySeparatorChar;
                }
            }
            return path;
        }

        #endregion IncludePathDelimiter

        #region IsDirectory
        /// <summary>
        /// Является ли папкой
        /// </summary>
        /// <param name="path"></param>
        /// <returns>bool</returns>
        public static bool IsDirectory(string path)
        {
            // Also true for a path that does not exist but ends in a separator, and for null or
            // empty, since their file name part is empty.
            return Directory.Exists(path) || String.IsNullOrEmpty(Path.GetFileName(path));
        }
        #endregion IsDirectory

        #region GetUserAppDataPath
        /// <summary>
        /// Получить UserData\Application Directory
        /// </summary>
        /// <param name="CreateDir">Флаг указывающий создать ли такую папку, если она не была найдена</param>
        /// <returns>string</returns>
        public static string GetUserAppDataPath(bool CreateDir)
        {
            string sTempStr = string.Empty;
            sTempStr = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // The entry assembly is null when the process was not started from a managed
            // executable; the domain's friendly name is used then.
            Assembly oCurAssembly = Assembly.GetEntryAssembly();
            if (oCurAssembly != null)
            {
                //we need to know the company name for generating the directory structure
                Type oCompanyAttribType = typeof(AssemblyCompanyAttribute);
                object[] oCompanyAttribs = oCurAssembly.GetCustomAttributes(oCompanyAttribType, false);

                // The entry assembly must carry AssemblyCompanyAttribute; without it this index
                // throws.
                AssemblyCompanyAttribute oComapnyAttrib = (AssemblyCompanyAttribute)oCompanyAttribs[0];
                //include the company name directory
                sTempStr = Path.Combine(sTempStr, oComapnyAttrib.Company);
                //include the app name directory
                sTempStr = Path.Combine(sTempStr, oCurAssembly.GetName().Name);
            }
            else
            {
                sTempStr = Path.Combine(sTempStr, AppDomain.CurrentDomain.FriendlyName);
            }

            if (CreateDir && !Directory.Exists(sTempStr))
            {
                // Creates any missing parent folders too. The path is
                // LocalApplicationData\company\app name.
                Directory.CreateDirectory(sTempStr);
            }

            return sTempStr;
        }
        #endregion

        #region GetShortPath
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern int GetShortPathName(string longPath, StringBuilder shortPath,
           int buffer);

        public static string GetShortPath(string longPath)
        {
            // Capacity 255 limits the result. The call's return value is not checked, so when
            // nothing is written the result is an empty string.
            StringBuilder shortPath = new StringBuilder(255);

            GetShortPathName(longPath, shortPath, shortPath.Capacity);
            return shortPath.ToString();
        }
        #endregion

        public static string RemoveInvalidCharacters(string fileName, char replaceWithChar)
        {
            var invalidFileNameChars = Path.GetInvalidFileNameChars();
            // Each invalid character is replaced in turn, e.g. "a:b?.txt" with '_' gives
            // "a_b_.txt". A null fileName throws.
            return invalidFileNameChars
                .Aggregate(fileName, (current, invalidChar) => current.Replace(invalidChar, replaceWithChar));
        }
    }
}
