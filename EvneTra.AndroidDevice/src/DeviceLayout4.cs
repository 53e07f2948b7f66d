/*
 * Applies the same procedure as DeviceLayout2, but against a 411 by 679 reference with a taller
 * header (60) and bottom bar (100) before scaling. It assigns a smaller set of LayoutService
 * values. Any field it does not touch keeps whatever value it already held.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Java.Lang;
using EvneTra.UI.Services;
#pragma warning disable 618

namespace EvneTra.AndroidDevice
{
    public class DeviceLayout4
    {
        // Scaling to the ServicePad
        // Set values here for specific devices

        private static double std_width = 411;  // set both to the standard width resp. standard width of the device
        /// <summary>
        /// With std_width this forms the reference size: an 822 by 1358 screen yields ScaleFactorX
        /// and ScaleFactorY of 2.0.
        /// </summary>
        private static double std_height = 679;
        /// <summary>
        /// Subtracted unscaled from ContentHeight, exactly as in DeviceLayout2.
        /// </summary>
        private static int SystemHeaderHeight = 25;


        /// <summary>
        /// Needs LayoutService.ScreenWidth and ScreenHeight set beforehand; the scale factors are
        /// assigned before any ScaleSizeV or ScaleSizeH call below.
        /// </summary>
        internal static void InitDevice(DisplayMetrics metrics)
        {
            LayoutService.ScaleFactorX = LayoutService.ScreenWidth / std_width;
            LayoutService.ScaleFactorY = LayoutService.ScreenHeight / std_height;
            LayoutService.HeaderHeight = LayoutService.ScaleSizeV(60); 
            LayoutService.BottomBarHeight = LayoutService.ScaleSizeV(100);
            // For example, a 1358-high screen whose HeaderHeight comes out as 120 gets
            // ContentHeight 1358 - 120 - 25 = 1213.
            LayoutService.ContentHeight = LayoutService.ScreenHeight - LayoutService.HeaderHeight - SystemHeaderHeight;

            // A fixed 95 with no scaling, whereas DeviceLayout2 computes this value with
            // ScaleSizeV(40).
            LayoutService.VIEWWELCOME_GRID_THICKNESS_HORIZ_FONT_SIZE = 95;

            LayoutService.FONT_SIZE_26 = LayoutService.ScaleSizeV(26);
            LayoutService.FONT_SIZE_24 = LayoutService.ScaleSizeV(24);
            LayoutService.FONT_SIZE_22 = LayoutService.ScaleSizeV(22);
            LayoutService.FONT_SIZE_20 = LayoutService.ScaleSizeV(20);
            LayoutService.FONT_SIZE_19 = LayoutService.ScaleSizeV(19);
            LayoutService.FONT_SIZE_18 = LayoutService.ScaleSizeV(18);
            LayoutService.FONT_SIZE_16 = LayoutService.ScaleSizeV(16);
            LayoutService.FONT_SIZE_15 = LayoutService.ScaleSizeV(15);
            LayoutService.FONT_SIZE_14 = LayoutService.ScaleSizeV(14);
            LayoutService.FONT_SIZE_12 = LayoutService.ScaleSizeV(12);
            LayoutService.FONT_SIZE_11 = LayoutService.ScaleSizeV(11);
            LayoutService.FONT_SIZE_10 = LayoutService.ScaleSizeV(10);


            // The login grid keeps the same raw, unscaled values as in DeviceLayout2.
            LayoutService.VIEWLOGIN_GRID_COL_WIDTH_0 = 70;
            LayoutService.VIEWLOGIN_GRID_ROW_HEIGHT_0 = 40;
            LayoutService.VIEWLOGIN_GRID_ROW_HEIGHT_1 = 40;

            LayoutService.VIEWLOGIN2_STACKLAYOUT_SPACING_HEIGTH = LayoutService.ScaleSizeV(10);
            LayoutService.VIEWLOGIN2_BUTTON_FONT_SIZE = LayoutService.ScaleSizeV(15);

            LayoutService.VIEWNOTINSURED_WEBVIEW_HEIGHT = 200;

            // Fixed 15 and 35 here, while DeviceLayout2 passes these same numbers through
            // ScaleSizeV.
            LayoutService.VIEWWELCOME_STACKLAYOUT_SPACING_HEIGHT = 15;
            LayoutService.VIEWWELCOME_STACKLAYOUT_THICKNESS_TOP = 35;

            LayoutService.PROFILEVIEW_GRID_1_COLUMNDEFINITION_1_WIDTH = LayoutService.ScaleSizeH(50);
            LayoutService.VIEWMENU_STACKLAYOUT_LABEL_FONT_SIZE = LayoutService.ScaleSizeV(22);

            LayoutService.TITLEVIEWS_ICON_HEIGHT = LayoutService.ScaleSizeV(50);
            LayoutService.TITLEVIEWS_CREATESENTTITLE_IMAGE_HEIGHT = LayoutService.ScaleSizeV(40);
            // Copies the FONT_SIZE_16 value computed above, so this must stay after that
            // assignment; otherwise it would pick up whatever FONT_SIZE_16 held before this call.
            LayoutService.CHECKBUTTON_FONT_SIZE = LayoutService.FONT_SIZE_16;

            LayoutService.DIALOGVIEW_BTOK_BORDERRADIUS = 1;
            LayoutService.DIALOGVIEW_BTCANCEL_BORDERRADIUS = 1;
            // Raw -1, passed without scaling, the same as in DeviceLayout2.
            LayoutService.DIALOGVIEW_TOOLBAR_COLUMNSPACING = -1;
            
            LayoutService.VIEWSENDFAIL_BTSENDAGAIN_FONTSIZE = LayoutService.ScaleSizeV(15);
        }
    }
}
