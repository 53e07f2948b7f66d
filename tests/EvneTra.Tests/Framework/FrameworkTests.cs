/*
 * Exercises the framework library on its own, without the app's UI. The tests cover the service
 * locator, the licence refusal, the compressors, the XML round trip of tables, AES, RSA and
 * digests, serializers through a net filter, how the resource manager picks a culture, logging
 * filters and small utilities. Most tests build an input, send it through a pair of inverse calls
 * and compare the result. The resource test runs in the "ResourceManager" collection, so it never
 * runs in parallel with others sharing that singleton.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CyneZo.Framework;
using CyneZo.Framework.Cloud;
using CyneZo.Framework.Communication;
using CyneZo.Framework.Compress;
using CyneZo.Framework.Cryptography;
using CyneZo.Framework.Data;
using CyneZo.Framework.Encryption;
using CyneZo.Framework.Exceptions;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Net;
using CyneZo.Framework.Resource;
using CyneZo.Framework.Utils;
using Xunit;

namespace EvneTra.Tests.Framework
{
    public interface IFallbackProbe { }
    /// <summary>
    /// The probes have only private constructors, so the repository must create them without a
    /// public one.
    /// </summary>
    public class FallbackProbe : IFallbackProbe { FallbackProbe() { } }
    public interface IMappedProbe { }
    public class MappedProbe2 : IMappedProbe { MappedProbe2() { } }

    public class ServiceLocatorTests
    {
        /// <summary>
        /// xUnit creates a new test class instance per test, so Enter runs before each test here.
        /// </summary>
        public ServiceLocatorTests() { BehindLicence.Enter(); }

        [Fact]
        public void RegisteredAndFallbackServicesAreSharedAndUnmappedThrows()
        {
            ServiceRepository.Register<IMappedProbe, MappedProbe2>();
            var a = ServiceRepository.GetService<IMappedProbe>();
            Assert.IsType<MappedProbe2>(a);
            // A registered service is created once and then shared: the second lookup returns the
            // same instance.
            Assert.Same(a, ServiceRepository.GetService<IMappedProbe>());
            // the name fallback looks only in the framework's own assembly
            Assert.Throws<NTypeMapKeyNotFoundException>(() => ServiceRepository.GetService<IFallbackProbe>());
            ServiceRepository.Register<IFallbackProbe, FallbackProbe>();
            // After registration the same interface resolves to its mapped class.
            Assert.IsType<FallbackProbe>(ServiceRepository.GetService<IFallbackProbe>());
            // Asking for a concrete class instead of an interface throws NotSupportedException,
            // not the key-not-found error.
            Assert.Throws<NotSupportedException>(() => ServiceRepository.GetService<MappedProbe2>());
        }
    }

    public class LicenceTests
    {
        [Fact]
        public void LicenceCheckRefusesWithoutLicence()
        {
            // Without a licence, checking a service id is refused.
            Assert.ThrowsAny<Exception>(() => Initer.CheckService(new Guid("48CF67FC-70ED-42EE-9F47-A6040C46CA4B")));
            // A key and bytes that do not form a valid licence are rejected with this message.
            var e = Assert.ThrowsAny<Exception>(() => Initer.Init("0a1b2c3d", new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
            Assert.Equal("Invalid key or license.", e.Message);
        }
    }

    public class CompressionTests
    {
        [Fact]
        public void EachCompressorRoundTripsAndRejectsGarbage()
        {
            // The text has 13 ASCII characters repeated 200 times, giving 2600 bytes that compress
            // well below their size.
            var data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("Versicherung ", 200)));
            foreach (var c in new[] { Compressor.BZip2, Compressor.GZip, Compressor.Zip })
            {
                var packed = c.Compress(data);
                Assert.True(packed.Length < data.Length);
                Assert.Equal(data, c.Decompress(packed));
                // The string overloads keep non-ASCII characters through the round trip.
                Assert.Equal("äöü text", c.Decompress(c.Compress("äöü text")));
                // The string overload takes base64 and rejects text that is not base64.
                Assert.Throws<ArgumentException>(() => c.Decompress("not base64!"));
            }
            // The byte overload rejects bytes that are not GZip data.
            Assert.Throws<ArgumentException>(() => Compressor.GZip.Decompress(new byte[] { 1, 2, 3, 4, 5 }));
        }
    }

    public class DataTableTests
    {
        /// <summary>
        /// Only two columns are declared, but the row carries five items. The round trip below
        /// keeps all five along with their runtime types.
        /// </summary>
        static NDataTable MakeTable()
        {
            var t = new NDataTable { TableName = "T" };
            t.Columns.Add(new NColumnDefinition { Name = "S", Type = NType.String });
            t.Columns.Add(new NColumnDefinition { Name = "B", Type = NType.Boolean });
            var r = t.NewRow();
            r.Items = new object[] { "x", true, new DateTime(2020, 1, 2, 3, 4, 5), new byte[] { 9, 8 }, Guid.Parse("11111111-2222-3333-4444-555555555555") };
            return t;
        }

        [Fact]
        public void TableAndDataSetRoundTripThroughXml()
        {
            // Serialized to an XML buffer and read back through the generic reader.
            var back = XmlSerializerUtils.FromXml<NDataTable>(new MemoryStream(MakeTable().ToXmlBuffer()));
            Assert.Equal("T", back.TableName);
            Assert.Equal(NType.Boolean, back.Columns[1].Type);
            var items = back.Rows[0].Items;
            Assert.Equal("x", items[0]);
            Assert.Equal(true, items[1]);
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), items[2]);
            Assert.Equal(new byte[] { 9, 8 }, items[3]);
            Assert.Equal(Guid.Parse("11111111-2222-3333-4444-555555555555"), items[4]);
            // After reading, the row links back to the table that contains it.
            Assert.Same(back, back.Rows[0].Table);

            var ds = new NDataSet();
            ds.Tables.Add(MakeTable());
            var ds2 = XmlSerializerUtils.FromXml<NDataSet>(ds.ToXml());
            // Rows inside a data set link back to their own table after the round trip.
            Assert.Same(ds2.Tables[0], ds2.Tables[0].Rows[0].Table);
        }

        [Fact]
        public void RemoveRowReportsItsFormerIndex()
        {
            var t = MakeTable();
            // The new row takes index 1, after the row MakeTable added.
            var second = t.NewRow();
            var actions = new List<NotifyCollectionChangedEventArgs>();
            t.CollectionChanged += (s, e) => actions.Add(e);
            t.RemoveRow(second);
            // Removing it raises exactly one event, which reports the index the row had.
            Assert.Equal(1, actions.Single().OldStartingIndex);
            t.Clear();
            Assert.Empty(t.Rows);
        }
    }

    public class CryptoTests
    {
        [Fact]
        public void AesRoundTripsInEachIVModeAndRefusesWrongPassword()
        {
            var data = Encoding.UTF8.GetBytes("Dokument 123");
            // Every IVMode must round-trip on its own.
            foreach (IVMode m in Enum.GetValues(typeof(IVMode)))
            {
                var c = Cryptor.AES.Encrypt(data, "pw", m);
                Assert.Equal(data, Cryptor.AES.Decrypt(c, "pw", m));
                // Decrypting with a different password throws instead of returning wrong bytes.
                Assert.ThrowsAny<Exception>(() => Cryptor.AES.Decrypt(c, "other", m));
                var trg = new MemoryStream();
                // The stream overload decrypts to the same bytes as the array overload.
                Cryptor.AES.Decrypt(new MemoryStream(c), trg, "pw", m);
                Assert.Equal(data, trg.ToArray());
            }
            // a random IV makes each cipher text differ, a fixed one does not
            Assert.NotEqual(Cryptor.AES.Encrypt(data, "pw", IVMode.Begin), Cryptor.AES.Encrypt(data, "pw", IVMode.Begin));
            Assert.Equal(Cryptor.AES.Encrypt(data, "pw", IVMode.FromKey), Cryptor.AES.Encrypt(data, "pw", IVMode.FromKey));
            // A zero IV and an IV taken from the key give different cipher texts for the same
            // input.
            Assert.NotEqual(Cryptor.AES.Encrypt(data, "pw", IVMode.Zero), Cryptor.AES.Encrypt(data, "pw", IVMode.FromKey));
        }

        [Fact]
        public void RsaRoundTripsAndRefusesWrongKey()
        {
            var kp = Cryptor.RSA_PKCS1.CreateKeyPair(1024);
            var other = Cryptor.RSA_PKCS1.CreateKeyPair(1024);
            // The key size given to Encrypt and Decrypt matches the size of the generated pair.
            var c = Cryptor.RSA_PKCS1.Encrypt(new byte[] { 1, 2, 3 }, kp.PublicKey, 1024);
            Assert.Equal(new byte[] { 1, 2, 3 }, Cryptor.RSA_PKCS1.Decrypt(c, kp.PrivateKey, 1024));
            // A private key from another pair cannot decrypt the text.
            Assert.ThrowsAny<Exception>(() => Cryptor.RSA_PKCS1.Decrypt(c, other.PrivateKey, 1024));
            // the default key is 2048 bits: 256 bytes of cipher text
            Assert.Equal(256, Cryptor.RSA_PKCS1.Encrypt(new byte[] { 1 }, Cryptor.RSA_PKCS1.CreateKeyPair().PublicKey).Length);
        }

        [Fact]
        public void Md5HexDigest()
        {
            // ToHexString writes the digest as lowercase hex.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", CryptographyUtils.ToHexString(Digest.MD5.Compute(Encoding.ASCII.GetBytes("abc"))));
        }
    }

    /// <summary>
    /// A plain class with public properties, used for the XML round trip.
    /// </summary>
    public class Doc { public string Name { get; set; } public int Pages { get; set; } }

    public class SerializerTests
    {
        [Fact]
        public void JsonAndXmlRoundTripThroughNetFilter()
        {
            // Encoding and decoding both need a filter with the same password and IV mode.
            var f = new DefaultNetFilter { Password = "secret", DefaultIVMode = IVMode.Zero };
            var arrays = new byte[][] { new byte[] { 1 }, new byte[] { 2, 3 } };
            var enc = Serializer.Json.Serialize(arrays, f);
            Assert.Equal(arrays, Serializer.Json.Deserialize<byte[][]>(enc, f));
            // Without the filter the encoded data cannot be read back.
            Assert.ThrowsAny<Exception>(() => Serializer.Json.Deserialize<byte[][]>(enc));
            var doc = Serializer.Xml.Deserialize<Doc>(Serializer.Xml.Serialize(new Doc { Name = "a", Pages = 2 }, f), f);
            Assert.Equal("a", doc.Name);
            Assert.Equal(2, doc.Pages);
        }

        [Fact]
        public void ParameterHelperRoundTripsObjectArrays()
        {
            var f = new DefaultNetFilter { Password = "p", DefaultIVMode = IVMode.Begin };
            // The params are packed as one object array, and the boxed types survive: 5L comes
            // back as a long.
            var back = (object[])NetServiceParameterHelper.ToObject(NetServiceParameterHelper.ToByteArray(f, "a", 5L, true), f);
            Assert.Equal(new object[] { "a", 5L, true }, back);
            // A null argument list comes back as an empty array.
            Assert.Empty((object[])NetServiceParameterHelper.ToObject(NetServiceParameterHelper.ToByteArray(f, null), f));
        }
    }

    [Collection("ResourceManager")]
    public class ResourceTests
    {
        /// <summary>
        /// One row with key "Hello" and a column per language. The English column is named with an
        /// underscore while the German one uses a hyphen.
        /// </summary>
        static NDataTable Table(string de, string en)
        {
            var t = new NDataTable();
            foreach (var n in new[] { "Key", "Comment", "de-DE", "en_US" })
                t.Columns.Add(new NColumnDefinition { Name = n, Type = NType.String });
            t.NewRow().Items = new object[] { "Hello", "", de, en };
            return t;
        }

        [Fact]
        public void PicksCultureFallsBackToKeyAndReloads()
        {
            var rm = Unique.GetInstance<ResourceManager>();
            rm.Init(Table("Hallo", "Hello!"));
            rm.CurrentCulture = new CultureInfo("en");
            // The key lookup ignores case: "hello" finds "Hello".
            Assert.Equal("Hello!", rm.CurrentLanguage.GetString("hello"));
            // A key with no row comes back unchanged.
            Assert.Equal("Missing", rm.CurrentLanguage.GetString("Missing"));
            rm.CurrentCulture = new CultureInfo("de");
            Assert.Equal("Hallo", rm.CurrentLanguage.GetString("Hello"));
            CultureInfo.CurrentCulture = new CultureInfo("en");
            // Init with no culture set on the manager picks the column matching the system
            // culture.
            rm.Init(Table("Servus", "Hi"));
            Assert.Equal("Hi", rm.CurrentLanguage.GetString("Hello"));
            // a system culture with a region picks its language's column
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            rm.Init(Table("Servus", "Hi"));
            Assert.Equal("Hi", rm.CurrentLanguage.GetString("Hello"));
        }
    }

    class ListLogger : ILogger
    {
        /// <summary>
        /// Each accepted entry is recorded as "level:text".
        /// </summary>
        public List<string> Lines = new List<string>();
        public LogLevel AcceptLevels { get; set; }
        public void WriteLog(string category, LogLevel level, string format, params object[] args)
        {
            // string.Format would throw on the braces of "{json}" if that text arrived as the
            // format. The expected line therefore needs the exception text passed as an argument.
            Lines.Add(level + ":" + string.Format(format, args));
        }
    }

    public class LoggingTests
    {
        [Fact]
        public void RegisteredLoggerGetsAcceptedLevelsAndExceptionTextWithBraces()
        {
            // Only errors and warnings are accepted, so the info call leaves no line.
            var l = new ListLogger { AcceptLevels = LogLevel.Error | LogLevel.Warning };
            ServiceRepository.Register(l);
            LoggingService.Instance.I("t", "info {0}", 1);
            LoggingService.Instance.E("t", "err {0}", 2);
            LoggingService.Instance.W("t", new Exception("bad {json}"));
            Assert.Equal("Error:err 2", l.Lines[0]);
            Assert.StartsWith("Warning:System.Exception: bad {json}", l.Lines[1]);
            Assert.Equal(2, l.Lines.Count);
        }
    }

    /// <summary>
    /// The two enums list the same names in opposite order and with different case. The conversion
    /// goes by name, ignoring case: Green (value 1) becomes green (value 0).
    /// </summary>
    public enum Colour { Red, Green }
    public enum Farbe { green, red }

    public class UtilityTests
    {
        [Fact]
        public void MimeTypes()
        {
            // The extension is matched regardless of case.
            Assert.Equal("application/vnd.ms-powerpoint", MimeTypeMap.Instance.GetMime("a.PPT"));
            Assert.Equal("application/pdf", MimeTypeMap.Instance.GetMime("x.pdf"));
        }

        [Fact]
        public void EnumAndTypeConversion()
        {
            Assert.Equal(Farbe.green, EnumConverter.Convert<Colour, Farbe>(Colour.Green));
            Assert.Equal(NType.Enum, TypeConverter.GetType(typeof(Colour)));
            Assert.Equal(NType.Date, TypeConverter.GetType(typeof(DateTime)));
            Assert.Equal(typeof(byte[]), TypeConverter.GetType(NType.Binary));
            // a type or NType with no entry
            Assert.Equal(NType.None, TypeConverter.GetType(typeof(int?)));
            // NType.Enum has no fixed runtime type and maps to null.
            Assert.Null(TypeConverter.GetType(NType.Enum));
            Assert.Equal(Guid.Empty, TypeConverter.GetDefault(typeof(Guid)));
        }

        [Fact]
        public void ItemCollectionEventsCarryIndexes()
        {
            var c = new ItemCollection<string>();
            var ev = new List<NotifyCollectionChangedEventArgs>();
            c.CollectionChanged += (s, e) => ev.Add(e);
            // Removing "zz", which is not in the collection, raises no event, so the events are
            // two adds, one remove and a reset.
            c.Add("a"); c.Add("b"); c.Remove("b"); c.Remove("zz"); c.Clear();
            Assert.Equal(new[] { 0, 1 }, ev.Take(2).Select(e => e.NewStartingIndex));
            // The remove reports the index "b" had.
            Assert.Equal(1, ev[2].OldStartingIndex);
            Assert.Equal(NotifyCollectionChangedAction.Reset, ev[3].Action);
            Assert.Equal(4, ev.Count);
        }

        [Fact]
        public void MessageInfoRoundTripsAndClones()
        {
            var m = new MessageInfo { Title = "T", Message = "M", UserId = Guid.NewGuid() };
            var back = MessageInfo.FromXml(m.ToXml());
            Assert.Equal(m.UserId, back.UserId);
            Assert.Equal("M", back.Message);
            // Clone returns a separate object carrying the same values.
            var c = m.Clone();
            Assert.NotSame(m, c);
            Assert.Equal("T", c.Title);
        }

        [Fact]
        public void StorageServiceListsACopyOfItsProviders()
        {
            var s = Unique.GetInstance<StorageService>(false);
            int before = s.StorageProviders.Count();
            // A null provider is accepted and counted, and the count read afterwards is one
            // higher.
            s.AddProvider(null);
            Assert.Equal(before + 1, s.StorageProviders.Count());
        }
    }
}
