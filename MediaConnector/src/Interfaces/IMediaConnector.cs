/*
 * Contracts for a media source. A connector reports its name, whether it can be used, and its
 * containers, and each container loads its items into a shared lookup while reporting progress.
 */
using ALDATO.EcoSystem;
using System;
using System.Collections.Generic;

namespace MediaConnector.Interfaces
{

    public interface IMediaConnector
    {
        string Name { get; }
        bool Available { get; }
        IEnumerable<IMediaItemContainer>? MediaItemContainers { get; }
    }

    public interface IMediaItemContainer
    {
        string? Name { get; }
        IEnumerable<IMediaItem>? MediaItems { get; }
        void LoadMediaItems(Dictionary<int, IMediaItem> mediaItemsAll, int sumAllItems, Action<double> percentProgressCallback);
        int ItemCountPreview { get; }
    }
}
