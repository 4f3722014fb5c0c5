/*
 * Represents an album as a group of track media items and derives a common album name, artist and
 * identifiers from the tag proposals its tracks carry. PrepareTag groups the tracks' album-type
 * proposals from MusicBrainz, Discogs and Last.fm by album name. It scores the groups by how many
 * tracks back them and how close they are to the current name, and if enough tracks agree it sets
 * Album and Artist and attaches identifiers or a new proposal. SetResultToTracks then copies the
 * album's results onto every track, and picture and tag operations are forwarded to the tracks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Logging;
using ALDATO.Data;
using ToolBox;

namespace ALDATO.EcoSystem
{
    public class AlbumItem : MediaItemBase, IAlbumItem
    {
        /// <summary>
        /// Generated once per instance, so UniqueIdentifier stays the same for this object but
        /// differs between albums with equal names.
        /// </summary>
        private Guid _uniqueGuid = Guid.NewGuid();

        public AlbumItem()
        {
            AlbumTracks = new List<IMediaItem>();
        }

        /// <summary>
        /// Removes each listed punctuation character; for example "Best_Of!" becomes "BestOf".
        /// </summary>
        static readonly Regex StripSpecialChars = new Regex(@"[_!$%&/()=?@#*~;+.:\-]", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        public override string DebugDisplayName
        {
            get { return $"{Album} - {AlbumTracks.Count} Tracks"; }
        }

        public override MediaLocationType LocationType
        {
            get { return MediaLocationType.FilesystemAlbum; }
        }

        public override string UniqueIdentifier
        {
            // Format "N" yields 32 hex digits without hyphens.
            get { return _uniqueGuid.ToString("N"); }
        }

        public override bool CanStorePrivateData
        {
            get { return false; }
        }

        public string Album { get; set; }

        public string Artist { get; set; }

        public IList<IMediaItem> AlbumTracks { get; private set; }

        /// <summary>
        /// The album has no media of its own; its tracks read theirs.
        /// </summary>
        public override void ReadMediaInfos()
        {
        }

        /// <summary>
        /// Every track saves the same proposals before the album is marked Saved.
        /// </summary>
        public override void SaveProposals(IEnumerable<IDataIntfBase> proposals)
        {
            foreach (var track in AlbumTracks)
                track.SaveProposals(proposals);
            State = ProcessState.Saved;
        }

        /// <summary>
        /// Returns a null entry for each requested identifier; a duplicate identifier makes
        /// ToDictionary throw ArgumentException.
        /// </summary>
        public override IDictionary<string, byte[]> LoadPrivateDatas(IEnumerable<string> idents, object tagLibFile = null)
        {
            return idents.ToDictionary(ident => ident, ident => (byte[])null);
        }

        /// <summary>
        /// Reports failure, in line with CanStorePrivateData returning false.
        /// </summary>
        public override bool SavePrivateDatas(IEnumerable<KeyValuePair<string, byte[]>> frameDatas, object tagLibFile = null)
        {
            return false;
        }

        public override void DeletePicture()
        {
            foreach (var track in AlbumTracks)
                track.DeletePicture();
        }

        public override void DeleteAllTagInformation()
        {
            foreach (var track in AlbumTracks)
                track.DeleteAllTagInformation();
        }

        /// <summary>
        /// Equality and hashing use only Artist and Album; TagProp and Parent keep the source
        /// proposal and its track.
        /// </summary>
        public class TagInfo : IEquatable<TagInfo>
        {
            public string Artist;
            public string Album;
            public ITagProposal TagProp;
            public IMediaItem Parent;

            public bool Equals(TagInfo other)
            {
                return string.Equals(Artist, other.Artist) && string.Equals(Album, other.Album);
            }

            public override int GetHashCode()
            {
                return (Artist != null ? Artist.GetHashCode() : 0) | (Album != null ? Album.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Count holds the number of distinct tracks backing a group, MatchToOriginal its
        /// similarity to the current album name, and Score the value the groups are ranked by.
        /// </summary>
        public class TagInfoEx : TagInfo
        {
            public int Count;
            public double MatchToOriginal;
            public double Score { get; set; }
            public IEnumerable<TagInfo> TagInfos;
        }

        /// <summary>
        /// Album must be non-null here, since Regex.Replace does not accept null. Returns true only
        /// when a common album was found and set.
        /// </summary>
        public bool PrepareTag()
        {
            Album = StripTrash(Album);

            var setResult = false;
            var scoreTagArtist = false;
            // Each entry pairs a proposal with its track; AlbumComparer joins entries of the same
            // album name from different tracks, and Count counts distinct track identifiers so a
            // track counts once per group.
            var tagInfos = AlbumTracks
                .SelectMany(mi => mi.GetDataIntfs<ITagProposal>(), (mi, d) => new { mediaItem = mi, proposal = d })
                .Where(x => (x.proposal.Source == InfoSource.MusicBrainz
                || x.proposal.Source == InfoSource.Discogs
                || x.proposal.Source == InfoSource.Lastfm)
                && (x.proposal.Type == ReleaseType.Album
                || x.proposal.Type == ReleaseType.Compilation
                || x.proposal.Type == ReleaseType.UserMix))
                .Select(x => new TagInfo { Album = x.proposal.Album, Artist = x.proposal.Artist, Parent = x.mediaItem, TagProp = x.proposal })
                .GroupBy(it => it, new AlbumComparer())
                .Select(gt => new TagInfoEx { Album = gt.Key.Album, Artist = gt.Key.Artist, Count = gt.Select(te => te.Parent.UniqueIdentifier).Distinct().Count(), TagInfos = gt, MatchToOriginal = Toolbox.StringSimilarity(Album, gt.Key.Album, false, 5) })
                .ToList();
            // Both criteria weigh 0.5 and are named after the TagInfoEx members they rate; after
            // scoring, the list is ordered so the first entry has the highest Score.
            var scorer = new Scorer<TagInfoEx>();
            scorer.AddCriterion(new NumericCriterion("Count", 0.5, true));
            scorer.AddCriterion(new NumericCriterion("MatchToOriginal", 0.5, true));
            scorer.CalcScores(tagInfos);
            tagInfos = tagInfos.OrderByDescending(t => t.Score).ToList();

            // Null when no track has a matching proposal, which leads to the no-album branch.
            var tagInfo = tagInfos.FirstOrDefault();

            // At least one half of all tracks must have the same album name
            if (tagInfo != null && tagInfo.Count >= Math.Max(AlbumTracks.Count / 2, 6))
            {
                // The threshold is Math.Max(tracks / 2, 6): 10 tracks need 6 agreeing tracks and
                // 20 tracks need 10, so an album with fewer than 6 tracks never qualifies.
                Album = tagInfo.Album;
                setResult = true;

                // Pairs each artist with its track identifier and drops duplicates so a track
                // counts once per artist, then picks the artist named on the most tracks; the
                // album threshold applies again.
                var artist = tagInfo.TagInfos
                    .Select(t => new { t.Artist, Album = t.Parent.UniqueIdentifier })
                    .Distinct()
                    .Select(t => t.Artist)
                    .GroupBy(n => n)
                    .OrderByDescending(c => c.Count())
                    .FirstOrDefault();

                // At least one half of all tracks must have the same artist name
                if (artist != null && artist.Count() >= Math.Max(AlbumTracks.Count / 2, 6))
                {
                    Artist = artist.Key;
                    Logging.Log<AlbumItem>.LogInfo("Probale album {0} and artist {1}", Album, Artist);
                }
                else
                {
                    // A null Artist lets SetResultToTracks fall back to each track's own best
                    // artist.
                    Artist = null;
                    Logging.Log<AlbumItem>.LogInfo("Probale album {0} but different artist", Album);
                }

                // Only the proposals of the winning group feed the identifier search.
                var proposals = tagInfo.TagInfos.Select(t => t.TagProp).Where(p => p != null).ToArray();

                // Attaches up to 5 MusicBrainz release ids and 2 Last.fm ids, most frequent first;
                // if neither yields one, a user-data proposal marked as original is attached
                // instead.
                var numIds = AddAlbumUids(proposals, WellKnownUIDs.MB_Release, 5, InfoSource.MusicBrainz);
                var numLastFmIds = AddAlbumUids(proposals, WellKnownUIDs.LastfmId, 2, InfoSource.Lastfm);

                // Create a new proposal by ourselfes
                if (numIds + numLastFmIds < 1)
                {
                    var prop = new TagProposal
                    {
                        Album = Album,
                        Artist = Artist,
                        Source = InfoSource.UserData,
                    };
                    prop.AddDataIntf(new ScoreRelease { IsOriginal = true });
                    AddDataIntf(prop);
                }
                Logging.Log<AlbumItem>.LogInfo("Common album {0} with {1} matches and {2} (score for trackartist: {3})", Album, numIds, numLastFmIds, scoreTagArtist);
            }
            else
            {
                Logging.Log<AlbumItem>.LogInfo("No album found for {0} (score for trackartist: {1})", Album, scoreTagArtist);
            }
            return setResult;
        }

        private int AddAlbumUids(IEnumerable<ITagProposal> scoredInfos, Guid uidType, int maxCount, InfoSource source)
        {
            // The source filter applies to the proposal carrying the UID. Grouping uses the
            // identifiers' own equality, which for UID compares Type and Value, so ids repeated
            // across tracks collapse and are ranked by frequency; copies are attached without
            // their data interfaces.
            var uids = scoredInfos.SelectMany(t => t.GetDataIntfs<IUID>().Where(d => d != null && d.Type == uidType && t.Source == source))
                .Where(t => t != null)
                .GroupBy(t => t)
                .OrderByDescending(t => t.Count())
                .Take(maxCount)
                .Select(t => UID.Copy(t.Key, false))
                .ToArray();
            AddDataIntfs(uids);
            return uids.Count();
        }
        
        public void SetResultToTracks()
        {
            // Results attached to the album itself, as opposed to each track's own results.
            var results = GetDataIntfs<IResult>().ToList();

            // Remove the original proposals, as the album was set, too
            foreach (var result in results.ToArray())
            {
                // Removes a result without a picture while another picture-less result remains:
                // with three such results A, B and C, A and B go and C stays, so one picture-less
                // result survives and every result with a picture stays.
                if (result._PictureProposal == null && results.Where(r => r != result && r._PictureProposal == null).Any())
                    results.Remove(result);
            }

            foreach (var mediaItem in AlbumTracks)
            {
                mediaItem.State = ProcessState.DoneAndProposalsFound;

                // Take the set track information from the best result
                string title = null;
                uint? trackNum = null;
                string artist = null;
                // When a track has no result, title and track number stay null on every copied
                // proposal.
                var bestResult = mediaItem.GetDataIntfs<IResult>().OrderByDescending(r => r._ScoreResult.ScoreValue).FirstOrDefault();
                if (bestResult != null)
                {
                    // Collect the original information to see, wether music binder or lastfm
                    // have found the correct track numbers and naming
                    title = bestResult._TagProposal.Title;
                    trackNum = bestResult._TagProposal.TrackNum;
                    artist = bestResult._TagProposal.Artist;
                }

                foreach (var result in results)
                {
                    var newResult = new Result();

                    // Copied without data interfaces; the web link is added separately below, and
                    // album-wide values override title, track number and artist, with the album
                    // Artist preferred over the track's own when set.
                    var tagProp = TagProposal.Copy(result._TagProposal, false);
                    tagProp.Title = title;
                    tagProp.TrackNum = trackNum;
                    tagProp.Artist = Artist ?? artist;
                    tagProp.IsAlbum = true;

                    var webLink = result._TagProposal.GetDataIntf<IWebLink>(false);
                    if (webLink != null)
                    {
                        tagProp.AddDataIntf(webLink);
                    }

                    // Copy the score, but keep all its information about relevant fields
                    var scoreRes = ScoreResult.FromScoreResult(result._ScoreResult);
                    newResult.AddDataIntf(tagProp);
                    newResult.AddDataIntf(result._PictureProposal);
                    newResult.AddDataIntf(scoreRes);
                    mediaItem.AddDataIntf(newResult);
                }
                // Runs only after all album results are attached to this track.
                mediaItem.StateDone();
            }
        }

        /// <summary>
        /// Matches two entries when their album names are equal and they come from different track
        /// objects; hashing by album name alone keeps equal names in one bucket.
        /// </summary>
        private class AlbumComparer : IEqualityComparer<TagInfo>
        {
            public bool Equals(TagInfo x, TagInfo y)
            {
                return string.Equals(x.Album, y.Album) && !ReferenceEquals(x.Parent, y.Parent);
            }

            public int GetHashCode(TagInfo obj)
            {
                return obj.Album == null ? 0 : obj.Album.GetHashCode();
            }
        }

        private static string StripTrash(string t)
        {
            return StripSpecialChars.Replace(t, string.Empty);
        }

    }
}
