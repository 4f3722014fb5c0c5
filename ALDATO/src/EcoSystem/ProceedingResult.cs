/*
 * Outcome of processing one media item; Unknown is 0, the default.
 */
namespace ALDATO.EcoSystem
{
    public enum ProceedingResult
    {
        Unknown,
        Success,
        Incomplete,
        NotFound,
        Error,
        Cancelled
    }
}
