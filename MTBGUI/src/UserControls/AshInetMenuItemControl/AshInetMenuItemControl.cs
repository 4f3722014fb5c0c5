using System.Windows.Controls;
using ixrolia.AshInet;

namespace UserControls
{
    /// <summary>
    /// Menu entry for an item of an AshInet online menu.
    /// </summary>
    public class AshInetMenuItemControl : MenuItem
    {
        public AshInetMenuItem MenuItem { get; set; }

        /// <summary>
        /// Shows the item's text in the current language.
        /// </summary>
        public void RefreshHeader()
        {
            Header = MenuItem.Text;
        }
    }
}
