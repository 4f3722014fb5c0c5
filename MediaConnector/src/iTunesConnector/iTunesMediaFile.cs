/*
 * A media item backed by the file an iTunes track points to. The base class is built from the
 * track's Location, and at construction the current tag is filled from the track's own fields.
 * Full media info is read lazily on a thread-pool thread the first time the original picture is
 * asked for; a flag kept under lock allows only one pending read. Saving goes through the base
 * class and then asks iTunes to reread the file.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ALDATO.Data;
using ALDATO.EcoSystem;

namespace MediaConnector.iTunesConnector
{
    public class iTunesMediaFile : MediaItemFile, IiTunesMediaItem
    {
        private bool _use;
        readonly iTunesLib.IITFileOrCDTrack _myTrack;
        public iTunesMediaFile(iTunesLib.IITFileOrCDTrack iTunesTrack) : base(iTunesTrack.Location)
        {
            _myTrack = iTunesTrack;
            ReadMediaInfosFromiTunesTrack(iTunesTrack);
        }

        public override void SaveProposals(IEnumerable<IDataIntfBase> proposals)
        {
            base.SaveProposals(proposals);
            _myTrack.UpdateInfoFromFile();
        }

        private bool _MediaInfosReading;

        /// <summary>
        /// Returns at once with whatever the base holds, so it may be empty until the queued read
        /// finishes. No further read is queued once MediaInfosRead is set.
        /// </summary>
        public override IPictureProposal? _PictureOriginal
        {
            get
            {
                lock (this)
                {
                    if (!MediaInfosRead && !_MediaInfosReading)
                    {
                        ThreadPool.QueueUserWorkItem(state => ReadMediaInfos());
                        _MediaInfosReading = true;
                    }
                }
                return base._PictureOriginal;
            }
        }

        /// <summary>
        /// The pending flag is cleared only after the base read, so a get during the read queues no
        /// second one.
        /// </summary>
        public override void ReadMediaInfos()
        {
            base.ReadMediaInfos();
            lock (this)
            {
                _MediaInfosReading = false;
                MediaInfosRead = true;
            };
        }

        public bool MediaInfosRead { get; set; }

        public void ReadMediaInfosFromiTunesTrack(iTunesLib.IITTrack track)
        {
            TagWriteable? tagCurrent = _TagCurrent as TagWriteable;
            if (tagCurrent == null)
                tagCurrent = new TagWriteable();
            TrackToProposal(track, tagCurrent);
            _TagCurrent = tagCurrent;
            OnPropertyChanged("_TagCurrent");
        }

        private static void TrackToProposal(iTunesLib.IITTrack track, TagProposal tagProposal)
        {
            tagProposal.Album = track is not null ? track.Album : null;
            tagProposal.Artist = track is not null ? track.Artist : null;
            tagProposal.Comments = track is not null ? track.Comment : null;
            tagProposal.Genre = track is not null ? track.Genre : null;
            tagProposal.Title = track is not null ? track.Name : null;
            // Convert.ToUInt32 throws OverflowException for a negative value. A null track gives
            // null texts and 0.
            tagProposal.TrackCount = track is not null ? Convert.ToUInt32(track.TrackCount) : 0;
            tagProposal.TrackNum = track is not null ? Convert.ToUInt32(track.TrackNumber) : 0;
            tagProposal.Year = track is not null ? Convert.ToUInt32(track.Year) : 0;
            tagProposal.Source = InfoSource.OriginalFile;
        }

        public bool Use
        {
            get
            {
                return _use;
            }
            set
            {
                _use = value;
                OnPropertyChanged(nameof(Use));
            }
        }
    }
}
