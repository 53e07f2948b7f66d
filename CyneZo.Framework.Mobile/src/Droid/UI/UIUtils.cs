/*
 * Holds Android UI helpers tied to one main Activity: setting MainActivity also initializes OpenCV
 * and the image library, once per process. The screen metrics, pixel conversion and toast helpers
 * all read from that activity, so it must be set before they are used. A second block adds View
 * extensions for center coordinates and for checked disposal.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Org.Opencv.Android;
using CyneZo.Framework.Mobile.Droid.Services.Image;
using Com.Cynezo.Imagelib;
using CyneZo.Framework.Logging;

namespace CyneZo.Framework.Mobile.Droid.UI
{
    public static class UIUtils
    {
        internal static Android.Graphics.Color PickerTextColor = Android.Graphics.Color.Blue;
        public static Xamarin.Forms.Color PickerBackColor = Xamarin.Forms.Color.White;
        public static int EditorPaddingH = 5;

        static Activity main;
        static bool cvInited = false;
        /// <summary>
        /// cvInited makes this run only once; later activities only replace main and skip
        /// initialization.
        /// </summary>
        static bool InitCV(Activity appContext)
        {
            if (!cvInited)
            {
                CvLoader loader = new CvLoader(appContext);
                // InitDebug loads the OpenCV native library bundled with the app; the loader
                // callback is then invoked directly with status 0.
                OpenCVLoader.InitDebug();
                loader.OnManagerConnected(0);
                cvInited = true;
				LibLoader.Init(appContext);

			}
			return cvInited;
        }
        public static Activity MainActivity
        {
            get => main;
            // Every assignment triggers InitCV, which is a no-op after the first.
            set
            {
                main = value;
                InitCV(value);

            }
        }

        public static DisplayMetrics Metrics
        {
            get
            {
                // The message is passed as the parameter name of the exception.
                if (MainActivity == null)
                    throw new ArgumentNullException("MainActivity must be defined at first.");
                return MainActivity.Resources.DisplayMetrics;
            }
        }

        public static int ScreenHeightPX => Metrics.HeightPixels;


        public static int ScreenWidthPX => Metrics.WidthPixels;



        //Converts any DP value to pixels.

        public static int ConvertDpToPixel(int v) { return (int)(Metrics.Density*v); }

        /// <summary>
        /// Radius and border width are in pixels, as GradientDrawable takes them; use
        /// ConvertDpToPixel for dp values.
        /// </summary>
        public static Drawable CreateRoundBack(Android.Graphics.Color backColor, Android.Graphics.Color borderColor, int radius, int borderWidth)
        {
            GradientDrawable shape = new GradientDrawable();
            shape.SetColor((int)backColor);
            shape.SetCornerRadius(radius);
            shape.SetStroke(borderWidth, borderColor);
            return shape;
        }

        public static void ShowMessage(string message)
        {
            Toast.MakeText(MainActivity,message, ToastLength.Long).Show();
        }

    }

    /// <summary>
    /// Loader callback whose OnManagerConnected does nothing, so the direct call in InitCV has no
    /// effect beyond constructing it.
    /// </summary>
    class CvLoader : BaseLoaderCallback
    {
        public CvLoader(Context ctx) : base(ctx) { }

        public override void OnManagerConnected(int status)
        {
        }
    }
}

namespace CyneZo.Framework.Mobile.Droid.UI
{
    public static class ViewExtensions
    {
        public static float Center_X(this View v)
        {
            // GetX includes any translation; half the width comes from a shift, so x 10 and width
            // 101 give 60.
            return v.GetX() + (v.Width >> 1);
        }

        public static float Center_Y(this View v)
        {
            return v.GetY() + (v.Height >> 1);
        }

        /// <summary>
        /// Skips views already disposed or null and logs any failure as a warning instead of
        /// throwing.
        /// </summary>
        public static void DisposeEx(this ViewGroup view)
        {
            try
            {
                if (IsDisposedOrNull(view))
                    return;
                view.Dispose();
            }
            catch (System.Exception ex)
            {
                LoggingService.Instance.W("Dispose", ex);
            }
        }

       public static bool IsDisposedOrNull(this View view)
        {
            try
            {
                // A zero Handle means the managed wrapper no longer refers to a Java view; any
                // exception during the check is also treated as disposed.
                return (view == null || view.Handle == IntPtr.Zero);
            }
            catch (System.Exception ex)
            {
                LoggingService.Instance.D("ViewExtensions", "IsNullOrDisposed: {0}", ex.ToString());
                return true;
            }
        }
    }
}
