/*
 * Provides a shared AES cryptor keyed by password and an RSA cryptor with PKCS#1 v1.5 padding
 * whose keys travel as Base64 strings. Both keep no state: every call creates and disposes its own
 * algorithm object, so one shared instance serves all callers.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CyneZo.Framework.Encryption
{
    public static class Cryptor
    {
        public static readonly ISymmetricCryptor AES = new AesCryptor();
        public static readonly IAsymmetricCryptor RSA_PKCS1 = new RsaCryptor();

        /// <summary>
        /// The key is the SHA-256 of the password. The plain data is preceded by four bytes of its
        /// own hash, so a wrong password or foreign data makes Decrypt throw.
        /// </summary>
        class AesCryptor : ISymmetricCryptor
        {
            public byte[] Encrypt(byte[] data, string password, IVMode ivmode)
            {
                using (var aes = Create(password))
                {
                    // Begin and Auto draw a fresh 16-byte IV and put it in front of the output.
                    // Other modes get the IV from GetIV, so Decrypt must be given the same mode.
                    // Example: 10 bytes of data plus the 4-byte prefix make 14 bytes, which pad to
                    // one 16-byte block, so with a random IV the output is 16 + 16 = 32 bytes.
                    byte[] iv = IsRandom(ivmode) ? RandomNumberGenerator.GetBytes(16) : GetIV(password, ivmode);
                    byte[] c = aes.EncryptCbc(SHA256.HashData(data).Take(4).Concat(data).ToArray(), iv);
                    return IsRandom(ivmode) ? iv.Concat(c).ToArray() : c;
                }
            }

            public byte[] Decrypt(byte[] data, string password, IVMode ivmode)
            {
                using (var aes = Create(password))
                {
                    byte[] iv = IsRandom(ivmode) ? data.Take(16).ToArray() : GetIV(password, ivmode);
                    // A wrong password usually fails earlier, in DecryptCbc's padding check. The
                    // hash check below catches the cases where the padding happens to look valid.
                    byte[] p = aes.DecryptCbc(IsRandom(ivmode) ? data.Skip(16).ToArray() : data, iv);
                    byte[] plain = p.Skip(4).ToArray();
                    if (!SHA256.HashData(plain).Take(4).SequenceEqual(p.Take(4)))
                        throw new CryptographicException("The data was not encrypted with this password.");
                    return plain;
                }
            }

            public void Decrypt(Stream cryptedData, Stream trgStream, string password, IVMode ivmode)
            {
                // Both stream forms read their whole input into memory and write the result in one
                // call, leaving the target stream positioned after the written bytes.
                var b = Decrypt(ReadAll(cryptedData), password, ivmode);
                trgStream.Write(b, 0, b.Length);
            }

            public void Encrypt(Stream data, Stream trgStream, string password, IVMode ivmode)
            {
                var b = Encrypt(ReadAll(data), password, ivmode);
                trgStream.Write(b, 0, b.Length);
            }

            static Aes Create(string password)
            {
                var aes = Aes.Create();
                // SHA-256 gives 32 bytes, so the key is always AES-256 whatever the password
                // length.
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(password));
                return aes;
            }

            static bool IsRandom(IVMode mode)
            {
                return mode == IVMode.Begin || mode == IVMode.Auto;
            }

            static byte[] GetIV(string password, IVMode mode)
            {
                // FromKey uses the password's MD5, whose 16 bytes match the AES block size. Any
                // other mode passed here gets a fixed 16-byte IV.
                return mode == IVMode.FromKey ? MD5.HashData(Encoding.UTF8.GetBytes(password)) : new byte[16];
            }

            static byte[] ReadAll(Stream s)
            {
                using (var ms = new MemoryStream())
                {
                    s.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// The public key is Base64 of the SubjectPublicKeyInfo, the key pair Base64 of the
        /// PKCS#1 private key.
        /// </summary>
        class RsaCryptor : IAsymmetricCryptor
        {
            public Key CreateKeyPair(int keylength = 2048)
            {
                using (var rsa = RSA.Create(keylength))
                    return new Key
                    {
                        PublicKey = Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo()),
                        PrivateKey = Convert.ToBase64String(rsa.ExportRSAPrivateKey())
                    };
            }

            public byte[] Encrypt(byte[] data, string pubkey, int keylength = 2048)
            {
                using (var rsa = RSA.Create(keylength))
                {
                    // The imported key replaces the one created with keylength, so the actual key
                    // size is that of the imported key.
                    rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(pubkey), out _);
                    // PKCS#1 v1.5 padding takes 11 bytes of the block, so a 2048-bit key encrypts
                    // at most 256 − 11 = 245 bytes.
                    return rsa.Encrypt(data, RSAEncryptionPadding.Pkcs1);
                }
            }

            public byte[] Decrypt(byte[] data, string keypair, int keylength = 2048)
            {
                using (var rsa = RSA.Create(keylength))
                {
                    rsa.ImportRSAPrivateKey(Convert.FromBase64String(keypair), out _);
                    return rsa.Decrypt(data, RSAEncryptionPadding.Pkcs1);
                }
            }
        }
    }
}
