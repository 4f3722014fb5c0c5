/*
 * Tracks a job that processes a known number of items, publishing item counts, a clamped
 * percentage, an estimated seconds-remaining countdown and a three-state active flag through
 * PropertyChanged. Callers set ItemsAll, call Start, then call OnItemDone once per finished item.
 * Each completion recomputes Progress and SecondsToGo from elapsed time, and a one-second timer
 * counts SecondsToGo down between completions. OnItemDone and the timer callback lock the same
 * instance, so a tick and a recalculation never interleave.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using ToolBox;

namespace ALDATO.EcoSystem
{
    public class JobProgress : DisposableObject, IJobProgress, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Per-item estimate in seconds, used until Progress passes calcAfterXPercent.
        /// </summary>
        const double secsPerItemDefault = 10;
        const double calcAfterXPercent = 5;
        private PropertyChangedEventHandler propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Lock-free subscribe: the Combine is retried until CompareExchange confirms that
                // no other thread replaced the delegate in between; remove works the same way.
                PropertyChangedEventHandler current = this.propertyChanged;
                PropertyChangedEventHandler previous;
                do
                {
                    previous = current;
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref this.propertyChanged, updated, previous);
                }
                while (current != previous);
            }
            remove
            {
                PropertyChangedEventHandler current = this.propertyChanged;
                PropertyChangedEventHandler previous;
                do
                {
                    previous = current;
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref this.propertyChanged, updated, previous);
                }
                while (current != previous);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Reading the field into a local keeps a concurrent unsubscribe between the null check
            // and the call from invoking null.
            PropertyChangedEventHandler handler = this.propertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private int _itemsAll = 0;
        private int _itemsDone = 0;
        private DateTime startTime;
        private System.Threading.Timer secondsTimer;

        public int ItemsAll
        {
            get { return _itemsAll; }
            set
            {
                _itemsAll = value;
                OnPropertyChanged(PropertyNames.ItemsAll);
            }
        }
        public int ItemsDone
        {
            get { return _itemsDone; }
            set
            {
                _itemsDone = value;
                // Progress and SecondsToGo notifications fire before the ItemsDone notification.
                CalcProgress();
                OnPropertyChanged(PropertyNames.ItemsDone);
            }
        }

        private void CalcProgress()
        {
            // Example: ItemsAll 200, ItemsDone 20 after 60 s gives left 180, Progress 10, 3 s per
            // item and SecondsToGo 540. With only 5 done, Progress is 2.5, so the default of 10 s
            // per item gives 1950. If ItemsDone exceeds ItemsAll, left is 0 and Progress is 100.
            double left = Math.Max(ItemsAll - ItemsDone, 0);
            Progress = (ItemsAll > 0 ? (1 - left / ItemsAll) : 0) * 100;

            double secsRunning = (DateTime.UtcNow - startTime).TotalSeconds;

            // faster secondsToGo precalculation, after at least 5% progress
            double secsPerItem;
            if (Progress > calcAfterXPercent && ItemsDone > 0)
                secsPerItem = secsRunning / ItemsDone;
            else
                secsPerItem = secsPerItemDefault;

            SecondsToGo = left * secsPerItem;
        }

        /// <summary>
        /// Runs on a timer thread, so PropertyChanged handlers fire there too. It takes the lock of
        /// OnItemDone, so a tick does not overwrite a freshly computed countdown. Exceptions are
        /// caught because nothing above this callback would handle them, and logging failures are
        /// swallowed as well.
        /// </summary>
        static void DecrementSecondsToGo(object state)
        {
            try
            {
                var that = ((JobProgress)state);
                lock (that)
                    that.SecondsToGo -= 1;
            }
            catch (Exception ex)
            {
                try
                {
                    Logging.Log<JobProgress>.LogException(ex,
                            PropertyNames.method_DecrementSecondsToGo,
                            System.Diagnostics.TraceEventType.Error);
                }
                catch { }
            }
        }

        double _secondsToGo;
        public double SecondsToGo
        {
            get { return _secondsToGo; }
            private set
            {
                // While items remain, the value is held at 1 or more, so the countdown never shows
                // 0 early. Once all items are done it floors at 0, so later ticks stay at 0.
                _secondsToGo = value;
                // minimum 1 until done
                if (ItemsDone < ItemsAll)
                    _secondsToGo = Math.Max(1, _secondsToGo);
                else
                    _secondsToGo = Math.Max(0, _secondsToGo);

                OnPropertyChanged(PropertyNames.SecondsToGo);
            }
        }

        double _progress;
        public double Progress
        {
            get { return _progress; }
            private set
            {
                // Clamped to the range 0 to 100.
                _progress = Math.Min(Math.Max(value, 0), 100);
                OnPropertyChanged(PropertyNames.Progress);
            }
        }

        public void Clear()
        {
            // Setting ItemsDone to 0 runs CalcProgress, which resets Progress and SecondsToGo.
            ItemsAll = 0;
            ItemsDone = 0;
            // null marks a cleared state, distinct from false, which Stop sets, and true, which
            // Start sets.
            IsActive = null;
            secondsTimer.Change(Timeout.Infinite, Timeout.Infinite); // stop
        }

        public void Start()
        {
            startTime = DateTime.UtcNow;
            IsActive = true;

            // No items are done yet, so this seeds SecondsToGo with ItemsAll times the default
            // per-item estimate.
            CalcProgress();
            // system timer Start
            secondsTimer.Change(1000, 1000);
        }

        public void OnItemDone(IMediaItem mediaItem)
        {
            lock (this)
            {
                ItemsDone += 1;
                // ItemDone handlers run while the lock is held, so a timer tick waits until they
                // return.
                if (ItemDone != null)
                    ItemDone(mediaItem);
            }
        }

        public event Action<IMediaItem> ItemDone;


        bool? _isActive;
        public bool? IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                OnPropertyChanged(PropertyNames.IsActive);
            }
        }

        public void Stop()
        {
            IsActive = false;
            secondsTimer.Change(Timeout.Infinite, Timeout.Infinite); // stop
        }

        protected override void DisposeManagedResources()
        {
            secondsTimer.Dispose();
        }

        public JobProgress()
        {
            // The timer is created stopped. Passing this as state lets the static callback reach
            // the instance.
            secondsTimer = new Timer(DecrementSecondsToGo, this,
                Timeout.Infinite, Timeout.Infinite);
        }
    }
}
