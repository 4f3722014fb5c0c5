using LangID2.Interop;

namespace MTBGUI.Panels.SettingsPanel
{
    /// <summary>
    /// An entry of the language list: the language file and its language.
    /// </summary>
    public class Language
    {
        public string LngFile { get; set; }

        public LanguageID LngId { get; set; }
    }
}
