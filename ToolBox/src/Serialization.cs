using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml;

namespace ToolBox
{
    /// <summary>
    /// Object to byte conversions through the DataContractSerializer: binary XML, text XML and JSON.
    /// A list or array written here reads back as any collection type of the same items.
    /// </summary>
    public static class Serialization
    {
        /// <summary>
        /// Binary XML of the object.
        /// </summary>
        public static byte[] ToBinXml<T>(this T obj)
        {
            using (var ms = new MemoryStream())
            {
                using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(ms))
                {
                    new DataContractSerializer(obj.GetType()).WriteObject(writer, obj);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Reads an object written by <see cref="ToBinXml{T}"/>.
        /// </summary>
        public static T FromBinXml<T>(byte[] data)
        {
            using (XmlDictionaryReader reader = XmlDictionaryReader.CreateBinaryReader(data, XmlDictionaryReaderQuotas.Max))
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
            }
        }

        /// <summary>
        /// Text XML (UTF-8) of the object.
        /// </summary>
        public static byte[] ToXml(this object obj)
        {
            using (var ms = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(ms, new XmlWriterSettings { Indent = true }))
                {
                    new DataContractSerializer(obj.GetType()).WriteObject(writer, obj);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Reads an object written by <see cref="ToXml"/>.
        /// </summary>
        public static T FromXml<T>(this byte[] data)
        {
            using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(data, XmlDictionaryReaderQuotas.Max))
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
            }
        }

        /// <summary>
        /// JSON (UTF-8) of the object.
        /// </summary>
        public static byte[] ToJson(object obj)
        {
            using (var ms = new MemoryStream())
            {
                new DataContractJsonSerializer(obj.GetType()).WriteObject(ms, obj);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Reads an object written by <see cref="ToJson"/>.
        /// </summary>
        public static T FromJson<T>(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
            }
        }
    }
}
