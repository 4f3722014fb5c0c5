/*
 * Holds the WPF window state for a list of at most 1000 media items: a text-filtered view over the
 * list, the selected item or items, and progress and processing flags for a running job. Files
 * come in from a folder, drag and drop or the music folders. Each batch passes format and
 * permission checks, has its media info read in parallel, and is merged into the list on the UI
 * context given to the constructor. Files that don't fit are written to an overflow file.
 * Selection changes raise notifications at once, but repeated changes within 250 ms are merged by
 * a shared timer. DownloadMediaItemProposals runs a job through ProcessWorker and resets the
 * progress state afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ALDATO.EcoSystem;
using ALDATO.Licensing;
using ToolBox;
using ixrolia.AshInet;
using LicenseManager = ALDATO.Licensing.LicenseManager;

namespace MTBGUI
{
    /// <summary>
    /// Raises PropertyChanged by name, so bindings refresh only for the names passed to
    /// NotifyPropertyChanged; the filter view and the selection timer must both exist before any
    /// selection is assigned.
    /// </summary>
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Hard cap on list size, used both when adding items and when checking file permissions.
        /// </summary>
        private const int _maxMediaItemsCount = 1000;
        /// <summary>
        /// Fallback cap per download run when the license manager reports zero.
        /// </summary>
        private const int _maxTrialDownloadCountDefault = 10;

        /// <summary>
        /// Default collection view over _mediaItems, created in the constructor, which the filter
        /// text refreshes.
        /// </summary>
        private ICollectionView _filteredMediaItems;
        /// <summary>
        /// Merges bursts of selection changes. Its Tag is true when a change happened while it was
        /// running and so still needs to be announced.
        /// </summary>
        private DispatcherTimer updateProposalsTimer;
        /// <summary>
        /// UI context captured by the constructor; AddMediaItemsToMediaItems sends list changes
        /// through it synchronously.
        /// </summary>
        private readonly SynchronizationContext syncContext;
        /// <summary>
        /// Last job started by DownloadMediaItemProposals, kept so CancelCurrentJob can reach it.
        /// </summary>
        private IJob currentJob;

        #region public properties

        public int MaxMediaItemsCount { get { return _maxMediaItemsCount; } }

        public ObservableCollection<IMediaItem> MediaItems { get { return _mediaItems; } }
        /// <summary>
        /// Installs the filter and the current-item hook on the shared default view of MediaItems,
        /// so any other control bound to that default view sees the same filtering.
        /// </summary>
        public void CreateFilteredMediaItemsView()
        {
            _filteredMediaItems = CollectionViewSource.GetDefaultView(MediaItems);
            // An item passes when the filter is null or empty, or when any space-separated term is
            // a case-insensitive substring of album, artist, comments, genre, title, track count,
            // track number or year. For example, "rock 1999" matches an item whose genre is "Rock"
            // even if its year is 2005.
            _filteredMediaItems.Filter = o =>
                                            {
                                                IMediaItem i = o as IMediaItem;
                                                bool blnReturn = false;
                                                if (i != null)
                                                {
                                                    if ((MediaItemsFilter == null) ||
                                                        String.Compare(MediaItemsFilter, "", StringComparison.InvariantCultureIgnoreCase) == 0)
                                                    {
                                                        blnReturn = true;
                                                    }
                                                    else
                                                    {
                                                        // Splitting on single spaces yields empty strings
                                                        // for doubled spaces; those are skipped below.
                                                        string[] searchTerms = MediaItemsFilter.Split(' ');
                                                        foreach (string f in searchTerms)
                                                        {
                                                            if (f != string.Empty)
                                                            {
                                                                // Once one term has matched, later terms are not
                                                                // checked, so the terms are combined with OR.
                                                                if (blnReturn == false)
                                                                {
                                                                    if (i._TagCurrent.Album != null && i._TagCurrent.Album.ToLowerInvariant().Contains(f.ToLowerInvariant()))
                                                                        blnReturn = true;
                                                                    else if (i._TagCurrent.Artist != null && i._TagCurrent.Artist.ToLowerInvariant().Contains(f.ToLowerInvariant()))
                                                                        blnReturn = true;
                                                                    else if (i._TagCurrent.Comments != null && i._TagCurrent.Comments.ToLowerInvariant().Contains(f.ToLowerInvariant()))
                                                                        blnReturn = true;
                                                                    else if (i._TagCurrent.Genre != null && i._TagCurrent.Genre.ToLowerInvariant().Contains(f.ToLowerInvariant()))
                                                                        blnReturn = true;
                                                                    else if (i._TagCurrent.Title != null && i._TagCurrent.Title.ToLowerInvariant().Contains(f.ToLowerInvariant()))
                                                                        blnReturn = true;
                                                                    else if (i._TagCurrent.TrackCount.ToString().ToLowerInvariant().Contains(f.ToLowerInvariant()))
                                                                        blnReturn = true;
                                                                    else if (i._TagCurrent.TrackNum.ToString().ToLowerInvariant().Contains(f.ToLowerInvariant()))
                                                                        blnReturn = true;
                                                                    else if (i._TagCurrent.Year.ToString().ToLowerInvariant().Contains(f.ToLowerInvariant()))
                                                                        blnReturn = true;
                                                                    else
                                                                        blnReturn = false;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                return blnReturn;
                                            };
            // Whenever the view's current item changes and the filtered view has items, the first
            // visible item becomes the selection, whichever item became current.
            _filteredMediaItems.CurrentChanged += delegate(object sender, EventArgs args)
                                                      {
                                                          var casted = _filteredMediaItems.Cast<IMediaItem>().ToList();
                                                          if (casted.Any())
                                                          {
                                                              CurrentSelectedMediaItem = casted.FirstOrDefault();
                                                          }
                                                      };
        }

        private IMediaItem _currentSelectedMediaItem;
        /// <summary>
        /// Moves the ProcessStateChanged subscription from the old item to the new one, then either
        /// notifies at once or leaves the notice to the timer. The casts require every assigned
        /// item to derive from MediaItemBase; any other type throws InvalidCastException.
        /// </summary>
        public IMediaItem CurrentSelectedMediaItem
        {
            
            get { return _currentSelectedMediaItem; }
            set
            {
                if (_currentSelectedMediaItem != null)
                {
                    ((MediaItemBase)_currentSelectedMediaItem).ProcessStateChanged -= CurrentSelectedMediaItem_ProcessStateChanged;
                }
                _currentSelectedMediaItem = value;
                if (_currentSelectedMediaItem != null)
                {
                    ((MediaItemBase)_currentSelectedMediaItem).ProcessStateChanged += CurrentSelectedMediaItem_ProcessStateChanged;
                }

                // The lock uses the timer object, so the constructor must create the timer before
                // anything assigns a selection.
                lock(updateProposalsTimer)
                {
                    // multiple selected medieItems can lead to multiple assignments
                    if (updateProposalsTimer.IsEnabled)
                    {
                        updateProposalsTimer.Stop();
                        updateProposalsTimer.Tag = true;
                    }
                    else
                    {
                        // Invoke is synchronous and runs at Render priority on the application
                        // dispatcher, so both selection properties are announced before the setter
                        // returns.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Render, (Action)(() =>
                        {
                            NotifyPropertyChanged("CurrentSelectedMediaItems");
                            NotifyPropertyChanged("CurrentSelectedMediaItem");
                        }));
                        this.updateProposalsTimer.Tag = false;
                    }
                    // Restarting after every assignment keeps pushing the tick back for as long as
                    // assignments keep arriving.
                    this.updateProposalsTimer.Start();
                }
              
            }
        }

        private IList<IMediaItem> _currentSelectedMediaItems;
        /// <summary>
        /// Set from outside (multi-selection); raising the notice here is the only notification
        /// this property gets besides the ones from the selection setter and the state handler.
        /// </summary>
        public IList<IMediaItem> CurrentSelectedMediaItems
        {
            get { return _currentSelectedMediaItems; }
            set
            {
                _currentSelectedMediaItems = value;
                NotifyPropertyChanged("CurrentSelectedMediaItems");
            }
        }

        #endregion public properties

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Subscribed only on the current single selection, so state changes of other items raise
        /// nothing here.
        /// </summary>
        private void CurrentSelectedMediaItem_ProcessStateChanged(object sender, ProcessStateChangedEventArgs e)
        {
            switch(e.NewProcessState)
            {
                // Only the start and the end of processing refresh the selection bindings;
                // other states raise nothing.
                case ProcessState.Processing:
                    NotifyPropertyChanged("CurrentSelectedMediaItem");
                    NotifyPropertyChanged("CurrentSelectedMediaItems");
                    break;
                case ProcessState.DoneAndProposalsFound:
                case ProcessState.DoneAndNothingFound:
                    NotifyPropertyChanged("CurrentSelectedMediaItem");
                    NotifyPropertyChanged("CurrentSelectedMediaItems");
                    break;
            }
        }
        #endregion INotifyPropertyChanged implementation

        private readonly ObservableCollection<IMediaItem> _mediaItems = new ObservableCollection<IMediaItem>();
        /// <summary>
        /// Creates the selection timer first, because CreateFilteredMediaItemsView hooks
        /// CurrentChanged, and that hook assigns CurrentSelectedMediaItem, which locks on the
        /// timer.
        /// </summary>
        public MainWindowViewModel(SynchronizationContext syncContext)
        {
            // The tick stops the timer, reads the pending flag under the same lock the setter
            // uses, and announces only CurrentSelectedMediaItem. An exception raised by a handler
            // is logged rather than thrown back into the dispatcher.
            this.updateProposalsTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(250), DispatcherPriority.DataBind, delegate
            {
                try
                {
                    bool shouldAssign;
                    lock(updateProposalsTimer)
                    {
                        updateProposalsTimer.Stop();
                        shouldAssign = updateProposalsTimer.Tag is bool && (bool)updateProposalsTimer.Tag;
                    }
                    if(shouldAssign )
                    {
                        NotifyPropertyChanged("CurrentSelectedMediaItem");
                    }
                }
                catch (Exception ex)
                {
                    Logging.Log<MainWindow>.LogException(ex, "", TraceEventType.Error);
                }
 
            }, Application.Current.Dispatcher);
            // This DispatcherTimer constructor starts the timer at once, so it is stopped here
            // until the first selection assignment.
            updateProposalsTimer.Stop();
            this.syncContext = syncContext;
            CreateFilteredMediaItemsView();
        }

        #region IsProcessing
        private bool _isProcessing;
        /// <summary>
        /// Set to true just before ProcessJob and back to false in the finally block of
        /// DownloadMediaItemProposals.
        /// </summary>
        public bool IsProcessing
        {
            get { return _isProcessing; }
            private set
            {
                _isProcessing = value;
                NotifyPropertyChanged("IsProcessing");
            }
        }
        #endregion IsProcessing

        #region JobProgress
        private IJobProgress _jobProgress;
        /// <summary>
        /// Exposes the running job's progress object; it is null outside
        /// DownloadMediaItemProposals.
        /// </summary>
        public IJobProgress JobProgress
        {
            get { return _jobProgress; }
            private set
            {
                _jobProgress = value;
                NotifyPropertyChanged("JobProgress");
            }
        }
        #endregion JobProgress

        #region filter
        private string _mediaItemsFilter;
        /// <summary>
        /// Refreshing the view re-runs the filter on every item. The MediaItems notice also tells
        /// bindings on the list itself to re-read it.
        /// </summary>
        public string MediaItemsFilter
        {
            get { return _mediaItemsFilter; }
            set
            {
                _mediaItemsFilter = value;
                if (_filteredMediaItems != null)
                {
                    _filteredMediaItems.Refresh();
                }
                NotifyPropertyChanged("MediaItems");
                NotifyPropertyChanged("MediaItemsFilter");
            }
        }
        #endregion filter

        /// <summary>
        /// True when the connector's version type is anything other than Lite, when RegKey equals
        /// UniqueID, or when RegKey is null. Nothing here raises a notice for it; callers use
        /// UpdateIsTrialVersion after changing those values.
        /// </summary>
        public bool IsTrialVersion
        {
            get
            {
                return
                    AshInetConnector.VersionType() != AshInetVersionType.Lite
                    || LicenseManager.RegKey == LicenseManager.UniqueID
                    || LicenseManager.RegKey == null;
            }
        }

        public LicenseManager LicManager
        {
            get { return LicenseManager.Instance; }
        }

        public void UpdateIsTrialVersion()
        {
            NotifyPropertyChanged("IsTrialVersion");
        }

        #region adding files

        /// <summary>
        /// Recurses into subfolders before listing the folder's own files, so files from deeper
        /// folders come first in the result. An UnauthorizedAccessException caught here gives an
        /// empty result for that folder instead of ending the whole scan.
        /// </summary>
        private IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOpt)
        {
            try
            {
                var result = Enumerable.Empty<string>();

                if (searchOpt == SearchOption.AllDirectories)
                {

                    result = Directory.EnumerateDirectories(path).SelectMany(x => EnumerateFiles(x, searchPattern, searchOpt));
                }

                return result.Concat(Directory.EnumerateFiles(path, searchPattern));
            }
            catch (UnauthorizedAccessException)
            {
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Per-user app-data file that receives the paths of files left over when a batch exceeds
        /// the list cap.
        /// </summary>
        public static string BigListFilename = Path.Combine(PathEx.GetUserAppDataPath(true), "biglist.dat");

        public delegate void TooMuchMediaItemsToAddEventHandler(object sender, TooMuchMediaItemsEventArgs e);

        public event TooMuchMediaItemsToAddEventHandler TooMuchMediaItemsToAdd;

        /// <summary>
        /// Drops nulls and items whose UniqueIdentifier is already in the list, fills the remaining
        /// space up to MaxMediaItemsCount, and returns only the items actually added. The input is
        /// enumerated several times (Take, Skip, Count), so it must give the same items each time.
        /// </summary>
        public IEnumerable<IMediaItem> AddMediaItemsToMediaItems(IEnumerable<IMediaItem> mediaItems, TooMuchMediaItemsToAddEventHandler TooMuchItemsHandler, Action<IEnumerable<IMediaItem>> prepareItems = null)
        {
            int mediaItemsAlreadyInListCount = this.MediaItems.Count;
            // A snapshot taken before adding, so every later enumeration of the filtered query
            // tests against the same set.
            var existingItems = new HashSet<string>(MediaItems.Select(item => item.UniqueIdentifier));
            mediaItems = mediaItems.Where(m => m != null && !existingItems.Contains(m.UniqueIdentifier));

            // For example, with 990 items present and 25 new ones, 10 are added and 15 become
            // non-addable.
            int possibleMediaItemCount = this.MaxMediaItemsCount - this.MediaItems.Count;
            var itemsToAdd = mediaItems.Take(possibleMediaItemCount).ToList();
            var nonAddableItems = mediaItems.Skip(possibleMediaItemCount).ToList();

            if (prepareItems != null)
            {
                prepareItems(itemsToAdd);
            }

            foreach (var item in itemsToAdd)
            {
                AshInetConnector.LogFeature(AshInetMTBFeature.MediaItem_Added);
            }

            // Only items whose exact type is MediaItemFile are written to the overflow file. With
            // no such leftovers, an older overflow file is deleted so it can't be mistaken for
            // this batch's leftovers.
            var filesInList = nonAddableItems.Where(m => m.GetType() == typeof(MediaItemFile)).Cast<MediaItemFile>();
            if (filesInList.Any())
            {
                var fileNames = filesInList.Select(m => m.FilePath).ToList();
                File.WriteAllBytes(BigListFilename, fileNames.ToBinXml());
            }
            else
            {
                if (File.Exists(BigListFilename))
                {
                    File.Delete(BigListFilename);
                }
            }

            // Send blocks until the delegate has run on the UI context, so the list is updated
            // before this method returns.
            syncContext.Send(o =>
                            {                    
                                // A handler passed by the caller replaces the
                                // TooMuchMediaItemsToAdd event rather than adding to it.
                                var evt = TooMuchItemsHandler ?? TooMuchMediaItemsToAdd;
                                // Checked before AddRange, so CurrentMediaItemsCount and
                                // MediaItemsCountBeforeAdd both hold the old count. In the 990 +
                                // 25 case, the handler gets 1000, 25, 990 and 990.
                                if (evt != null && MediaItems.Count + mediaItems.Count() > MaxMediaItemsCount)
                                {
                                    evt(this, new TooMuchMediaItemsEventArgs
                                        {
                                            MaxMediaItemsCount = MaxMediaItemsCount,
                                            MediaItemsToAddCount = mediaItems.Count(),
                                            CurrentMediaItemsCount = MediaItems.Count,
                                            MediaItemsCountBeforeAdd = mediaItemsAlreadyInListCount
                                        });
                                }
                                                    
                                MediaItems.AddRange(itemsToAdd);
                                AllTimeItemsAdded += itemsToAdd.Count;
                                // Selects the first item of the filtered default view only when
                                // nothing was selected. This also starts the timer, through the
                                // setter.
                                if (this.CurrentSelectedMediaItem == null && MediaItems.Count > 0)
                                {
                                    this.CurrentSelectedMediaItem = CollectionViewSource.GetDefaultView(MediaItems).Cast<IMediaItem>().ToList().FirstOrDefault();
                                }                                 
                                NotifyPropertyChanged("MediaItems");
                            }, itemsToAdd);

            return itemsToAdd;
        }

        /// <summary>
        /// Running total of items added by AddMediaItemsToMediaItems; it is never decreased when
        /// items leave the list.
        /// </summary>
        public int AllTimeItemsAdded { get; set; }

        /// <summary>
        /// Scans the shared music folder and then the user's music folder recursively, and reports
        /// overflow through the TooMuchMediaItemsToAdd event.
        /// </summary>
        public IEnumerable<IMediaItem> AddMediaFilesFromMyMusic(IProgress<object> progress)
        {
            Collection<string> fileNames = new Collection<string>();
            fileNames.AddRange(EnumerateFiles(Environment.GetFolderPath(Environment.SpecialFolder.CommonMusic), "*.*", SearchOption.AllDirectories));
            fileNames.AddRange(EnumerateFiles(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "*.*", SearchOption.AllDirectories));
            return this.AddMediaFileFromFileNames(fileNames, TooMuchMediaItemsToAdd, progress);
        }

        /// <summary>
        /// Returns the first MaxMediaItemsCount paths that can be opened for both reading and
        /// writing and aren't read-only, followed by all later paths unchecked. Failing paths are
        /// left out and reported in one message.
        /// </summary>
        private IEnumerable<String> CheckMediaFileNamePermissions(IEnumerable<String> fileNames)
        {
            Dictionary<string, string> cantBeAccessedReason = new Dictionary<string, string>();
            List<String> CanBeAccessed = new List<String>();

            List<String> fileList = new List<string>(fileNames);

            int iterateMax = fileList.Count < MaxMediaItemsCount ? fileList.Count : MaxMediaItemsCount;

            for (var i = 0; i < iterateMax; i++)
            {
                var file = fileList[i];
                bool canWrite;
                bool canRead;
                bool isReadOnly = false;

                try
                {
                    // If the attributes can't be read, the file counts as read-only, so it is
                    // excluded.
                    isReadOnly = (File.GetAttributes(file) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
                }
                catch { isReadOnly = true; }

                try
                {
                    // A successful open for writing counts as read access too. Only when that
                    // fails is a read-only open tried.
                    using (File.OpenWrite(file))
                    {
                        canWrite = true;
                        canRead = true;
                    }
                }
                catch
                {
                    try
                    {
                        using (File.OpenRead(file))
                        {
                            canWrite = false;
                            canRead = true;
                        }
                    }
                    catch
                    {
                        canWrite = false;
                        canRead = false;
                    }
                }

                if (!canRead || !canWrite || isReadOnly)
                {
                    string reason = String.Empty;
                    if (!canRead)
                    {
                        reason += String.Format(", {0}", Ash_Lang2.Interop.Lang._("MP3CF.MainWindow.CannotRead", "No read permission"));
                    }
                    if (!canWrite)
                    {
                        reason += String.Format(", {0}", Ash_Lang2.Interop.Lang._("MP3CF.MainWindow.CannotWrite", "No write permission"));
                    }

                    if (isReadOnly)
                    {
                        reason += String.Format(", {0}", Ash_Lang2.Interop.Lang._("MP3CF.MainWindow.IsReadOnly", "File is readonly"));
                    }

                    // Each reason is added with a leading ", ". For example, ", No write
                    // permission, File is readonly" becomes "No write permission, File is
                    // readonly".
                    if (reason.Trim().StartsWith(","))
                    {
                        reason = reason.Substring(2).Trim();
                    }
                    // A path that appears twice and fails the checks both times makes Add throw
                    // ArgumentException.
                    cantBeAccessedReason.Add(file, reason);
                }
                else
                {
                    CanBeAccessed.Add(file);
                }
            }

            // Paths past the cap skip the checks and are kept in their original order.
            if ((fileList.Count - MaxMediaItemsCount) > 0)
            {
                for (int x = MaxMediaItemsCount; x < fileList.Count; x++)
                {
                    CanBeAccessed.Add(fileList[x]);
                }
            }

            if (cantBeAccessedReason.Any())
            {
                StringBuilder messageList = new StringBuilder();
                foreach (var item in cantBeAccessedReason)
                {
                    string reason = Ash_Lang2.Interop.Lang._("MP3CF.MainWindow.FileAccesDeniedReason", "Reason");
                    // AppendLine plus the extra NewLine in the format puts a blank line between
                    // entries.
                    messageList.AppendLine(String.Format("{0} ({1}: {2})" + Environment.NewLine, item.Key, reason, item.Value));
                }
                MessageToGuiProxy.DoMessage(true, "AccessPermissionDenied", string.Join(Environment.NewLine, messageList.ToString()));
            }

            return CanBeAccessed;
        }

        /// <summary>
        /// Keeps only supported formats, applies the permission checks, reads media info for at
        /// most MaxMediaItemsCount items in parallel, then hands all created items to
        /// AddMediaItemsToMediaItems, which applies the remaining-space cap.
        /// </summary>
        public IEnumerable<IMediaItem> AddMediaFileFromFileNames(IEnumerable<string> fileNames, TooMuchMediaItemsToAddEventHandler TooMuchItemsHandler, IProgress<object> progress)
        {
            var accessibleFileNames = CheckMediaFileNamePermissions(fileNames.Where(fileName => MediaItemFileBase.CanHandleFileFormat(fileName)));
            var mediaItems = accessibleFileNames.Select(fileName => new MediaItemFile(fileName)).ToList<IMediaItem>();

            long cnt = 0;
            var toWork = mediaItems.Take(MaxMediaItemsCount).ToArray();
            // Used as the divisor for progress fractions.
            int countAll = toWork.Count();
            if (progress != null)
            {
                progress.Report(0d);
            }

            // At most four reads run at a time. Interlocked gives each finished item a distinct
            // count, and the progress calls may run out of order.
            Parallel.ForEach(toWork, new ParallelOptions { MaxDegreeOfParallelism = 4 }, mediaItem =>
            {
                mediaItem.ReadMediaInfos();
                var itemsRead = Interlocked.Increment(ref cnt);
                // Progress is reported on every seventh finished item. For 20 items, the reports
                // are 0, 0.35 and 0.7, so 1.0 is reported only when the count is a multiple of 7.
                if (itemsRead % 7 == 0 && progress != null)
                {
                    progress.Report(Convert.ToDouble(itemsRead) / countAll);
                }
            });

            return AddMediaItemsToMediaItems(
                mediaItems,
                TooMuchItemsHandler,
                null
                );
        }

        /// <summary>
        /// Returns null when the folder does not exist. Otherwise the folder is scanned recursively
        /// and the result goes through the same pipeline as dropped files.
        /// </summary>
        public IEnumerable<IMediaItem> AddMediaItemsFromDirectory(string DirectoryPath, TooMuchMediaItemsToAddEventHandler TooMuchItemsHandler, IProgress<object> progress)
        {
            IEnumerable<IMediaItem> result = null;
            if (Directory.Exists(DirectoryPath))
            {
                result = this.AddMediaFileFromFileNames(EnumerateFiles(DirectoryPath, "*.*", SearchOption.AllDirectories), TooMuchItemsHandler, progress);
            }
            return result;
        }
        #endregion adding files

        /// <summary>
        /// Builds one job from the items and hands it to ProcessWorker. In every case the finally
        /// block clears IsProcessing and JobProgress, removes the itemDone handler and disposes the
        /// job.
        /// </summary>
        public void DownloadMediaItemProposals(IEnumerable<IMediaItem> mediaItems, Action<IMediaItem> itemDone = null)
        {
            int MaxFilesPerRun = LicenseManager.MaxCoverPerRun;
            
            // A license value of 0 falls back to 10 items per run.
            if (MaxFilesPerRun == 0)
            {
                MaxFilesPerRun = _maxTrialDownloadCountDefault;
            }

            // The per-run cap applies when the version type is not Lite; Lite processes every item
            // passed in.
            var itemsToWork = AshInetConnector.VersionType() != AshInetVersionType.Lite
                              ? mediaItems.Take(MaxFilesPerRun)
                              : mediaItems;

            var job = new JobMediaItems();

            if (itemDone != null)
            {
                job.JobProgress.ItemDone += itemDone;
            }

            try
            {
                this.JobProgress = job.JobProgress;
                // The progress object is published before it is cleared, so bindings see the
                // reset.
                this.JobProgress.Clear();
                this.currentJob = job;
                try
                {
                    // Calling into the worker before any item is queued lets a FaultException
                    // surface first. In that case it is logged, shown by its code name and turned
                    // into OperationCanceledException, and the finally block still runs.
                    ProcessWorker.Instance(true).ToString();
                }
                catch (System.ServiceModel.FaultException ex)
                {
                    Logging.Log<MainWindow>.LogException(ex, "", TraceEventType.Error);
                    MessageToGuiProxy.DoMessage(true, ex.Code.Name);
                    throw new OperationCanceledException();
                }
                
                foreach (var mediaItem in itemsToWork)
                {
                    job.AddMediaItem(mediaItem);
                }
                
                // IsProcessing stays true only while ProcessJob runs on this thread; the finally
                // block sets it back to false afterwards.
                this.IsProcessing = true;
                ProcessWorker.Instance(true).ProcessJob(job, new Guid("{3BC37D45-CD78-43B2-8812-3BF8DD5B81A6}"));
            }
            finally
            {
                this.IsProcessing = false;
                if (itemDone != null)
                {
                    job.JobProgress.ItemDone -= itemDone;
                }
                this.JobProgress = null;
                job.Dispose();
            }
        }

        /// <summary>
        /// Acts on the last job started; nothing happens when no job was ever started.
        /// </summary>
        public void CancelCurrentJob()
        {
            if (currentJob != null)
            {
                currentJob.Cancel();
            }
        }

        /// <summary>
        /// Expands dropped folders recursively and keeps other dropped paths as they are. Returns
        /// null when the data holds no file list; the drag-and-drop feature is logged in both
        /// cases.
        /// </summary>
        public IEnumerable<IMediaItem> HandleDragDropFiles(IDataObject data, IProgress<object> progress)
        {
            IEnumerable<IMediaItem> result = null;
            string[] FileList = data.GetData(DataFormats.FileDrop, true) as string[];
            var resolvedFileList = new List<string>();
            if (FileList != null)
            {
                foreach (var file in FileList)
                {
                    if (Directory.Exists(file))
                    {
                        resolvedFileList.AddRange(EnumerateFiles(file, "*.*", SearchOption.AllDirectories));
                    }
                    else
                    {
                        resolvedFileList.Add(file);
                    }
                }
                result = this.AddMediaFileFromFileNames(resolvedFileList, TooMuchMediaItemsToAdd, progress);
            }
            AshInetConnector.LogFeature(AshInetMTBFeature.AddFiles_FromDragAndDrop);
            return result;
        }
    }
    /// <summary>
    /// Passed to the overflow handler: the cap, the number of new, not yet listed items offered,
    /// and the list count taken just before adding (given twice).
    /// </summary>
    public class TooMuchMediaItemsEventArgs : EventArgs
    {
        public int MaxMediaItemsCount {get; set;}
        public int MediaItemsToAddCount { get; set; }
        public int CurrentMediaItemsCount { get; set; }
        public int MediaItemsCountBeforeAdd { get; set; }
    }
}
