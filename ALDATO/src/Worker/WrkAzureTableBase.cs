/*
 * Looks up picture URLs for MusicBrainz release UIDs in an Azure table and turns each matching row
 * into a picture proposal. Process picks a media item's best-scored release UIDs and ProcessAlbum
 * first reuses album track results, and both hand the remaining UIDs to the shared private
 * Process. That method loads rows through LoadFromTable, which caches the rows it queries in the
 * worker's cache under cacheType, and then builds proposals partly in parallel.
 */
using ALDATO.Data;
using ALDATO.EcoSystem;
using ALDATO.Worker.MusicBrainz;
using ToolBox.Azure;
using Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ToolBox;
using Microsoft.WindowsAzure.Storage.Table;
using Microsoft.WindowsAzure.Storage.Blob;
using System.Text;

namespace ALDATO.Worker
{
  public class WrkAzureTableBase<TLog> where TLog : class
  {
    private CloudTable _table;
    protected Func<CloudTable> tableGetter;
    private string cacheType;
    /// <summary>
    /// Builds a proposal from job, item, image URL, page URL and tag proposal; a null return just
    /// contributes nothing.
    /// </summary>
    private Func<IJob, IMediaItem, string, string, ITagProposal, PictureProposal> createPictureProposal;

    public WrkAzureTableBase(Func<CloudTable> tableGetter, Func<IJob, IMediaItem, string, string, ITagProposal, PictureProposal> createPictureProposal, string cacheType)
    {
      this.createPictureProposal = createPictureProposal;
      this.tableGetter = tableGetter;
      this.cacheType = cacheType;
    }

    /// <summary>
    /// Projection so queries fetch only the three columns the proposals need.
    /// </summary>
    private static IList<string> columns = new List<string> { "gid_release", "imageurl", "url" };

    private CloudTable Table
    {
      get
      {
        if (_table == null)
          _table = tableGetter();
        return _table;
      }
      set
      {
        _table = value;
      }
    }

    public ProceedingResult Process(IJob job, IMediaItem mediaItem, IProcessWorker processWorker)
    {
      // Keeps twice the per-provider limit as candidates, ordered by release score; with
      // MaxPicsPerProvider = 3 at most 6 UIDs go on, leaving spares if some rows fail.
      var uids =
        mediaItem.GetUIDIntfs(WellKnownUIDs.MB_Release)
          .OrderByDescending(e => e.GetDataIntf<ITagProposal>(false)._ScoreRelease.ScoreValue)
          .Take(job.Options.MaxPicsPerProvider * 2)
          .ToArray();

      if (!uids.Any())
        return ProceedingResult.Success;

      Process(uids, job, mediaItem, processWorker);

      return ProceedingResult.Success;
    }

    /// <summary>
    /// Rows up to the limit run in parallel, at most 10 at once. Later rows run one by one only
    /// while fewer proposals than the limit exist. With limit 3 and 6 rows, if one of the first 3
    /// throws, row 4 is tried next.
    /// </summary>
    IEnumerable<IPictureProposal> Process(IEnumerable<IUID> uids, IJob job, IMediaItem mediaItem, IProcessWorker processWorker)
    {
      var urlInfos = LoadFromTable(uids, job, processWorker).ToArray();
      var pictureProposals = new List<IPictureProposal>();

      var action =
        new Action<WrkMBReleaseUrlInfo>(
          urlInfo =>
            {
              // Rows whose gid_release matches none of the requested UIDs are skipped.
              var uid = uids.FirstOrDefault(e => e.Value == urlInfo.gid_release);
              if (uid == default(IUID))
                return;

              PictureProposal pictureProposal = null;
              try
              {
                var tagProposal = uid.GetDataIntf<ITagProposal>(false);
                pictureProposal = createPictureProposal(job, mediaItem, urlInfo.imageurl, urlInfo.url, tagProposal);
              }
              catch (Exception ex)
              {
                // The error is recorded on the item and only this row is dropped, so the other
                // rows still get processed.
                mediaItem.AddExceptionError(ex);
                return;
              }

              // The lock is needed because Parallel.ForEach calls this action from several
              // threads.
              if (pictureProposal != null)
                lock (pictureProposals)
                  pictureProposals.Add(pictureProposal);
            }
        );

      var parOptions =
        new ParallelOptions
          {
            CancellationToken = job.CancellationToken,
            MaxDegreeOfParallelism = 10
          };

      // Cancelling the job token stops this loop with an OperationCanceledException.
      Parallel.ForEach(urlInfos.Take(job.Options.MaxPicsPerProvider), parOptions, action);

      foreach (var urlInfo in urlInfos.Skip(job.Options.MaxPicsPerProvider))
      {
        if (pictureProposals.Count >= job.Options.MaxPicsPerProvider)
          break;

        action(urlInfo);
      }

      return pictureProposals;
    }

