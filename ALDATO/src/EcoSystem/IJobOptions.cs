/*
 * Integer limits for a job: releases and covers taken, picture size, pictures per provider and
 * result target.
 */
namespace ALDATO.EcoSystem
{
    public interface IJobOptions
    {
        int TakeReleases { get; }
        int TakeCovers { get; }
        int MaxPictureSize { get; }
        int MaxPicsPerProvider { get; }
        int ResultsTarget { get; }
    }
}
