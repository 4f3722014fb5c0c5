namespace LangID2.Interop
{
    /// <summary>
    /// Identifies a language by its culture id, e.g. "de-DE" or "en".
    /// </summary>
    public class LanguageID
    {
        public LanguageID(string id)
        {
            FullID = id ?? string.Empty;
        }

        /// <summary>
        /// The culture id as given, e.g. "de-DE".
        /// </summary>
        public string FullID { get; private set; }

        /// <summary>
        /// The part before the first '-', e.g. "de" for "de-DE".
        /// </summary>
        public string PrimaryID
        {
            get { return FullID.Split('-')[0]; }
        }
    }
}
