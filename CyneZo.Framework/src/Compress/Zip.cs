/*
 * Implements CompressorBase with SharpCompress raw Deflate streams at level 6. The output has no
 * zip archive headers and no gzip or zlib wrapper, and decompression reads only data in that same
 * raw form.
 */
using System;
using System.IO;

using SharpCompress.Compressors.Deflate;

namespace CyneZo.Framework.Compress
{
    internal class Zip: CompressorBase
    {
        internal Zip()
        {
        }

        public override void Compress(Stream src, Stream trg)
        {
            using (var g = new DeflateStream(trg, SharpCompress.Compressors.CompressionMode.Compress, CompressionLevel.Level6))
            {
                src.CopyTo(g);
            }
        }

        public override void Decompress(Stream src, Stream trg)
        {
            // The level argument affects only compression and has no part in reading.
            using (var g = new DeflateStream(src, SharpCompress.Compressors.CompressionMode.Decompress, CompressionLevel.Level6))
            {
                g.CopyTo(trg);
            }
        }
    }
}
