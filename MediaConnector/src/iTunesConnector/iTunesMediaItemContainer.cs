/*
 * Wraps one iTunes playlist as a container whose items are loaded once, on demand. LoadMediaItems
 * walks the playlist's tracks in order. It reuses library items from the dictionary by
 * TrackDatabaseID and creates new ones only for tracks not found there. Until it has run,
 * MediaItems is null.
 */
using MediaConnector.Interfaces;
using ALDATO.EcoSystem;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Logging;

namespace MediaConnector.iTunesConnector
{
    public class iTunesMediaItemContainer : IMediaItemContainer
    {
        private iTunesLib.IITPlaylist? playlist;

        public iTunesMediaItemContainer(iTunesLib.IITPlaylist yourPlaylist)
        {
            playlist = yourPlaylist;
        }

        public string? Name
        {
            get
            {
                return playlist?.Name;
            }
        }

        Collection<IMediaItem>? _mediaItems = null;

        /// <summary>
        /// A second call does nothing, even if the playlist has changed, and so does a call with no
        /// playlist.
        /// </summary>
        public void LoadMediaItems(Dictionary<int, IMediaItem> mediaItemsAll, int sumAllItems, Action<double> percentProgressCallback)
        {
            if (playlist != null)
            {
                if (_mediaItems == null)
                {
                    _mediaItems = new Collection<IMediaItem>();

                    var stopWatch = Stopwatch.StartNew();

                    int i = 0;

                    var tracks = playlist.Tracks;
                    for (int t = 0; t < tracks.Count; t++)
                    {
                        var track = tracks[t + 1];
                        try
                        {
                            IMediaItem? mediaItem = null;
                            if (!mediaItemsAll.TryGetValue(track.TrackDatabaseID, out mediaItem))
                                mediaItem = iTunesConnector.MediaItemFromTrack(track);
                            lock (_mediaItems)
                            {
                                // i counts tracks that did not throw, including those that give no
                                // item. Progress is a fraction of sumAllItems only, and the caller
                                // adds the offset; track 66 of a 1500 total reports 0.044.
                                i++;
                                if (i % 33 == 0)
                                    percentProgressCallback(Convert.ToDouble(i) / sumAllItems);

                                if (mediaItem != null)
                                    _mediaItems.Add(mediaItem);
                            }
                        }
                        catch // This is iTunes - files disappear but references remain
                        {

                        }
                    }
                    Log<iTunesConnector>.LogInfo("itunes LoadMediaItems: {0} {1}ms", i, stopWatch.ElapsedMilliseconds);
                }
            }
        }

        public IEnumerable<IMediaItem>? MediaItems
        {
            get
            {
                return _mediaItems;
            }
        }

        public int ItemCountPreview
        {
            get
            {
                // Reads the live count on every get and needs a playlist. The count can exceed the
                // loaded items when tracks are skipped.
                return playlist!.Tracks.Count;
            }
        }
    }
}
