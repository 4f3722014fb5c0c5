/*
 * A media item that works on the iTunes track itself rather than a file: tags and artwork are read
 * from the track through COM and written back to it. ReadMediaInfos runs from the constructor. It
 * fills the current tag, creates the original tag and picture proposals once, refreshes them on
 * each read, and passes artwork through a temporary file. SaveProposals applies the chosen
 * proposals and writes non-null tag fields and the current picture to the track. It then copies
 * the current values into the original proposals. Private data is not kept: loading returns null
 * and saving stores nothing.
 */
using ImageWorker;
using MediaConnector;
using ALDATO.Data;
using ALDATO.EcoSystem;
using System;
using System.Collections.Generic;
using System.IO;
using Logging;


namespace MediaConnector.iTunesConnector
{
    public class iTunesMediaItem : MediaItemBase, IiTunesMediaItem
    {
        public bool MediaInfosRead { get; set; }

        private readonly iTunesLib.IITTrack _myTrack;

        private bool _use;

        public iTunesMediaItem(iTunesLib.IITTrack iTunesTrack)
        {
            _myTrack = iTunesTrack;
            ReadMediaInfos();
        }

        public override string DebugDisplayName
        {
            get
            {
                return string.Format("iTunesMediaItem: {0} - {1}", _myTrack.Artist, _myTrack.Name);
            }
        }

        /// <summary>
        /// Deletes from the highest index down to 1, so that if the collection renumbers after a
        /// delete, no remaining index is skipped.
        /// </summary>
        public override void DeletePicture()
        {
            for (int i = _myTrack.Artwork.Count; i >= 1; i--)
            {
                _myTrack.Artwork[i].Delete();
            }
        }

        public override void DeleteAllTagInformation()
        {
        }



        public override IDictionary<string, byte[]>? LoadPrivateDatas(IEnumerable<string> idents, object? tagLibFile = null)
        {
            return null;
        }

        public override bool CanStorePrivateData
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the file variant, the int fields are cast to uint? rather than converted. A null
        /// track gives null texts and 0.
        /// </summary>
        private static void TrackToProposal(iTunesLib.IITTrack iTunesTrack, TagProposal tagProposal)
        {
            tagProposal.Album = iTunesTrack is not null ? iTunesTrack.Album : null;
            tagProposal.Artist = iTunesTrack is not null ? iTunesTrack.Artist : null;
            tagProposal.Comments = iTunesTrack is not null ? iTunesTrack.Comment : null;
            tagProposal.Genre = iTunesTrack is not null ? iTunesTrack.Genre : null;
            tagProposal.Title = iTunesTrack is not null ? iTunesTrack.Name : null;
            tagProposal.TrackCount = (uint?)(iTunesTrack is not null ? iTunesTrack.TrackCount : 0);
            tagProposal.TrackNum = (uint?)(iTunesTrack is not null ? iTunesTrack.TrackNumber : 0);
            tagProposal.Year = (uint?)(iTunesTrack is not null ? iTunesTrack.Year : 0);
            tagProposal.Source = InfoSource.OriginalFile;
        }


