/*
 * Scores the release candidates and image results attached to a media item, using weight tables
 * held in static dictionaries. The static constructor fills these tables with defaults and checks
 * that each ScoreItem, ReleaseType and InfoSource value has a weight. It then lets
 * ScorerSettings.xml overwrite entries. ProcessIntern builds a fresh Scorer with one criterion per
 * ScoreItem, runs CalcScores over the item's IScore objects, and then adjusts image scores
 * according to their source. WriteScorerSettings dumps the current tables to a template file,
 * which ReadScorerSettings does not read itself.
 */
using ALDATO.Data;
using ALDATO.EcoSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolBox;
using Logging;
using System.IO;
using System.Xml.Linq;

namespace ALDATO.Worker
{
    [Worker("{9C6B739B-7F2B-41BA-A501-3370529B1C11}")]
    public class WrkScorer : WrkBase
    {
        #region declarations
        /// <summary>
        /// ID parses this string into a Guid; it is the same text as the Worker attribute argument
        /// above the class.
        /// </summary>
        public const string sGuid = "{9C6B739B-7F2B-41BA-A501-3370529B1C11}";
        
        /// <summary>
        /// Per-criterion weights, looked up by key in ProcessIntern. The tables are static, so they
        /// are shared by every worker instance, and ReadScorerSettings updates them in place.
        /// </summary>
        static Dictionary<ScoreItem, double> scoreItemWeights = new Dictionary<ScoreItem, double>();
        /// <summary>
        /// Per-release-type values handed to the Type criterion.
        /// </summary>
        static Dictionary<ReleaseType, double> releaseTypeWeights = new Dictionary<ReleaseType, double>();
        /// <summary>
        /// Country codes are not part of the settings file, so only the static constructor fills
        /// this table.
        /// </summary>
        static Dictionary<string, double> countryWeights = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Per-source values handed to the ImageSource criterion.
        /// </summary>
        static Dictionary<InfoSource, double> infoSourceWeights = new Dictionary<InfoSource, double>();
        #endregion

        #region constructors
        /// <summary>
        /// Runs once, before the class is first used. Defaults go in first and the enum-count
        /// checks run on them; only then are entries overwritten from the file. Because the file
        /// only replaces values for keys that parse as enum names, a file that leaves names out
        /// keeps their defaults and cannot make a check fail.
        /// </summary>
        static WrkScorer()
        {
            scoreItemWeights.Add(ScoreItem.ArtistMatches, 1.0);
            scoreItemWeights.Add(ScoreItem.Type, 0.8);
            scoreItemWeights.Add(ScoreItem.Country, 0.4);
            scoreItemWeights.Add(ScoreItem.Date, 0.3);
            scoreItemWeights.Add(ScoreItem.CoverExists, 1.2);
            scoreItemWeights.Add(ScoreItem.CoverSize, 0.8);
            scoreItemWeights.Add(ScoreItem.OriginalTagMatches, 1.5);
            scoreItemWeights.Add(ScoreItem.ImageSource, 1.5);
            scoreItemWeights.Add(ScoreItem.ImageHW, 0.5);
            scoreItemWeights.Add(ScoreItem.ImageRatioDev, 0.5);
            // Guards that every ScoreItem has a weight, because ProcessIntern indexes this table directly.
            // A throw here surfaces as a type-initialization failure, and the whole worker class
            // becomes unusable.
            if (Enum.GetValues(typeof(ScoreItem)).Length != scoreItemWeights.Count)
                throw new Exception("Not all possible values in enum ScoreItem are inserted in constructor of score calculator!");

            releaseTypeWeights.Add(ReleaseType.Album, 0.6);
            releaseTypeWeights.Add(ReleaseType.Single, 1.0);
            releaseTypeWeights.Add(ReleaseType.EP, 0.8);
            releaseTypeWeights.Add(ReleaseType.Broadcast, 0.2);
            releaseTypeWeights.Add(ReleaseType.Compilation, 0.2);
            releaseTypeWeights.Add(ReleaseType.Demo, 0.1);
            releaseTypeWeights.Add(ReleaseType.Audiobook, 0.1);
            releaseTypeWeights.Add(ReleaseType.Interview, 0.1);
            releaseTypeWeights.Add(ReleaseType.Remix, 0.5);
            releaseTypeWeights.Add(ReleaseType.Live, 0.5);
            releaseTypeWeights.Add(ReleaseType.Other, 0.1);
            releaseTypeWeights.Add(ReleaseType.Soundtrack, 0.2);
            releaseTypeWeights.Add(ReleaseType.Spokenword, 0.1);
            releaseTypeWeights.Add(ReleaseType.UserMix, 0.2);
            if (Enum.GetValues(typeof(ReleaseType)).Length != releaseTypeWeights.Count)
                throw new Exception("Not all possible values in enum ReleaseType are inserted in constructor of score calculator!");

            // Country weights are keyed by country code, matched in any case ("DE" finds "de"). The
            // criterion built from this table gives 0.5 to codes that are not listed.
            countryWeights.Add("de", 1.0);
            countryWeights.Add("at", 0.6);
            countryWeights.Add("ch", 0.6);
            countryWeights.Add("gb", 0.3);
            countryWeights.Add("us", 0.1);
            countryWeights.Add("XW", 0.5);

            // OriginalFile carries 0.0 here. File images are also forced to zero after scoring.
            infoSourceWeights.Add(InfoSource.CoverArtArchive, 0.2);
            infoSourceWeights.Add(InfoSource.OriginalFile, 0.0);
            infoSourceWeights.Add(InfoSource.Discogs, 0.9);
            infoSourceWeights.Add(InfoSource.MusicBrainz, 0.8);
            infoSourceWeights.Add(InfoSource.Lastfm, 0.8);
            infoSourceWeights.Add(InfoSource.Ixrolia, 0.9);
            infoSourceWeights.Add(InfoSource.iTunesSearch, 0.7);
            infoSourceWeights.Add(InfoSource.Spotify, 0.4);
            infoSourceWeights.Add(InfoSource.Bandcamp, 0.3);
            infoSourceWeights.Add(InfoSource.Deezer, 0.8);
            infoSourceWeights.Add(InfoSource.Web, 0.9);
            infoSourceWeights.Add(InfoSource.Unknown, 0.0);
            infoSourceWeights.Add(InfoSource.AcoustID, 0.0);
            infoSourceWeights.Add(InfoSource.Amazon, 0.9);
            infoSourceWeights.Add(InfoSource.GoogleSearch, 0.9);
            infoSourceWeights.Add(InfoSource.BingSearch, 0.9);
            infoSourceWeights.Add(InfoSource.UserData, 0.0);
            if (Enum.GetValues(typeof(InfoSource)).Length != infoSourceWeights.Count)
                throw new Exception("Not all possible values in enum InfoSource are inserted in constructor of score calculator!");

            // Runs last, so file values replace the defaults. If the file is missing, nothing
            // changes.
            ReadScorerSettings();
        }

