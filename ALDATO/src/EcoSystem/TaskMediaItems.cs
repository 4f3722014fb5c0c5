/*
 * JobMediaItems gathers media items for one job, together with a JobOptions instance, a progress
 * object and a cancellation source whose token consumers read through CancellationToken. Items are
 * appended with AddMediaItem, optionally cut down with LimitMediaItems and read through
 * MediaItems. Cancel signals that shared token. Disposal releases the progress object and the
 * token source. JobOptions only holds plain integer limits with defaults set in its constructor.
 */
using ALDATO.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ALDATO.EcoSystem
{
    public class JobMediaItems : ToolBox.DisposableObject, IJob
    {
        public JobMediaItems()
        {
            // The token source exists from construction on, so CancellationToken can be read
            // before Cancel is ever called.
            myTokenSource = new CancellationTokenSource();
            Options = new JobOptions();
            JobProgress = new JobProgress();
        }
        protected override void DisposeManagedResources()
        {
            // Disposes whatever object JobProgress holds at this point, which may be one assigned
            // through the public setter rather than the one created in the constructor.
            JobProgress.Dispose();
            myTokenSource.Dispose();
        }

        List<IMediaItem> myMediaItems = new List<IMediaItem>();
        public void AddMediaItem(IMediaItem MediaItem)
        {
            myMediaItems.Add(MediaItem);
        }
        public void Clear()
        {
            myMediaItems.Clear();
        }
        /// <summary>
        /// Returns the live list, not a copy. After LimitMediaItems replaces the list, an
        /// enumerable obtained earlier still shows the old, untrimmed contents.
        /// </summary>
        public IEnumerable<IMediaItem> MediaItems {
            get {
                return myMediaItems;
            }
        }
        IJobOptions myOptions;
        public IJobOptions Options {
            get {
                return myOptions;
            }
            private set {
                myOptions = value;
            }
        }

        CancellationTokenSource myTokenSource;
        public CancellationToken CancellationToken {
            get {
                return myTokenSource.Token;
            }
        }

        /// <summary>
        /// Exceptions from cancelling are logged and not rethrown, so callers never see a failure
        /// from Cancel.
        /// </summary>
        public void Cancel()
        {
                try {
                    myTokenSource.Cancel();
            } catch(Exception e) {
                Logging.Log<JobMediaItems>.LogException(e, string.Empty, System.Diagnostics.TraceEventType.Error);
            }
        }

        IJobProgress myJobProgress;
        public IJobProgress JobProgress {
            get {
                return myJobProgress;
            }
            set {
                myJobProgress = value;
            }
        }
        /// <summary>
        /// Keeps the first maxItems entries in insertion order and replaces the list instead of
        /// trimming it in place; a negative maxItems makes Take return an empty list.
        /// </summary>
        public void LimitMediaItems(int maxItems)
        {
            // With 12 items and maxItems 10, the first 10 are kept. With 5 items nothing changes
            // and the same list instance stays in place.
            if(myMediaItems.Count > maxItems)
            myMediaItems = new List<IMediaItem>(myMediaItems.Take(maxItems));
        }
    }
    public class JobOptions : IJobOptions
    {

        /// <summary>
        /// Static and writable, so changing it affects only JobOptions created afterwards.
        /// </summary>
        public static int C_MaxPictureSize = 500;
        // Aufgabenoptionen

        public JobOptions()
        {
            // Each new JobOptions starts with 7 releases, 7 covers, MaxPictureSize copied from
            // C_MaxPictureSize, 5 pictures per provider and a results target of 10.
            TakeReleases = 7;
            TakeCovers = 7;
            MaxPictureSize = C_MaxPictureSize;
            MaxPicsPerProvider = 5;
            ResultsTarget = 10;
        }

        /// <summary>
        /// The setters accept any int without range checks, including zero and negatives.
        /// </summary>
        int myTakeReleases;
        public int TakeReleases {
            get {
                return myTakeReleases;
            }
            set {
                myTakeReleases = value;
            }
        }

        int myTakeCovers;
        public int TakeCovers {
            get {
                return myTakeCovers;
            }
            set {
                myTakeCovers = value;
            }
        }

        int myMaxPictureSize;
        public int MaxPictureSize {
            get {
                return myMaxPictureSize;
            }
            set {
                myMaxPictureSize = value;
            }
        }

        int myMaxPicsPerProvider;
        public int MaxPicsPerProvider {
            get {
                return myMaxPicsPerProvider;
            }
            set {
                myMaxPicsPerProvider = value;
            }
        }

        int myResultsTarget;
        public int ResultsTarget {
            get {
                return myResultsTarget;
            }
            set {
                myResultsTarget = value;
            }
        }
    }

}
