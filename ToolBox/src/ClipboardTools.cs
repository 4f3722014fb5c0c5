/*
 * Turns a dropped image file or a clipboard image into a JPEG-encoded MemoryStream, and decides
 * whether a drag over a control may be accepted. GetMimeType maps a loaded image to the MIME type
 * of its matching GDI+ decoder. CheckPictureDragOver uses that result to choose the drag effect.
 * GetPictureFromDrop uses GDI+ to re-encode the dropped file, and PictureFromClipboard uses the
 * WPF JPEG encoder. No state is shared between calls.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;

namespace ToolBox
{
    public static class ClipboardTools
    {
        /// <summary>
        /// Compares the image's RawFormat GUID with each installed decoder's FormatID and returns
        /// the first match's MimeType.
        /// </summary>
        public static string GetMimeType(System.Drawing.Image image)
        {
            Guid id = image.RawFormat.Guid;
            foreach (var codec in System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders())
            {
                if (codec.FormatID == id)
                {
                    return codec.MimeType;
                }
            }
            // Returned when no installed decoder matches the format; CheckPictureDragOver treats
            // this string as a rejection.
            return "image/unknown";
        }

        /// <summary>
        /// Returns null when the drop carries no file list or its first entry is null. Otherwise
        /// only the first file is loaded and re-encoded as JPEG. The stream is left positioned
        /// after the written bytes.
        /// </summary>
        public static MemoryStream GetPictureFromDrop(object sender, DragEventArgs e)
        {
            MemoryStream result = null;
            string[] files = e.Data.GetData(DataFormats.FileDrop, true) as string[];
            if (files != null && files.FirstOrDefault() != null)
            {
                result = new MemoryStream();
                using System.Drawing.Bitmap image = new System.Drawing.Bitmap(files.FirstOrDefault());
                image.Save(result, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            return result;
        }

        public static void CheckPictureDragOver(object sender, DragEventArgs e)
        {
            var files = e.Data.GetData(DataFormats.FileDrop, true) as string[];

            DragDropEffects dragdropEffect = DragDropEffects.None;
            // Only drags whose Source is the handling control itself are considered; any other
            // drag gets DragDropEffects.None.
            if (sender == e.Source)
            {
                if (files != null)
                {
                    string fileName = files.FirstOrDefault();
                    if ((fileName != null) && ImageTools.HasFileValidImageExtension(fileName))
                    {
                        try
                        {
                            using var bitmap = new System.Drawing.Bitmap(fileName);
                            if (String.Compare(GetMimeType(bitmap), "image/unknown", StringComparison.CurrentCultureIgnoreCase) != 0)
                            {
                                dragdropEffect = DragDropEffects.All;
                            }
                        }
                        catch (Exception)
                        { 
                            dragdropEffect = DragDropEffects.All;
                        }
                    }
                }
            }
            e.Effects = dragdropEffect;

            // Marking the event handled only on rejection keeps the None effect from being changed
            // by later handlers.
            if (dragdropEffect == DragDropEffects.None)
            {
                e.Handled = true;
            }
        }


        public static bool ClipboardContainsImage()
        {
            return System.Windows.Clipboard.ContainsImage();
        }

        /// <summary>
        /// Unlike GetPictureFromDrop, this returns an empty stream rather than null when the
        /// clipboard holds no image. As there, the position is left at the end.
        /// </summary>
        public static MemoryStream PictureFromClipboard()
        {
            MemoryStream imageMemoryStream = new MemoryStream();
            if (ClipboardTools.ClipboardContainsImage())
            {
                var encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(Clipboard.GetImage()));
                encoder.Save(imageMemoryStream);
            }
            return imageMemoryStream;
        }
    }
}