        public WrkScorer(IProcessWorker processWorker) : base(processWorker)
        {
        }
        #endregion

        #region intitialization and exit

        /// <summary>
        /// Initializes non static fields/properties that the common lazy initializes during the first access
        /// run in the background thread of the launcher pool.
        /// </summary>
        protected override void Init()
        {
        }
        #endregion

        #region properties
        /// <summary>
        /// Builds a new Guid from sGuid on each get.
        /// </summary>
        public static Guid ID { get { return new Guid(sGuid); } }
        #endregion
        #region methodes

        protected override ProceedingResult ProcessIntern(IJob job, IMediaItem mediaItem)
        {
            // Release candidates and image results come back in one sequence. Each criterion's
            // HandleItem picks its own kind by interface.
            var scores = mediaItem.GetDataIntfs<IScore>();

            // A new scorer is built on each call, and the weights are read from scoreItemWeights
            // at this point. Changes made by ReadScorerSettings therefore apply to the next item
            // processed.
            Scorer<IScore> sc = new Scorer<IScore>();
            // ArtistMatches through OriginalTagMatches accept IScoreRelease items. The five
            // criteria after them accept IScoreResult items.
            sc.AddCriterion(new BooleanCriterion("ArtistMatches", scoreItemWeights[ScoreItem.ArtistMatches])
                {
                    ScoreForNullValue = 0.5,
                    HandleItem = delegate(object o) { return o is IScoreRelease; },
                    GetCritValue = delegate(object o) { return ((IScoreRelease)o).IsArtistSame; }
                });

            sc.AddCriterion(new ItemCriterion<ReleaseType>("Type", scoreItemWeights[ScoreItem.Type], releaseTypeWeights)
                {
                    ScoreForNullValue = 0.5,
                    HandleItem = delegate(object o) { return o is IScoreRelease; },
                    GetCritValue = delegate(object o) { return ((IScoreRelease)o).Type; }
                });

            // This is the only criterion that sets ScoreForItemNotFound.
            sc.AddCriterion(new ItemCriterion<string>("Country", scoreItemWeights[ScoreItem.Country], countryWeights)
                {
                    ScoreForNullValue = 0.5,
                    ScoreForItemNotFound = 0.5,
                    HandleItem = delegate(object o) { return o is IScoreRelease; },
                    GetCritValue = delegate(object o) { return ((IScoreRelease)o).Country; }
                });

            // A null date gets 0.75, which is higher than the 0.5 used for null values by the
            // other release criteria.
            sc.AddCriterion(new DateCriterion("Date", scoreItemWeights[ScoreItem.Date], true)
            {
                ScoreForNullValue = 0.75,
                Ascending = false,
                HandleItem = delegate(object o) { return o is IScoreRelease; },
                GetCritValue = delegate(object o) { return ((IScoreRelease)o).Date; }
            });

            // The value range is 0 to 1, and a release with no value receives the full 1.0.
            sc.AddCriterion(new NumericCriterion("OriginalTagMatches", scoreItemWeights[ScoreItem.OriginalTagMatches], true)
                {
                    ScoreForNullValue = 1.0,
                    Min = 0.0,
                    Max = 1.0,
                    HandleItem = delegate(object o) { return o is IScoreRelease; },
                    GetCritValue = delegate(object o) { return ((IScoreRelease)o).OriginalTagMatches; }
                });

            // Cover presence is derived from ImageSize: a result without a size counts as having
            // no cover.
            sc.AddCriterion(new BooleanCriterion("CoverExists", scoreItemWeights[ScoreItem.CoverExists])
            {
                HandleItem = delegate(object o) { return o is IScoreResult; },
                GetCritValue = delegate(object o) { return ((IScoreResult)o).ImageSize != null; }
            });

            // The nullable ImageSize is unwrapped to a boxed double or passed on as null. A
            // missing size then takes the 0.0 null score.
            sc.AddCriterion(new NumericCriterion("CoverSize in kByte", scoreItemWeights[ScoreItem.CoverSize] , true)
                {
                    HandleItem = delegate(object o) { return o is IScoreResult; },
                    GetCritValue = delegate(object o) { return (((IScoreResult)o).ImageSize == null ? null : (object)(((IScoreResult)o).ImageSize.Value)); },
                    ScoreForNullValue = 0.0
                });

            // The source is looked up in infoSourceWeights. A result with no source scores 0.0 on
            // this criterion.
            sc.AddCriterion(new ItemCriterion<InfoSource>("ImageSource", scoreItemWeights[ScoreItem.ImageSource], infoSourceWeights)
                {
                    HandleItem = delegate(object o) { return o is IScoreResult; },
                    GetCritValue = delegate(object o) { return (((IScoreResult)o).ImageSource == null ? null : (object)(((IScoreResult)o).ImageSource)); },
                    ScoreForNullValue = 0.0
                });

            sc.AddCriterion(new NumericCriterion("ImageHW", scoreItemWeights[ScoreItem.ImageHW], true)
                {
                    HandleItem = delegate(object o) { return o is IScoreResult; },
                    GetCritValue = delegate(object o) { return (((IScoreResult)o).ImageHW == null ? null : (object)(((IScoreResult)o).ImageHW)); },
                    ScoreForNullValue = 0.5
                });

            // This is the only numeric criterion built with false as its third argument. Its range
            // is set to 0 to 0.2.
            sc.AddCriterion(new NumericCriterion("ImageRatioDev", scoreItemWeights[ScoreItem.ImageRatioDev], false)
            {
                HandleItem = delegate(object o) { return o is IScoreResult; },
                Min = 0.0,
                Max = 0.2,
                GetCritValue = delegate(object o) { return (((IScoreResult)o).ImageRatioDev == null ? null : (object)(((IScoreResult)o).ImageRatioDev)); },
                ScoreForNullValue = 0.5
            });

            // The two steps below read and overwrite ScoreValue after scoring, so they apply on
            // top of whatever the criteria produced.
            sc.CalcScores(scores);

            //
            // special -> set to 0, when image-source is tagdata
            //
            scores.OfType<IScoreResult>().Where(e => e.ImageSource == InfoSource.OriginalFile && e.ImageSource != null).ForEach(e => e.ScoreValue = 0.0);

            // This branch covers every album item, including those routed through
            // ProcessInternAlbum. Example: a Deezer image scored 0.8 ends at 0.56. OriginalFile is
            // not in this source set, so its zero from the step above stays zero.
            if (mediaItem is IAlbumItem)
            {
                // special -> lower the score of images from Spotify, Bandcamp or Deezer for albums
                scores.OfType<IScoreResult>().Where(e => e.ImageSource == InfoSource.Spotify || e.ImageSource == InfoSource.Bandcamp || e.ImageSource == InfoSource.Deezer).ForEach(e => e.ScoreValue = e.ScoreValue * 0.7);
            }

            // The method returns Success whenever the code above completes without throwing.
            return ProceedingResult.Success;
        }

