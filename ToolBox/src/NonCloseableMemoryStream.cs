using System;
using System.IO;

namespace ToolBox
{
    /// <summary>A memory stream that does not close
    /// </summary>
    public class NonCloseableMemoryStream : MemoryStream
    {
        #region Ctor

        /// Default constructor
        public NonCloseableMemoryStream() : base()
        {
        }

        /// Buffer based constructor
        public NonCloseableMemoryStream(byte[] buffer) : base(buffer)
        {
        }

        /// Stream based constructor
        public NonCloseableMemoryStream(System.IO.Stream stream)
        {
            // The copy leaves the position at the end, so it is reset to 0 so the content can be
            // read from the start.
            ByteUtils.CopyStream(stream, this, false);
            this.Position = 0;
        }

        /// <summary>Construct from a file
        /// </summary>
        public NonCloseableMemoryStream(string filename)
        {
            // The file is opened for reading only and is closed once its bytes are copied.
            using (FileStream source = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                ByteUtils.CopyStream(source, this, false);
                this.Position = 0;
            }
        }

        #endregion

        #region Stream

        /// <summary>Ignore the close to stay open for any Reader method
        /// <para>See http://stackoverflow.com/questions/847882/writing-to-a-memorystream-then-reading-back-out-again </para>
        /// </summary>
        public override void Close()
        {
        }

        /// <summary>Saves the memory stream to a file
        /// </summary>
        public void SaveToFile(string filename)
        {
            // The caller's position is saved and restored afterwards, so saving does not change
            // where reading continues.
            long pos = this.Position;
            this.Position = 0;
            using (FileStream result = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                // The copy starts from position 0, so the whole content is written, not just what
                // lies after the current position.
                ByteUtils.CopyStream(this, result, false);
            }
            this.Position = pos;
        }

        #endregion
    }
}
