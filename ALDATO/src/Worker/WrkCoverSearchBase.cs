/*
 * Base for cover searches: ProcessSpecial takes an item's tag proposals, builds a query per
 * distinct artist and title pair, calls the supplied search delegate, then scores, sorts and trims
 * the candidate images. It downloads each candidate and attaches it to the item as a picture
 * proposal carrying its web link and the tag proposal that found it. Tags run in parallel, and for
 * each tag its images run in parallel, both under the same options and job token. Subclasses steer
 * the search by overriding UseNonStrictQuery and BuildQueryString and by passing the delegate and
 * an optional post-processing step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Logging;
using ALDATO.Data;
using ALDATO.EcoSystem;
using ALDATO.Properties;
using Ixrolia.REST.Http;
using ToolBox;

namespace ALDATO.Worker
{
    public abstract class WrkCoverSearchBase : WrkBase
    {
        public WrkCoverSearchBase(IProcessWorker processWorker)
            : base(processWorker)
        {
        }

        /// <summary>
        /// ProcessSpecial orders the candidates by ScoreValue right after this call, so scoring
        /// must come before that ordering.
        /// </summary>
        public static void Score(IEnumerable<WebImageInfo> webImageInfos)
        {
            var scorer = new Scorer<WebImageInfo>();
            var ratioCriterion = new NumericCriterion(ScoreItem.ImageRatioDev.ToString(), 1.0, false)
                { Min = 0.0, Max = 0.2 };
            scorer.AddCriterion(ratioCriterion);
            scorer.AddCriterion(new NumericCriterion(ScoreItem.ImageHW.ToString(), 0.8, true));
            scorer.AddCriterion(new NumericCriterion(ScoreItem.CoverSize.ToString(), 1.3, true) { Ascending = false });
            scorer.CalcScores(webImageInfos);
        }

        /// <summary>
        /// Example "a=1&amp;&amp;b": RemoveEmptyEntries drops the empty piece between the two
        /// ampersands, leaving "a=1" and "b". Keys and values pass through RestClient.DecodeItem. s
        /// must not be null.
        /// </summary>
        protected static IDictionary<string, string> DecodeParams(string s)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            string[] pairs = s.Split(new[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (
                    string pair in pairs)
            {
                string[] subParts = pair.Split('=');
                // A repeated key keeps its last value, and a piece without "=" gets an empty value;
                // text after a second "=" is lost.
                result[RestClient.DecodeItem(subParts[0])] = subParts.Length > 1 ? RestClient.DecodeItem(subParts[1]) : string.Empty;
            }
            return result;
        }

        /// <summary>
        /// False keeps only the strict query; an override returning true adds a loose retry when
        /// the strict search finds nothing.
        /// </summary>
        protected virtual bool UseNonStrictQuery
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Strict form with artist "A" and title "B" gives artist:"A" AND recording:"B", a quote in
        /// them escaped as \"; the loose form gives "A B".
        /// </summary>
        protected virtual string BuildQueryString(string artist, string title, bool strict)
        {
            // string.Format prints a null argument as empty text, so a null artist gives artist:""
            // in the strict form and a leading space in the loose one.
            return strict
                    ? string.Format("artist:\"{0}\" AND recording:\"{1}\"", artist?.Replace("\"", "\\\""), title?.Replace("\"", "\\\""))
                    : string.Format("{0} {1}", artist, title);
        }

        /// <summary>
        /// Searches covers for the best tag proposals of one item and adds each downloaded image to
        /// it as a front cover proposal. Failures are logged on the item and never stop the other
        /// tags or images; a cancellation of the job ends the search.
        /// </summary>
        protected void ProcessSpecial<T>(IJob job, IMediaItem mediaItem, int countTagproposals, int countWebImageInfs,
                                         bool checkLinks, InfoSource infoSource,
                                         GetCoverImageLinksDelegate getCoverImageLinks,
                                         Action<WebImageInfo, IBinaryCache> postProcessWebImageInfo = null)
            where T : class
        {
            // swTotal times the whole search, and tsImages sums per-image times from all threads,
            // so tsImages can exceed the wall time when images run side by side.
            Stopwatch swTotal = Stopwatch.StartNew();
            TimeSpan tsImages = TimeSpan.Zero;
            object timeLock = new object();

            // Materialised once so the sort below works on a fixed set; each proposal must have a
            // _ScoreRelease for the sort key.
            ITagProposal[] tagProposals = mediaItem.GetDataIntfs<ITagProposal>().ToArray();
            // Highest release score first, so Distinct, which keeps the first of equal pairs,
            // keeps the best proposal for each artist and title pair, and Take then picks the top
            // countTagproposals pairs. For album items the album name serves as the title and an
            // empty artist is allowed.
            IEnumerable<TagInfo> tagInfos = tagProposals
                    .OrderByDescending(tp => tp._ScoreRelease.ScoreValue)
                    .Select(tp => new TagInfo
                        {
                            Artist = tp.Artist,
                            Title = mediaItem is IAlbumItem ? tp.Album : tp.Title,
                            TagProp = tp
                        })
                    .Where(ti => (!string.IsNullOrEmpty(ti.Artist) || mediaItem is IAlbumItem) &&
                                 !string.IsNullOrEmpty(ti.Title))
                    .Distinct()
                    .Take(countTagproposals);

            // Shared by both loops: up to 10 tags at once, each running up to 10 image bodies, and
            // the job token stops both.
            var parallelOptions = new ParallelOptions
                {
                    CancellationToken = job.CancellationToken,
                    MaxDegreeOfParallelism = 10
                };

            Parallel.ForEach(tagInfos, parallelOptions, (tagInfo, loopState, tagIndex) =>
                {
                    try
                    {
                        TimeSpan tsTagImages = TimeSpan.Zero;
                        Log<T>.LogVerbose("Tag {0} started on thread {1}", tagIndex,
                                          Thread.CurrentThread.ManagedThreadId);
                        Stopwatch swTag = Stopwatch.StartNew();

                        // tagIndex is the pair's position in the sorted distinct sequence, so tag
                        // 0 is the best-scored pair.
                        string query = BuildQueryString(tagInfo.Artist, tagInfo.Title, true);
                        // Checks before and after the search call stop a cancelled job around the
                        // network work; the catch filters let the cancellation through instead of
                        // recording it.
                        job.CancellationToken.ThrowIfCancellationRequested();
                        IEnumerable<WebImageInfo> webImageInfos = getCoverImageLinks(query, processWorker.Cache, job);
                        job.CancellationToken.ThrowIfCancellationRequested();

                        // Any() enumerates the strict result once just to test for emptiness.
                        if (UseNonStrictQuery && !webImageInfos.Any())
                        {
                            string nonStrictQuery = BuildQueryString(tagInfo.Artist, tagInfo.Title, false);
                            // The base forms always differ because the strict one contains
                            // artist:; this check matters only for overrides that return the same
                            // text for both.
                            if (!string.Equals(query, nonStrictQuery))
                            {
                                webImageInfos = getCoverImageLinks(nonStrictQuery, processWorker.Cache, job);
                            }
                        }

                        Score(webImageInfos);
                        webImageInfos = webImageInfos.OrderByDescending(wii => wii.ScoreValue);
                        // The link test is lazy and sits before Take, so the sorted candidates are
                        // tested only until countWebImageInfs working links are found; it ignores
                        // the job token.
                        if (checkLinks)
                        {
                            webImageInfos = webImageInfos.Where(wii => HttpTools.TestImageLink(wii.Url, CancellationToken.None));
                        }
                        webImageInfos = webImageInfos.Take(countWebImageInfs);

                        Parallel.ForEach(webImageInfos, parallelOptions, (webImageInfo, imageLoopState, imageIndex) =>
                            {
                                try
                                {
                                    Log<T>.LogVerbose("Tag {0}, image {1} started on thread {2}", tagIndex, imageIndex,
                                                      Thread.CurrentThread.ManagedThreadId);
                                    Stopwatch swImage = Stopwatch.StartNew();

                                    // Runs before the Url check, so the hook can fill in or clear
                                    // the Url; a null Url then skips the image without adding to
                                    // the timing.
                                    if (postProcessWebImageInfo != null)
                                    {
                                        postProcessWebImageInfo(webImageInfo, processWorker.Cache);
                                    }
                                    if (webImageInfo.Url == null)
                                    {
                                        return;
                                    }

                                    job.CancellationToken.ThrowIfCancellationRequested();
                                    byte[] imageData = GetImage<T>(job, processWorker, mediaItem, webImageInfo.Url,
                                                                   infoSource, null, true);
                                    job.CancellationToken.ThrowIfCancellationRequested();
                                    // A null download result drops only this candidate.
                                    if (imageData == null)
                                    {
                                        return;
                                    }

                                    var pictureProposal = new PictureProposal(PictureType.CoverFront, imageData,
                                                                              infoSource, webImageInfo.Url);
                                    // Example: score 0.75 for tag 1, image 0 gives "<type name>:
                                    // score 0.75, tag 1, image 0".
                                    pictureProposal.DebugOut = string.Format("{0}: score {1}, tag {2}, image {3}",
                                                                             typeof(T).Name, webImageInfo.ScoreValue,
                                                                             tagIndex, imageIndex);
                                    // The link falls back to the image Url when LinkUrl is null;
                                    // attaching the tag proposal ties the picture to the tag that
                                    // found it.
                                    var webLink = new WebLink(infoSource, webImageInfo.LinkUrl ?? webImageInfo.Url,
                                                              true, true);
                                    pictureProposal.AddDataIntf(webLink);
                                    pictureProposal.AddDataIntf(tagInfo.TagProp);
                                    mediaItem.AddDataIntf(pictureProposal);

                                    // Integer division: 1500 bytes logs as 1 KB.
                                    Log<T>.LogInfo("{0}: cover {1}x{2} ({3} KB) found", mediaItem.DebugDisplayName,
                                                   webImageInfo.Width, webImageInfo.Height, imageData.Length / 1024);

                                    // All image bodies of one tag can add to tsTagImages at the
                                    // same time, hence the lock.
                                    lock (timeLock)
                                    {
                                        tsTagImages += swImage.Elapsed;
                                    }
                                    Log<T>.LogVerbose("Tag {0}, image {1} on thread {2} done in {3} ms", tagIndex,
                                                      imageIndex, Thread.CurrentThread.ManagedThreadId,
                                                      ToolBox.Extensions.ElapsedmsExact(swImage));
                                }
                                catch (Exception imageEx) when (!(imageEx is OperationCanceledException))
                                {
                                    // Errors other than a cancellation are recorded on the item
                                    // rather than thrown, so one bad image does not end the loop.
                                    ALDATO.Data.Extensions.AddExceptionError(mediaItem, imageEx, null, null);
                                }
                            });

                        // Outer bodies also run concurrently, so each tag's total joins tsImages
                        // under the same lock.
                        lock (timeLock)
                        {
                            tsImages += tsTagImages;
                        }
                        Log<T>.LogVerbose("Tag {0} on thread {1} done in {2} ms, images {3} ms", tagIndex,
                                          Thread.CurrentThread.ManagedThreadId,
                                          ToolBox.Extensions.ElapsedmsExact(swTag), tsTagImages.TotalMilliseconds);
                    }
                    catch (Exception ex) when (!(ex is OperationCanceledException))
                    {
                        // Errors from the search, scoring or link tests are recorded on the item,
                        // and the other tags still run.
                        ALDATO.Data.Extensions.AddExceptionError(mediaItem, ex, null, null);
                    }
                });

            // Logs wall time next to the summed image time; the second can be larger because
            // images overlap.
            Log<T>.LogVerbose("Search done in {0} ms, images {1} ms", ToolBox.Extensions.ElapsedmsExact(swTotal),
                              tsImages.TotalMilliseconds);
        }

        /// <summary>
        /// Key for Distinct: two tags are equal when Artist and Title match, whatever TagProp
        /// holds. The hash ORs both string hashes, with a null part counting as 0, so equal pairs
        /// hash alike.
        /// </summary>
        public class TagInfo : IEquatable<TagInfo>
        {
            public string Artist;
            public string Title;
            public ITagProposal TagProp;

            public bool Equals(TagInfo other)
            {
                return string.Equals(Artist, other.Artist) && string.Equals(Title, other.Title);
            }

            public override int GetHashCode()
            {
                return (Artist != null ? Artist.GetHashCode() : 0) | (Title != null ? Title.GetHashCode() : 0);
            }
        }
    }
}
