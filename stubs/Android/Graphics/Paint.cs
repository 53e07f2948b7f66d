// Stands in for Android.Graphics.Paint, ColorMatrix, the colour filter and the shaders: held as SkiaSharp paint state.
using System;
using SkiaSharp;

namespace Android.Graphics
{
    public class Paint : Java.Lang.Object
    {
        public enum Style { Fill, Stroke, FillAndStroke }
        public enum Cap { Butt, Round, Square }
        internal static readonly SKSamplingOptions Linear = new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None);

        internal readonly SKPaint P = new SKPaint { Style = SKPaintStyle.Fill };
        internal readonly SKFont Font = new SKFont { Size = 12 };

        public bool AntiAlias { get { return P.IsAntialias; } set { P.IsAntialias = value; } }
        public Color Color { get { return new Color((int)(uint)P.Color); } set { P.Color = value.ToSK(); } }
        public float StrokeWidth { get { return P.StrokeWidth; } set { P.StrokeWidth = value; } }
        public Cap StrokeCap { get { return (Cap)P.StrokeCap; } set { P.StrokeCap = (SKStrokeCap)value; } }
        public float TextSize { get { return Font.Size; } set { Font.Size = value; } }

        public void SetStyle(Style style) { P.Style = (SKPaintStyle)style; }
        public ColorFilter SetColorFilter(ColorFilter filter) { P.ColorFilter = filter?.F; return filter; }
        public Shader SetShader(Shader shader) { P.Shader = shader?.S; return shader; }

        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            SKRect r;
            Font.MeasureText(text.Substring(start, end - start), out r, P);
            bounds.Left = (int)Math.Floor(r.Left); bounds.Top = (int)Math.Floor(r.Top);
            bounds.Right = (int)Math.Ceiling(r.Right); bounds.Bottom = (int)Math.Ceiling(r.Bottom);
        }
    }

    public class ColorMatrix : Java.Lang.Object
    {
        internal float[] M = { 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 1, 0 };
        public ColorMatrix() { }
        public ColorMatrix(float[] src) { M = (float[])src.Clone(); }

        public void SetSaturation(float sat)
        {
            float i = 1 - sat, r = 0.213f * i, g = 0.715f * i, b = 0.072f * i;
            M = new[] { r + sat, g, b, 0, 0, r, g + sat, b, 0, 0, r, g, b + sat, 0, 0, 0, 0, 0, 1, 0 };
        }
    }

    public class ColorFilter : Java.Lang.Object { internal SKColorFilter F; }

    public class ColorMatrixColorFilter : ColorFilter
    {
        // Android's offsets are on the 0-255 scale; Skia's are on 0-1.
        public ColorMatrixColorFilter(ColorMatrix cm)
        {
            var m = (float[])cm.M.Clone();
            for (int i = 4; i < 20; i += 5) m[i] /= 255f;
            F = SKColorFilter.CreateColorMatrix(m);
        }
    }

    public class Shader : Java.Lang.Object
    {
        public enum TileMode { Clamp, Repeat, Mirror }
        internal SKShader S;
    }

    public class BitmapShader : Shader
    {
        public BitmapShader(Bitmap bitmap, TileMode x, TileMode y) { S = SKShader.CreateBitmap(bitmap.SKBitmap, (SKShaderTileMode)x, (SKShaderTileMode)y); }
    }
}
