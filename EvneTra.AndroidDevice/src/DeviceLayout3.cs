/*
 * Fills the shared static sizes in LayoutService from the current screen dimensions, so it must
 * run after LayoutService.ScreenWidth and ScreenHeight are set. It first derives horizontal and
 * vertical scale factors against a fixed reference screen. It then assigns every header, font,
 * padding and spacing value that the shared views read, some through ScaleSizeV or ScaleSizeH and
 * some as fixed numbers. The factors are assigned before any ScaleSize call, and the order within
 * the rest does not matter, since each line writes one independent property.
 */
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CyneZo.Framework.Logging;
using EvneTra.UI;
using EvneTra.UI.Services;

namespace EvneTra.AndroidDevice {    
    /// <summary>
    /// Holds only static state and one static entry point; it is never instantiated in the shown
    /// code.
    /// </summary>
    public class DeviceLayout3 {
        /// <summary>
        /// Reference screen size the scale factors divide by; changing either value rescales every
        /// ScaleSize result that depends on the factors.
        /// </summary>
        private static double std_width = 360.0;
        private static double std_height = 592.0;
        /// <summary>
        /// Subtracted from the screen height as-is, without scaling, when the content height is
        /// computed.
        /// </summary>
        private static int SystemHeaderHeight = 25;

