/*
 * One run over media items, carrying its options, progress tracker, cancellation token and a way
 * to cap the item count.
 */
using System.Collections.Generic;
using System.Threading;

namespace ALDATO.EcoSystem
{
    public interface IJob
    {
        IEnumerable<IMediaItem> MediaItems { get; }
        IJobOptions Options { get; }
        CancellationToken CancellationToken { get; }
        void Cancel();
        IJobProgress JobProgress { get; }
        void LimitMediaItems(int maxItems);
    }
}
