/*
 * Implements CompressorBase with SharpCompress GZip streams, writing and reading the gzip format.
 * Each using block disposes the wrapping stream when its copy ends, which completes the output.
 */
using System;
using System.IO;

using SharpCompress.Compressors.Deflate;

namespace CyneZo.Framework.Compress
{
    internal class GZip : CompressorBase
    {
        internal GZip()
        {
        }
        
        public override void Compress(Stream src, Stream trg)
        {
            using (var g = new GZipStream(trg, SharpCompress.Compressors.CompressionMode.Compress))
            {
                src.CopyTo(g);
            }
        }
        
        public override void Decompress(Stream src, Stream trg)
        {
            using (var g = new GZipStream(src, SharpCompress.Compressors.CompressionMode.Decompress))
            {
                g.CopyTo(trg);
            }
        }
    }
}
