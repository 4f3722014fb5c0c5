using System;
using System.IO;
using System.Text;
using Tag = ToolBox.TypedBinaryWriter.Tag;

namespace ToolBox
{
    /// <summary>
    /// Reads what <see cref="TypedBinaryWriter"/> wrote, in the same order. A value of another
    /// type than asked for throws InvalidDataException.
    /// </summary>
    public class TypedBinaryReader
    {
        private readonly BinaryReader reader;
        private Tag? peeked;

        public TypedBinaryReader(Stream stream)
        {
            reader = new BinaryReader(stream, Encoding.UTF8, true);
        }

        /// <summary>
        /// Reads an int, string (may be null), bool or enum value.
        /// </summary>
        public T Read<T>()
        {
            Tag tag = ReadTag();
            Type type = typeof(T);
            if (tag == Tag.Null && !type.IsValueType)
            {
                return default(T);
            }
            if (type == typeof(int) && tag == Tag.Int)
            {
                return (T)(object)reader.ReadInt32();
            }
            if (type == typeof(string) && tag == Tag.String)
            {
                return (T)(object)reader.ReadString();
            }
            if (type == typeof(bool) && tag == Tag.Bool)
            {
                return (T)(object)reader.ReadBoolean();
            }
            if (type.IsEnum && tag == Tag.Enum)
            {
                return (T)Enum.ToObject(type, reader.ReadInt64());
            }
            throw new InvalidDataException(string.Format("Expected {0}, found {1}", type.Name, tag));
        }

        public void ReadListBegin()
        {
            Expect(Tag.ListBegin);
        }

        public void ReadListEnd()
        {
            Expect(Tag.ListEnd);
        }

        /// <summary>
        /// True when the next entry is the end of a list; reads nothing away.
        /// </summary>
        public bool IsEndOfList()
        {
            if (peeked == null)
            {
                peeked = (Tag)reader.ReadByte();
            }
            return peeked == Tag.ListEnd;
        }

        private Tag ReadTag()
        {
            Tag tag = peeked ?? (Tag)reader.ReadByte();
            peeked = null;
            return tag;
        }

        private void Expect(Tag expected)
        {
            Tag tag = ReadTag();
            if (tag != expected)
            {
                throw new InvalidDataException(string.Format("Expected {0}, found {1}", expected, tag));
            }
        }
    }
}
