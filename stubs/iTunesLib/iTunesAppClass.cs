// Stands in for the iTunes application COM object (coclass iTunesApp of the iTunes type
// library). Its library is a folder of media files: every media file beneath it is a library
// track, every subfolder (at any depth) is a playlist holding the files beneath it.
// The folder is named by the environment variable ITUNES_LIBRARY_FOLDER or, when that is not
// set, by the appSettings key "iTunesLibraryFolder" of the program's config file.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace iTunesLib
{
    /// <summary>
    /// The application object; creating it "starts iTunes" by reading the library folder.
    /// </summary>
    public class iTunesAppClass
    {
        public const string LibraryFolderVariable = "ITUNES_LIBRARY_FOLDER";
        public const string LibraryFolderSetting = "iTunesLibraryFolder";

        // HRESULT of a COM class that is not registered (iTunes not installed).
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        // File types iTunes accepts into its library.
        private static readonly HashSet<string> MediaExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".mp3", ".m4a", ".m4b", ".m4p", ".aac", ".aif", ".aiff", ".aifc", ".wav", ".mp4", ".m4v", ".mov"
        };

        /// <summary>
        /// Reads the library folder; without one (no folder configured, or it does not exist)
        /// it fails as creating the COM object fails when iTunes is not installed.
        /// </summary>
        public iTunesAppClass()
        {
            string folder = Environment.GetEnvironmentVariable(LibraryFolderVariable);
            if (string.IsNullOrEmpty(folder))
                folder = ConfigurationManager.AppSettings[LibraryFolderSetting];
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                throw new COMException("iTunes library folder not found (" + LibraryFolderVariable + ")", REGDB_E_CLASSNOTREG);
            folder = Path.GetFullPath(folder);

            var files = Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
                .Where(path => MediaExtensions.Contains(Path.GetExtension(path)))
                .OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
                .Select((path, i) => new LibraryFile(path, i + 1))
                .ToList();

            int playlistID = 1;
            var libraryPlaylist = new LibraryPlaylist(playlistID++, "Library", files);
            var playlists = new List<IITPlaylist> { libraryPlaylist };
            foreach (var dir in Directory.EnumerateDirectories(folder, "*", SearchOption.AllDirectories).OrderBy(path => path, StringComparer.OrdinalIgnoreCase))
            {
                string prefix = dir + Path.DirectorySeparatorChar;
                playlists.Add(new LibraryPlaylist(playlistID++, Path.GetFileName(dir), files.Where(f => f.Path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))));
            }

            LibraryPlaylist = libraryPlaylist;
            LibrarySource = new LibrarySource(playlists);
        }

        public IITLibraryPlaylist LibraryPlaylist { get; }

        public IITSource LibrarySource { get; }
    }
}
