/*
 * Exposes shared BZip2, GZip and Zip instances, the last being raw Deflate, as static fields.
 */
namespace CyneZo.Framework.Compress
{
    public class Compressor
    {
        public Compressor()
        {
        }

        public static ICompress BZip2 = new BZip2();
        public static ICompress GZip = new GZip();
        public static ICompress Zip = new Zip();
    }
}
