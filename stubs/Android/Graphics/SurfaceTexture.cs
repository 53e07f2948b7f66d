// Stands in for Android.Graphics.SurfaceTexture: the preview surface of a TextureView that a camera draws into.
namespace Android.Graphics
{
    public class SurfaceTexture : Java.Lang.Object
    {
        internal readonly Views.TextureView View;
        internal Hardware.Camera Producer;
        internal SurfaceTexture(Views.TextureView view) { View = view; }

        internal void FrameAvailable() { View.FrameAvailable(this); }

        // What the surface shows, scaled to width x height: the camera's frame, or black before the first one.
        internal Bitmap Frame(int width, int height)
        {
            if (Producer != null) return Producer.PreviewFrame(width, height, View.Width, View.Height);
            var b = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            b.SKBitmap.Erase(SkiaSharp.SKColors.Black);
            return b;
        }
    }
}
