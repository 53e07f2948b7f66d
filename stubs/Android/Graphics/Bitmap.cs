// Stands in for Android.Graphics.Bitmap: pixels held in a SkiaSharp SKBitmap.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object, Android.OS.IParcelable
    {
        public enum Config { Argb8888, Rgb565 }

        public sealed class CompressFormat
        {
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);
            internal readonly SKEncodedImageFormat Format;
            CompressFormat(SKEncodedImageFormat f) { Format = f; }
        }

        readonly SKBitmap sk;
        readonly Config config;

        public Bitmap(SKBitmap bitmap, Config config = Config.Argb8888) { sk = bitmap; this.config = config; Width = bitmap.Width; Height = bitmap.Height; }
        public static Bitmap FromSKBitmap(SKBitmap bitmap) { return new Bitmap(bitmap); }

        // The pixels (RGBA, premultiplied); like Android, a recycled bitmap's pixels can't be used.
        public SKBitmap SKBitmap { get { return IsRecycled ? throw new System.InvalidOperationException("Can't use a recycled bitmap") : sk; } }
        public int Width { get; }
        public int Height { get; }
        public bool IsRecycled { get; private set; }
        public Config GetConfig() { return config; }

        public void Recycle() { IsRecycled = true; sk.Dispose(); }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var data = SKBitmap.Encode(format.Format, quality)) data.SaveTo(stream);
            return true;
        }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            // Pixels are always RGBA8888, even when config is Rgb565, which only GetConfig
            // reports. Android stores an Rgb565 bitmap at 16 bits a pixel.
            var b = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
            b.Erase(SKColors.Transparent);
            return new Bitmap(b, config);
        }

        public static Bitmap CreateBitmap(Bitmap src) { return new Bitmap(src.SKBitmap.Copy(), src.config); }

        public static Bitmap CreateBitmap(Bitmap src, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var subset = new SKBitmap();
            // Android throws IllegalArgumentException for a region outside src. Here
            // ExtractSubset's result is not checked, so no error is raised.
            src.SKBitmap.ExtractSubset(subset, new SKRectI(x, y, x + width, y + height));
            var mapped = m.M.MapRect(new SKRect(0, 0, width, height));
            var ret = CreateBitmap((int)System.Math.Round(mapped.Width), (int)System.Math.Round(mapped.Height), src.config);
            using (var c = new SKCanvas(ret.SKBitmap))
            {
                c.Translate(-mapped.Left, -mapped.Top);
                c.Concat(m.M);
                c.DrawBitmap(subset, 0, 0, filter ? Paint.Linear : new SKSamplingOptions(SKFilterMode.Nearest), null);
            }
            return ret;
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int width, int height, bool filter)
        {
            var b = src.SKBitmap.Resize(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul),
                filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest));
            return new Bitmap(b, src.config);
        }
    }
}
