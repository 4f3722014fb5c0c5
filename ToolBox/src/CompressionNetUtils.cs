// http://stackoverflow.com/questions/6993061/compression-in-net-4-gzipstream-vs-zlibstream
// http://codereview.stackexchange.com/questions/31208/comparing-gzipstream-and-deflatestream

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;

namespace ToolBox
{
    /// <summary>
    /// Every member is static, so the public constructor has nothing to set up.
    /// </summary>
    public class CompressionNetUtils
    {
        public CompressionNetUtils()
        {
        }

        /// <summary>
        /// Compress a file.
        /// </summary>
        public static void CompressFileGZip(string inputPath, string outputPath)
        {
            // File.Create truncates, so an existing file keeps none of its old bytes.
            using (FileStream sourceFile = File.OpenRead(inputPath))
            using (FileStream destinationFile = File.Create(outputPath))
            using (GZipStream output = new GZipStream(destinationFile, CompressionMode.Compress))
            {
                // The GZipStream is disposed before the file, so the gzip trailer is written while
                // the destination is still open.
                sourceFile.CopyTo(output);
            }
        }

        /// <summary>
        /// Compresses an in-memory buffer and returns the gzip bytes, for example to be passed back
        /// to DeCompressBytesGZip.
        /// </summary>
        public static Byte[] CompressBytesGZip(Byte[] data)
        {
            using (MemoryStream sourceMem = new MemoryStream(data))
            using (MemoryStream destinationMem = new MemoryStream())
            {
                // This inner using must close before ToArray. Disposing the GZipStream flushes the
                // last block and trailer, and without it the returned array would be truncated.
                using (GZipStream output = new GZipStream(destinationMem, CompressionMode.Compress))
                {
                    sourceMem.CopyTo(output);
                }
                // ToArray still works after the GZipStream has closed destinationMem, because
                // MemoryStream keeps its buffer readable after closing.
                return destinationMem.ToArray();
            }
        }

        /// <summary>
        /// Decompress a file.
        /// </summary>
        public static void DeCompressFileGZip(string inputPath, string outputPath)
        {
            // Same truncating open as compression: an existing longer output file keeps no bytes
            // past the decompressed length.
            using (FileStream sourceFile = File.OpenRead(inputPath))
            using (FileStream destinationFile = File.Create(outputPath))
            using (GZipStream input = new GZipStream(sourceFile, CompressionMode.Decompress))
            {
                input.CopyTo(destinationFile);
            }
        }

        /// <summary>
        /// Input that is not gzip data makes the copy throw InvalidDataException, and then no array
        /// is returned.
        /// </summary>
        public static Byte[] DeCompressBytesGZip(Byte[] data)
        {
            using (MemoryStream sourceMem = new MemoryStream(data))
            using (MemoryStream destinationMem = new MemoryStream())
            using (GZipStream input = new GZipStream(sourceMem, CompressionMode.Decompress))
            {
                input.CopyTo(destinationMem);
                // Reading here inside the using is fine because CopyTo has already drained the
                // whole decompressed stream.
                return destinationMem.ToArray();
            }
        }
    }
}
