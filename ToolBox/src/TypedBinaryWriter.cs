using System;
using System.IO;
using System.Text;

namespace ToolBox
{
    /// <summary>
    /// Writes values each with a type tag in front, and list markers, for
    /// <see cref="TypedBinaryReader"/>. Every value goes straight to the stream, which stays open.
    /// </summary>
    public class TypedBinaryWriter
    {
        /// <summary>
        /// The type tags in front of each value.
        /// </summary>
        internal enum Tag : byte
        {
            Null = 0,
            Int = 1,
            String = 2,
            Bool = 3,
            Enum = 4,
            ListBegin = 5,
            ListEnd = 6
        }

        private readonly BinaryWriter writer;

        public TypedBinaryWriter(Stream stream)
        {
            writer = new BinaryWriter(stream, Encoding.UTF8, true);
        }

        public void Write(int value)
        {
            writer.Write((byte)Tag.Int);
            writer.Write(value);
        }

        /// <summary>
        /// Writes a string; null is allowed.
        /// </summary>
        public void Write(string value)
        {
            if (value == null)
            {
                writer.Write((byte)Tag.Null);
                return;
            }
            writer.Write((byte)Tag.String);
            writer.Write(value);
        }

        public void Write(bool value)
        {
            writer.Write((byte)Tag.Bool);
            writer.Write(value);
        }

        /// <summary>
        /// Writes an enum value by its number, so renamed members still read back.
        /// </summary>
        public void Write(Enum value)
        {
            writer.Write((byte)Tag.Enum);
            writer.Write(Convert.ToInt64(value));
        }

        public void WriteListBegin()
        {
            writer.Write((byte)Tag.ListBegin);
        }

        public void WriteListEnd()
        {
            writer.Write((byte)Tag.ListEnd);
        }
    }
}
