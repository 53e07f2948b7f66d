/*
 * Implements CompressorBase with SharpCompress BZip2 streams. The base class builds its byte-array
 * and string methods on these two stream methods.
 */
using System;
using System.IO;
using SharpCompress.Compressors.BZip2;

namespace CyneZo.Framework.Compress
{
    internal class BZip2 : CompressorBase
    {
        internal BZip2()
        {
        }

        public override void Compress(Stream src, Stream trg)
        {
            // The using block disposes the BZip2 stream when the copy ends, which completes the
            // compressed output in trg.
            using (var g = new BZip2Stream(trg, SharpCompress.Compressors.CompressionMode.Compress, false))
            {
                src.CopyTo(g);
            }
        }
        
        public override void Decompress(Stream src, Stream trg)
        {
            using (var g = new BZip2Stream(src, SharpCompress.Compressors.CompressionMode.Decompress, false))
            {
                g.CopyTo(trg);
            }
        }
    }
}
