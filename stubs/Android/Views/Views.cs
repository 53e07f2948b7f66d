// Stands in for the rest of Android.Views: TextureView (its surface becomes available once laid out with a size,
// is destroyed when detached, and signals the frames of the camera drawing into it), touch and key events, the
// window's display (rotation settable), input methods, animations and gesture detectors.
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;

namespace Android.Views
{
    public class TextureView : View
    {
        SurfaceTexture surface;
        public TextureView(Context context) : base(context) { }

        public ISurfaceTextureListener SurfaceTextureListener { get; set; }
        public bool IsAvailable { get { return surface != null; } }
        public SurfaceTexture SurfaceTexture { get { return surface; } }
        public Bitmap Bitmap { get { return GetBitmap(Width, Height); } }

        public Bitmap GetBitmap(int width, int height)
        {
            return surface == null || width <= 0 || height <= 0 ? null : surface.Frame(width, height);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            int w = right - left, h = bottom - top;
            if (!changed || w <= 0 || h <= 0) return;
            bool created = surface == null;
            var s = surface = surface ?? new SurfaceTexture(this);
            OS.Looper.Post(() =>
            {
                if (s != surface) return;
                if (created) SurfaceTextureListener?.OnSurfaceTextureAvailable(s, w, h);
                else SurfaceTextureListener?.OnSurfaceTextureSizeChanged(s, w, h);
            });
        }

        internal void FrameAvailable(SurfaceTexture s)
        {
            if (s == surface) SurfaceTextureListener?.OnSurfaceTextureUpdated(s);
        }

        internal override void OnDetached()
        {
            base.OnDetached();
            var s = surface;
            surface = null;
            if (s != null) SurfaceTextureListener?.OnSurfaceTextureDestroyed(s);
        }

        public interface ISurfaceTextureListener : IJavaObject
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);
            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);
            void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);
            void OnSurfaceTextureUpdated(SurfaceTexture surface);
        }
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    public class MotionEvent : Java.Lang.Object
    {
        float x, y;
        public MotionEventActions Action { get; private set; }
        public float RawX { get; private set; }
        public float RawY { get; private set; }
        public float GetX() { return x; }
        public float GetY() { return y; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent { Action = action, x = x, y = y, RawX = x, RawY = y };
        }
    }

    public enum Keycode { Back = 4 }
    public enum KeyEventActions { Down = 0, Up = 1 }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }

    public class Display : Java.Lang.Object
    {
        // How the device is turned; a run or test may set it.
        public SurfaceOrientation Rotation { get; set; }
    }

    public interface IWindowManager : IJavaObject { Display DefaultDisplay { get; } }

    internal class WindowManager : Java.Lang.Object, IWindowManager
    {
        internal static readonly Display Display = new Display();
        public Display DefaultDisplay { get { return Display; } }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }
    public enum ShowFlags { Implicit = 1, Forced = 2 }
    public enum HideSoftInputFlags { None = 0 }

    public class InputMethodManager : Java.Lang.Object
    {
        // Whether the soft keyboard is up.
        public bool IsActive { get; private set; }
        /// <summary>
        /// Always succeeds here whatever the view, and hiding always returns true; Android returns
        /// false when the view or window token is not the one the input method serves.
        /// </summary>
        public bool ShowSoftInput(View view, ShowFlags flags) { return IsActive = true; }
        public bool HideSoftInputFromWindow(OS.IBinder windowToken, HideSoftInputFlags flags) { IsActive = false; return true; }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public bool FillAfter { get; set; }
    }

    public class ScaleAnimation : Animation
    {
        /// <summary>
        /// The arguments are dropped here; Android keeps the scales and pivot and applies them
        /// while the animation runs.
        /// </summary>
        public ScaleAnimation(float fromX, float toX, float fromY, float toY, float pivotX, float pivotY) { }
    }
}

namespace Android.Views
{
    public class GestureDetector : Java.Lang.Object
    {
        /// <summary>
        /// Always false here and no listener is ever called; Android's detector reads the touches
        /// and reports downs and double taps.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e) { return false; }

        public class SimpleOnGestureListener : Java.Lang.Object
        {
            public virtual bool OnDown(MotionEvent e) { return false; }
            public virtual bool OnDoubleTap(MotionEvent e) { return false; }
        }
    }

    public class ScaleGestureDetector : Java.Lang.Object
    {
        public float ScaleFactor { get; }
        public float FocusX { get; }
        public float FocusY { get; }
        /// <summary>
        /// Always false here too, with no listener called and ScaleFactor and the focus left at 0.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e) { return false; }

        public class SimpleOnScaleGestureListener : Java.Lang.Object
        {
            public virtual bool OnScale(ScaleGestureDetector detector) { return false; }
        }
    }
}
