/*
 * Stage of a media item, from queued through processed to saved.
 */
namespace ALDATO.EcoSystem
{
    public enum ProcessState
    {
        Unknown,
        InQueue,
        Processing,
        DoneAndProposalsFound,
        DoneAndNothingFound,
        Saved
    }
}
