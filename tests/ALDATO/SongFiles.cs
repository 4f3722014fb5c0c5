using System;
using System.IO;
using System.Linq;
using System.Text;
using ALDATO.EcoSystem;

namespace MTB.Tests.ALDATO
{
    /// <summary>
    /// Makes small song files in a temp folder: an MP3 of silent MPEG-1 layer III frames and an
    /// M4A of ftyp, moov (mvhd) and an empty mdat, optionally tagged with TagLib#.
    /// </summary>
    public sealed class SongFiles : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "mtb-songs-" + Guid.NewGuid().ToString("N"));

        /// <summary>A JPEG start and end, enough for TagLib# to call it image/jpeg.</summary>
        public static readonly byte[] Jpeg1 = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 0xFF, 0xD9 };
        public static readonly byte[] Jpeg2 = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 2, 0x42, 0xFF, 0xD9 };
        public const string ReleaseId = "9e0f9b4c-0f3e-4d7b-9b6e-1c2f4a5b6c7d";

        public SongFiles()
        {
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// An untagged song, or one tagged Title/Artist/Album/2001/track 3 of 12 with cover Jpeg1
        /// and the MusicBrainz release id.
        /// </summary>
        public string Make(string ext, bool tagged = true)
        {
            string path = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ext);
            File.WriteAllBytes(path, ext == ".mp3" ? Mp3() : M4a());
            if (tagged)
            {
                using (var file = TagLib.File.Create(path))
                {
                    file.GetTag(ext == ".mp3" ? TagLib.TagTypes.Id3v2 : TagLib.TagTypes.Apple, true);
                    file.Tag.Title = "Title";
                    file.Tag.Performers = new[] { "Artist" };
                    file.Tag.Album = "Album";
                    file.Tag.Year = 2001;
                    file.Tag.Track = 3;
                    file.Tag.TrackCount = 12;
                    file.Tag.Pictures = new TagLib.IPicture[] { new TagLib.Picture(new TagLib.ByteVector(Jpeg1)) { Type = TagLib.PictureType.FrontCover } };
                    file.Tag.MusicBrainzReleaseId = ReleaseId;
                    file.Save();
                }
            }
            return path;
        }

        /// <summary>
        /// The song item of a file, read.
        /// </summary>
        public static MediaItemFile Read(string path)
        {
            var item = new MediaItemFile(path);
            item.ReadMediaInfos();
            return item;
        }

        static byte[] Mp3()
        {
            // 128 kbit/s, 44.1 kHz: 417 bytes a frame.
            var data = new byte[417 * 20];
            for (int f = 0; f < data.Length; f += 417)
            {
                data[f] = 0xFF; data[f + 1] = 0xFB; data[f + 2] = 0x90; data[f + 3] = 0x64;
            }
            return data;
        }

        static byte[] M4a()
        {
            var mvhd = new byte[100];
            Put(mvhd, 12, 1000);            // time scale
            Put(mvhd, 16, 1000);            // duration: one second
            Put(mvhd, 20, 0x00010000);      // rate 1.0
            mvhd[24] = 1;                   // volume 1.0
            foreach (int i in new[] { 36, 52, 68 })
                Put(mvhd, i, i == 68 ? 0x40000000 : 0x00010000); // unity matrix
            Put(mvhd, 96, 2);               // next track id
            return Box("ftyp", Encoding.ASCII.GetBytes("M4A \0\0\0\0M4A mp42isom"))
                .Concat(Box("moov", Box("mvhd", mvhd)))
                .Concat(Box("mdat", new byte[0])).ToArray();
        }

        static byte[] Box(string type, byte[] content)
        {
            var box = new byte[8 + content.Length];
            Put(box, 0, box.Length);
            Encoding.ASCII.GetBytes(type).CopyTo(box, 4);
            content.CopyTo(box, 8);
            return box;
        }

        static void Put(byte[] data, int offset, int value)
        {
            data[offset] = (byte)(value >> 24); data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8); data[offset + 3] = (byte)value;
        }
    }
}
