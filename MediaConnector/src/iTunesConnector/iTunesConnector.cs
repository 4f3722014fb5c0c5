/*
 * Reads an iTunes library through its COM interface and turns it into media items and playlist
 * containers. Available checks the registry, and ConnectToITunes creates the COM root object; the
 * members that read the library return null or empty, or do nothing, until that object exists.
 * GetMediaItemContainersFilled first fills the shared mediaItemsAll dictionary from the library
 * playlist in parallel. Each playlist container then takes its items from that dictionary, so a
 * track on several playlists is one object. Progress is a fraction of library tracks plus playlist
 * entries.
 */
using MediaConnector.Interfaces;
using Microsoft.Win32;
using ALDATO.EcoSystem;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Logging;

namespace MediaConnector.iTunesConnector
{
    public class iTunesConnector : IMediaConnector
    {
        [DllImport("user32.dll")]
        static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        const int SW_SHOWMINIMIZED = 2; //from winuser.h

        // iTunes COM API root interface
        private iTunesLib.iTunesAppClass? myITunes = null;
        // GUID for COM object we're looking for
        private const string COMInterfaceGUID = "{DC0C2640-1415-4644-875C-6F4D769839BA}";

        ~iTunesConnector()
        {
            // Only a COM wrapper has references to release; a managed iTunesLib throws here.
            if (myITunes != null && Marshal.IsComObject(myITunes))
            {
                // ReleaseComObject returns the wrapper's remaining reference count, so looping
                // until it reaches 0 drops every reference this wrapper holds, not just one.
                while (Marshal.ReleaseComObject(myITunes) > 0)
                {
                }
                myITunes = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        // Check whether iTunes is installed and registered for COM i/o
        public static bool registryValueExists(string hive_HKLM_or_HKCU, string registryRoot, string valueName)
        {
            RegistryKey? key;

            // ToUpper makes the hive name case-insensitive, so "hklm" works; any other name throws
            // before the registry is touched.
            switch (hive_HKLM_or_HKCU.ToUpper())
            {
                case "HKLM":
                    key = Registry.LocalMachine.OpenSubKey(registryRoot, false);
                    break;
                case "HKCU":
                    key = Registry.CurrentUser.OpenSubKey(registryRoot, false);
                    break;
                default:
                    throw new InvalidOperationException("parameter registryRoot must be either \"HKLM\" or \"HKCU\"");
            }

            // using accepts a null key. A missing key and a missing value both give false.
            using (key)
            if (key == null || key.GetValue(valueName) == null)
                return false;
            else
                return true;
        }

        /// <summary>
        /// True only when the iTunes key exists under HKLM and the COM class's LocalServer32 entry
        /// names an existing file. Quotes are stripped from that path before File.Exists. The
        /// registry is read again on every get.
        /// </summary>
        public bool Available
        {
            get
            {
                using RegistryKey? key = Registry.LocalMachine.OpenSubKey(@"Software\Apple Computer, Inc.\iTunes");

                bool comExists = false;
                using RegistryKey? comKey = Registry.ClassesRoot.OpenSubKey(string.Format(@"CLSID\{0}\LocalServer32", COMInterfaceGUID));

                if (comKey != null)
                {
                    var filePath = comKey.GetValue(null).ToString()!.Replace("\"", "");
                    comExists = File.Exists(filePath);
                }

                return (key != null && comExists);
            }
        }

        /// <summary>
        /// Creates the COM root object that the reading members need. It then minimises the first
        /// process named iTunes and logs that process's file version; with no such process, the
        /// version logged is null. Any failure is logged and rethrown.
        /// </summary>
        public void ConnectToITunes()
        {
            try
            {
                // Make main object
                myITunes = new iTunesLib.iTunesAppClass ();
                // Minimise iTunes
                var iTunesProcess = Process.GetProcessesByName("iTunes").FirstOrDefault();
                if (iTunesProcess != null)
                    ShowWindowAsync(iTunesProcess.MainWindowHandle, SW_SHOWMINIMIZED);

                var fvi = iTunesProcess?.MainModule?.FileVersionInfo;

                Log<iTunesConnector>.LogInfo("User is using iTunes Version\n{0}", fvi?.ToString());
                
            }
            catch(Exception ex)
            {
                Log<iTunesConnector>.LogException(ex, "", TraceEventType.Error);
                // We shouldn't have got to this trap unless iTunes isn't installed
                throw;
            }
        }



        #region IMediaConnector members

        public string Name
        {
            get
            {
                return "iTunesConnector";
            }
        }

        /// <summary>
        /// Library items keyed by TrackDatabaseID. Containers look up their tracks here, so
        /// playlist entries reuse these objects.
        /// </summary>
        public Dictionary<int, IMediaItem> mediaItemsAll = new Dictionary<int, IMediaItem>();

        /// <summary>
        /// Always clears the dictionary, even when not connected. sumAllItems is the total for the
        /// whole load, so fractions reported here stop at about library count divided by that
        /// total.
        /// </summary>
        public void PrepareReadItems(int sumAllItems, Action<double> progressCallback)
        {
            mediaItemsAll.Clear();
            if (myITunes != null)
            {
                var stopWatch = Stopwatch.StartNew();
                var tracks = myITunes.LibraryPlaylist.Tracks;

                int done = 0;
                int sumAllItemsWithMin1 = sumAllItems;
                if (sumAllItemsWithMin1 <= 0)
                    sumAllItemsWithMin1 = 1;

                // Up to four workers read tracks at once; track collections are indexed from 1,
                // hence i + 1. The lock serialises the dictionary, the counter and the callback. A
                // repeated TrackDatabaseID makes Add throw, which Parallel.For rethrows as an
                // AggregateException.
                _ = Parallel.For(0, tracks.Count, new ParallelOptions { MaxDegreeOfParallelism = 4 }, i =>
                {
                    var track = tracks[i + 1];
                    var mediaItem = MediaItemFromTrack(track);
                    lock (mediaItemsAll)
                    {
                        if (mediaItem != null)
                            mediaItemsAll.Add(track.TrackDatabaseID, mediaItem);

                        done++;
                        // Progress goes out every 33rd track. With 100 tracks and a total of 150,
                        // the calls report 0.22, 0.44 and 0.66.
                        if (done % 33 == 0)
                            progressCallback(Convert.ToDouble(done) / sumAllItemsWithMin1);
                    }
                });
                Log<iTunesConnector>.LogInfo("itunes PrepareReadItems: {0} {1}ms", mediaItemsAll.Count, stopWatch.ElapsedMilliseconds);
            }
        }


        /// <summary>
        /// Only file-kind tracks become items. Other kinds give null, and so does any exception,
        /// including a null cast result reaching the constructor.
        /// </summary>
        public static IMediaItem? MediaItemFromTrack(iTunesLib.IITTrack track)
        {
            try
            {
                if (track.Kind == iTunesLib.ITTrackKind.ITTrackKindFile)
                {
                    return new iTunesMediaFile(track as iTunesLib.IITFileOrCDTrack);

                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Every playlist except the library playlist, matched by playlistID, is wrapped unfilled.
        /// Each get builds new wrappers.
        /// </summary>
        public IEnumerable<IMediaItemContainer> MediaItemContainers
        {
            get
            {
                if (myITunes != null)
                {
                    var sources = myITunes.LibrarySource.Playlists.Cast<iTunesLib.IITPlaylist>();
                    return sources.Where(playlist => playlist.playlistID != myITunes.LibraryPlaylist.playlistID).Select(playlist => new iTunesMediaItemContainer(playlist)).ToList();
                }
                return null;
            }
        }

        public IEnumerable<IMediaItemContainer> GetMediaItemContainersFilled(Action<double> percentProgressCallback)
        {
            if (myITunes != null)
            {
                // Get the details from this playlist
                var allPlaylists = myITunes.LibrarySource.Playlists.Cast<iTunesLib.IITPlaylist>();
                var mediaItemContainers = allPlaylists.Where(playlist => playlist.playlistID != myITunes.LibraryPlaylist.playlistID).Select(playlist => new iTunesMediaItemContainer(playlist)).ToList();

                // The total counts library tracks plus every playlist entry, since playlist tracks
                // are visited a second time; e.g. 1000 library tracks and 500 playlist entries
                // give 1500. It is at least 1, as the fractions below divide by it.
                int sumAllItems = Math.Max(1, mediaItemContainers.Sum(mc => mc.ItemCountPreview) + myITunes.LibraryPlaylist.Tracks.Count);

                // The library is read first so the containers can find their tracks in
                // mediaItemsAll.
                PrepareReadItems(sumAllItems, percentProgressCallback);

                // percentDone is the offset for the next container. With 1000 library tracks,
                // playlists of 300 and 200 and a total of 1500, it starts at 0.667. After the
                // first playlist it rises by 0.2 to 0.867.
                double percentDone = Convert.ToDouble(myITunes.LibraryPlaylist.Tracks.Count) / sumAllItems;
                percentProgressCallback(percentDone);

                foreach (var iMediaItemContainer in mediaItemContainers)
                {
                    // The lambda captures the variable itself, which is only advanced after
                    // LoadMediaItems returns. Each container's reports are therefore shifted by
                    // everything loaded before it.
                    iMediaItemContainer.LoadMediaItems(mediaItemsAll, sumAllItems, d => percentProgressCallback(d + percentDone));
                    percentDone += Convert.ToDouble(iMediaItemContainer.ItemCountPreview) / sumAllItems;
                }

                return mediaItemContainers;
            }
            return new List<IMediaItemContainer>();
        }

        #endregion

    }
}
