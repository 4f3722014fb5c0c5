/*
 * Builds a horizontal row of source-icon buttons from a collection of web links. Convert creates a
 * throwaway MediaItemProposalListItemControl only to look up its icon templates and button style
 * by key. It picks a template from each link's InfoSource and skips links whose source has no
 * case. Each button keeps its link in Tag. Only links that allow navigation get an enabled button
 * with a hand cursor, a tooltip and a click handler that opens the link.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ALDATO.Data;
using Ash_Lang2.Interop;

#endregion

namespace MTBGUI.UserControls.MediaItemProposalListItemControl.Converters
{
    public class WebLinksToControlConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a link collection; this direct cast throws for any other type.
            var webLinks = (IEnumerable<IWebLink>) value;

            var buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            // This instance only serves as a resource owner. FindResource throws when a key below
            // is found neither in its resources nor in the application's.
            var proposalControl = new MediaItemProposalListItemControl();

            foreach (IWebLink webLink in webLinks)
            {
                var sourceImage = new XamlImage.XamlImage();

                // A source with no matching case leaves Template null, and the check below then
                // drops that link, so a new InfoSource shows no button until it gets a case here.
                switch (webLink.Source)
                {
                    case InfoSource.Amazon:
                        sourceImage.Template = (ControlTemplate) proposalControl.FindResource("InfoSourceAmazon");
                        break;
                    case InfoSource.GoogleSearch:
                        sourceImage.Template = (ControlTemplate) proposalControl.FindResource("InfoSourceGoogle");
                        break;
                    case InfoSource.BingSearch:
                        sourceImage.Template = (ControlTemplate) proposalControl.FindResource("InfoSourceBing");
                        break;
                    case InfoSource.iTunesSearch:
                        sourceImage.Template = (ControlTemplate) proposalControl.FindResource("InfoSourceiTunes");
                        break;
                    case InfoSource.Discogs:
                        sourceImage.Template = (ControlTemplate) proposalControl.FindResource("InfoSourceDiscogs");
                        break;
                    case InfoSource.Lastfm:
                        sourceImage.Template = (ControlTemplate) proposalControl.FindResource("InfoSourceLastFm");
                        break;
                    case InfoSource.OriginalFile:
                        sourceImage.Template = (ControlTemplate) proposalControl.FindResource("InfoSourceLocalFile");
                        break;
                    case InfoSource.MusicBrainz:
                        sourceImage.Template = (ControlTemplate) proposalControl.FindResource("InfoSourceMusicBrainz");
                        break;
                    case InfoSource.CoverArtArchive:
                        sourceImage.Template = (ControlTemplate) proposalControl.FindResource("InfoSourceCoverArtArchive");
                        break;
                }

                if (sourceImage.Template != null)
                {
                    // Buttons start disabled, so links that do not allow navigation show only the
                    // source icon.
                    Button button = new Button {
                        IsEnabled = false,
                                      Style = (System.Windows.Style) proposalControl.FindResource("InfoSourceButtonStyle"),
                                      Tag = webLink, Content = sourceImage
                    };
                    if (webLink.NavigationAllowed)
                    {
                        button.Cursor = Cursors.Hand;
                        button.IsEnabled = true;
                        // Build the ToolTip here
                        var toolTipStackPanel = new StackPanel();
                        // The tooltip shows the same icon template, 200 wide, above the localized
                        // hint.
                        var toolTipImage = new XamlImage.XamlImage
                        {
                            Template = sourceImage.Template, Width = 200
                        };
                        var toolTipTextBlock = new TextBlock() {
                            Text =
                                Lang._(
                                    "MP3CF.MediaItemProposalListItemControl.OpenWebsite",
                                    "Click to open website of this cover")
                        };
                        toolTipStackPanel.Children.Add(toolTipImage);
                        toolTipStackPanel.Children.Add(toolTipTextBlock);
                        button.ToolTip = toolTipStackPanel;
                        // The handler reads the link back from the sender's Tag. It checks
                        // NavigationAllowed and an empty Url again when the click happens.
                        button.Click += (sender, args) =>
                        {
                            var wl = (IWebLink) ((Button) sender).Tag;
                            if (wl.NavigationAllowed && wl.Url != string.Empty)
                            {
                                // Local-file links open Explorer with the file selected: a Url of
                                // C:\Music\a.mp3 gives the argument /select, "C:\Music\a.mp3". Any
                                // other source hands the Url to Process.Start.
                                if (wl.Source == InfoSource.OriginalFile)
                                {
                                    var expArg = String.Format("/select, \"{0}\"", wl.Url);
                                    Process.Start("explorer.exe", expArg);
                                }
                                else
                                    Process.Start(wl.Url);
                            }
                        };
                    }
                    buttons.Children.Add(button);
                }
            }

            // An empty collection, or one whose sources all lack a case, yields an empty panel.
            return buttons;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
