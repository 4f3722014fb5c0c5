using System.Collections.Generic;
using System.Windows.Media;

namespace MTBGUI
{
    /// <summary>
    /// The colour themes the user can choose from; the first one is the default.
    /// </summary>
    public static class ColorThemes
    {
        private static readonly List<ColorTheme> _themes = new List<ColorTheme>
        {
            new ColorTheme("Blue", Color.FromRgb(0x1B, 0x79, 0xC8)),
            new ColorTheme("Green", Color.FromRgb(0x3A, 0x9A, 0x3A)),
            new ColorTheme("Orange", Color.FromRgb(0xE8, 0x7A, 0x10)),
            new ColorTheme("Red", Color.FromRgb(0xC8, 0x28, 0x28)),
            new ColorTheme("Gray", Color.FromRgb(0x60, 0x60, 0x60))
        };

        public static IEnumerable<ColorTheme> Themes
        {
            get { return _themes; }
        }
    }
}
