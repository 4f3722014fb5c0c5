/*
 * Represents a media item stored as a file, with everything taken from the settable path: name and
 * extension come from the path text alone, while size and icon are read from disk on every access.
 * The static check decides by extension alone whether a file is accepted.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using ALDATO.Data;
using ToolBox;


namespace ALDATO.EcoSystem {
    public abstract class MediaItemFileBase : MediaItemBase, IMediaFile {

        public MediaItemFileBase(string filePath) {
            this.FilePath = filePath;
        }

        public string FilePath { get; set; }


        public string FileName => Path.GetFileName(this.FilePath);

        public string FileExtension => Path.GetExtension(this.FilePath);

        public string FileSize {
            get {
                // FileInfo.Length throws if the file does not exist, so this property can fail
                // where the path-only properties cannot.
                FileInfo fileInfo = new FileInfo(this.FilePath);
                return String.Format(new FileSizeFormatProvider(), "{0:fs}", fileInfo.Length);
            }
        }

        public Bitmap FileIcon {
            get {
                Bitmap bitmap;
                // Each read builds a new transparent bitmap the size of the icon and draws the
                // icon into it; any failure, such as a missing file, returns null instead of
                // throwing.
                try {
                    using Icon icon = Icon.ExtractAssociatedIcon(this.FilePath);
                    bitmap = new Bitmap(icon.Width, icon.Height);
                    using (var g = Graphics.FromImage(bitmap)) {
                        g.Clear(Color.Transparent);
                        g.DrawIcon(icon, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                    }

                } catch {
                    bitmap = null;
                }
                return bitmap;
            }
        }

        public override string DebugDisplayName => Path.GetFileNameWithoutExtension(this.FilePath);

        public static bool CanHandleFileFormat(string filename) {
            string ext = Path.GetExtension(filename);
            // Only a whole extension of the list passes, in any case; a file without an extension
            // is rejected.
            return !String.IsNullOrWhiteSpace(ext) &&
 ".mp3, .m4a".Split(new[] { ", " }, StringSplitOptions.None).Contains(ext, StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
