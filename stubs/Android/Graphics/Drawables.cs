// Stands in for Android.Graphics.Drawables: backgrounds that keep the values they are given.
namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object { }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
    }

    public class BitmapDrawable : Drawable
    {
        internal BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }

    public class GradientDrawable : Drawable
    {
        public enum Orientation { TopBottom, TrBl, RightLeft, BrTl, BottomTop, BlTr, LeftRight, TlBr }

        public GradientDrawable() { }
        /// <summary>
        /// The orientation is dropped here, while Android keeps it and uses it to lay out the
        /// gradient.
        /// </summary>
        public GradientDrawable(Orientation orientation, int[] colors) { Colors = colors; }

        public int[] Colors { get; private set; }
        public float CornerRadius { get; private set; }
        public int StrokeWidth { get; private set; }
        public Color StrokeColor { get; private set; }

        public void SetColor(int argb) { Colors = new[] { argb }; }
        public void SetCornerRadius(float radius) { CornerRadius = radius; }
        public void SetStroke(int width, Color color) { StrokeWidth = width; StrokeColor = color; }
    }
}
