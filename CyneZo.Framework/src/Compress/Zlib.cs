/*
 * Implements CompressorBase with SharpCompress zlib streams, which are Deflate data with a zlib
 * header and checksum. Compressor exposes no instance of it, and the internal constructor limits
 * creation to this assembly.
 */
using System;
using System.IO;

using SharpCompress.Compressors.Deflate;

namespace CyneZo.Framework.Compress
{
    internal class Zlib : CompressorBase
    {
        internal Zlib()
        {
        }
        
        public override void Compress(Stream src, Stream trg)
        {
            using (var g = new ZlibStream(trg, SharpCompress.Compressors.CompressionMode.Compress))
            {
                src.CopyTo(g);
            }
        }

        public override void Decompress(Stream src, Stream trg)
        {
            using (var g = new ZlibStream(src, SharpCompress.Compressors.CompressionMode.Decompress))
            {
                g.CopyTo(trg);
            }
        }
    }
}
