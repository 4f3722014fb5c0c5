using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALDATO.Data;
using TagLib.Id3v2;

namespace ALDATO.EcoSystem
{
    /// <summary>
    /// A song file on disk, read and written with TagLib#. Private data goes into ID3v2 PRIV
    /// frames, or into freeform atoms (mean com.apple.iTunes, Base64 text) of MP4 files.
    /// </summary>
    public class MediaItemFile : MediaItemFileBase
    {
        public MediaItemFile(string filePath)
            : base(filePath)
        {
        }

        public override MediaLocationType LocationType
        {
            get { return MediaLocationType.LocalMediaFile; }
        }

        public override string UniqueIdentifier
        {
            get { return FilePath; }
        }

        public override bool CanStorePrivateData
        {
            get { return CanHandleFileFormat(FilePath); }
        }

        /// <summary>
        /// Builds the original tag proposal, current tag and original front cover from the file,
        /// and attaches the ids the file carries, tied to the original tag proposal.
        /// </summary>
        public override void ReadMediaInfos()
        {
            try
            {
                ReadTagLibFile();
            }
            catch (Exception ex)
            {
                // A file that cannot be read shows up as an error of its item, with an empty
                // current tag and picture.
                this.AddExceptionError(ex);
                if (_TagCurrent == null)
                {
                    _TagCurrent = new TagWriteable();
                    pictureCurrent = new PictureWriteable { Type = PictureType.CoverFront };
                }
            }
            OnPropertyChanged(string.Empty);
        }

        void ReadTagLibFile()
        {
            using (TagLib.File file = TagLib.File.Create(FilePath))
            {
                TagLib.Tag tag = file.Tag;
                // A second read replaces what an earlier one took from the file.
                ClearDataIntfs(GetDataIntfs(e => !IsFromFile(e)));

                var tagOriginal = new TagProposal
                {
                    Title = tag.Title,
                    Artist = tag.JoinedPerformers,
                    Album = tag.Album,
                    Genre = tag.JoinedGenres,
                    Comments = tag.Comment,
                    Lyrics = tag.Lyrics,
                    Year = tag.Year == 0 ? (uint?)null : tag.Year,
                    TrackNum = tag.Track == 0 ? (uint?)null : tag.Track,
                    TrackCount = tag.TrackCount == 0 ? (uint?)null : tag.TrackCount,
                    Duration = file.Properties != null ? file.Properties.Duration : (TimeSpan?)null,
                    Source = InfoSource.OriginalFile
                };
                tagOriginal.AddDataIntf(new ScoreRelease { IsOriginal = true });
                AddDataIntf(tagOriginal);
                var tagCurrent = new TagWriteable();
                tagCurrent.CopyFrom(tagOriginal);
                _TagCurrent = tagCurrent;

                // A file without cover gets an empty original picture, so restoring removes a
                // cover added later.
                TagLib.IPicture picture = tag.Pictures.FirstOrDefault(p => p.Type == TagLib.PictureType.FrontCover) ?? tag.Pictures.FirstOrDefault();
                AddDataIntf(picture == null
                    ? new PictureWriteable(PictureType.CoverFront, null, InfoSource.OriginalFile, null)
                    : new PictureWriteable((PictureType)(byte)picture.Type, picture.Data.Data, InfoSource.OriginalFile, null));
                pictureCurrent = null;

                IDictionary<string, byte[]> frames = LoadPrivateDatas(new[] { PrivateFrameIdents.Backup, PrivateFrameIdents.UIDs }, file);
                HasOriginalData = frames[PrivateFrameIdents.Backup] != null;

                var uids = new List<IUID>();
                if (!string.IsNullOrEmpty(tag.MusicBrainzReleaseId))
                    uids.Add(new UID(WellKnownUIDs.MB_Release, tag.MusicBrainzReleaseId));
                if (frames[PrivateFrameIdents.UIDs] != null)
                    uids.AddRange(SerializationContext.DeserializeObjects(new MemoryStream(frames[PrivateFrameIdents.UIDs]), null, null).OfType<IUID>());
                foreach (IUID uid in uids)
                {
                    uid.AddDataIntf(tagOriginal);
                    tagOriginal.AddDataIntf(uid);
                    AddDataIntf(uid);
                }
            }
        }

        static bool IsFromFile(object dataIntf)
        {
            return (dataIntf is ITagProposal && ((ITagProposal)dataIntf).Source == InfoSource.OriginalFile)
                || (dataIntf is IPictureProposal && ((IPictureProposal)dataIntf).Source == InfoSource.OriginalFile)
                || (dataIntf is IUID && IsFromFile(((IUID)dataIntf).GetDataIntf<ITagProposal>(false)));
        }

        /// <summary>
        /// Backs up the original first, then uses the proposals and writes the tag fields whose Use
        /// flag is set and the chosen cover.
        /// </summary>
        public override void SaveProposals(IEnumerable<IDataIntfBase> proposals)
        {
            using (TagLib.File file = TagLib.File.Create(FilePath))
            {
                StoreOriginalData(file);
                UseProposals(proposals);

                file.GetTag(file is TagLib.Mpeg4.File ? TagLib.TagTypes.Apple : TagLib.TagTypes.Id3v2, true);
                TagLib.Tag tag = file.Tag;
                ITagWriteable t = _TagCurrent;
                if (t.UseTitle) tag.Title = t.Title;
                if (t.UseArtist) tag.Performers = t.Artist == null ? new string[0] : new[] { t.Artist };
                if (t.UseAlbum) tag.Album = t.Album;
                if (t.UseYear) tag.Year = t.Year ?? 0;
                if (t.UseTrackNum) tag.Track = t.TrackNum ?? 0;
                if (t.UseTrackCount) tag.TrackCount = t.TrackCount ?? 0;
                if (t.UseGenre) tag.Genres = t.Genre == null ? new string[0] : new[] { t.Genre };
                if (t.UseComments) tag.Comment = t.Comments;
                if (t.UseLyrics) tag.Lyrics = t.Lyrics;

                if (pictureCurrent != null && pictureCurrent.UsePicture)
                {
                    var pictures = CoverlessPictures(tag).ToList();
                    if (pictureCurrent.HasPicture)
                        pictures.Add(new TagLib.Picture(new TagLib.ByteVector(pictureCurrent.PictureData)) { Type = (TagLib.PictureType)pictureCurrent.Type });
                    tag.Pictures = pictures.ToArray();
                }
                file.Save();
            }
            OnPropertyChanged("_TagCurrent");
            State = ProcessState.Saved;
        }