        protected override ProceedingResult ProcessInternAlbum(IJob job, IAlbumItem albumItem)
        {
            // Album items take the same path, and the IAlbumItem check inside ProcessIntern
            // applies the album-only reduction.
            return ProcessIntern(job, albumItem);
        }

        #region scorer settings
        /// <summary>
        /// Both names are resolved against the basic path. With template set to true the name gets
        /// a ".template" suffix, so the written file and the read file differ.
        /// </summary>
        public static string ScorerXmlFileName(bool template = false)
        {
            return System.IO.Path.Combine(Toolbox.GetBasicPath(), (template ? "ScorerSettings.xml.template" : "ScorerSettings.xml"));
        }
        /// <summary>
        /// Writes the weights as they currently stand, including any values loaded from the file,
        /// in the element layout that ReadScorerSettings expects.
        /// </summary>
        public static void WriteScorerSettings()
        {
            XDeclaration dec = new XDeclaration("1.0", "UTF-8", "yes");
            // Country weights are not written; only the score item, release type and info source
            // tables appear.
            XDocument doc = new XDocument(dec, new object[] { 
                new XElement("ScorerSettings", 
                    new XComment("settings of the score calculator"),
                    new XElement("ScoreItems", new XComment("add a line for each score item"), scoreItemWeights.Select(e => new XElement("ScoreItem", new XAttribute("name", e.Key.ToString()), new XAttribute("value", e.Value)))), 
                    new XElement("ReleaseTypes", new XComment("add a line for each value in enum CListKind"), releaseTypeWeights.Select(e => new XElement("ReleaseType", new XAttribute("name", e.Key.ToString()), new XAttribute("value", e.Value)))), 
                    new XElement("InfoSources", new XComment("add a line for each value in enum InfoSource"), infoSourceWeights.Select(e => new XElement("InfoSource", new XAttribute("name", e.Key.ToString()), new XAttribute("value", e.Value)))))
            });

            // Saving to the template name leaves the live ScorerSettings.xml untouched, so the
            // output takes effect only once it is saved under that name.
            doc.Save(ScorerXmlFileName(true));
        }

