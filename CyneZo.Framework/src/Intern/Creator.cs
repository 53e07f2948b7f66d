/*
 * Decodes a license byte array with a hex key into a module of hex text, then gates service
 * creation on it. The module must not be past its day limit and, for a service id, must hold a
 * matching 32-character block. Unique calls Check(Type) before it builds any other singleton; that
 * call reads the type's ServiceAttribute and runs the id check if a license is required. The
 * single instance lives in Unique. The key must be set before the license, because setting the
 * license decodes at once and reports every decode failure with one message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Compression;
using CyneZo.Framework.Encryption;
using CyneZo.Framework.Data;
using CyneZo.Framework.Compress;
using System.IO;

namespace CyneZo.Framework.Intern
{
    internal class Creator
    {
        static readonly Type _tp = typeof(ServiceAttribute);

        private const string EXPIRED = "License expired";
        private const string INVALID_FILE = "Invalid license file.";
        private const string INVALID_KEY_OR_FILE = "Invalid key or license.";

        /// <summary>
        /// _Module holds the decoded license, read as text in two-character hex pairs.
        /// </summary>
        byte[] _D, _Module;
        string _Key;
        byte[] _LicenseFile;
        /// <summary>
        /// Types already seen, so that Check(Type) scans their attributes only on first sight.
        /// </summary>
        List<Type> _tps = new List<Type>();

        Creator()
        {
        }

        internal static void SetKey(string key)
        {
            Unique.GetInstance<Creator>()._Key = key;
        }

        internal static void SetLicenseFile(byte[] lic)
        {
            Unique.GetInstance<Creator>()._LicenseFile = lic;
            Unique.GetInstance<Creator>().Init();
        }

        void Init()
        {
            try
            {
                // Reads the key as hex pairs and reverses them: "0A1B" gives [0x1B, 0x0A]. An
                // odd-length key makes Substring throw, and the catch turns that into the invalid
                // message.
                byte[] k = Enumerable.ToArray(
                        Enumerable.Reverse(
                             Enumerable.Select(
                                 Enumerable.Where(
                                     Enumerable.Range(0, _Key.Length),
                                     x => x % 2 == 0),
                                             x => Convert.ToByte(_Key.Substring(x, 2), 16)))
                    );

                // Doubles the key: even slots shift left by 0 or 2, odd slots shift right by 1 or
                // 3. So [0x1B, 0x0A] gives [0x1B, 0x0D, 0x28, 0x01].
                byte[] k2 = new byte[k.Length * 2];
                for (int i = 0; i < k2.Length; i++)
                {
                    k2[i] = i % 2 == 0 ? (byte)(k[i / 2] << (i % 4)) : (byte)(k[i / 2] >> (i % 4));
                }

                // The start offset is the byte sum modulo the total set bits. For [0x1B, 0x0A]: 27
                // + 10 = 37, the bit counts are 4 + 2 = 6, and 37 % 6 = 1.
                int s2 = k.Sum(x => x);
                s2 = s2 % k.Sum(x => GetOneCount(x));


                int offset = s2;

                int sIndex = 0;
                // The last four bytes give the decoded length. Bytes are then picked from offset
                // onward, each step moving 1 to 3 bytes by the next key byte mod 3, so [27, 10]
                // steps +1, +2, +1, +2. Reading past the end throws and is reported as invalid.
                byte[] _lic = new byte[BitConverter.ToInt32(_LicenseFile, _LicenseFile.Length - 4)];
                for (int i = 0; i < _lic.Length; i++)
                {
                    if (sIndex >= k.Length)
                        sIndex = 0;

                    _lic[i] = _LicenseFile[offset];
                    s2 = k[sIndex++] % 3;
                    offset += s2 + 1;
                }

                // k3 is the doubled key XORed with the repeated key; it is the stream XORed over
                // the picked bytes.
                byte[] k3 = new byte[k2.Length];

                sIndex = 0;
                for (int i = 0; i < k3.Length; i++)
                {
                    if (sIndex >= k.Length)
                        sIndex = 0;

                    k3[i] = k2[i];
                    k3[i] ^= k[sIndex++];
                }

                sIndex = 0;
                // Because skindex starts at -1, a byte is dropped at every index that is a nonzero
                // multiple of key length plus one. With two key bytes, indexes 3, 6 and 9 are
                // dropped.
                int skindex = -1;

                using (MemoryStream ms = new MemoryStream())
                {
                    for (int i = 0; i < _lic.Length; i++)
                    {
                        if (sIndex >= k3.Length)
                            sIndex = 0;

                        byte b = _lic[i];
                        b ^= k3[sIndex++];

                        if (skindex++ == k.Length)
                            skindex = 0;
                        else
                            ms.WriteByte(b);
                    }

                    _Module = ms.ToArray();
                }

            }
            catch (Exception)
            {
                // Check runs outside the try, so an expired license keeps its own message rather
                // than this one.
                throw new Exception(INVALID_KEY_OR_FILE);
            }

            Check();
        }

        /// <summary>
        /// Counts the set bits of a 32-bit value by summing pairs, nibbles and bytes in parallel.
        /// Here it only receives key bytes, so it returns 0 to 8.
        /// </summary>
        private int GetOneCount(int i)
        {
            i = i - ((i >> 1) & 0x55555555);
            // Add pairs of bits 		
            i = (i & 0x33333333) + ((i >> 2) & 0x33333333);
            // Quads 		
            i = (i + (i >> 4)) & 0x0F0F0F0F;
            // Groups of 8 
            i *= 0x01010101;
            // Horizontal sum of bytes 
            return i >> 24;
        }

        internal void Check<T>()
        {
            Check(typeof(T));
        }

        /// <summary>
        /// Only a type carrying exactly one ServiceAttribute with LicenseRequired set triggers the
        /// id check; any other type passes.
        /// </summary>
        internal void Check(Type type)
        {
            if (!_tps.Contains(type))
            {
                var ss = type.GetCustomAttributes(_tp, true);
                if (ss != null && ss.Length == 1)
                {
                    ServiceAttribute sa = ss[0] as ServiceAttribute;
                    if (sa.LicenseRequired)
                        Check(sa.ServiceId);
                }
            }

            _tps.Add(type);
        }

        /// <summary>
        /// An empty id, as Init passes, checks only the date.
        /// </summary>
        internal void Check(Guid sid = default(Guid))
        {
            // Today becomes (year - 2000) * 370 + day of year. Since the day of year stays below
            // 370, the count grows day by day: a year offset of 5 and day 40 give 5 * 370 + 40 =
            // 1890.
            int y = DateTime.Today.Year - 2000;
            y = y * 370 + DateTime.Today.DayOfYear;

            // The limit is a 16-bit value with its high byte from the pair at char 8 and its low
            // byte from char 14. A limit below today's count throws expired.
            int _y = Convert.ToByte(Encoding.UTF8.GetString(_Module, 8, 2), 16) << 8;
            _y += Convert.ToByte(Encoding.UTF8.GetString(_Module, 14, 2), 16);

            if (_y < y)
                throw new Exception(EXPIRED);

            _D = new byte[] 
            { 
                Convert.ToByte(Encoding.UTF8.GetString(_Module, 12, 2), 16), 
                Convert.ToByte(Encoding.UTF8.GetString(_Module, 16, 2), 16), 
                Convert.ToByte(Encoding.UTF8.GetString(_Module, 18, 2), 16), 
                Convert.ToByte(Encoding.UTF8.GetString(_Module, 20, 2), 16) 
            };

            if (!sid.Equals(Guid.Empty))
            {
                bool fd = true;
                byte[] bt = _B(sid);
                {
                    // Scans the module in 32-character blocks, each 16 hex pairs, against the 16
                    // bytes from _B.
                    for (int i = 0; i < _Module.Length; i += bt.Length << 1)
                    {
                        int s = 0;
                        // ap starts at 256, halves on each matching even-position byte and drops
                        // to 0 on a mismatch, while odd positions never change it. A block
                        // therefore matches when its eight even-position pairs all match, and ap
                        // reaches 1 after s = 14.
                        int ap = 1 << (bt.Length >> 1);
                        for (; s < bt.Length && ap > 1; s++)
                        {
                            if (bt[s] == Convert.ToByte(Encoding.UTF8.GetString(_Module, i + (s << 1), 2), 16))
                                ap = s % 2 == 0 ? ap >> 1 : ap;
                            else
                                ap = s % 2 == 0 ? 0 : ap;
                        }

                        fd = ap == 1;
                        if (fd)
                            break;
                    }
                }

                // No block matched, so the license does not hold this service id.
                if (!fd)
                    throw new Exception(INVALID_FILE);
            }
        }

        /// <summary>
        /// Builds the 16 bytes the scan compares. Even slot i holds id byte i/2 XOR byte i/2 + 8,
        /// and odd slot i holds byte i, so slot 0 is gs[0] ^ gs[8] and slot 2 is gs[1] ^ gs[9].
        /// Only the even slots decide a match in Check.
        /// </summary>
        static byte[] _B(Guid id)
        {
            var bs = new byte[16];
            byte[] gs = id.ToByteArray();
            for (int i = 0; i < bs.Length; i++)
            {
                if (i % 2 == 0)
                {
                    bs[i] = gs[i >> 1];
                    bs[i] ^= gs[(i >> 1) + 8];
                }
                else
                {
                    bs[i] = gs[i];
                }
            }

            return bs;
        }
    }
}
