/*
 * Worker that processes one media item within a job and returns the outcome.
 */
using ALDATO.EcoSystem;

namespace ALDATO.Worker
{
    public interface IBaseWorker
    {
        ProceedingResult Process(IJob job, IMediaItem mediaItem);
    }
}
