/*
 * Sets the screen-dependent layout values in LayoutService for one reference device size. It first
 * computes horizontal and vertical scale factors by dividing the current screen size by a 384 by
 * 592 reference. It then fills a long series of static LayoutService sizes, paddings, spacings and
 * font sizes. Most of them go through ScaleSizeV or ScaleSizeH, but some are assigned as raw
 * numbers. Nothing is returned; callers read the results back from LayoutService.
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
    /// <summary>
    /// Holds only static reference dimensions; every computed value is written into LayoutService
    /// rather than kept in this class.
    /// </summary>
    public class DeviceLayout2
    {
        /// <summary>
        /// Subtracted unscaled from ContentHeight, so it stays 25 whatever the screen's scale
        /// factor is.
        /// </summary>
        private static int SystemHeaderHeight = 25;
        // Scaling to the ServicePad
        // Set values here for specific devices

        private static double std_width = 384;  // set both to the standard width resp. standard width of the device
        /// <summary>
        /// Together with std_width this is the reference size the ratios are taken against: a 768
        /// by 1184 screen gives ScaleFactorX 2.0 and ScaleFactorY 2.0, while exactly 384 by 592
        /// gives 1.0 for both.
        /// </summary>
        private static double std_height = 592;
        
        public DeviceLayout2()
        {
        }

        /// <summary>
        /// Reads LayoutService.ScreenWidth and ScreenHeight, so those must be set before this runs;
        /// because it only assigns statics, calling it again simply overwrites the earlier values.
        /// </summary>
        internal static void InitDevice(DisplayMetrics metrics)
        {
            // Dividing by a double keeps the ratio fractional, e.g. a width of 540 gives 540 / 384
            // = 1.40625 rather than 1.
            LayoutService.ScaleFactorX = LayoutService.ScreenWidth / std_width;
            LayoutService.ScaleFactorY = LayoutService.ScreenHeight / std_height;
            // The factors are assigned above, ahead of every ScaleSizeV and ScaleSizeH call in
            // this method.
            LayoutService.HeaderHeight = LayoutService.ScaleSizeV(50); 
            LayoutService.BottomBarHeight = LayoutService.ScaleSizeV(95);
            // Mixes the scaled HeaderHeight with the fixed 25 system header, and leaves
            // BottomBarHeight out; if HeaderHeight comes out as 100 on a 1184-high screen,
            // ContentHeight is 1184 - 100 - 25 = 1059.
            LayoutService.ContentHeight = LayoutService.ScreenHeight - LayoutService.HeaderHeight - SystemHeaderHeight;

            // A raw number not passed through ScaleSizeV, so it stays 16 on every screen, unlike
            // the font sizes below.
            LayoutService.VIEWMENU_MSQ_FONT_SIZE = 16;
            // The FONT_SIZE_ names do not always match the argument: FONT_SIZE_24, _16, _14 and
            // _12 receive ScaleSizeV of 22, 14, 12 and 10.
            LayoutService.FONT_SIZE_26 = LayoutService.ScaleSizeV(26);
            LayoutService.FONT_SIZE_24 = LayoutService.ScaleSizeV(22);
            LayoutService.FONT_SIZE_22 = LayoutService.ScaleSizeV(22);
            LayoutService.FONT_SIZE_20 = LayoutService.ScaleSizeV(20);
            LayoutService.FONT_SIZE_19 = LayoutService.ScaleSizeV(19);
            LayoutService.FONT_SIZE_18 = LayoutService.ScaleSizeV(18);
            LayoutService.FONT_SIZE_16 = LayoutService.ScaleSizeV(14);
            LayoutService.FONT_SIZE_15 = LayoutService.ScaleSizeV(15);
            LayoutService.FONT_SIZE_14 = LayoutService.ScaleSizeV(12);
            LayoutService.FONT_SIZE_12 = LayoutService.ScaleSizeV(10);
            LayoutService.FONT_SIZE_11 = LayoutService.ScaleSizeV(11);
            LayoutService.FONT_SIZE_10 = LayoutService.ScaleSizeV(10);
            LayoutService.ARCHIVEVIEW_GRID_ROW_HEIGHT = LayoutService.ScaleSizeV(40);

            // These three login grid values are raw numbers and do not follow the screen scale.
            LayoutService.VIEWLOGIN_GRID_COL_WIDTH_0 = 70;
            LayoutService.VIEWLOGIN_GRID_ROW_HEIGHT_0 = 40;
            LayoutService.VIEWLOGIN_GRID_ROW_HEIGHT_1 = 40;
            // Horizontal paddings and widths go through ScaleSizeH, while heights, vertical
            // spacings and font sizes go through ScaleSizeV.
            LayoutService.VIEWLOGIN_STACKLAYOUT_STACKLAYOUT_THICKNESS_H = LayoutService.ScaleSizeH(40);

            LayoutService.VIEWLOGIN2_BUTTON_FONT_SIZE = LayoutService.ScaleSizeV(15);
            LayoutService.VIEWLOGIN2_BTNACCEPTSBK_HEIGHT = LayoutService.ScaleSizeV(48);
            LayoutService.VIEWLOGIN2_BTNACCEPTDATENSCHUTZ_HEIGHT= LayoutService.ScaleSizeV(48);
            LayoutService.VIEWLOGIN2_STACKLAYOUT_THICKNESS_H= LayoutService.ScaleSizeH(0);
            LayoutService.VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_THICKNESS_LEFT= LayoutService.ScaleSizeH(31);
            LayoutService.VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_THICKNESS_RIGHT= LayoutService.ScaleSizeH(31);
            LayoutService.VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_CONTENTVIEW_THICKNESS_TOP= LayoutService.ScaleSizeV(30);
            LayoutService.VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_CONTENTVIEW_THICKNESS_BOTTOM= LayoutService.ScaleSizeV(0);
            LayoutService.VIEWLOGIN2_STACKLAYOUT_SPACING_HEIGTH = LayoutService.ScaleSizeV(6);

            LayoutService.VIEWNOTINSURED_STACKLAYOUT_THICKNESS_LEFT = LayoutService.ScaleSizeH(10);
            LayoutService.VIEWNOTINSURED_STACKLAYOUT_THICKNESS_TOP = LayoutService.ScaleSizeV(40);
            LayoutService.VIEWNOTINSURED_STACKLAYOUT_THICKNESS_RIGHT = LayoutService.ScaleSizeH(10);
            LayoutService.VIEWNOTINSURED_STACKLAYOUT_SPACING = LayoutService.ScaleSizeV(5);
            LayoutService.VIEWNOTINSURED_IMAGE_WIDTH = LayoutService.ScaleSizeH(50);

            LayoutService.VIEWWELCOME_STACKLAYOUT_SPACING_HEIGHT = LayoutService.ScaleSizeV(15);
            LayoutService.VIEWWELCOME_STACKLAYOUT_THICKNESS_TOP = LayoutService.ScaleSizeV(35);
            LayoutService.VIEWWELCOME_GRID_THICKNESS_HORIZ_FONT_SIZE = LayoutService.ScaleSizeV(40);
            LayoutService.VIEWWELCOME_GRID_THICKNESS_HORIZ = LayoutService.ScaleSizeV(80);
            LayoutService.VIEWWELCOME_GRID_THICKNESS_VERT = LayoutService.ScaleSizeV(5);
            LayoutService.VIEWWELCOME_STACKLAYOUT_IMAGE_WIDTH = LayoutService.ScaleSizeV(70);
            LayoutService.VIEWWELCOME_STACKLAYOUT_IMAGE_HEIGHT = LayoutService.ScaleSizeV(70);
            // Assigned a second time; since the statements run in order, this ScaleSizeV(10)
            // result replaces the ScaleSizeV(15) value set a few lines earlier.
            LayoutService.VIEWWELCOME_STACKLAYOUT_SPACING_HEIGHT = LayoutService.ScaleSizeV(10);
            LayoutService.VIEWWELCOME_STACKLAYOUT_STACKLAYOUT_0_THICKNESS_H = LayoutService.ScaleSizeH(30);
            LayoutService.VIEWWELCOME_STACKLAYOUT_STACKLAYOUT_1_THICKNESS_H = LayoutService.ScaleSizeH(20);

            LayoutService.ABOUTMENU_STACKLAYOUT_PADDING_VERTICAL = LayoutService.ScaleSizeV(10);
            LayoutService.ABOUTMENU_GRID_PADDING_VERTICAL = LayoutService.ScaleSizeV(0);

            LayoutService.PROFILEVIEW_GRID_1_COLUMNDEFINITION_1_WIDTH = LayoutService.ScaleSizeH(65);

            LayoutService.VIEWMENU_LOGOSIZE = LayoutService.ScaleSizeV(60);
            LayoutService.VIEWMENU_STACKLAYOUT_LABEL_FONT_SIZE = LayoutService.ScaleSizeV(22);
            LayoutService.VIEWMENU_VIEW_IMAGEBTN_1_ICONSIZE = LayoutService.ScaleSizeV(35);
            LayoutService.VIEWMENU_VIEW_IMAGEBTN_2_ICONSIZE = LayoutService.ScaleSizeV(35);
            LayoutService.VIEWMENU_VIEW_IMAGEBTN_3_ICONSIZE = LayoutService.ScaleSizeV(35);
            LayoutService.VIEWMENU_VIEW_IMAGEBTN_4_ICONSIZE = LayoutService.ScaleSizeV(25);

            LayoutService.TITLEVIEWS_ICON_HEIGHT = LayoutService.ScaleSizeV(50);
            LayoutService.TITLEVIEWS_CREATESENTTITLE_IMAGE_HEIGHT = LayoutService.ScaleSizeV(35);
            
            // The values from here through the dialog settings are raw numbers, identical on every
            // screen size.
            LayoutService.SACONTENTPAGE_VIEWHEADER_HEADER_PADDING_TOP = 0;
            
            LayoutService.DIALOGVIEW_BTOK_BORDERRADIUS = 1;
            LayoutService.DIALOGVIEW_BTCANCEL_BORDERRADIUS = 1;
            // Passed as -1 directly, with no scaling applied to the negative spacing.
            LayoutService.DIALOGVIEW_TOOLBAR_COLUMNSPACING = -1;
            // A fixed bottom padding of 150 regardless of screen height.
            LayoutService.DIALOGVIEW_VIEW_PADDING_BOTTOM = 150;

            LayoutService.IMAGEBUTTON_FONT_SIZE = LayoutService.ScaleSizeV(14);
            
            LayoutService.VIEWSENDFAIL_CONTENT_PADDING_H = LayoutService.ScaleSizeH(25);
            LayoutService.VIEWSENDFAIL_CONTENT_SPACING = LayoutService.ScaleSizeV(5);
            LayoutService.VIEWSENDFAIL_CONTENT_IMAGE_SCALEH = LayoutService.ScaleSizeH(40);
            LayoutService.VIEWSENDFAIL_CONTENTVIEW_PADDING_H = LayoutService.ScaleSizeH(6);
            LayoutService.VIEWSENDFAIL_STACKLAYOUT_PADDING = LayoutService.ScaleSizeH(5);
            // Uses the horizontal factor even though it is a spacing, unlike
            // VIEWSENDFAIL_CONTENT_SPACING above, which uses ScaleSizeV.
            LayoutService.VIEWSENDFAIL_STACKLAYOUT_SPACING = LayoutService.ScaleSizeH(10);
            LayoutService.VIEWSENDFAIL_STACKLAYOUT_WIDTHREQUEST = LayoutService.ScaleSizeH(110);
            LayoutService.VIEWSENDFAIL_STACKLAYOUT_LABEL_WIDTH = LayoutService.ScaleSizeH(130);
            LayoutService.VIEWSENDFAIL_STACKLAYOUT_LABEL_HEIGHT = LayoutService.ScaleSizeV(40);
            
            LayoutService.VIEWSENDFAIL_BTSENDAGAIN_FONTSIZE = LayoutService.ScaleSizeV(15);
        }
    }
}
