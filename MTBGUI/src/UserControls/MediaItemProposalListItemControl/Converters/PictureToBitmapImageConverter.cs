/*
 * Turns a picture proposal's raw bytes into a WPF bitmap for one-way binding. Convert decodes the
 * bytes through a BitmapImage and passes any image whose horizontal DPI is not 96 to
 * RenderToSize(96, 96). It returns null for input that is not a proposal, for missing bytes, or
 * when decoding fails, and failures are logged.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using ALDATO.Data;
using ImageWorker;

namespace MTBGUI.UserControls.MediaItemProposalListItemControl.Converters
{
    public class PictureToBitmapImageConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BitmapSource picOut = null;

            var prp = value as IPictureProposal;
            var converted = false;

            if (prp != null && prp.PictureData != null)
            {
                try
                {
                    var pic = new BitmapImage();
                    pic.BeginInit();
                    pic.StreamSource = new MemoryStream(prp.PictureData);
                    // EndInit decodes the stream here, so unreadable bytes throw at this point and
                    // reach the catch below.
                    pic.EndInit();
                    converted = true;

                    // Exploratively dealing with the resolutions..
                    picOut = Math.Abs(pic.DpiX - 96) > 0 ? pic.RenderToSize(96, 96) : pic;
                }
                catch (Exception ex)
                {
                    Logging.Log<MTBGUI.MainWindow>.LogException(ex, "",
                        System.Diagnostics.TraceEventType.Error);
                    return null;
                }
            }

            if (!converted){
                picOut = null;}

            return picOut;
        }

        /// <summary>
        /// Only the source-to-bitmap direction is supported; any target value yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
