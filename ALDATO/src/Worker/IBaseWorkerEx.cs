/*
 * Separate PostProcess step that a worker type may also implement, returning a ProceedingResult.
 */
using ALDATO.EcoSystem;

namespace ALDATO.Worker
{
    public interface IBaseWorkerEx
    {
        ProceedingResult  PostProcess(IJob job, IMediaItem mediaItem);
    }
}
