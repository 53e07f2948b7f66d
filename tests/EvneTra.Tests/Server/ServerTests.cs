/*
 * Starts the server in-process for each test with its own temporary folder, an insured list and a
 * free port, and calls it with SOAP Execute envelopes. Each request names a function id and
 * carries Base64 parameters. Call runs the whole exchange: it fetches the server's public key,
 * sends a transport key under RSA together with the client's public key and the gzipped table
 * under AES, and decrypts the status byte from the answer. The tests then check status bytes, the
 * files written under the data folder, and the resource files served over plain HTTP.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using CyneZo.Framework.Compress;
using CyneZo.Framework.Cryptography;
using CyneZo.Framework.Data;
using CyneZo.Framework.Encryption;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace EvneTra.Tests.Server
{
    // The replacement web service in-process on a free loopback port, called by raw SOAP 1.1 and
    // the client side of 004 NovoService's protocol.
    public class ServerTests : IAsyncLifetime
    {
        /// <summary>
        /// Function ids the server dispatches on; an id it does not know is answered with a SOAP
        /// fault.
        /// </summary>
        static readonly Guid PubKey = new Guid("CF66E46B-15B6-4167-97B6-01123F3529A1"), Register = new Guid("AA60503F-92D4-461C-B03C-728ACB9E65D1"),
            Profile = new Guid("187F5CC5-295B-4EB7-849D-0BF6F74C2C91"), Upload = new Guid("13C2E6AC-551C-4729-88AE-998BB7B5D051");
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/", Tns = "http://tempuri.org/";
        /// <summary>
        /// Column order of a user row; User fills the values in this order.
        /// </summary>
        static readonly string[] UserColumns = { "MobileNr", "KVNr", "FirstName", "LastName", "DateOfBirth", "Email" };
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder and server.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "evnetra-server-" + Guid.NewGuid().ToString("N"));
        readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        /// <summary>
        /// Client key pair; its public key is sent with each call, and the server encrypts the
        /// answer's key with it, which is then opened with the private key.
        /// </summary>
        readonly Key me = Cryptor.RSA_PKCS1.CreateKeyPair(1024);
        WebApplication app;

        public async Task InitializeAsync()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllLines(Path.Combine(dir, "insured.csv"), new[] { "KVNr;MobileNr;VIP", "A123456789;+491701234567;false", "B987654321;+491609876543;true" });
            // Port 0 lets the server choose one, and the single URL the app reports after starting
            // becomes the client's base address.
            app = global::EvneTra.Server.Program.Create(new[] { "--port", "0", "--insured", Path.Combine(dir, "insured.csv"),
                "--data", Path.Combine(dir, "data"), "--resources", Path.Combine(dir, "res") });
            await app.StartAsync();
            http.BaseAddress = new Uri(app.Urls.Single());
        }

        public async Task DisposeAsync()
        {
            await app.StopAsync();
            await app.DisposeAsync();
            http.Dispose();
            Directory.Delete(dir, true);
        }

        async Task<HttpResponseMessage> Post(Guid fid, byte[] paras)
        {
            var env = new XElement(Soap + "Envelope", new XElement(Soap + "Body", new XElement(Tns + "Execute",
                new XElement(Tns + "fid", fid), new XElement(Tns + "paras", Convert.ToBase64String(paras)))));
            // SOAP 1.1 over text/xml, with the action URI given in the quoted SOAPAction header.
            var req = new HttpRequestMessage(HttpMethod.Post, "AUApp/JALDETIAServiceExt.asmx") { Content = new StringContent(env.ToString(), Encoding.UTF8, "text/xml") };
            req.Headers.Add("SOAPAction", "\"http://tempuri.org/Execute\"");
            return await http.SendAsync(req);
        }

        async Task<byte[]> Execute(Guid fid, byte[] paras)
        {
            var resp = await Post(fid, paras);
            Assert.Equal(HttpStatusCode.OK, resp.StatusCode);
            // The answer must be 200, and the single ExecuteResult element carries the Base64
            // result.
            return Convert.FromBase64String((string)XDocument.Parse(await resp.Content.ReadAsStringAsync()).Descendants(Tns + "ExecuteResult").Single());
        }

        // NovoService.SerializeAndEncrypt, the call, and the answer's status byte as Client_ExecuteCompleted reads it
        async Task<byte> Call(Guid fid, string[] columns, params object[] items)
        {
            var table = new NDataTable();
            columns.ToList().ForEach(x => table.Columns.Add(new NColumnDefinition { Name = x }));
            table.NewRow().Items = items;
            // The transport key is the Base64 text of 16 random bytes; AES uses that text as its
            // password, while RSA encrypts the raw bytes.
            var tKey = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            var pkKey = Guid.NewGuid().ToByteArray();
            // The server's public key comes back AES-encrypted under only the first ten Base64
            // characters of the random key sent.
            var pub = Encoding.UTF8.GetString(Cryptor.AES.Decrypt(await Execute(PubKey, pkKey), Convert.ToBase64String(pkKey).Remove(10), IVMode.Begin));
            var paras = Serializer.Json.Serialize(new byte[][] { Cryptor.RSA_PKCS1.Encrypt(Convert.FromBase64String(tKey), pub, 2048),
                Cryptor.AES.Encrypt(Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(me.PublicKey))), tKey, IVMode.Begin),
                Cryptor.AES.Encrypt(Compressor.GZip.Compress(table.ToXmlBuffer()), tKey, IVMode.Begin) });
            var list = Serializer.Json.Deserialize<byte[][]>(await Execute(fid, paras));
            // The answer's first element is the transport key encrypted to this client's key, the
            // second the AES-encrypted result, whose first byte is the status.
            return Cryptor.AES.Decrypt(list[1], Convert.ToBase64String(Cryptor.RSA_PKCS1.Decrypt(list[0], me.PrivateKey, 1024)), IVMode.Begin)[0];
        }

        Task<byte> User(Guid fid, string kv, string mobile, string name = "Muster")
        {
            // The name argument becomes LastName, the fourth column, which the profile test reads
            // back.
            return Call(fid, UserColumns, mobile, kv, "Max", name, new DateTime(1980, 1, 2), "max@example.org");
        }

        [Fact]
        public async Task PubKeyOpensOnlyWithFirstTenBase64CharsOfTheCallersKey()
        {
            var tKey = Guid.NewGuid().ToByteArray();
            var answer = await Execute(PubKey, tKey);
            var pub = Encoding.UTF8.GetString(Cryptor.AES.Decrypt(answer, Convert.ToBase64String(tKey).Remove(10), IVMode.Begin));
            // A 256-byte ciphertext shows the returned key is a 2048-bit RSA key.
            Assert.Equal(256, Cryptor.RSA_PKCS1.Encrypt(new byte[16], pub, 2048).Length);
            // The full Base64 of the key does not open the answer.
            Assert.ThrowsAny<CryptographicException>(() => Cryptor.AES.Decrypt(answer, Convert.ToBase64String(tKey), IVMode.Begin));
        }

        [Theory]
        [InlineData("A123456789", "+491701234567", 0x10)]
        [InlineData("B987654321", "+491609876543", 0x20)]
        [InlineData("Z000000000", "+491701234567", 0x00)]
        [InlineData("A123456789", "+491609876543", 0x00)]
        public async Task RegisterAnswersInsuredVipOrRefused(string kv, string mobile, int status)
        {
            // With the insured list written above, a matching KVNr and mobile number answer 0x10
            // when VIP is false and 0x20 when it is true; an unknown KVNr or a number of another
            // insured answers 0 and writes no user file.
            Assert.Equal(status, await User(Register, kv, mobile));
            Assert.Equal(status != 0, File.Exists(Path.Combine(dir, "data", "users", kv + ".xml")));
        }

        [Fact]
        public async Task ProfileIsStoredOnlyForRegisteredUser()
        {
            // A profile for a user who has not registered is refused.
            Assert.Equal(0x00, await User(Profile, "A123456789", "+491701234567", "Neu"));
            Assert.Equal(0x10, await User(Register, "A123456789", "+491701234567"));
            Assert.Equal(0x10, await User(Profile, "A123456789", "+491701234567", "Neu"));
            var stored = XmlSerializerUtils.FromXml<NDataTable>(File.OpenRead(Path.Combine(dir, "data", "users", "A123456789.xml")));
            Assert.Equal("Neu", stored.Rows[0].Items[3]);
        }

        [Fact]
        public async Task UploadStoresOneFilePerDocumentAndRefusesOneWithoutImage()
        {
            var columns = new[] { "KVNr", "DocCode", "Vorname", "Name", "Handynummer", "Email", "IsVIP", "Info", "Image" };
            // An upload with image bytes is stored, while one with an empty image is refused, so
            // only one file lands in uploads.
            Assert.Equal(0x10, await Call(Upload, columns, "A123456789", "R01", "Max", "Muster", "+491701234567", "", false, "info", new byte[] { 0xFF, 0xD8, 7 }));
            Assert.Equal(0x00, await Call(Upload, columns, "A123456789", "R02", "Max", "Muster", "+491701234567", "", false, "info", new byte[0]));
            var stored = XmlSerializerUtils.FromXml<NDataTable>(File.OpenRead(Directory.GetFiles(Path.Combine(dir, "data", "uploads")).Single()));
            Assert.Equal("R01", stored.Rows[0].Items[1]);
            Assert.Equal(new byte[] { 0xFF, 0xD8, 7 }, stored.Rows[0].Items[8]);
        }

        [Fact]
        public async Task UnknownFidOrUnreadableParasAnswerSoapFault()
        {
            // An unknown id and a known id with unreadable parameters both give a 500 answer with
            // a single SOAP Fault.
            foreach (var fid in new[] { Guid.NewGuid(), Register })
            {
                var resp = await Post(fid, new byte[] { 1, 2 });
                Assert.Equal(HttpStatusCode.InternalServerError, resp.StatusCode);
                Assert.Single(XDocument.Parse(await resp.Content.ReadAsStringAsync()).Descendants(Soap + "Fault"));
            }
        }

        [Fact]
        public async Task ResourceDownloadOffersLatestVersionEncryptedWithAppIdPassword()
        {
            var appid = Guid.NewGuid();
            var res = Directory.CreateDirectory(Path.Combine(dir, "res", appid.ToString())).FullName;
            var set = new NDataSet();
            set.Tables.Add(new NDataTable { TableName = "StringDefinitions" });
            // Of the two version files, the one with the greater name is offered.
            File.WriteAllText(Path.Combine(res, "20240101000000.xml"), "<old/>");
            File.WriteAllBytes(Path.Combine(res, "20250101000000.xml"), set.ToXmlBuffer());
            // version.txt holds two lines: the version, then the MD5 hex digest of the
            // decompressed resource.
            var vs = (await http.GetStringAsync("files/" + appid + "/version.txt")).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("20250101000000", vs[0]);
            var zip = await http.GetByteArrayAsync("files/" + appid + "/" + vs[0] + ".zip");
            // The zip is AES-encrypted under the Base64 of the app id from character ten onward,
            // unlike the public key answer, which uses only the first ten characters, and it is
            // gzipped beneath.
            var xml = Compressor.GZip.Decompress(Cryptor.AES.Decrypt(zip, Convert.ToBase64String(appid.ToByteArray()).Substring(10), IVMode.FromKey));
            Assert.Equal(set.ToXmlBuffer(), xml);
            Assert.Equal(vs[1], CryptographyUtils.ToHexString(Digest.MD5.Compute(xml)));
            // An app id without a resource folder answers 404.
            Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("files/" + Guid.NewGuid() + "/version.txt")).StatusCode);
        }
    }
}
