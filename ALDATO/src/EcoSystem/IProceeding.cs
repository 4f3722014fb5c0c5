/*
 * Named, described processing step that is run on one media item within a job.
 */
namespace ALDATO.EcoSystem
{
    public interface IProceeding
    {
        string DisplayName { get; }
        string Description { get; }
        ProceedingResult Process(IJob job, IMediaItem mediaItem);
    }
}
