/*
 * Reads JPEG headers by walking segment markers for pixel size and density. Builds WPF pack URIs
 * to load images embedded in an assembly. Checks file extensions against a set built lazily from
 * the GDI+ decoder list.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace ToolBox
{
    public static class ImageTools
    {
        /// <summary>
        /// Возвращает информацию в заголовке Jpeg фотографии
        /// </summary>
        /// <param name="data">Байт-массив, содержащий данные Jpeg</param>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        /// <param name="dpiX">DpiX</param>
        /// <param name="dpiY">DpiY</param>
        /// <returns>Успешно ли</returns>
        public static bool GetJpegHeaderInfo(byte[] data, out int width, out int height, out int dpiX, out int dpiY)
        {
            // On a false return these may still hold values parsed before the failure, such as a
            // size with zero density.
            width = 0;
            height = 0;
            dpiX = 0;
            dpiY = 0;

            try
            {
                using (var ms = new MemoryStream(data))
                using (var reader = new BinaryReader(ms))
                {
                    // The two opening bytes are read as one little-endian 16-bit value, so the pair
                    // FF D8 compares as 0xD8FF. The segment fields below are big-endian.
                    ushort type = ByteUtils.ReadLittleEndianUInt16(reader);
                    if (type != 0xD8FF)
                    {
                        return false;
                    }

                    // Each segment begins with 0xFF and a marker byte. The loop ends at the first
                    // byte that is not 0xFF, and reading past the end throws into the catch.
                    while (reader.ReadByte() == 0xFF)
                    {
                        byte marker = reader.ReadByte();
                        // The length counts its own two bytes, so the jump from pos below lands on
                        // the next marker: pos 20 with len 16 gives 36.
                        long pos = ms.Position;
                        ushort len = ByteUtils.ReadBigEndianUInt16(reader);

                        switch (marker)
                        {
                            // In the frame header a precision byte is skipped, then height comes
                            // before width. It returns early only if density was already found;
                            // otherwise scanning goes on.
                            case 0xC0:
                                reader.ReadByte();
                                height = ByteUtils.ReadBigEndianUInt16(reader);
                                width = ByteUtils.ReadBigEndianUInt16(reader);
                                if (dpiX > 0)
                                {
                                    return true;
                                }
                                break;
                            case 0xE0:
                            {
                                var bytes = reader.ReadBytes(5);
                                if (!ByteUtils.EqualsData(bytes, new byte[] {0x4A, 0x46, 0x49, 0x46, 0}))
                                {
                                    break;
                                }

                                ByteUtils.ReadLittleEndianUInt16(reader); // version
                                byte units = reader.ReadByte();
                                dpiX = ByteUtils.ReadBigEndianUInt16(reader);
                                dpiY = ByteUtils.ReadBigEndianUInt16(reader);
                                // Units 1 keeps dots per inch. Units 0 means aspect ratio only, so
                                // density is cleared and the result is false. Units 2 is per
                                // centimetre: 118 becomes round(299.72) = 300.
                                switch (units)
                                {
                                    case 0:
                                        dpiX = 0;
                                        dpiY = 0;
                                        break;
                                    case 2:
                                        dpiX = Convert.ToInt32(Math.Round(dpiX * 2.54));
                                        dpiY = Convert.ToInt32(Math.Round(dpiY * 2.54));
                                        break;
                                }
                                break;
                            }
                        }

                        ms.Position = pos + len;
                    }
                }
                return width != 0 && height != 0 && dpiX != 0 && dpiY != 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static BitmapImage LoadBitmapFromResource(string pathInApplication, Assembly assembly = null)
        {
            if (assembly == null)
            {
                assembly = Assembly.GetCallingAssembly();
            }

            if (pathInApplication[0] == '/')
            {
                pathInApplication = pathInApplication.Substring(1);
            }

            var uri = new Uri(@"pack://application:,,,/" + assembly.GetName().Name + ";component/" + pathInApplication, UriKind.Absolute);
            return new BitmapImage(uri);
        }

        /// <summary>
        /// Filled once on the first extension check and reused afterwards.
        /// </summary>
        static HashSet<string> validImageFileExtensions;

        public static bool HasFileValidImageExtension(string filename)
        {
            if (filename == null)
            {
                return false;
            }
            if (validImageFileExtensions == null)
            {
                validImageFileExtensions = new HashSet<string>(ValidImageFileExtensions());
            }
            // The extension includes the dot, so "photo.JPG" yields ".jpg", the form the cache
            // holds.
            var ext = Path.GetExtension(filename).ToLowerInvariant();
           return validImageFileExtensions.Contains(ext, StringComparer.InvariantCultureIgnoreCase);
         
        }

        /// <summary>
        /// Each decoder reports patterns like "*.BMP;*.DIB". These are lowercased, joined, split
        /// into single patterns and stripped of "*", giving ".bmp" and ".dib". The list is rebuilt
        /// on every call.
        /// </summary>
        public static string[] ValidImageFileExtensions()
        {
            string separator = ";";
            var extensions = string.Join(separator, ImageCodecInfo.GetImageDecoders().Select(ici => ici.FilenameExtension.ToLowerInvariant()));
            return extensions.Split(';')
                .Select(mt => mt.Replace("*",""))
                .ToArray();
        }
    }
}
