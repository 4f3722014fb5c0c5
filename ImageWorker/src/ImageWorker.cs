using System;
using System.Windows.Media.Imaging;
using System.IO;
using System.Threading;
using ToolBox;
using Logging;

namespace ImageWorker
{
    /// <summary>
    /// Holds no members and is used here only as the type argument of Log&lt;...&gt;, so the
    /// entries written by this code are grouped under its own type.
    /// </summary>
    public class ImageWorkerLog
    {
    }

    /// <summary>
    /// Turns image bytes or a string passed to HttpTools.DownloadBitmapImage into 96 dpi JPEG data,
    /// maps file extensions to encoder formats, and writes images to disk in a chosen format.
    /// </summary>
    public static class ImageWorker
    {
        /// <summary>
        /// Resize any Image to jpeg at 96 dpi with the given max width and height
        /// </summary>
        /// <param name="picData"></param>
        /// <param name="maxsize"></param>
        /// <returns></returns>
        public static byte[] Resize(object picData, int maxsize, CancellationToken cancellationToken = new CancellationToken())
        {
            // Forced garbage collection in this loop. Too many memory / resource managed objects.
            lock(typeof(ImageWorker))
            {
                // The counter is shared by all callers and guarded by the type lock. It is
                // incremented before the null check, so calls with null data also count toward the
                // next forced collection.
                Count++;
                if (Count >= 100)
                {
                    // WaitForPendingFinalizers blocks this caller until finalizers from the
                    // collection have run, so every hundredth call pays that cost.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    Count = 0;
                }
            }


            if (picData == null)
            {
                // Return null if no picData
                return null;
            }

            int jpegHeaderWidth;
            int jpegHeaderHeight;
            int jpegHeaderDpix;
            int jpegHeaderDpiy;
            // Header parsing only runs for byte[] input, because && stops at the first false test.
            // An 800x600 JPEG at 96 dpi with maxsize 1024 passes all five tests and is returned as
            // the same array, without being decoded or re-encoded.
            if (picData is byte[] && ImageTools.GetJpegHeaderInfo(picData as byte[], out jpegHeaderWidth, out jpegHeaderHeight, out jpegHeaderDpix, out jpegHeaderDpiy) && jpegHeaderWidth <= maxsize && jpegHeaderHeight <= maxsize && jpegHeaderDpix == 96 && jpegHeaderDpiy == 96)
            {
                // Just return the orginal file
                return picData as byte[];
            }

            BitmapImage bitmapImage = null;
            try
            {
                if (picData is byte[])
                {
                    bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = new MemoryStream(picData as byte[]);
                    bitmapImage.EndInit();
                }
                else if (picData is string)
                {
                    // Url
                    bitmapImage = HttpTools.DownloadBitmapImage((string)picData, cancellationToken);
                }
                else
                {
                    // This is thrown inside the try, so the catch below logs it and Resize returns
                    // null instead of throwing.
                    throw new Exception("ImageWorker.Resize: Provide byte[] or string in picData");
                }

                BitmapSource editor = bitmapImage;
                // The DPI is set to 96 first. WPF's Width and Height are in 1/96 inch units, so at
                // 96 dpi they equal the pixel counts used in the size check below.
                if (editor.DpiX != 96 || editor.DpiY != 96)
                {
                    editor = RenderToSize(editor, 96, 96);
                }
                // Example: a 1600x1200 image with maxsize 800 gives scale = min(0.5, 0.667) = 0.5,
                // so the output is 800x600.
                if (editor.Width > maxsize || editor.Height > maxsize)
                {
                    // Resize while keeping aspect ratio
                    double scale = Math.Min(maxsize / editor.Width, maxsize / editor.Height);
                    editor = new TransformedBitmap(editor, new System.Windows.Media.ScaleTransform(scale, scale));
                }

                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                // Uses the same quality as the Jpg case in SaveImageAs.
                encoder.QualityLevel = 80;
                encoder.Frames.Add(BitmapFrame.Create(editor));
                using (MemoryStream jpegMemoryStream = new MemoryStream())
                {
                    encoder.Save(jpegMemoryStream);
                    jpegMemoryStream.Flush();
                    return jpegMemoryStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                // Every failure in the try, including a null from RenderToSize that makes the
                // Width access throw, ends here. Callers must therefore expect null rather than an
                // exception.
                Log<ImageWorkerLog>.LogException(ex, "Ex while getting Image", System.Diagnostics.TraceEventType.Warning);
                return null;
            }
        }

        /// <summary>
        /// Keeps every pixel and only changes the DPI stored with it. Returns null if conversion
        /// fails.
        /// </summary>
        public static BitmapSource RenderToSize(this BitmapSource bitmap, int dpiX, int dpiY)
        {
            BitmapSource newBitmapSource = null;
            try
            {
                // Copy pixel from inputsource
                BitmapSource bgraSource = new FormatConvertedBitmap(bitmap, System.Windows.Media.PixelFormats.Bgra32, null, 0);
                // Bgra32 has 4 bytes per pixel, so a 500-pixel row takes 2000 bytes and the buffer
                // holds stride times the row count.
                int stride = bgraSource.PixelWidth * 4;
                byte[] pixels = new byte[stride * bgraSource.PixelHeight];
                bgraSource.CopyPixels(pixels, stride, 0);


                // A DPI of 0 is read as 96. Example: 3000 pixels at 300 dpi give Width 960, and
                // 960 * 300 / 96 = 3000, so the pixel count fed to Create matches the copied
                // buffer.
                int width = Convert.ToInt32(bitmap.Width * ((bitmap.DpiX==0) ? 96 : bitmap.DpiX) / dpiX);
                int height = Convert.ToInt32(bitmap.Height * ((bitmap.DpiY==0) ? 96 : bitmap.DpiY) / dpiY);
                newBitmapSource = BitmapSource.Create(width, height, dpiX, dpiY,
                   System.Windows.Media.PixelFormats.Bgra32, null, pixels, stride);
            }
            catch (Exception ex)
            {
                Log<ImageWorkerLog>.LogException(ex, "Ex while resizing Image", System.Diagnostics.TraceEventType.Warning);
            }
            return newBitmapSource;
        }

        /// <summary>
        /// Mask containing all possible image endings for image picker filters
        /// </summary>
        public static string ImageSaveFilter = "*.jpg, *.jpeg|*.jpg;*.jpeg|*.bmp|*.bmp|*.png|*.png|*.tif, *.tiff|*.tif;*.tiff";


        /// <summary>
        /// Return iamgeformat from extension of given filename
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static ImageEncoderFormat ImageEncoderFormatFromFileName(string fileName)
        {
            // Path.GetExtension returns null for a null name, and the ?. then yields null, which
            // matches no test and stays Jpg. For "a.jpeg.png" only ".png" is seen.
            var ext = System.IO.Path.GetExtension(fileName)?.ToLowerInvariant();
            // Unknown or missing extensions fall back to Jpg. The check ignores case, so ".PNG" is
            // Png.
            var result = ImageEncoderFormat.Jpg;
            // The tests are independent, but ext holds a single value, so at most one of them sets
            // result.
            if (ext == ".jpg" || ext == ".jpeg")
            {
                result = ImageEncoderFormat.Jpg;
            }
            if (ext == ".bmp")
            {
                result = ImageEncoderFormat.Bmp;
            }
            if (ext == ".png")
            {
                result = ImageEncoderFormat.Png;
            }
            if (ext == ".tif" || ext == ".tiff")
            {
                result = ImageEncoderFormat.Tiff;
            }
            return result;
        }

        /// <summary>
        /// Save any Image under new name and format
        /// </summary>
        /// <param name="picData"></param>
        /// <param name="fileName"></param>
        public static void SaveImageAs(byte[] picData, ImageEncoderFormat format, string fileName)
        {
            try
            {
                // Decoding starts from the raw bytes, so any format the WPF decoders read can be
                // re-saved in any of the four formats.
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = new System.IO.MemoryStream(picData);
                bitmapImage.EndInit();
                BitmapEncoder encoder = null;
                switch (format)
                {
                    case ImageEncoderFormat.Bmp:
                        encoder = new BmpBitmapEncoder();
                        break;
                    case ImageEncoderFormat.Png:
                        encoder = new PngBitmapEncoder();
                        break;
                    case ImageEncoderFormat.Jpg:
                        var jpgEncoder = new JpegBitmapEncoder();
                        jpgEncoder.QualityLevel = 80;
                        encoder = jpgEncoder;
                        break;
                    case ImageEncoderFormat.Tiff:
                        encoder = new TiffBitmapEncoder();
                        break;
                    default:
                        // This is logged below and rethrown, as every failure to save is.
                        throw new ArgumentOutOfRangeException("format");
                }

                // Only the one frame created from the decoded image is written.
                encoder.Frames.Add(BitmapFrame.Create(bitmapImage));

                // FileMode.Create replaces any existing file at fileName.
                using (FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
                {
                    encoder.Save(file);
                    file.Flush();
                }
            }
            catch (Exception ex)
            {
                // Unlike Resize, this logs at Error level and rethrows, so the caller sees the
                // failure.
                Log<ImageWorkerLog>.LogException(ex, "Ex while saving Image", System.Diagnostics.TraceEventType.Error);
                throw;
            }
        }

        /// <summary>
        /// The call counter for Resize's periodic collection. It is only changed under the lock on
        /// typeof(ImageWorker).
        /// </summary>
        private static int Count = 0;
    }
    /// <summary>
    /// The formats SaveImageAs can encode and ImageEncoderFormatFromFileName can return.
    /// </summary>
    public enum ImageEncoderFormat
    {

        Bmp,
        Png,
        Jpg,
        Tiff
    }
}
