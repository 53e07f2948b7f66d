/*
 * Declares compression and decompression for strings, byte arrays and stream-to-stream copies from
 * src into trg.
 */
using System.IO;

namespace CyneZo.Framework.Compress
{
    public interface ICompress
    {
        string Compress(string src);

        string Decompress(string compressedString);

        byte[] Compress(byte[] buffer);

        byte[] Decompress(byte[] buffer);

        void Compress(Stream src, Stream trg);

        void Decompress(Stream src, Stream trg);
    }
}
