// Stands in for Android.Graphics.Matrix: a 3x3 transform held as a SkiaSharp SKMatrix.
using SkiaSharp;

namespace Android.Graphics
{
    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix M = SKMatrix.Identity;

        public void SetScale(float sx, float sy) { M = SKMatrix.CreateScale(sx, sy); }
        public bool PostRotate(float degrees) { M = M.PostConcat(SKMatrix.CreateRotationDegrees(degrees)); return true; }
        public bool PostScale(float sx, float sy) { M = M.PostConcat(SKMatrix.CreateScale(sx, sy)); return true; }
        public bool PostTranslate(float dx, float dy) { M = M.PostConcat(SKMatrix.CreateTranslation(dx, dy)); return true; }
    }
}
