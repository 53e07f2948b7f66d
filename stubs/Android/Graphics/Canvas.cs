// Stands in for Android.Graphics.Canvas and BitmapFactory: drawing and decoding done by SkiaSharp.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Canvas : Java.Lang.Object
    {
        internal readonly SKCanvas C;
        public Canvas(Bitmap bitmap) { C = new SKCanvas(bitmap.SKBitmap); }
        internal Canvas(SKCanvas canvas) { C = canvas; }

        public void DrawColor(Color color) { C.DrawColor(color.ToSK(), SKBlendMode.SrcOver); }
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { C.DrawBitmap(bitmap.SKBitmap, left, top, Paint.Linear, paint?.P); }
        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
        {
            C.DrawBitmap(bitmap.SKBitmap, src?.ToSK() ?? new SKRect(0, 0, bitmap.Width, bitmap.Height), dst.ToSK(), Paint.Linear, paint?.P);
        }
        public void DrawCircle(float cx, float cy, float radius, Paint paint) { C.DrawCircle(cx, cy, radius, paint.P); }
        public void DrawText(string text, float x, float y, Paint paint) { C.DrawText(text, x, y, SKTextAlign.Left, paint.Font, paint.P); }
        public void DrawLine(float x1, float y1, float x2, float y2, Paint paint) { C.DrawLine(x1, y1, x2, y2, paint.P); }
        public void DrawPath(Path path, Paint paint) { using (var p = path.B.Snapshot()) C.DrawPath(p, paint.P); }
        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) { C.DrawRoundRect(rect.ToSK(), rx, ry, paint.P); }

        protected override void Dispose(bool disposing) { C.Flush(); }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InMutable { get; set; }
            public bool InPurgeable { get; set; }
            public bool InJustDecodeBounds { get; set; }
            /// <summary>
            /// InMutable and InPurgeable are only stored and never read while decoding, whereas
            /// Android returns a mutable bitmap when inMutable is set.
            /// </summary>
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) { return DecodeByteArray(data, offset, length, null); }
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            return DecodeStream(new MemoryStream(data, offset, length), null, opts);
        }

        public static Bitmap DecodeStream(Stream stream) { return DecodeStream(stream, null, null); }

        // Like Android, gives null when the data is no image.
        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            ms.Position = 0;
            using (var codec = SKCodec.Create(ms))
            {
                // When the data is not an image, OutWidth and OutHeight keep their old values
                // here, while Android sets them to -1.
                if (codec == null) return null;
                if (opts != null) { opts.OutWidth = codec.Info.Width; opts.OutHeight = codec.Info.Height; }
                if (opts != null && opts.InJustDecodeBounds) return null;
                var bmp = SKBitmap.Decode(codec, new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Premul));
                if (bmp == null) return null;
                var s = opts == null ? 1 : System.Math.Max(1, opts.InSampleSize);
                // Any sample size above 1 divides both sides directly, so 3 turns 1600x1200 into
                // 533x400, whereas Android rounds the size down to a power of two first.
                if (s > 1)
                {
                    var small = bmp.Resize(new SKImageInfo(bmp.Width / s, bmp.Height / s, SKColorType.Rgba8888, SKAlphaType.Premul), new SKSamplingOptions(SKFilterMode.Linear));
                    bmp.Dispose();
                    bmp = small;
                }
                return new Bitmap(bmp);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Bitmap DecodeResource(Content.Res.Resources res, int id)
        {
            // res is never read. The drawable is found by id in the assembly that called this
            // method, which is why the method must not be inlined.
            using (var s = Content.Res.Resources.OpenDrawable(System.Reflection.Assembly.GetCallingAssembly(), id))
                return DecodeStream(s);
        }
    }
}
