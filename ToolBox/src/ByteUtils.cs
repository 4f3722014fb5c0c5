using System.IO;

namespace ToolBox
{
    /// <summary>
    /// Helpers for byte data and streams.
    /// </summary>
    public static class ByteUtils
    {
        /// <summary>
        /// Reads two bytes, low byte first.
        /// </summary>
        public static ushort ReadLittleEndianUInt16(BinaryReader reader)
        {
            return reader.ReadUInt16();
        }

        /// <summary>
        /// Reads two bytes, high byte first (the byte order of JPEG segments).
        /// </summary>
        public static ushort ReadBigEndianUInt16(BinaryReader reader)
        {
            byte[] bytes = reader.ReadBytes(2);
            if (bytes.Length < 2)
            {
                throw new EndOfStreamException();
            }
            return (ushort)((bytes[0] << 8) | bytes[1]);
        }

        /// <summary>
        /// Element-wise equality; two nulls are equal.
        /// </summary>
        public static bool EqualsData(byte[] a, byte[] b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            if (a.Length != b.Length)
            {
                return false;
            }
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the source into the target. Both streams stay open; the target is left at its end.
        /// </summary>
        /// <param name="fromStart">true copies from the start of the source, false from its current position</param>
        public static void CopyStream(Stream source, Stream target, bool fromStart)
        {
            if (fromStart)
            {
                source.Position = 0;
            }
            source.CopyTo(target);
        }
    }
}
