using Android.Util;
using CyneZo.Framework.Mobile.Droid.UI;
using EvneTra.UI.Services;

namespace EvneTra.AndroidDevice
{
    /// <summary>
    /// Base of the device profiles: dp and pixels on this display, and the choice of the profile for it.
    /// </summary>
    public class DeviceLayout
    {
        public static int HeightInPixel { get { return UIUtils.ScreenHeightPX; } }

        public static float ConvertDpToPixel(float dp) { return dp * UIUtils.Metrics.Density; }

        public static float ConvertPixelsToDp(float px) { return px / UIUtils.Metrics.Density; }

        /// <summary>
        /// Sets the screen size in dp and runs the largest profile whose reference screen fits in it
        /// (411 x 679, 384 x 592, 360 x 592, else 320 x 480).
        /// </summary>
        public static void Init(DisplayMetrics metrics)
        {
            LayoutService.ScreenWidth = (int)(metrics.WidthPixels / metrics.Density);
            LayoutService.ScreenHeight = (int)(metrics.HeightPixels / metrics.Density);
            if (Fits(411, 679)) DeviceLayout4.InitDevice(metrics);
            else if (Fits(384, 592)) DeviceLayout2.InitDevice(metrics);
            else if (Fits(360, 592)) DeviceLayout3.InitDevice(metrics);
            else DeviceLayout1.InitDevice(metrics);
        }

        static bool Fits(int width, int height)
        {
            return LayoutService.ScreenWidth >= width && LayoutService.ScreenHeight >= height;
        }
    }
}