        /// <summary>
        /// Reads only the non-template file and overwrites single table entries by name. Keys it
        /// does not recognise are ignored, and entries absent from the file keep their current
        /// values.
        /// </summary>
        public static void ReadScorerSettings()
        {
            string fileName = ScorerXmlFileName();
            // A missing file is not an error, and the defaults stay in place.
            if (System.IO.File.Exists(fileName))
            {
                try
                {
                    XDocument doc = XDocument.Load(fileName);
                    XElement xelem = doc.Element("ScorerSettings");
                    // Descendants matches ScoreItem elements at any depth under ScoreItems. A
                    // missing section element throws, and that exception goes to the catch below.
                    foreach (XElement xem in xelem.Element("ScoreItems").Descendants("ScoreItem"))
                    {
                        string key = (string)xem.Attribute("name");
                        // The explicit cast throws a FormatException when the attribute is not
                        // numeric, and a NullReferenceException when the attribute is missing.
                        // Entries applied before the failing one stay changed.
                        double value = (double)xem.Attribute("value");
                        ScoreItem repKey;
                        // TryParse ignores case, so "artistmatches" sets ArtistMatches. An unknown
                        // name is skipped without any log entry.
                        if (Enum.TryParse(key, true, out repKey))
                            scoreItemWeights[repKey] = value;
                    }
                    foreach (XElement xem in xelem.Element("ReleaseTypes").Descendants("ReleaseType"))
                    {
                        string key = (string)xem.Attribute("name");
                        double value = (double)xem.Attribute("value");
                        ReleaseType repKey;
                        if (Enum.TryParse(key, true, out repKey))
                            releaseTypeWeights[repKey] = value;
                    }
                    foreach (XElement xem in xelem.Element("InfoSources").Descendants("InfoSource"))
                    {
                        string key = (string)xem.Attribute("name");
                        double value = (double)xem.Attribute("value");
                        InfoSource repKey;
                        if (Enum.TryParse(key, true, out repKey))
                            infoSourceWeights[repKey] = value;
                    }
                }
                catch (Exception ex)
                {
                    // Only the file name and the exception message are logged. Catching here keeps
                    // a bad file from making the static constructor fail, and the tables keep
                    // defaults plus any overrides read before the error.
                    Log<WrkScorer>.LogError("Error while reading score settings: {0} => {1}", fileName, ex.Message);
                }
            }
        }
        #endregion
        #endregion
    }
}
