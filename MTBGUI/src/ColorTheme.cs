using System.Windows.Media;

namespace MTBGUI
{
    /// <summary>
    /// A colour theme: its main colour becomes the application resources "MainColor" and
    /// "MainColorBrush".
    /// </summary>
    public class ColorTheme
    {
        public ColorTheme(string id, Color mainColor)
        {
            Id = id;
            MainColorBrush = new SolidColorBrush(mainColor);
            MainColorBrush.Freeze();
        }

        public string Id { get; private set; }

        public SolidColorBrush MainColorBrush { get; private set; }
    }
}
