/*
 * Derives per-screen layout sizes for a 320 x 480 reference screen and stores them in the static
 * fields of LayoutService, where the shared UI reads them. It reads ScreenWidth and ScreenHeight,
 * which must already hold the screen size, and turns them into ScaleFactorX and ScaleFactorY. Most
 * fields then pass a reference size through ScaleSizeV for heights, vertical padding and fonts, or
 * through ScaleSizeH for widths and horizontal padding. Some fields are plain constants instead.
 * The order of assignments matters wherever one field copies another.
 */
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using CyneZo.Framework.Logging;
using EvneTra.UI;
using EvneTra.UI.Services;

namespace EvneTra.AndroidDevice {    
    /// <summary>
    /// This layout profile sets the LayoutService values through one static entry point.
    /// </summary>
    public class DeviceLayout1 : AndroidDevice.DeviceLayout {
        /// <summary>
        /// Fields that this method does not assign keep whatever value LayoutService already held.
        /// </summary>
        internal static void InitDevice(DisplayMetrics metrics) {
            // This lower spacer is a fixed number and does not scale. It is only used in the
            // content height below.
            var iLowerSpacer = 25;
            // The scale factors are set before any ScaleSizeV/ScaleSizeH call below. The reference
            // screen is 320 x 480, so a 640 x 960 screen gives factors of 2.0 and 2.0.
            LayoutService.ScaleFactorX = LayoutService.ScreenWidth / 320.0;
            // The two factors are independent, so proportions follow the screen shape. For
            // example, 720 x 1280 gives an X factor of 2.25 and a Y factor of about 2.667.
            LayoutService.ScaleFactorY = LayoutService.ScreenHeight / 480.0;


            // The header height is subtracted from ContentHeight below, so it must be set first.
            LayoutService.HeaderHeight = LayoutService.ScaleSizeV(50.0);
            LayoutService.BottomBarHeight = LayoutService.ScaleSizeV(80.0);
            // Content height is the screen height minus the header and a fixed 25-unit lower
            // spacer. The bottom bar is not subtracted. For example, 960 - 100 - 25 = 835.
            LayoutService.ContentHeight = LayoutService.ScreenHeight - LayoutService.HeaderHeight - iLowerSpacer;
            // Each FONT_SIZE_n field is set from the argument passed here, not from the number in
            // its name. Read the argument to know the actual size.
            LayoutService.FONT_SIZE_26 = LayoutService.ScaleSizeV(26);
            // FONT_SIZE_24 gets the same scaled size as FONT_SIZE_20.
            LayoutService.FONT_SIZE_24 = LayoutService.ScaleSizeV(20);
            LayoutService.FONT_SIZE_22 = LayoutService.ScaleSizeV(22);
            LayoutService.FONT_SIZE_20 = LayoutService.ScaleSizeV(20);
            LayoutService.FONT_SIZE_19 = LayoutService.ScaleSizeV(19);
            LayoutService.FONT_SIZE_18 = LayoutService.ScaleSizeV(18);
            // FONT_SIZE_16 is built from 13, which is smaller than FONT_SIZE_15.
            LayoutService.FONT_SIZE_16 = LayoutService.ScaleSizeV(13);
            LayoutService.FONT_SIZE_15 = LayoutService.ScaleSizeV(15);
            LayoutService.FONT_SIZE_14 = LayoutService.ScaleSizeV(14);
            // FONT_SIZE_12 gets the same scaled size as FONT_SIZE_10.
            LayoutService.FONT_SIZE_12 = LayoutService.ScaleSizeV(10);
            LayoutService.FONT_SIZE_11 = LayoutService.ScaleSizeV(11);
            LayoutService.FONT_SIZE_10 = LayoutService.ScaleSizeV(10);


            LayoutService.ARCHIVEVIEW_GRID_ROW_HEIGHT = LayoutService.ScaleSizeV(40);

            LayoutService.VIEWLOGIN_GRID_COL_WIDTH_0 = LayoutService.ScaleSizeH(54);

            LayoutService.VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_CONTENTVIEW_THICKNESS_TOP = LayoutService.ScaleSizeV(10);
            LayoutService.VIEWLOGIN2_STACKLAYOUT_SPACING_HEIGTH = LayoutService.ScaleSizeV(6);
            // This vertical thickness is zero whatever the screen size.
            LayoutService.VIEWLOGIN2_STACKLAYOUT_THICKNESS_V = 0;

            LayoutService.VIEWNOTINSURED_STACKLAYOUT_THICKNESS_LEFT = LayoutService.ScaleSizeH(10);
            LayoutService.VIEWNOTINSURED_STACKLAYOUT_THICKNESS_TOP = LayoutService.ScaleSizeV(40);
            LayoutService.VIEWNOTINSURED_STACKLAYOUT_THICKNESS_RIGHT = LayoutService.ScaleSizeH(10);
            LayoutService.VIEWNOTINSURED_STACKLAYOUT_SPACING = LayoutService.ScaleSizeV(5);
            LayoutService.VIEWNOTINSURED_IMAGE_WIDTH = LayoutService.ScaleSizeH(50);

            LayoutService.VIEWSUCCESSREGISTRIERUNG_STACKLAYOUT_THICKNESS_H = LayoutService.ScaleSizeH(24);

            LayoutService.VIEWWELCOME_STACKLAYOUT_IMAGE_WIDTH = LayoutService.ScaleSizeH(60);
            LayoutService.VIEWWELCOME_STACKLAYOUT_IMAGE_HEIGHT = LayoutService.ScaleSizeV(60);
            LayoutService.VIEWWELCOME_GRID_ROWSPACING = LayoutService.ScaleSizeV(5);
            LayoutService.VIEWWELCOME_GRID_THICKNESS_HORIZ = LayoutService.ScaleSizeH(76);
            LayoutService.VIEWWELCOME_GRID_THICKNESS_VERT = LayoutService.ScaleSizeV(20);
            LayoutService.VIEWWELCOME_GRID_ROW_1_HEIGHT = LayoutService.ScaleSizeV(30);
            // The zero arguments keep these edges at zero after scaling.
            LayoutService.VIEWWELCOME_STACKLAYOUT_THICKNESS_LEFT = LayoutService.ScaleSizeH(0);
            LayoutService.VIEWWELCOME_STACKLAYOUT_THICKNESS_TOP = LayoutService.ScaleSizeV(25);
            LayoutService.VIEWWELCOME_STACKLAYOUT_THICKNESS_RIGHT = LayoutService.ScaleSizeH(0);
            LayoutService.VIEWWELCOME_STACKLAYOUT_THICKNESS_BOTTOM = LayoutService.ScaleSizeV(0);
            LayoutService.VIEWWELCOME_STACKLAYOUT_SPACING_HEIGHT = LayoutService.ScaleSizeV(4);
            LayoutService.VIEWWELCOME_STACKLAYOUT_STACKLAYOUT_0_THICKNESS_H = LayoutService.ScaleSizeH(48);
            LayoutService.VIEWWELCOME_STACKLAYOUT_STACKLAYOUT_0_THICKNESS_TOP = LayoutService.ScaleSizeV(5);
            LayoutService.VIEWWELCOME_STACKLAYOUT_STACKLAYOUT_0_THICKNESS_BOTTOM = LayoutService.ScaleSizeV(0);
            LayoutService.VIEWWELCOME_STACKLAYOUT_STACKLAYOUT_1_THICKNESS_H = LayoutService.ScaleSizeH(16);

            // These values are plain constants and do not follow the screen size.
            LayoutService.ABOUTMENU_GRID_ROWDEFINITIONS_1_HEIGHT = 2;    
            // This width is fixed at 54, while VIEWLOGIN_GRID_COL_WIDTH_0 scales from the same 54.
            LayoutService.PROFILEVIEW_GRID_1_COLUMNDEFINITION_1_WIDTH = 54;
            // From here on, the profile view sizes scale with the screen again.
            LayoutService.PROFILEVIEW_GRID_2_HEIGHT_2 = LayoutService.ScaleSizeV(70);
            LayoutService.PROFILEVIEW_STACKLAYOUT_3_BUTTON_WIDTH = LayoutService.ScaleSizeH(150);
            LayoutService.PROFILEVIEW_STACKLAYOUT_2_BUTTON_WIDTH = LayoutService.ScaleSizeH(110);
            LayoutService.PROFILEVIEW_STACKLAYOUT_2_BACKBUTTON_WIDTH = LayoutService.ScaleSizeH(110);
            LayoutService.PROFILEVIEW_STACKLAYOUT_2_SPACING = LayoutService.ScaleSizeH(10);

            // The logo size stays fixed at 50, while the menu icons below scale with the height.
            LayoutService.VIEWMENU_LOGOSIZE = 50;
            // This copies FONT_SIZE_18, so it must stay after that field is assigned above.
            LayoutService.VIEWMENU_STACKLAYOUT_LABEL_FONT_SIZE = LayoutService.FONT_SIZE_18;
            LayoutService.VIEWMENU_VIEW_IMAGEBTN_1_ICONSIZE = LayoutService.ScaleSizeV(35);
            LayoutService.VIEWMENU_VIEW_IMAGEBTN_2_ICONSIZE = LayoutService.ScaleSizeV(35);
            LayoutService.VIEWMENU_VIEW_IMAGEBTN_3_ICONSIZE = LayoutService.ScaleSizeV(35);
            // The fourth menu icon uses a smaller base of 25 instead of 35.
            LayoutService.VIEWMENU_VIEW_IMAGEBTN_4_ICONSIZE = LayoutService.ScaleSizeV(25);
            LayoutService.VIEWMENU_STACKLAYOUT_SPACING = LayoutService.ScaleSizeV(5);

            // The icon height starts from the same base of 50 as HeaderHeight, so on a 2.0 Y
            // factor both come to 100.
            LayoutService.TITLEVIEWS_ICON_HEIGHT = LayoutService.ScaleSizeV(50);
            LayoutService.TITLEVIEWS_CREATESENTTITLE_IMAGE_HEIGHT = LayoutService.ScaleSizeV(35);


            // Top and bottom paddings scale with the height and right padding with the width. On a
            // 640 x 960 screen, each becomes 16 or 40.
            LayoutService.SACONTENTPAGE_VIEWHEADER_EXITICON_PADDING_TOP = LayoutService.ScaleSizeV(8);
            LayoutService.SACONTENTPAGE_VIEWHEADER_EXITICON_PADDING_RIGHT = LayoutService.ScaleSizeH(20);
            LayoutService.SACONTENTPAGE_VIEWHEADER_EXITICON_PADDING_BOTTOM = LayoutService.ScaleSizeV(8);
            LayoutService.SACONTENTPAGE_VIEWHEADER_HEADER_PADDING_TOP = LayoutService.ScaleSizeV(5);
            // The check button font uses base 11, so it matches FONT_SIZE_11.
            LayoutService.CHECKBUTTON_FONT_SIZE = LayoutService.ScaleSizeV(11);

            // These editor and image-button sizes are fixed and unscaled on this layout.
            LayoutService.DATAEDITOR_HEIGTH = 33;
            LayoutService.IMAGEBUTTON_FONT_SIZE = 12;
            LayoutService.IMAGEBUTTON_PAD = 10;
            LayoutService.IMAGEBUTTON_IMG_HEIGHT = 33;

            // This horizontal padding scales with the width, as its neighbours do.
            LayoutService.VIEWSENDFAIL_CONTENT_PADDING_H = LayoutService.ScaleSizeH(10);
            LayoutService.VIEWVERBINDUNGNICHTMOEGLICH_STACKLAYOUT_THICKNESS_HORIZ = LayoutService.ScaleSizeH(10);
            LayoutService.VIEWSENDFAIL_STACKLAYOUT_SPACING = LayoutService.ScaleSizeH(10);
            LayoutService.VIEWSENDFAIL_STACKLAYOUT_WIDTHREQUEST = LayoutService.ScaleSizeH(100);
            // This font size scales with the height, like the FONT_SIZE fields.
            LayoutService.VIEWSENDFAIL_BTSENDAGAIN_FONTSIZE = LayoutService.ScaleSizeV(12);

        }
    }
}