        internal static void InitDevice(Android.Util.DisplayMetrics metrics) {
            // The reference divisors come from std_width and std_height. Both factors are computed
            // from the screen width and height.
            LayoutService.ScaleFactorX = LayoutService.ScreenWidth / std_width;
            // Example: a 720 by 1184 screen gives ScaleFactorX 720 / 360 = 2.0 and ScaleFactorY
            // 1184 / 592 = 2.0, while a 360 by 592 screen gives 1.0 for both.
            LayoutService.ScaleFactorY = LayoutService.ScreenHeight / std_height;


            LayoutService.HeaderHeight = LayoutService.ScaleSizeV(60);
            LayoutService.BottomBarHeight = LayoutService.ScaleSizeV(96);
            // BottomBarHeight is not subtracted here, only the scaled header and the fixed 25 for
            // the system bar; with ScreenHeight 640 and HeaderHeight 65 this gives 640 - 65 - 25 =
            // 550.
            LayoutService.ContentHeight = LayoutService.ScreenHeight - LayoutService.HeaderHeight - SystemHeaderHeight;

            // These three sizes are fixed numbers and stay the same on every screen size.
            LayoutService.IMAGEEDITVIEW_HEIGHT = 130;
            LayoutService.DOCVIEW_BTBACK_WIDTH = 110;
            LayoutService.PROFILEVIEW_STACKLAYOUT_2_BACKBUTTON_WIDTH = 140;

            // Font sizes follow the vertical factor, so a taller screen gets larger text even if
            // its width is unchanged.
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


            // Login grid sizes are fixed and do not follow either scale factor.
            LayoutService.VIEWLOGIN_GRID_COL_WIDTH_0 = 70;
            LayoutService.VIEWLOGIN_GRID_ROW_HEIGHT_0 = 40;
            LayoutService.VIEWLOGIN_GRID_ROW_HEIGHT_1 = 40;

            // Horizontal thicknesses use ScaleSizeH and heights use ScaleSizeV, so each follows
            // its own axis.
            LayoutService.VIEWLOGIN2_BUTTON_FONT_SIZE = LayoutService.ScaleSizeV(14);
            LayoutService.VIEWLOGIN2_BTNACCEPTSBK_HEIGHT = LayoutService.ScaleSizeV(48);
            LayoutService.VIEWLOGIN2_BTNACCEPTDATENSCHUTZ_HEIGHT = LayoutService.ScaleSizeV(48);
            LayoutService.VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_THICKNESS_LEFT = LayoutService.ScaleSizeH(29);
            LayoutService.VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_THICKNESS_RIGHT = LayoutService.ScaleSizeH(29);
            LayoutService.VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_CONTENTVIEW_THICKNESS_TOP = LayoutService.ScaleSizeV(30);

            // Fixed height, unlike the scaled spacing values of the next view.
            LayoutService.VIEWNOTINSURED_WEBVIEW_HEIGHT = 200;
            LayoutService.VIEWVERBINDUNGNICHTMOEGLICH_STACKLAYOUT_THICKNESS_VERTICAL = LayoutService.ScaleSizeV(150);
            LayoutService.VIEWVERBINDUNGNICHTMOEGLICH_STACKLAYOUT_THICKNESS_HORIZ = LayoutService.ScaleSizeH(15);
            LayoutService.VIEWVERBINDUNGNICHTMOEGLICH_STACKLAYOUT_SPACING = LayoutService.ScaleSizeV(10);
            LayoutService.VIEWVERBINDUNGNICHTMOEGLICH_IMAGE_WIDTH = LayoutService.ScaleSizeH(40);

            LayoutService.VIEWWELCOME_STACKLAYOUT_SPACING_HEIGHT = LayoutService.ScaleSizeV(15);
            LayoutService.VIEWWELCOME_STACKLAYOUT_THICKNESS_TOP = LayoutService.ScaleSizeV(35);
            LayoutService.VIEWWELCOME_GRID_THICKNESS_HORIZ = LayoutService.ScaleSizeV(80);
            LayoutService.VIEWWELCOME_GRID_THICKNESS_VERT = LayoutService.ScaleSizeV(5);
            LayoutService.VIEWWELCOME_STACKLAYOUT_IMAGE_WIDTH = LayoutService.ScaleSizeV(70);
            LayoutService.VIEWWELCOME_STACKLAYOUT_IMAGE_HEIGHT = LayoutService.ScaleSizeV(70);
            LayoutService.VIEWWELCOME_STACKLAYOUT_SPACING_HEIGHT = LayoutService.ScaleSizeV(10);
            LayoutService.VIEWWELCOME_STACKLAYOUT_STACKLAYOUT_0_THICKNESS_H = LayoutService.ScaleSizeH(30);
            LayoutService.VIEWWELCOME_STACKLAYOUT_STACKLAYOUT_1_THICKNESS_H = LayoutService.ScaleSizeH(20);


            LayoutService.PROFILEVIEW_GRID_1_COLUMNDEFINITION_1_WIDTH = LayoutService.ScaleSizeH(50);
            LayoutService.VIEWMENU_STACKLAYOUT_LABEL_FONT_SIZE = LayoutService.ScaleSizeV(22);

            LayoutService.TITLEVIEWS_ICON_HEIGHT = LayoutService.ScaleSizeV(50);
            LayoutService.TITLEVIEWS_CREATESENTTITLE_IMAGE_HEIGHT = LayoutService.ScaleSizeV(50);

            LayoutService.CHECKBUTTON_FONT_SIZE = LayoutService.ScaleSizeV(14);

            // Dialog border radii and toolbar column spacing are fixed values, independent of
            // screen size.
            LayoutService.DIALOGVIEW_BTOK_BORDERRADIUS = 1;
            LayoutService.DIALOGVIEW_BTCANCEL_BORDERRADIUS = 1;
            LayoutService.DIALOGVIEW_TOOLBAR_COLUMNSPACING = -1;

            // Paddings and widths of the send-failure view go through ScaleSizeH, its heights and
            // font size through ScaleSizeV.
            LayoutService.VIEWSENDFAIL_CONTENT_PADDING_H = LayoutService.ScaleSizeH(25);
            LayoutService.VIEWSENDFAIL_CONTENT_SPACING = LayoutService.ScaleSizeV(0);
            LayoutService.VIEWSENDFAIL_CONTENT_IMAGE_SCALEH = LayoutService.ScaleSizeH(40);
            LayoutService.VIEWSENDFAIL_CONTENTVIEW_PADDING_H = LayoutService.ScaleSizeH(6);
            LayoutService.VIEWSENDFAIL_STACKLAYOUT_PADDING = LayoutService.ScaleSizeH(5);
            LayoutService.VIEWSENDFAIL_STACKLAYOUT_SPACING = LayoutService.ScaleSizeH(10);
            LayoutService.VIEWSENDFAIL_STACKLAYOUT_WIDTHREQUEST = LayoutService.ScaleSizeH(100);
            LayoutService.VIEWSENDFAIL_STACKLAYOUT_LABEL_WIDTH = LayoutService.ScaleSizeH(130);
            LayoutService.VIEWSENDFAIL_STACKLAYOUT_LABEL_HEIGHT = LayoutService.ScaleSizeV(40);
            LayoutService.VIEWSENDFAIL_BTSENDAGAIN_FONTSIZE = LayoutService.ScaleSizeV(15);
        }
    }
}
