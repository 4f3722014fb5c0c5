/*
 * Keeps the tag, picture, result and error objects gathered for one media item in the inherited
 * data-interface collection. It adds editing, state tracking and backup on top of abstract storage
 * members that subclasses implement. Proposals come in through UseProposals, which copies only
 * their flagged fields into _TagCurrent and the lazily created pictureCurrent. They go out through
 * the subclass's SaveProposals. StoreOriginalData writes the original tag and picture into a
 * private-data entry, RestoreOriginalData saves that entry back as a full proposal set, and
 * HasOriginalData gates both.
 */
using ALDATO.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ALDATO.EcoSystem
{
    public abstract class MediaItemBase : DataIntfBase, IDataIntfBase, IMediaItem
    {
        public const int CThumbnailWidth = 85;

        /// <summary>
        /// IF known, set it
        /// </summary>
        protected IPictureWriteable pictureCurrent;

        #region override

        public abstract string DebugDisplayName { get; }
        public abstract void ReadMediaInfos();
        public abstract void SaveProposals(IEnumerable<IDataIntfBase> proposals);
        public abstract System.Collections.Generic.IDictionary<string, Byte[]> LoadPrivateDatas(System.Collections.Generic.IEnumerable<string> idents, object tagLibFile = null);
        public abstract bool SavePrivateDatas(System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, Byte[]>> frameDatas, object tagLibFile = null);
        public abstract void DeletePicture();
        public abstract void DeleteAllTagInformation();
        public abstract MediaLocationType LocationType { get; }
        /// <summary>
        /// must be unique according to location
        /// e.g. filepath
        /// </summary>
        public abstract string UniqueIdentifier { get; }
        public abstract bool CanStorePrivateData { get; }
        #endregion

        /// <summary>
        /// Registers the item in its own collection; DeleteDataIntfs relies on this by keeping the
        /// entry where e == this.
        /// </summary>
        public MediaItemBase()
        {
            AddDataIntf(this);
        }

        public IMediaFile MediaFile
        {
            get { return GetDataIntf<IMediaFile>(false); }
        }

        /// <summary>
        /// First registered ITagProposal whose source is the original file, or null when none was
        /// read.
        /// </summary>
        public ITagProposal _TagOriginal
        {
            get
            {
                return (
                    from dataIntf in GetDataIntfs<ITagProposal>()
                    where dataIntf.Source == InfoSource.OriginalFile
                    select dataIntf
                    ).FirstOrDefault();
            }
        }
        /// <summary>
        /// From File
        /// </summary>
        public ITagWriteable _TagCurrent { get; set; }

        /// <summary>
        /// From File
        /// </summary>
        public virtual IPictureProposal _PictureOriginal
        {
            // Only registered IPictureWriteable items are searched, so a picture registered as a
            // plain IPictureProposal is not returned here.
            get
            {
                return (
                    from dataIntf in GetDataIntfs<IPictureWriteable>()
                    where dataIntf.Source == InfoSource.OriginalFile
                    select dataIntf
                    ).FirstOrDefault();
            }
        }
        /// <summary>
        /// From File, has no image stream but an image url
        /// </summary>
        public IPictureWriteable _PictureCurrent
        {
            // Once UseProposals has set pictureCurrent, that object is returned. Until then, each
            // call builds a new PictureWriteable from the original picture, and edits to it are
            // not kept by this item.
            get {
                if (pictureCurrent != null)
                {
                    return pictureCurrent;
                }
                
                IPictureProposal picOrg = _PictureOriginal;
                if (picOrg != null)
                {
                return new PictureWriteable(picOrg.Type, picOrg.PictureData, picOrg.Source, picOrg.ImageUrl);
            }
            else
            {
                return null;
            }
        }
        }


        /// <summary>
        /// Any IResult added gets this item as its Owner, so results can reach the media item they
        /// belong to.
        /// </summary>
        public override void AddDataIntf(object item)
        {
            base.AddDataIntf(item);
            if (item is IResult)
            {
                (item as IResult).Owner = this;
            }
        }

        #region debug
        /// <summary>
        /// Writes text to a file under a debug folder. Example: prefix "tag_", ext "txt" and a
        /// display name "C:\music\song.mp3" give "debug\tag_song", expanded by the toolbox helper
        /// and changed to "debug\tag_song.txt".
        /// </summary>
        public void StoreDebugInfo(string filePrefix, string ext, string text, string filename = null)
        {
            if (filename == null)
            {
                filename = DebugDisplayName;
            }
            filename = "debug\\" + filePrefix + Path.GetFileNameWithoutExtension(filename);
            filename = Path.ChangeExtension(ToolBox.Toolbox.ExpandRelativeFilenameToStartupDir(filename), ext);
            // The debug folder is created on demand, so the writer does not fail on a missing
            // directory.
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            using (TextWriter textWriter = new StreamWriter(filename))
            {
                textWriter.Write(text);
                textWriter.Close();
            }
        }
        /// <summary>
        /// Same path rule as StoreDebugInfo, but copies a stream's bytes into a file, replacing any
        /// existing one.
        /// </summary>
        public void StoreDebugBin(string filePrefix, string ext, System.IO.Stream stream, string filename = null)
        {
            if (filename == null)
            {
                filename = DebugDisplayName;
            }
            filename = "debug\\" + filePrefix + Path.GetFileNameWithoutExtension(filename);
            filename = Path.ChangeExtension(ToolBox.Toolbox.ExpandRelativeFilenameToStartupDir(filename), ext);
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            using (FileStream fileStream = new FileStream(filename, FileMode.Create))
            {
                // A seekable stream is rewound before copying so the whole content is written. It
                // is rewound again afterwards so the caller can read it from the start. A
                // non-seekable stream is copied from its current position.
                if (stream.CanSeek)
                {
                    stream.Seek(0, SeekOrigin.Begin);
                }
                stream.CopyTo(fileStream);
                fileStream.Close();
                if (stream.CanSeek)
                {
                    stream.Seek(0, SeekOrigin.Begin);
                }
            }
        }
        #endregion

        #region State
        /// <summary>
        /// Notifying can occur in a different thread (thread witch sets the state; e.g. background task)
        /// </summary>
        ProcessState myState;
        public ProcessState State
        {
            get
            {
                return myState;
            }
            set
            {
                // The handler is copied to a local first, so an unsubscribe between the null check
                // and the call cannot leave a null delegate to invoke.
                myState = value;
                var processStateChanged = _ProcessStateChanged;
                if (processStateChanged != null)
                {
                    processStateChanged(this, new ProcessStateChangedEventArgs() { NewProcessState = myState });
                }
                // The derived status properties are raised after the event, so bindings reread
                // them with the new state in place.
                OnPropertyChanged("IsInitialized");
                OnPropertyChanged("IsBusy");
                OnPropertyChanged("IsDone");
                OnPropertyChanged("Status");
            }
        }
        /// <summary>
        /// Counts every registered IResult, not just the non-original ones that Results returns.
        /// </summary>
        public void StateDone()
        {
            if (GetDataIntfs<IResult>().Any())
            {
                State = ProcessState.DoneAndProposalsFound;
            }
            else
            {
                State = ProcessState.DoneAndNothingFound;
            }
        }

        MediaItemBase.ProcessStateChagedEventHandler _ProcessStateChanged;
        public event MediaItemBase.ProcessStateChagedEventHandler ProcessStateChanged {
            add
            {
                _ProcessStateChanged += value;
            }
            remove
            {
                _ProcessStateChanged -= value;
            }
        }
        #endregion

        #region Data
        /// <summary>
        /// Deletes all infos thats not original
        /// </summary>
        public void DeleteDataIntfs(bool deleteOriginal = false)
        {
            // With deleteOriginal false, the original-file tag and picture and the item itself
            // survive. With true, the keep list stays empty and all entries go to ClearDataIntfs.
            List<object> keepList = new List<object>();
            if (!deleteOriginal)
            {
                keepList.AddRange(GetDataIntfs(e =>
                    (e is ITagProposal && ((ITagProposal)e).Source == InfoSource.OriginalFile)
                    || (e is IPictureProposal && ((IPictureProposal)e).Source == InfoSource.OriginalFile)
                    || e == this));

            }
            ClearDataIntfs(keepList);
            // An empty property name asks listeners to refresh every property at once.
            OnPropertyChanged(string.Empty);
        }
        /// <summary>
        /// Precondition: _TagCurrent must be set before any tag proposal is passed in, because its
        /// fields are assigned directly.
        /// </summary>
        public void UseProposals(IEnumerable<IDataIntfBase> proposals)
        {
            foreach (IDataIntfBase dataIntf in proposals)
            {
                if (dataIntf is ITagProposal)
                {
                    ITagProposal proposal = (ITagProposal)dataIntf;

                    // Each field is copied only when its Use flag is set, so a proposal overrides
                    // some fields and leaves the others as they were.
                    if (proposal.UseAlbum) { _TagCurrent.Album = proposal.Album; _TagCurrent.UseAlbum = proposal.UseAlbum; }
                    if (proposal.UseArtist) { _TagCurrent.Artist = proposal.Artist; _TagCurrent.UseArtist = proposal.UseArtist; }
                    if (proposal.UseComments) { _TagCurrent.Comments = proposal.Comments; _TagCurrent.UseComments = proposal.UseComments; }
                    if (proposal.UseGenre) { _TagCurrent.Genre = proposal.Genre; _TagCurrent.UseGenre = proposal.UseGenre; }
                    if (proposal.UseTitle) { _TagCurrent.Title = proposal.Title; _TagCurrent.UseTitle = proposal.UseTitle; }
                    if (proposal.UseTrackCount) { _TagCurrent.TrackCount = proposal.TrackCount; _TagCurrent.UseTrackCount = proposal.UseTrackCount; }
                    if (proposal.UseTrackNum) { _TagCurrent.TrackNum = proposal.TrackNum; _TagCurrent.UseTrackNum = proposal.UseTrackNum; }
                    if (proposal.UseYear) { _TagCurrent.Year = proposal.Year; _TagCurrent.UseYear = proposal.UseYear; }
                    if (proposal.UseLyrics) { _TagCurrent.Lyrics = proposal.Lyrics; _TagCurrent.UseLyrics = proposal.UseLyrics; }
                }
                else if (dataIntf is IPictureProposal)
                {
                    IPictureProposal proposal = (IPictureProposal)dataIntf;
                    if (proposal.UsePicture)
                    {
                        // The current picture is created on first use and then reused. From then
                        // on, _PictureCurrent returns it instead of a copy of the original.
                        if (pictureCurrent==null)
                        {
                            pictureCurrent = new PictureWriteable();
                        }
                        pictureCurrent.PictureData = proposal.PictureData;
                        pictureCurrent.Type = proposal.Type;
                        pictureCurrent.Source = proposal.Source;
                        pictureCurrent.UsePicture = proposal.UsePicture;
                        OnPropertyChanged("_PictureCurrent");
                    }
                }
            }
        }
        #endregion

        public bool SavePrivateData(string ident, Byte[] data, object tagLibFile = null)
        {
            // Wraps one ident and data pair into a one-element array for the batch method.
            return SavePrivateDatas(new KeyValuePair<string, Byte[]>[] { new KeyValuePair<string, Byte[]>(ident, data) }, tagLibFile);
        }

        public Byte[] LoadPrivateData(string ident, object tagLibFile = null)
        {
            IDictionary<string, Byte[]> result = LoadPrivateDatas(new string[] { ident }, tagLibFile);
            // Returns the entry stored under the requested ident in the dictionary built by
            // LoadPrivateDatas.
            return result[ident];
        }

        public virtual bool DeletePrivateDatas(object tagLibFile = null)
        {
            if (CanStorePrivateData)
            {
                // Builds a null payload for each known private ident, so SavePrivateDatas is
                // handed every entry with no data.
                var keyValues = from ident in PrivateFrameIdents.IDs
                                select new KeyValuePair<string, Byte[]>(ident, null);
                // The flag is cleared before the save call, so it reads false even when
                // SavePrivateDatas returns false.
                HasOriginalData = false;
                return SavePrivateDatas(keyValues, tagLibFile);
            }
            else
            {
                return false;
            }
            }



        public IEnumerable<IResult> Results {
            get {
                // Drops results whose proposal came from the original file. The picture proposal's
                // source decides when one exists, otherwise the tag proposal's source. The rest
                // are ordered descending by ResultComparer.Default.
                return GetDataIntfs<IResult>()
                    .Where(dataIntf => dataIntf._PictureProposal != null
                        ? dataIntf._PictureProposal.Source != InfoSource.OriginalFile
                        : dataIntf._TagProposal.Source != InfoSource.OriginalFile)
                    .OrderByDescending(dataIntf => dataIntf, ResultComparer.Default);
            }
        }

        public IEnumerable<IError> Errors {
            get {
                return GetDataIntfs<IError>();
            }
        }


        bool myHasOriginalData;
        public bool HasOriginalData
        {
            get
                {
                return myHasOriginalData;
                }
            protected set
                {
                myHasOriginalData = value;
                OnPropertyChanged("HasOriginalData");
                }
        }
        /// <summary>
        /// stores privates data 
        /// </summary>
        /// <returns></returns>
        public bool StoreOriginalData(object tagLibFile = null)
        {
            // Runs only once per backup: when HasOriginalData is already true, the existing backup
            // is kept and false is returned.
            if (CanStorePrivateData && !HasOriginalData)
            {
                MemoryStream memoryStream = new MemoryStream();
                List<ALDATO.Data.IDataIntfBase> list = new List<ALDATO.Data.IDataIntfBase>();
                // Both originals are added even if null, so the serialized list always has a tag
                // slot and a picture slot.
                list.Add(_TagOriginal);
                list.Add(_PictureOriginal);

                ALDATO.Data.SerializationContext.SerializeObjects(list, memoryStream, null, null, true);
                // HasOriginalData becomes true only when the backup was written.
                if (!SavePrivateData(PrivateFrameIdents.Backup, memoryStream.ToArray(), tagLibFile))
                    return false;
                HasOriginalData = true;
                return true;
                }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sets all nine tag Use flags and the picture flag to one value, so a proposal set is
        /// applied either completely or not at all.
        /// </summary>
        void SetUseProposals(IEnumerable<IDataIntfBase> dataIntfs, bool use)
        {
            foreach (IDataIntfBase dataIntf in dataIntfs)
            {
                ITagProposal tagProposal = dataIntf as ITagProposal;
                if (tagProposal != null)
                {
                    tagProposal.UseAlbum = use;
                    tagProposal.UseArtist = use;
                    tagProposal.UseComments = use;
                    tagProposal.UseGenre = use;
                    tagProposal.UseTitle = use;
                    tagProposal.UseTrackCount = use;
                    tagProposal.UseTrackNum = use;
                    tagProposal.UseYear = use;
                    tagProposal.UseLyrics = use;
                }
                IPictureProposal pictureProposal = dataIntf as IPictureProposal;
                if (pictureProposal != null)
                {
                    pictureProposal.UsePicture = use;
                }
            }
        }

        public bool RestoreOriginalData()
        {
            bool result = false;
            if (CanStorePrivateData && HasOriginalData)
            {
                // Reads the backup entry written by StoreOriginalData, under the same Backup
                // ident.
                Byte[] bytes = LoadPrivateData(PrivateFrameIdents.Backup);
                if (bytes != null)
                {
                    MemoryStream memoryStream = new MemoryStream(bytes);
                    var list = ALDATO.Data.SerializationContext.DeserializeObjects(memoryStream, null, null);
                    if (list.Any())
                    {
                        // Every restored field is flagged for use so SaveProposals writes the full
                        // original state, not a partial one.
                        SetUseProposals(list, true);
                        SaveProposals(list);
                        IPictureProposal picture = list.FirstOrDefault(e => e is IPictureProposal) as IPictureProposal;
                        // A restored picture proposal without picture data means the file had no
                        // picture originally, so the current picture is removed.
                        if (picture != null && !picture.HasPicture)
                        {
                            DeletePicture();
                        }
                        return true;
                    }
                }
            }
            // Reached when storage is unsupported, no backup exists, the bytes are null or nothing
            // was deserialized; in each case false is returned.
            return result;
        }

        public bool HasResults {
            get {
                return Results != null && Results.Any();
            }
        }


        /// <summary>
        /// Signature for ProcessStateChanged handlers; the args carry the state that was just set.
        /// </summary>
        public delegate void ProcessStateChagedEventHandler(object sender, ProcessStateChangedEventArgs e);
    }
}