    public ProceedingResult ProcessAlbum(IJob job, IAlbumItem albumItem, IProcessWorker processWorker, InfoSource infoSource)
    {
      // Release UIDs still waiting for a picture; each is removed once a track result supplies
      // one, so it is reused at most once.
      var removeUIDs = new HashSet<IUID>(albumItem.GetUIDIntfs(WellKnownUIDs.MB_Release));
      var mediaItems = albumItem.AlbumTracks;

      var results =
          mediaItems.SelectMany(e => e.GetDataIntfs<IResult>(), (e, f) => f)
        .ToArray();

      results = results.Where(e =>
                e._PictureProposal != null &&
                e._ScoreResult != null &&
                e._ScoreResult != null &&
                e._ScoreResult.ImageSource.HasValue &&
                e._ScoreResult.ImageSource.Value == infoSource
        ).ToArray();

      foreach (var result in results)
        foreach (IUID uid in result._TagProposal.GetUIDIntfs(WellKnownUIDs.MB_Release))
        {
          // A pending UID gets a new album Result that copies the track's picture and score.
          if (removeUIDs.Contains(uid))
          {
            var newResult = new Result();
            var tagProposal = uid.GetDataIntf<ITagProposal>(true);
            var scoreResult = ScoreResult.FromScoreResult(result._ScoreResult);

            tagProposal.AddDataIntf(uid);
            newResult.AddDataIntf(tagProposal);
            newResult.AddDataIntf(result._PictureProposal);
            newResult.AddDataIntf(scoreResult);

            albumItem.AddDataIntf(newResult);

            removeUIDs.Remove(uid);

            // Leaves only the inner loop; later results find the set empty and add nothing.
            if (!removeUIDs.Any())
              break;
          }
        }

      // Only UIDs left uncovered are looked up in the table; an empty set returns before any
      // query.
      Process(removeUIDs, job, albumItem, processWorker);

      return ProceedingResult.Success;
    }

    private IEnumerable<WrkMBReleaseUrlInfo> LoadFromTable(string medium)
    {
      var query =
        new TableQuery<TableEntityWrapper<WrkMBReleaseUrlInfo>>()
          .Where(TableQuery.GenerateFilterCondition("medium", QueryComparisons.Equal, medium))
          .Select(columns);

      return tableGetter().ExecuteQuery(query).Select(e => e.WrappedObject);
    }

    /// <summary>
    /// Builds nested Or conditions on "medium" against each UID's UTF-8 Base64 text, in UID order.
    /// The cache key is the MD5 hex of that filter, so the same UIDs in another order miss the
    /// cache.
    /// </summary>
    private IEnumerable<WrkMBReleaseUrlInfo> LoadFromTable(IEnumerable<IUID> uids, IJob job, IProcessWorker processWorker)
    {
      if (!uids.Any())
        return new WrkMBReleaseUrlInfo[] { };

      string filter = null;
      uids.ForEach(
        (e, i) =>
        {
          var filterTemp = TableQuery.GenerateFilterCondition("medium", QueryComparisons.Equal, e.Value.ToUtf8Base64());
          filter = (i == 0) ? filterTemp : TableQuery.CombineFilters(filter, TableOperators.Or, filterTemp);
        }
      );

      Log<TLog>.LogVerbose("{0}", filter);

      string cacheKey = ToolBox.Toolbox.CalcMD5Hex(filter, System.Text.Encoding.UTF8);
      byte[] entry;
      if (processWorker.Cache != null && processWorker.Cache.Get(cacheType, cacheKey, out entry))
      {
        Log<TLog>.LogInfo("Table Loading Call - Entry From Cache {0}/{1}:", cacheType, cacheKey);
        return ToolBox.Serialization.FromBinXml<IEnumerable<WrkMBReleaseUrlInfo>>(entry);
      }
      Log<TLog>.LogInfo("Table Loading Call - Cache Miss");

      var sw = Stopwatch.StartNew();

      var query =
        new TableQuery<TableEntityWrapper<WrkMBReleaseUrlInfo>>()
          .Where(filter)
          .Select(columns);

      // The query runs inside a connection slot that is released in finally even if it throws.
      var connectionId = ConnectionLimiterDispatcher.StartConnection(job.CancellationToken);
      long? delay = null;
      WrkMBReleaseUrlInfo[] data;
 
      try
      {
        // ToArray runs the lazy query while the slot is still held.
        data = tableGetter().ExecuteQuery(query).Select(e => e.WrappedObject).ToArray();
      }
      finally
      {
        ConnectionLimiterDispatcher.StopConnection(connectionId, delay);
      }

      // A failed query throws before this point, so only successful loads are cached.
      if (processWorker.Cache != null)
      {
        processWorker.Cache.Add(cacheType, cacheKey, ToolBox.Serialization.ToBinXml(data));
        Log<TLog>.LogInfo("Entry added {0}/{1}:", cacheType, cacheKey);
      }

      Log<TLog>.LogInfo("Result loaded {0} ({1}s)", data.Length, sw.ElapsedSecondsExact());
      return data;
    }
  }
}
