/*
 * Provides a shared MD5 digest over strings, byte arrays and streams, and lower-case hex output
 * for digest bytes.
 */
using System;
using System.IO;
using System.Text;

namespace CyneZo.Framework.Cryptography
{
    public static class Digest
    {
        public static readonly IDigest MD5 = new HashDigest(System.Security.Cryptography.MD5.Create);

        class HashDigest : IDigest
        {
            /// <summary>
            /// Holds a factory instead of one algorithm object. Each Compute creates and disposes
            /// its own, so concurrent callers of the shared static instance never share hash state.
            /// </summary>
            readonly Func<System.Security.Cryptography.HashAlgorithm> create;

            internal HashDigest(Func<System.Security.Cryptography.HashAlgorithm> create)
            {
                this.create = create;
            }

            public byte[] Compute(string src)
            {
                // A string is hashed as its UTF-8 bytes.
                return Compute(Encoding.UTF8.GetBytes(src));
            }

            public byte[] Compute(byte[] buffer)
            {
                using (var h = create())
                    return h.ComputeHash(buffer);
            }

            public byte[] Compute(Stream stm)
            {
                // Reads the stream from its current position to the end.
                using (var h = create())
                    return h.ComputeHash(stm);
            }
        }
    }

    public static class CryptographyUtils
    {
        /// <summary>
        /// Lower-case hex, two digits a byte.
        /// </summary>
        public static string ToHexString(byte[] buffer)
        {
            // For example, {0x0F, 0xA0} gives "0fa0".
            return Convert.ToHexString(buffer).ToLowerInvariant();
        }
    }
}
