namespace Ash_Lang2.Interop
{
    /// <summary>
    /// Text lookup in the current language (see <see cref="Ash_Lang2.AshLangManager"/>).
    /// </summary>
    public static class Lang
    {
        /// <summary>
        /// Returns the text of <paramref name="key"/> in the current language, or
        /// <paramref name="defaultText"/> when the language file has no such key.
        /// </summary>
        public static string _(string key, string defaultText)
        {
            string text;
            return AshLangManager.TryGetText(key, out text) ? text : defaultText;
        }
    }
}
