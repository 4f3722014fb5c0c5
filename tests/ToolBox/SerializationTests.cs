/*
 * Round-trip tests for binary XML, an encrypted dictionary, gzip files, XML text and a typed
 * binary stream. Each test writes a value and reads it back with the matching reader, then checks
 * that nulls, a System.Version, an enum and list contents survive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolBox;
using Xunit;

namespace MTB.Tests.ToolBox
{
    public class SerializationTests
    {
        public class Row
        {
            public string Url { get; set; }
            public int Index { get; set; }
        }

        public class Config
        {
            public Version MinAppVersion { get; set; }
            public bool Maintenance { get; set; }
        }

        public enum Source { None = 0, Web = 7 }

        [Fact]
        public void ArrayWrittenAsBinXmlReadsBackAsEnumerable()
        {
            var data = new[] { new Row { Url = "http://a/1.jpg", Index = 1 }, new Row { Url = null, Index = 2 } };
            // The data is written as an array and read as IEnumerable<Row>, so the reader does not
            // need the same collection type. The null Url comes back as null.
            var read = Serialization.FromBinXml<IEnumerable<Row>>(Serialization.ToBinXml(data)).ToArray();
            Assert.Equal(new[] { "http://a/1.jpg", null }, read.Select(r => r.Url));
            Assert.Equal(new[] { 1, 2 }, read.Select(r => r.Index));

            var list = new List<string> { "a.mp3", "b.mp3" };
            // ToBinXml is also available as an extension method on the list itself.
            Assert.Equal(list, Serialization.FromBinXml<List<string>>(list.ToBinXml()));
        }

        [Fact]
        public void AnEncryptedDictionaryDecryptsBack()
        {
            // Encrypting and decrypting go through the same instance, and so use the same new key.
            var keys = new CryptedDictionary<string, string>(CryptedContainer.CreateNewKey());
            var data = keys.EncryptDict(new Dictionary<string, string> { { "Storage", "UseDevelopmentStorage=true" } });
            Assert.Equal("UseDevelopmentStorage=true", keys.DecryptDict(data)["Storage"]);
        }

        [Fact]
        public void GZipFilesReplaceLongerFilesWhole()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string input = Path.Combine(folder, "in"), packed = Path.Combine(folder, "in.gz"), output = Path.Combine(folder, "out");
            File.WriteAllText(input, "short text");
            File.WriteAllBytes(packed, new byte[4096]);
            // Both target files start as 4096 zero bytes, longer than the results. Reading back
            // exactly the text shows that each target is replaced whole, with no old bytes left at
            // the end.
            File.WriteAllBytes(output, new byte[4096]);

            CompressionNetUtils.CompressFileGZip(input, packed);
            CompressionNetUtils.DeCompressFileGZip(packed, output);

            Assert.Equal("short text", File.ReadAllText(output));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void XmlKeepsSystemVersion()
        {
            var config = new Config { MinAppVersion = new Version(3, 1, 4, 2), Maintenance = true };
            // System.Version exposes read-only properties, so the test checks that all four parts
            // survive the XML round trip.
            var read = config.ToXml().FromXml<Config>();
            Assert.Equal(new Version(3, 1, 4, 2), read.MinAppVersion);
            Assert.True(read.Maintenance);
        }

        [Fact]
        public void TypedBinaryRoundTripWithListsNullsAndEnums()
        {
            var ms = new MemoryStream();
            var w = new TypedBinaryWriter(ms);
            // The reader must ask for the same types in the same order as they were written.
            w.Write(4);
            w.WriteListBegin();
            w.Write("x");
            w.Write((string)null);
            w.WriteListEnd();
            w.Write(Source.Web);
            w.Write(true);
            // The writer leaves the stream open and unbuffered.
            byte[] bytes = ms.ToArray();

            var r = new TypedBinaryReader(new MemoryStream(bytes));
            Assert.Equal(4, r.Read<int>());
            r.ReadListBegin();
            var strings = new List<string>();
            // IsEndOfList detects the end of the list written by WriteListEnd, so the loop reads
            // both strings, including the null.
            while (!r.IsEndOfList())
            {
                strings.Add(r.Read<string>());
            }
            r.ReadListEnd();
            Assert.Equal(new[] { "x", null }, strings);
            // Reading by the enum type returns Web, whose value is 7.
            Assert.Equal(Source.Web, r.Read<Source>());
            Assert.True(r.Read<bool>());
        }
    }
}
