using System;
using System.Collections.Generic;
using System.Linq;
using ALDATO.Data;
using ALDATO.EcoSystem;
using ALDATO.Worker;
using ToolBox;

namespace ALDATO.Proceeding
{
  /// <summary>
  /// Finds covers: the url-info tables are asked for the songs' MusicBrainz releases, the images
  /// loaded, turned into results and scored; in album mode an album's tracks share its results.
  /// </summary>
  [Proceeding("{3BC37D45-CD78-43B2-8812-3BF8DD5B81A6}")]
  [CacheLocal(CacheTypeAmazonUrlInfo, 7)]
  [CacheLocal(CacheTypeDiscogsUrlInfo, 7)]
  [CacheAzure(CacheTypeAmazonUrlInfo, 7)]
  [CacheAzure(CacheTypeDiscogsUrlInfo, 7)]
  public class ProcCoverSearch : ProcBase, IProceeding
  {
    public const string CacheTypeAmazonUrlInfo = "AmazonUrlInfo";
    public const string CacheTypeDiscogsUrlInfo = "DiscogsUrlInfo";

    private WrkAzureTableBase<ProcCoverSearch> amazonUrlInfo;
    private WrkAzureTableBase<ProcCoverSearch> discogsUrlInfo;

    public ProcCoverSearch(IProcessWorker processWorker) : base(processWorker)
    {
      amazonUrlInfo = new WrkAzureTableBase<ProcCoverSearch>(
        () => ((ProcessWorker)processWorker).SO.Table_AmazonUrlInfo(false),
        (job, mediaItem, imageUrl, url, tagProposal) => CreatePictureProposal(job, mediaItem, imageUrl, url, tagProposal, InfoSource.Amazon),
        CacheTypeAmazonUrlInfo);
      discogsUrlInfo = new WrkAzureTableBase<ProcCoverSearch>(
        () => ((ProcessWorker)processWorker).SO.Table_DiscogsUrlInfo(false),
        (job, mediaItem, imageUrl, url, tagProposal) => CreatePictureProposal(job, mediaItem, imageUrl, url, tagProposal, InfoSource.Discogs),
        CacheTypeDiscogsUrlInfo);
    }

    public string DisplayName
    {
      get { return "Cover search"; }
    }

    public string Description
    {
      get { return "Covers of the songs' releases from the url-info tables, scored"; }
    }

    /// <summary>
    /// One song, or an album with its tracks; each song ends done and counted.
    /// </summary>
    public ProceedingResult Process(IJob job, IMediaItem mediaItem)
    {
      var albumItem = mediaItem as IAlbumItem;
      var tracks = albumItem != null ? albumItem.AlbumTracks.ToArray() : new[] { mediaItem };

      foreach (var track in tracks)
        Search(job, track);

      if (albumItem != null)
        SearchAlbum(job, albumItem);

      tracks.ForEach(e => job.JobProgress.OnItemDone(e));
      return ProceedingResult.Success;
    }

    private void Search(IJob job, IMediaItem mediaItem)
    {
      job.CancellationToken.ThrowIfCancellationRequested();
      mediaItem.State = ProcessState.Processing;
      try
      {
        // A song searched before starts again from what its file gave, so results are not doubled.
        if (mediaItem.GetDataIntfs<IResult>().Any())
          mediaItem.DeleteDataIntfs();
        TieReleaseUIDs(mediaItem, mediaItem.GetDataIntfs<ITagProposal>(), true);
        amazonUrlInfo.Process(job, mediaItem, processWorker);
        discogsUrlInfo.Process(job, mediaItem, processWorker);
        // A picture without a tag, such as the file's own, belongs to the file's tag.
        mediaItem.GetDataIntfs<IPictureProposal>().Where(e => e.GetDataIntf<ITagProposal>(false) == null).ForEach(e => e.AddDataIntf(mediaItem._TagOriginal));
        BuildResults(job, mediaItem);
        processWorker.GetWorkerIntf(WrkScorer.ID).Process(job, mediaItem);
      }
      catch (Exception ex)
      {
        job.CancellationToken.ThrowIfCancellationRequested();
        mediaItem.AddExceptionError(ex);
      }
      mediaItem.StateDone();
    }

    /// <summary>
    /// When the tracks agree on an album, its releases are searched and its results go to every
    /// track.
    /// </summary>
    private void SearchAlbum(IJob job, IAlbumItem albumItem)
    {
      job.CancellationToken.ThrowIfCancellationRequested();
      try
      {
        if (!albumItem.PrepareTag())
          return;
        TieReleaseUIDs(albumItem, albumItem.AlbumTracks.SelectMany(e => e.GetDataIntfs<ITagProposal>()), false);
        amazonUrlInfo.ProcessAlbum(job, albumItem, processWorker, InfoSource.Amazon);
        discogsUrlInfo.ProcessAlbum(job, albumItem, processWorker, InfoSource.Discogs);
        BuildResults(job, albumItem);
        processWorker.GetWorkerIntf(WrkScorer.ID).Process(job, albumItem);
        albumItem.SetResultToTracks();
      }
      catch (Exception ex)
      {
        job.CancellationToken.ThrowIfCancellationRequested();
        albumItem.AlbumTracks.ForEach(e => e.AddExceptionError(ex));
      }
    }

    /// <summary>
    /// Ties each MusicBrainz release id of the item to a tag proposal that carries it, so the
    /// url-info workers can rank and name it; with addMissing the proposals' ids are put on the
    /// item too.
    /// </summary>
    private static void TieReleaseUIDs(IMediaItem mediaItem, IEnumerable<ITagProposal> tagProposals, bool addMissing)
    {
      foreach (var tagProposal in tagProposals)
        foreach (var uid in tagProposal.GetUIDIntfs(WellKnownUIDs.MB_Release))
        {
          var own = mediaItem.GetUIDIntfs(WellKnownUIDs.MB_Release).FirstOrDefault(e => e.Value == uid.Value);
          if (own == null && addMissing)
            mediaItem.AddDataIntf(own = uid);
          if (own != null && own.GetDataIntf<ITagProposal>(false) == null)
            own.AddDataIntf(tagProposal);
        }
    }

    private PictureProposal CreatePictureProposal(IJob job, IMediaItem mediaItem, string imageUrl, string url, ITagProposal tagProposal, InfoSource source)
    {
      byte[] imageData = WrkBase.GetImage<ProcCoverSearch>(job, processWorker, mediaItem, imageUrl, source, null, true);
      if (imageData == null)
        return null;

      var pictureProposal = new PictureProposal(PictureType.CoverFront, imageData, source, imageUrl);
      pictureProposal.AddDataIntf(new WebLink(source, url ?? imageUrl, true, true));
      // A copy, so what is set on the result's tag proposal never changes the song's own tag.
      pictureProposal.AddDataIntf(TagProposal.Copy(tagProposal, true));
      mediaItem.AddDataIntf(pictureProposal);
      return pictureProposal;
    }
  }
}