        /// <summary>
        /// The pictures other than the cover (front cover, or a picture of type other).
        /// </summary>
        static IEnumerable<TagLib.IPicture> CoverlessPictures(TagLib.Tag tag)
        {
            return tag.Pictures.Where(p => p.Type != TagLib.PictureType.FrontCover && p.Type != TagLib.PictureType.Other);
        }

        public override void DeletePicture()
        {
            using (TagLib.File file = TagLib.File.Create(FilePath))
            {
                file.Tag.Pictures = CoverlessPictures(file.Tag).ToArray();
                file.Save();
            }
            pictureCurrent = new PictureWriteable { Type = PictureType.CoverFront };
            OnPropertyChanged("_PictureCurrent");
        }

        public override void DeleteAllTagInformation()
        {
            try
            {
                using (TagLib.File file = TagLib.File.Create(FilePath))
                {
                    file.RemoveTags(TagLib.TagTypes.AllTags);
                    file.Save();
                }
            }
            catch (Exception ex)
            {
                // A file that cannot be opened or saved keeps its current tag and picture.
                this.AddExceptionError(ex);
                return;
            }
            _TagCurrent = new TagWriteable();
            pictureCurrent = new PictureWriteable { Type = PictureType.CoverFront };
            HasOriginalData = false;
            OnPropertyChanged(string.Empty);
        }

        #region private data
        /// <summary>
        /// Every ident is in the result, with null when the file has no such frame. An opened
        /// TagLib file can be passed in tagLibFile.
        /// </summary>
        public override IDictionary<string, byte[]> LoadPrivateDatas(IEnumerable<string> idents, object tagLibFile = null)
        {
            TagLib.File file = tagLibFile as TagLib.File ?? TagLib.File.Create(FilePath);
            try
            {
                var result = new Dictionary<string, byte[]>();
                foreach (string ident in idents)
                {
                    if (file is TagLib.Mpeg4.File)
                    {
                        var appleTag = file.GetTag(TagLib.TagTypes.Apple, false) as TagLib.Mpeg4.AppleTag;
                        string text = appleTag == null ? null : appleTag.GetDashBox(PrivateFrameIdents.MeanAppletag, ident);
                        result[ident] = string.IsNullOrEmpty(text) ? null : Convert.FromBase64String(text);
                    }
                    else
                    {
                        var id3Tag = file.GetTag(TagLib.TagTypes.Id3v2, false) as Tag;
                        PrivateFrame frame = id3Tag == null ? null : PrivateFrame.Get(id3Tag, ident, false);
                        result[ident] = frame == null ? null : frame.PrivateData.Data;
                    }
                }
                return result;
            }
            finally
            {
                if (file != tagLibFile)
                    file.Dispose();
            }
        }

        /// <summary>
        /// Null data deletes the frame, and adds none where there is none. PRIV frames are kept behind all other frames. A passed-in
        /// TagLib file is not saved here; the caller saves it.
        /// </summary>
        public override bool SavePrivateDatas(IEnumerable<KeyValuePair<string, byte[]>> frameDatas, object tagLibFile = null)
        {
            if (!CanStorePrivateData)
                return false;
            TagLib.File file = null;
            try
            {
                file = tagLibFile as TagLib.File ?? TagLib.File.Create(FilePath);
                if (file is TagLib.Mpeg4.File)
                {
                    var appleTag = (TagLib.Mpeg4.AppleTag)file.GetTag(TagLib.TagTypes.Apple, true);
                    foreach (var frameData in frameDatas.Where(d => d.Value != null || appleTag.GetDashBox(PrivateFrameIdents.MeanAppletag, d.Key) != null))
                        appleTag.SetDashBox(PrivateFrameIdents.MeanAppletag, frameData.Key, frameData.Value == null ? null : Convert.ToBase64String(frameData.Value));
                }
                else
                {
                    var id3Tag = (Tag)file.GetTag(TagLib.TagTypes.Id3v2, true);
                    foreach (var frameData in frameDatas)
                    {
                        PrivateFrame frame = PrivateFrame.Get(id3Tag, frameData.Key, frameData.Value != null);
                        if (frameData.Value != null)
                            frame.PrivateData = new TagLib.ByteVector(frameData.Value);
                        else if (frame != null)
                            id3Tag.RemoveFrame(frame);
                    }
                    Frame[] frames = id3Tag.GetFrames().OrderBy(f => f, new FrameIdComparer()).ToArray();
                    foreach (Frame frame in frames)
                        id3Tag.RemoveFrame(frame);
                    foreach (Frame frame in frames)
                        id3Tag.AddFrame(frame);
                }
                if (file != tagLibFile)
                    file.Save();
                return true;
            }
            catch (Exception)
            {
                // A file that cannot be opened or saved stores nothing.
                return false;
            }
            finally
            {
                if (file != null && file != tagLibFile)
                    file.Dispose();
            }
        }
        #endregion
    }
}