        public override void ReadMediaInfos()
        {
            // Reuses the current tag when it is already a TagWriteable, otherwise starts a new
            // one; either way it is refilled from the track.
            TagWriteable? tagCurrent = _TagCurrent as TagWriteable;
            if (tagCurrent == null)
                tagCurrent = new TagWriteable();
            TrackToProposal(_myTrack, tagCurrent);
            _TagCurrent = tagCurrent;

            // The original tag is created and attached only on the first read, with a ScoreRelease
            // marked as original. Later reads refresh the same object.
            TagProposal? tagOriginal = _TagOriginal as TagProposal;
            if (tagOriginal == null)
            {
                tagOriginal = new TagProposal();
                this.AddDataIntf(tagOriginal);

                tagOriginal.AddDataIntf(new ScoreRelease() { IsOriginal = true });
            }

            TrackToProposal(_myTrack, tagOriginal);

            if (tagOriginal != null)
            {
                // Only the first artwork is read. The track hands it over as a file, so it is
                // saved under a unique name in the temp folder with an extension chosen from its
                // format. Any failure is logged, and the previous picture stays.
                if (_myTrack.Artwork.Count > 0)
                {
                    string? pictureFilePath = null;
                    try
                    {
                        var artwork = _myTrack.Artwork[1]!;
                        //Get File in a temporary folder 
                        pictureFilePath = Path.ChangeExtension(Path.GetTempPath() + Guid.NewGuid(), ArtworkFormatToFileExtension(artwork.Format));
                        artwork.SaveArtworkToFile(pictureFilePath);
                        if (File.Exists(pictureFilePath))
                        {
                            // The original picture proposal is created once, tied to the original
                            // tag and an empty WebLink, and then refilled on each read.
                            PictureProposal? newPicture = (PictureProposal?)_PictureOriginal;
                            if (newPicture == null)
                            {
                                newPicture = new PictureWriteable() { Source = InfoSource.OriginalFile };
                                newPicture.AddDataIntf(tagOriginal);
                                newPicture.AddDataIntf(new WebLink(InfoSource.OriginalFile, string.Empty, false, false));
                                this.AddDataIntf(newPicture);
                            }

                            PictureToProposal(pictureFilePath, newPicture, JobOptions.C_MaxPictureSize);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log<iTunesMediaItem>.LogError("ReadMediaInfos: {0}", ex.Message);
                    }
                    finally
                    {
                        // The extracted artwork is deleted also when reading or resizing it failed.
                        if (pictureFilePath != null)
                            File.Delete(pictureFilePath);
                    }
                }

                OnPropertyChanged("_PictureOriginal");
                OnPropertyChanged("_PictureProposal");
                OnPropertyChanged("_PictureCurrent");
                // Clearing pictureCurrent means the next save writes no artwork unless a new
                // current picture is set. tagExists records that a read has completed.
                pictureCurrent = null;

                tagExists = true;
            }
        }

        /// <summary>
        /// Unknown is saved as .bmp, and any unlisted format gives an empty extension.
        /// </summary>
        private string ArtworkFormatToFileExtension(iTunesLib.ITArtworkFormat format)
        {
            switch (format)
            {
                case iTunesLib.ITArtworkFormat.ITArtworkFormatBMP:
                    return ".bmp";
                case iTunesLib.ITArtworkFormat.ITArtworkFormatJPEG:
                    return ".jpg";
                case iTunesLib.ITArtworkFormat.ITArtworkFormatPNG:
                    return ".png";
                case iTunesLib.ITArtworkFormat.ITArtworkFormatUnknown:
                    return ".bmp";
                default:
                    return "";
            }

        }

        /// <summary>
        /// Always sets front cover and original-file source; a null maxSize keeps the bytes as
        /// read. Both the path and the proposal must be non-null.
        /// </summary>
        private void PictureToProposal(string? pictureFilePath, PictureProposal? pic, int? maxSize)
        {
            pic!.Type = PictureType.CoverFront;

            var pictureData = System.IO.File.ReadAllBytes(pictureFilePath!);
            if (maxSize != null)
                pictureData = ImageWorker.ImageWorker.Resize(pictureData, (int)maxSize);
            pic.PictureData = pictureData;
            pic.Source = InfoSource.OriginalFile;
        }

        bool tagExists = false;
        public bool TagExists
        {
            get
            {
                return tagExists;
            }
        }

        /// <summary>
        /// Reports success without storing anything, in line with CanStorePrivateData being false.
        /// </summary>
        public override bool SavePrivateDatas(IEnumerable<KeyValuePair<string, byte[]>> frameDatas, object? tagLibFile = null)
        {
            return true;
        }

        /// <summary>
        /// The lock keeps two saves of the same item from interleaving.
        /// </summary>
        public override void SaveProposals(IEnumerable<IDataIntfBase> proposals)
        {
            lock (this)
            {
                StoreOriginalData(null);
                UseProposals(proposals);

                // Only non-null fields are written, so a field cleared in the proposal leaves the
                // track's value as it was. The uint values are cast to int for the COM properties.
                if (_TagCurrent != null)
                {
                    if (_TagCurrent.Title != null)
                        _myTrack.Name = _TagCurrent.Title;
                    if (_TagCurrent.Artist != null)
                        _myTrack.Artist = _TagCurrent.Artist;
                    if (_TagCurrent.Album != null)
                        _myTrack.Album = _TagCurrent.Album;
                    if (_TagCurrent.Year != null)
                        _myTrack.Year = (int)_TagCurrent.Year;
                    if (_TagCurrent.TrackNum != null)
                        _myTrack.TrackNumber = (int)_TagCurrent.TrackNum;
                    if (_TagCurrent.TrackCount != null)
                        _myTrack.TrackCount = (int)_TagCurrent.TrackCount;
                    if (_TagCurrent.Genre != null)
                        _myTrack.Genre = _TagCurrent.Genre;
                    if (_TagCurrent.Comments != null)
                        _myTrack.Comment = _TagCurrent.Comments;

                    // Copies the saved tag into the original tag so the original matches the track
                    // after the save.
                    IDataIntfBase? originalTag = _TagOriginal as TagProposal;
                    CreateNewProposalFromProposal(_TagCurrent, ref originalTag);
                    OnPropertyChanged("_TagOriginal");
                }

                // A picture with data replaces the first artwork or adds one, and a picture
                // without data removes all artwork. The bytes always pass through a temp .jpg,
                // which is deleted even when iTunes rejects it.
                if (pictureCurrent != null)
                {
                    if (pictureCurrent.PictureData != null)
                    {

                        //Get File in a temporary folder 
                        var pictureFilePath = Path.ChangeExtension(Path.GetTempPath() + Guid.NewGuid(), ".jpg");
                        //Save the file in the temporary folder
                        File.WriteAllBytes(pictureFilePath, pictureCurrent.PictureData);
                        try
                        {
                            //Write Artwork file into the iTunes track
                            if (_myTrack.Artwork.Count > 0)
                                _myTrack.Artwork[1].SetArtworkFromFile(pictureFilePath);
                            else
                                _myTrack.AddArtworkFromFile(pictureFilePath);
                        }
                        finally
                        {
                            //Delete the temporary file
                            File.Delete(pictureFilePath);
                        }
                    }
                    else
                    {
                        DeletePicture();
                    }

                    // Creates the original picture proposal if no read ever did, linked the same
                    // way as in ReadMediaInfos, before the current picture is copied into it.
                    IDataIntfBase? originalPicture = _PictureOriginal as PictureProposal;
                    if (originalPicture == null)
                    {
                        originalPicture = new PictureWriteable() { Source = InfoSource.OriginalFile };
                        originalPicture.AddDataIntf(_TagOriginal);
                        originalPicture.AddDataIntf(new WebLink(InfoSource.OriginalFile, string.Empty, false, false));
                        this.AddDataIntf(originalPicture);
                    }

                    CreateNewProposalFromProposal(_PictureCurrent, ref originalPicture);

                    pictureCurrent = null;
                    OnPropertyChanged("_PictureOriginal");
                    OnPropertyChanged("_PictureProposal");
                    OnPropertyChanged("_PictureCurrent");
                }
                // The item is marked Saved only after tags and artwork have been written.
                State = ProcessState.Saved;
            }
        }

        /// <summary>
        /// A tag is copied with CopyFrom; a picture's data and type are copied, with the source
        /// forced to OriginalFile. Any other source is ignored. The target must be non-null when
        /// the source matches, and the reference is never replaced.
        /// </summary>
        private void CreateNewProposalFromProposal(IDataIntfBase? SourceProposal, ref IDataIntfBase? targetProposal)
        {
            if (SourceProposal is TagProposal)
            {
                ((TagProposal?)targetProposal)!.CopyFrom((ITagProposal)SourceProposal);
            }
            else if (SourceProposal is PictureProposal)
            {
                var source = (IPictureProposal)SourceProposal;
                ((PictureProposal?)targetProposal)!.PictureData = source.PictureData;
                ((PictureProposal?)targetProposal)!.Type = source.Type;
                ((PictureProposal?)targetProposal)!.Source = InfoSource.OriginalFile;
            }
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

        /// <summary>
        /// Never changed in this class, so every item reports a local media file.
        /// </summary>
        MediaLocationType _locationType = MediaLocationType.LocalMediaFile;
        public override MediaLocationType LocationType
        {
            get
            {
                return _locationType;
            }
        }


        /// <summary>
        /// Uses the track's Index, not the TrackDatabaseID the connector keys on, formatted with
        /// the invariant culture.
        /// </summary>
        public override string UniqueIdentifier
        {
            get
            {
                return _myTrack.Index.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
