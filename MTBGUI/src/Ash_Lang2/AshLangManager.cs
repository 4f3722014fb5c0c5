using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LangID2.Interop;

namespace Ash_Lang2
{
    /// <summary>
    /// Keeps the language files of each application and the texts of the current language.
    /// A language file is named &lt;prefix&gt;&lt;language id&gt;.lng, e.g. "MP3CF-en-US.lng", and holds
    /// UTF-8 lines "key=text"; \r and \n in a text are escapes, lines starting with '#' are comments.
    /// </summary>
    public static class AshLangManager
    {
        private class LanguageFile
        {
            public string Path;
            public LanguageID Language;
        }

        private static readonly Dictionary<string, List<LanguageFile>> _files = new Dictionary<string, List<LanguageFile>>(StringComparer.OrdinalIgnoreCase);
        private static Dictionary<string, string> _texts = new Dictionary<string, string>();
        private static LanguageID _currentLanguage = new LanguageID(string.Empty);

        /// <summary>
        /// Raised after the current language has changed; listeners read their texts again.
        /// </summary>
        public static event EventHandler LanguageChanged;

        /// <summary>
        /// Registers the language files "&lt;langFolder&gt;&lt;filePrefix&gt;*.lng" for <paramref name="appId"/>.
        /// </summary>
        public static void Add(string langFolder, string filePrefix, string appId)
        {
            var files = new List<LanguageFile>();
            if (Directory.Exists(langFolder))
            {
                foreach (var path in Directory.GetFiles(langFolder, filePrefix + "*.lng").OrderBy(p => p, StringComparer.OrdinalIgnoreCase))
                {
                    var id = Path.GetFileNameWithoutExtension(path).Substring(filePrefix.Length);
                    files.Add(new LanguageFile { Path = path, Language = new LanguageID(id) });
                }
            }

            _files[appId] = files;
            LoadTexts();
        }

        /// <summary>
        /// The active language. Setting it loads its texts (the file of the same id, else one of
        /// the same primary language) and raises <see cref="LanguageChanged"/>.
        /// </summary>
        public static LanguageID CurrentLanguage
        {
            get { return _currentLanguage; }
            set
            {
                _currentLanguage = value ?? new LanguageID(string.Empty);
                LoadTexts();

                var handler = LanguageChanged;
                if (handler != null)
                {
                    handler(null, EventArgs.Empty);
                }
            }
        }

        public static int GetLanguageCount(string appId)
        {
            return GetFiles(appId).Count;
        }

        /// <summary>
        /// The file name of language number <paramref name="index"/> of <paramref name="appId"/>.
        /// </summary>
        public static string GetLanguageFile(string appId, int index)
        {
            return Path.GetFileName(GetFiles(appId)[index].Path);
        }

        public static LanguageID GetLanguage(string appId, int index)
        {
            return GetFiles(appId)[index].Language;
        }

        internal static bool TryGetText(string key, out string text)
        {
            return _texts.TryGetValue(key, out text);
        }

        private static List<LanguageFile> GetFiles(string appId)
        {
            List<LanguageFile> files;
            return _files.TryGetValue(appId, out files) ? files : new List<LanguageFile>();
        }

        private static void LoadTexts()
        {
            var texts = new Dictionary<string, string>();
            foreach (var files in _files.Values)
            {
                var file = files.FirstOrDefault(f => string.Equals(f.Language.FullID, _currentLanguage.FullID, StringComparison.OrdinalIgnoreCase))
                           ?? files.FirstOrDefault(f => string.Equals(f.Language.PrimaryID, _currentLanguage.PrimaryID, StringComparison.OrdinalIgnoreCase));
                if (file == null)
                {
                    continue;
                }

                foreach (var line in File.ReadAllLines(file.Path, Encoding.UTF8))
                {
                    var separator = line.IndexOf('=');
                    if (line.StartsWith("#") || separator <= 0)
                    {
                        continue;
                    }
                    texts[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Replace("\\r", "\r").Replace("\\n", "\n");
                }
            }
            _texts = texts;
        }
    }
}
