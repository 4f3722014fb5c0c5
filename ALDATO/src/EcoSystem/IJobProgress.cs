/*
 * Tracks a job's total and finished item counts, its progress and the estimated seconds left;
 * ItemDone passes along the finished media item, and IsActive is nullable.
 */
using System;

namespace ALDATO.EcoSystem
{
    public interface IJobProgress : IDisposable
    {
        int ItemsAll { get; set; }
        int ItemsDone { get; }
        Double SecondsToGo { get; }
        Double Progress { get; }
        void Clear();
        void Start();
        void Stop();
        void OnItemDone(IMediaItem mediaItem);
        event Action<IMediaItem> ItemDone;
        Boolean? IsActive { get; }
    }
}
