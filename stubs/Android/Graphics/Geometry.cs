// Stands in for Android.Graphics' value types: Color, Point, PointF, Rect, RectF, Path, and the enums the code names.
using System;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        readonly uint argb;
        public Color(int argb) { this.argb = (uint)argb; }
        public Color(byte r, byte g, byte b, byte a) { argb = (uint)(a << 24 | r << 16 | g << 8 | b); }

        public byte A { get { return (byte)(argb >> 24); } }
        public byte R { get { return (byte)(argb >> 16); } }
        public byte G { get { return (byte)(argb >> 8); } }
        public byte B { get { return (byte)argb; } }
        public int ToArgb() { return (int)argb; }
        public static explicit operator int(Color c) { return (int)c.argb; }
        internal SKColor ToSK() { return new SKColor(argb); }

        public static Color Transparent { get { return new Color(0); } }
        public static Color White { get { return new Color(unchecked((int)0xFFFFFFFF)); } }
        public static Color Blue { get { return new Color(unchecked((int)0xFF0000FF)); } }
        public static Color AliceBlue { get { return new Color(unchecked((int)0xFFF0F8FF)); } }
    }

    public class Point : Java.Lang.Object
    {
        public int X;
        public int Y;
        public Point(int x, int y) { X = x; Y = y; }
    }

    public class PointF : Java.Lang.Object
    {
        public float X;
        public float Y;
        public PointF() { }
        public PointF(float x, float y) { X = x; Y = y; }
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
        public Rect() { }
        public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Width() { return Right - Left; }
        public int Height() { return Bottom - Top; }
        internal SKRect ToSK() { return new SKRect(Left, Top, Right, Bottom); }
    }

    public class RectF : Java.Lang.Object
    {
        public float Left, Top, Right, Bottom;
        public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public RectF(Rect r) : this(r.Left, r.Top, r.Right, r.Bottom) { }
        public float Width() { return Right - Left; }
        public float Height() { return Bottom - Top; }
        public float CenterX() { return (Left + Right) / 2; }
        public float CenterY() { return (Top + Bottom) / 2; }
        internal SKRect ToSK() { return new SKRect(Left, Top, Right, Bottom); }
    }

    public class Path : Java.Lang.Object
    {
        internal readonly SKPathBuilder B = new SKPathBuilder();
        public void MoveTo(float x, float y) { B.MoveTo(x, y); }
        public void LineTo(float x, float y) { B.LineTo(x, y); }
    }

    public enum ImageFormatType { Jpeg = 256 }

    [Flags]
    public enum PaintFlags { UnderlineText = 8 }
}
