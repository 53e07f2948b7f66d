// Stands in for the app's web service logic behind Execute(Guid fid, byte[] paras): the protocol of
// 004 NOVOService/NovoService.cs, with the framework's own Cryptor, Serializer, Compressor and NDataTable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CyneZo.Framework.Compress;
using CyneZo.Framework.Data;
using CyneZo.Framework.Encryption;

namespace EvneTra.Server
{
    /// <summary>
    /// Answers the GetCurrentPubKey id with the RSA public key, AES-encrypted under the first ten
    /// Base64 characters of the request. Any other known id has its RSA-wrapped session key, the
    /// client's key and a GZip table decrypted, runs the matching job on the table's first row, and
    /// answers with a fresh AES key encrypted for the client plus the job's one-byte result.
    /// </summary>
    public class JALDETIAService
    {
        static readonly Guid FIDGetCurrentPubKey = new Guid("CF66E46B-15B6-4167-97B6-01123F3529A1");
        const byte OK = 0x10, VIP = 0x20, Refused = 0x00;

        readonly Key key = Cryptor.RSA_PKCS1.CreateKeyPair(2048);
        readonly Dictionary<string, string[]> insured;
        readonly string users, uploads;
        readonly Dictionary<Guid, Func<NDataTable, byte>> jobs;

        public JALDETIAService(string insuredFile, string dataDir)
        {
            // insurance number;mobile number;VIP, after a header line
            insured = File.ReadAllLines(insuredFile).Skip(1).Select(x => x.Split(';')).ToDictionary(x => x[0]);
            users = Directory.CreateDirectory(Path.Combine(dataDir, "users")).FullName;
            uploads = Directory.CreateDirectory(Path.Combine(dataDir, "uploads")).FullName;
            jobs = new Dictionary<Guid, Func<NDataTable, byte>> {
                { new Guid("AA60503F-92D4-461C-B03C-728ACB9E65D1"), Register },
                { new Guid("187F5CC5-295B-4EB7-849D-0BF6F74C2C91"), UpdateProfile },
                { new Guid("13C2E6AC-551C-4729-88AE-998BB7B5D051"), Upload } };
        }

        public byte[] Execute(Guid fid, byte[] paras)
        {
            if (fid == FIDGetCurrentPubKey)
                return Cryptor.AES.Encrypt(Encoding.UTF8.GetBytes(key.PublicKey), Convert.ToBase64String(paras).Remove(10), IVMode.Begin);
            Func<NDataTable, byte> job;
            if (!jobs.TryGetValue(fid, out job))
                throw new ArgumentException("Unknown function " + fid);

            // { RSA(tKey), AES(UTF8(Base64(UTF8(client public key)))), AES(GZip(NDataTable XML)) }
            var list = Serializer.Json.Deserialize<byte[][]>(paras);
            var tKey = Convert.ToBase64String(Cryptor.RSA_PKCS1.Decrypt(list[0], key.PrivateKey, 2048));
            var clientKey = Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.UTF8.GetString(Cryptor.AES.Decrypt(list[1], tKey, IVMode.Begin))));
            var table = XmlSerializerUtils.FromXml<NDataTable>(new MemoryStream(Compressor.GZip.Decompress(Cryptor.AES.Decrypt(list[2], tKey, IVMode.Begin))));

            var aesKey = Guid.NewGuid().ToByteArray();
            return Serializer.Json.Serialize(new byte[][] { Cryptor.RSA_PKCS1.Encrypt(aesKey, clientKey, 1024),
                Cryptor.AES.Encrypt(new byte[] { job(table) }, Convert.ToBase64String(aesKey), IVMode.Begin) });
        }

        static object Get(NDataTable table, string column)
        {
            return table.Rows[0].Items[table.Columns.FindIndex(x => x.Name == column)];
        }

        byte Register(NDataTable table)
        {
            string[] person;
            if (!insured.TryGetValue((string)Get(table, "KVNr") ?? "", out person) || person[1] != (string)Get(table, "MobileNr"))
                return Refused;
            File.WriteAllBytes(Path.Combine(users, person[0] + ".xml"), table.ToXmlBuffer());
            return bool.Parse(person[2]) ? VIP : OK;
        }

        byte UpdateProfile(NDataTable table)
        {
            var kv = (string)Get(table, "KVNr") ?? "";
            if (!insured.ContainsKey(kv) || !File.Exists(Path.Combine(users, kv + ".xml")))
                return Refused;
            File.WriteAllBytes(Path.Combine(users, kv + ".xml"), table.ToXmlBuffer());
            return OK;
        }

        byte Upload(NDataTable table)
        {
            var image = Get(table, "Image") as byte[];
            if (image == null || image.Length == 0)
                return Refused;
            File.WriteAllBytes(Path.Combine(uploads, Guid.NewGuid().ToString("N") + ".xml"), table.ToXmlBuffer());
            return OK;
        }
    }
}
