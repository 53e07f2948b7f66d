/*
 * Gives every compressor byte-array and string forms built on the two abstract stream methods, so
 * a subclass supplies only those. Strings are UTF-8 encoded, compressed and returned as Base64,
 * and decompression reverses these steps.
 */
using System;
using System.IO;
using System.Text;

namespace CyneZo.Framework.Compress
{
    internal abstract class CompressorBase : ICompress
    {
        public abstract void Compress(Stream src, Stream trg);
        
        public abstract void Decompress(Stream src, Stream trg);
        
        public string Compress(string src)
        {
            return Convert.ToBase64String(Compress(Encoding.UTF8.GetBytes(src)));
        }

        public string Decompress(string compressedString)
        {
            try
            {
                var decompressed = Decompress(Convert.FromBase64String(compressedString));
                return Encoding.UTF8.GetString(decompressed, 0, decompressed.Length);
            }
            catch
            {
                // Any exception inside, from bad Base64 or from the byte-array Decompress, is
                // replaced by this one and the first exception is not kept.
                throw new ArgumentException("Source string is not a valid compressed string.");
            }
        }

        public byte[] Compress(byte[] buffer)
        {
            using (var memoryStream = new MemoryStream(buffer))
            {
                using (var outputStream = new MemoryStream())
                {
                    Compress(memoryStream, outputStream);
                    // ToArray also works on a closed MemoryStream, so this holds whether or not
                    // the compressor stream closes its target.
                    return outputStream.ToArray();
                }
            }
        }

        public byte[] Decompress(byte[] buffer)
        {
            using (var memoryStream = new MemoryStream(buffer))
            {
                using (var outputStream = new MemoryStream())
                {
                    try
                    {
                        Decompress(memoryStream, outputStream);
                        return outputStream.ToArray();
                    }
                    catch
                    {
                        // Corrupt or wrong-format input ends up here, whatever the compressor
                        // threw.
                        throw new ArgumentException("The input data is invalid.");
                    }
                }
            }
        }
    }
}
