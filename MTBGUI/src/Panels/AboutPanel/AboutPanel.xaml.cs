/*
 * Serves as the About panel, and it binds its XAML to itself. Through that binding the view reads
 * a fixed list of provider links, whether the license is the full version, the license expiry date
 * and the running assembly's version. Clicking an entry in the provider list opens its URL. Both
 * buttons close the panel with true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ALDATO.Licensing;
using Ash_Lang2.Interop;
using ixrolia.AshInet;

namespace MTBGUI.Panels.AboutPanel
{
	/// <summary>
	/// Interaction logic for AboutPanel.xaml
	/// </summary>
	public partial class AboutPanel
	{
		#region Construction

		public AboutPanel(MainWindow owner) : base(owner)
		{
			// DataContext is assigned before InitializeComponent, so bindings created while the
			// XAML loads already resolve against this panel's own properties.
			DataContext = this;
			InitializeComponent();
		}

		#endregion

		#region WebLinks

		public IEnumerable<AboutWebLink> Providers
		{
            get
            {
                // A new list is built on every read of the property, so each binding read gets a
                // fresh list of name and URL pairs rather than a shared instance.
                return new List<AboutWebLink>
                {
                    new AboutWebLink { ProviderName = "AcoustID", URL = "http://acoustid.org/" },
                    new AboutWebLink { ProviderName = "Amazon", URL = "http://www.amazon.com/" },
                    new AboutWebLink { ProviderName = "bing", URL = "http://www.bing.com/" },
                    new AboutWebLink { ProviderName = "Discogs", URL = "http://www.discogs.com/" },
                    new AboutWebLink { ProviderName = "Google", URL = "http://www.google.com/" },
                    new AboutWebLink { ProviderName = "iTunes", URL = "http://www.itunes.com/" },
                    new AboutWebLink { ProviderName = "last.fm", URL = "http://www.lastfm.com/" },
                    new AboutWebLink { ProviderName = "MusicBrainz", URL = "http://musicbrainz.org/" },
                    new AboutWebLink { ProviderName = "stackoverflow", URL = "http://stackoverflow.com" },
                    new AboutWebLink { ProviderName = "taglib#", URL = "https://github.com/mono/taglib-sharp" },
                    new AboutWebLink { ProviderName = "SharpZipLib", URL = "http://www.icsharpcode.net/opensource/sharpziplib/" },
                    new AboutWebLink { ProviderName = "HtmlAgilityPack", URL = "http://htmlagilitypack.codeplex.com/" },
                    new AboutWebLink { ProviderName = "Internet Archive", URL = "http://archive.org/" }
                };
            }
		}

		#endregion

		#region Events

		private void ButtonCloseClick( object sender, RoutedEventArgs e )
		{
			Close( true );
		}

		private void ButtonCancelClick(object sender, RoutedEventArgs e)
		{
			Close( true );
		}

		private void ProviderListBoxMouseUp( object sender, MouseButtonEventArgs e )
		{
			// The casts assume the handler is attached only to a ListBox whose items are
			// AboutWebLink objects; any other sender or item type throws InvalidCastException.
			var listBox = ( ListBox )sender;
			if ( listBox.SelectedItem != null )
			{
				var link = ( AboutWebLink )listBox.SelectedItem;
				// Entries with a null, empty or whitespace URL are ignored; otherwise the URL
				// string is passed to Process.Start.
				if ( !string.IsNullOrWhiteSpace( link.URL ) )
				{
					Process.Start( link.URL );
				}
			}
		}

		#endregion

        #region GUI Elements

        public bool ShowLicenseValidText
        {
            // True only when the connector reports the full version type; any other version type
            // hides the license text bound to this.
            get { return AshInetConnector.VersionType() == AshInetVersionType.FullVersion; }
        }

        public string ValidUntil
        {
            get
            {
                var date = LicenseManager.ValidUntil;
                // The license date is converted to local time and then formatted with the current
                // culture's long date pattern ("D"), so the text depends on the user's regional
                // settings.
                return date.ToLocalTime().ToString("D");
            }
        }

	    public string Version
	    {
			get
			{
				Version version = Assembly.GetExecutingAssembly().GetName().Version;
				return string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
			}

		}



		#endregion
    }
}
