/*
 * Holds the app's layout numbers as public static fields, grouped by name prefix per screen or
 * control, plus two helpers that scale a size by a horizontal or a vertical factor. ScaleSizeH and
 * ScaleSizeV read ScaleFactorX or ScaleFactorY at each call and truncate the product to int. Both
 * factors start at 1, so until some caller assigns them the helpers return their input with the
 * fraction dropped. None of the fields is const or readonly, so any code can reassign them at
 * runtime, and later reads see the new value. A scaled result is computed only at the moment it is
 * asked for, so factors must be set before sizes are scaled; values scaled earlier do not change
 * when a factor changes.
 */
using Xamarin.Forms;

namespace EvneTra.UI.Services
{
    /// <summary>
    /// As a static class it has no instances, and every member is shared by the whole process.
    /// Field initializers run in declaration order when the type is first initialized, which
    /// matters for the one field initialized from another.
    /// </summary>
    public static class LayoutService
    {
        //  the phone screens are 320 x 480 (orig. version) and 320 x 568 (at least iPhone)

        /// <summary>
        /// Animations are played back when a user navigates between the items of the application. 
        /// To define the animation length, use this property. (in milliseconds)
        /// </summary>
        public static uint AnimateTime = 1000;
        /// <summary>
        /// Sizes here are stored unscaled. A caller that wants a size adapted to the device has to
        /// pass it through ScaleSizeH or ScaleSizeV itself, since nothing in this class applies the
        /// factors to the fields.
        /// </summary>
        public static int BottomBarHeight = 86;
        
        /// <summary>
        /// 514 equals ScreenHeight 568 minus HeaderHeight 54, but no code links the three fields,
        /// so changing one of them leaves the others as they are.
        /// </summary>
        public static int ContentHeight = 514;
        public static int DETECTION_LINE_WIDTH = 5;
        public static int HeaderHeight = 54;
        /// <summary>
        /// 900 is almost three times ScreenWidth of 320, so this limit is not derived from the
        /// screen size fields and does not follow them.
        /// </summary>
        public static int MaxPhotoWidth = 900;
        public static int ScreenHeight = 568;
        public static int ScreenWidth = 320;
        /// <summary>
        /// Thumbnails start square at 40 by 40; the two fields are independent, so changing only
        /// one makes the thumbnail non-square.
        /// </summary>
        public static int ThumbnailHeight = 40;
        public static int ThumbnailWidth = 40;
        /// <summary>
        /// Multiplies by the current ScaleFactorX and casts to int, which truncates toward zero:
        /// with factor 1.5 a size of 31 gives 46.5 and returns 46, with factor 1 a size of 86
        /// returns 86, and 0.7 returns 0. A factor of 0 turns every size into 0. A product outside
        /// the int range gives an unspecified value under the default unchecked conversion.
        /// </summary>
        public static int ScaleSizeH(double size)
        {
            return (int) (size * ScaleFactorX);
        }
        /// <summary>
        /// Same as ScaleSizeH but uses ScaleFactorY. Truncation is toward zero, not downward: 54 at
        /// factor 0.9 gives 48.6 and returns 48, while -2.5 returns -2, not -3.
        /// </summary>
        public static int ScaleSizeV(double size)
        {
            return (int) (size * ScaleFactorY);
        }
     
        /// <summary>
        /// These values describe one circle and must be kept consistent by hand. The centre X of
        /// 118 is the top-left X of 87 plus the radius of 31, the centre Y of 81 is 50 plus 31, and
        /// D of 62 is twice R. Changing R without also updating the other five breaks those
        /// relations.
        /// </summary>
        public static float OutBoxIcon_C_X = 118;
        public static float OutBoxIcon_C_Y = 81;
        public static float OutBoxIcon_D = 62;
        /// <summary>
        /// Two separate font sizes, 50 and 45. They are set apart from the FONT_SIZE_n series and
        /// are not derived from it.
        /// </summary>
        public static int OUTBOXICON_FONTSIZE_9 = 50;
        public static int OUTBOXICON_FONTSIZE_99 = 45;
        public static float OutBoxIcon_R = 31;
        public static float OutBoxIcon_TL_X = 87;
        public static float OutBoxIcon_TL_Y = 50;
        /// <summary>
        /// A double that starts at 1. Neither ScaleSizeH nor ScaleSizeV reads it, so changing it
        /// has no effect on their results.
        /// </summary>
        public static double FontScale = 1;

        /// <summary>
        /// Each FONT_SIZE_n starts out holding n, so the name states the value. Because the fields
        /// can be reassigned, code that changes one at runtime makes the name and the value
        /// disagree for every later reader.
        /// </summary>
        public static int FONT_SIZE_8 = 8;
        public static int FONT_SIZE_10 = 10;
        public static int FONT_SIZE_11 = 11;
        public static int FONT_SIZE_12 = 12;
        public static int FONT_SIZE_14 = 14;
        public static int FONT_SIZE_15 = 15;
        public static int FONT_SIZE_16 = 16;
        public static int FONT_SIZE_18 = 18;
        public static int FONT_SIZE_19 = 19;
        public static int FONT_SIZE_20 = 20;
        public static int FONT_SIZE_22 = 22;
        public static int FONT_SIZE_24 = 24;
        public static int FONT_SIZE_26 = 26;


        /// <summary>
        /// From here the fields are grouped by a prefix that names a screen or control, followed by
        /// the element and property. All of them are plain numbers with no link to each other
        /// unless stated below.
        /// </summary>
        public static int CAPTUREVIEW_BACKBUTTON_FONTSIZE = 12;
        public static int ARCHIVEITEM_CONTENTVIEW_PADDING = 0;
        public static int ARCHIVEITEM_GRID_COLUMNSPACING = 1;
        public static int ARCHIVEITEM_GRID_PADDING = 0;
        public static int ARCHIVEITEM_GRID_ROWSPACING = 0;
        public static int ARCHIVEITEM_IMAGE_HEIGHT = 28;
        public static int ARCHIVEITEM_ITEMHEIGHT = 67;
        public static int ARCHIVEITEM_STACKLAYOUT_PADDING = 12;
        public static int ARCHIVEITEM_STACKLAYOUT_SPACING = 5;
        public static int ARCHIVEITEM_TOOLWIDTH = 80;
        /// <summary>
        /// The value is copied from FONT_SIZE_11 once, during type initialization, giving 11. Later
        /// assignments to FONT_SIZE_11 do not reach this field. Because initializers run in
        /// declaration order, this line only gets 11 while FONT_SIZE_11 is declared above it;
        /// moving it below would make it read 0.
        /// </summary>
        public static int CREATECONTENT_DATE_FONT_SIZE = FONT_SIZE_11;
        public static int CREATECONTENT_GRID_PADDING = 10;
        public static int CREATECONTENT_IMAGE_WIDTHREQUEST = 50;
        public static int ARCHIVEVIEW_GRID_COLUMN = 0;
        public static int ARCHIVEVIEW_GRID_ROW = 0;
        public static int ARCHIVEVIEW_GRID_ROW_HEIGHT = 40;
        public static int ARCHIVEVIEW_IMAGE_CONTAINER_WIDTH = 40;
        public static int ARCHIVEVIEW_IMAGE_HEIGHT = 30;
        public static int ARCHIVEVIEW_IMAGE_WIDTH = 30;
        public static int ARCHIVEVIEW_STACKLAYOUT_THICKNESS_HEIGHT = 5;
        public static int DOCVIEW_BTBACK_HEIGHT = 50;
        public static int DOCVIEW_BTBACK_WIDTH = 100;
        public static int DOCVIEW_GRID_PADDING_HORIZ = 10;
        public static int DOCVIEW_GRID_ROW_HEIGHT_1 = 100;
        public static int IMAGEEDITVIEW_BTSEND_GRID_COLUMN = 0;
        public static int IMAGEEDITVIEW_BTSEND_GRID_PADDING = 18;
        public static int IMAGEEDITVIEW_BTSEND_GRID_ROW = 5;
        public static int IMAGEEDITVIEW_GETTOOLBAR_BACKBUTTON_VECTORSIZE = 30;
        public static int IMAGEEDITVIEW_GETTOOLBAR_CONTENTVIEW_PADDING_H = 20;
        public static int IMAGEEDITVIEW_GETTOOLBAR_CONTENTVIEW_PADDING_V = 0;
        public static int IMAGEEDITVIEW_GRID_ROWSPACING = 0;
        public static int IMAGEEDITVIEW_HEIGHT = 111;
        public static int VIEWDOCTYP_BTAU_ICONSIZE = 50;
        public static int VIEWDOCTYP_BTIM_ICONSIZE = 50;
        public static int VIEWDOCTYP_CONTENT_PADDING_H = 25;
        public static int VIEWDOCTYP_CONTENT_PADDING_V = 0;
        public static int VIEWDOCTYP_CONTENT_ROWSPACING = 50;
        public static int VIEWDOCTYP_STACKLAYOUT_THICKNESS_WIDTH = 10;
        public static int VIEWDATENABGLEICH_CONTENT_PADDING_H = 5;
        public static int VIEWDATENABGLEICH_CONTENT_PADDING_V = 150;
        public static int VIEWDATENABGLEICH_CONTENT_SPACING = 10;
        public static int VIEWLOGIN_BTNEXT_WIDTH = 100;
        public static int VIEWLOGIN_CONTENTVIEW_THICKNESS_H = 100;
        public static int VIEWLOGIN_CONTENTVIEW_THICKNESS_V = 5;
        public static int VIEWLOGIN_DOCSIZE = 10;
        public static int VIEWLOGIN_GRID_COL_WIDTH_0 = 50;
        public static int VIEWLOGIN_GRID_COL_WIDTH_2 = 30;
        public static int VIEWLOGIN_GRID_ROW_HEIGHT_0 = 35;
        public static int VIEWLOGIN_GRID_ROW_HEIGHT_1 = 35;
        public static int VIEWLOGIN_STACKLAYOUT_SPACING = 10;
        public static int VIEWLOGIN_STACKLAYOUT_STACKLAYOUT_THICKNESS_H = 40;
        public static int VIEWLOGIN_STACKLAYOUT_STACKLAYOUT_THICKNESS_V = 0;
        public static int VIEWLOGIN_STACKLAYOUT_THICKNESS_H = 15;
        public static int VIEWLOGIN_STACKLAYOUT_THICKNESS_V = 10;
        public static int VIEWLOGIN2_BTNACCEPTDATENSCHUTZ_HEIGHT = 40;
        public static int VIEWLOGIN2_BTNACCEPTSBK_HEIGHT = 40;
        public static int VIEWLOGIN2_BUTTON_FONT_SIZE = 15;
        public static int VIEWLOGIN2_STACKLAYOUT_SPACING_HEIGTH = 10;
        public static int VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_1_PADDING = 0;
        public static int VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_1_SPACING_HEIGTH = 5;
        public static int VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_CONTENTVIEW_THICKNESS_BOTTOM = 0;
        public static int VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_CONTENTVIEW_THICKNESS_TOP = 10;
        public static int VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_SPACING = 10;
        public static int VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_THICKNESS_BOTTOM = 0;
        public static int VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_THICKNESS_LEFT = 20;
        public static int VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_THICKNESS_RIGHT = 10;
        public static int VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_THICKNESS_TOP = 0;
        public static int VIEWLOGIN2_STACKLAYOUT_THICKNESS_H = 20;
        public static int VIEWLOGIN2_STACKLAYOUT_THICKNESS_V = 20;
        public static int VIEWNOTINSURED_IMAGE_WIDTH = 60;
        public static int VIEWNOTINSURED_STACKLAYOUT_SPACING = 10;
        public static int VIEWNOTINSURED_STACKLAYOUT_THICKNESS_BOTTOM = 0;
        public static int VIEWNOTINSURED_STACKLAYOUT_THICKNESS_LEFT = 10;
        public static int VIEWNOTINSURED_STACKLAYOUT_THICKNESS_RIGHT = 10;
        public static int VIEWNOTINSURED_STACKLAYOUT_THICKNESS_TOP = 50;
        public static int VIEWNOTINSURED_WEBVIEW_HEIGHT = 300;
        public static int VIEWNOTINSURED_WEBVIEW_WIDTH = 10;
        public static int VIEWSUCCESSREGISTRIERUNG_IMAGE_WIDTH = 60;
        public static int VIEWSUCCESSREGISTRIERUNG_STACKLAYOUT_SPACING = 10;
        public static int VIEWSUCCESSREGISTRIERUNG_STACKLAYOUT_THICKNESS_H = 40;
        public static int VIEWSUCCESSREGISTRIERUNG_STACKLAYOUT_THICKNESS_V = 150;
        public static int VIEWVERBINDUNGNICHTMOEGLICH_IMAGE_WIDTH = 60;
        public static int VIEWVERBINDUNGNICHTMOEGLICH_STACKLAYOUT_SPACING = 10;
        public static int VIEWVERBINDUNGNICHTMOEGLICH_STACKLAYOUT_THICKNESS_HORIZ = 15;
        public static int VIEWVERBINDUNGNICHTMOEGLICH_STACKLAYOUT_THICKNESS_VERTICAL = 150;
        public static int VIEWWELCOME_GRID_ROW_1_HEIGHT = 40;
        public static int VIEWWELCOME_GRID_ROWSPACING = 5;
        public static int VIEWWELCOME_GRID_THICKNESS_HORIZ = 76;
        /// <summary>
        /// Holds the same 76 as VIEWWELCOME_GRID_THICKNESS_HORIZ above, but it is a separate field,
        /// so changing one leaves the other at 76.
        /// </summary>
        public static int VIEWWELCOME_GRID_THICKNESS_HORIZ_FONT_SIZE = 76;

        public static int VIEWWELCOME_GRID_THICKNESS_VERT = 20;
        public static int VIEWWELCOME_STACKLAYOUT_IMAGE_HEIGHT = 80;
        public static int VIEWWELCOME_STACKLAYOUT_IMAGE_WIDTH = 80;
        public static int VIEWWELCOME_STACKLAYOUT_SPACING_HEIGHT = 10;
        public static int VIEWWELCOME_STACKLAYOUT_STACKLAYOUT_0_THICKNESS_BOTTOM = 0;
        public static int VIEWWELCOME_STACKLAYOUT_STACKLAYOUT_0_THICKNESS_H = 48;
        public static int VIEWWELCOME_STACKLAYOUT_STACKLAYOUT_0_THICKNESS_TOP = 5;
        public static int VIEWWELCOME_STACKLAYOUT_STACKLAYOUT_1_THICKNESS_H = 16;
        public static int VIEWWELCOME_STACKLAYOUT_THICKNESS_BOTTOM = 0;
        public static int VIEWWELCOME_STACKLAYOUT_THICKNESS_LEFT = 0;
        public static int VIEWWELCOME_STACKLAYOUT_THICKNESS_RIGHT = 0;
        public static int VIEWWELCOME_STACKLAYOUT_THICKNESS_TOP = 25;
        /// <summary>
        /// The ABOUTMENU column and row definition values are stored as ints except rows 1 and 4.
        /// Those two are doubles so that the fractional values 1.5 and 0.5 are kept.
        /// </summary>
        public static int ABOUTMENU_GRID_COLUMNDEFINITIONS_1_WIDTH = 1;
        public static int ABOUTMENU_GRID_COLUMNDEFINITIONS_2_WIDTH = 1;
        public static int ABOUTMENU_GRID_PADDING_HORIZ = 0;
        public static int ABOUTMENU_GRID_PADDING_VERTICAL = 20;
        /// <summary>
        /// 1.5 is three times the 0.5 of row 4 and one and a half times rows 2 and 3. All four rows
        /// together add up to 4.
        /// </summary>
        public static double ABOUTMENU_GRID_ROWDEFINITIONS_1_HEIGHT = 1.5;
        public static int ABOUTMENU_GRID_ROWDEFINITIONS_2_HEIGHT = 1;
        public static int ABOUTMENU_GRID_ROWDEFINITIONS_3_HEIGHT = 1;
        public static double ABOUTMENU_GRID_ROWDEFINITIONS_4_HEIGHT = 0.5;
        public static int ABOUTMENU_GRID_ROWSPACING = 0;
        public static int ABOUTMENU_STACKLAYOUT_PADDING_HORIZ = 20;
        public static int ABOUTMENU_STACKLAYOUT_PADDING_VERTICAL = 20;
        public static int ABOUTMENU_STACKLAYOUT_SPACING = 10;
        public static int INFOVIEWBACK_CONTENT_PADDING_1 = 0;
        public static int INFOVIEWBACK_CONTENT_PADDING_2 = 10;
        public static int INFOVIEWBACK_CONTENT_ROWDEF_HEIGHT_1 = 50;
        public static int INFOVIEWBACK_CONTENT_ROWDEF_HEIGHT_2 = 1;
        public static int INFOVIEWBACK_CONTENT_ROWSPACING = 0;
        public static int INFOVIEWBACK_CONTENT_STACKLAYOUT_CONTENTVIEW_PADDING_BOTTOM = 0;
        public static int INFOVIEWBACK_CONTENT_STACKLAYOUT_CONTENTVIEW_PADDING_LEFT = 0;
        public static int INFOVIEWBACK_CONTENT_STACKLAYOUT_CONTENTVIEW_PADDING_RIGHT = 0;
        public static int INFOVIEWBACK_CONTENT_STACKLAYOUT_CONTENTVIEW_PADDING_TOP = 5;
        public static int INFOVIEWBACK_CONTENT_STACKLAYOUT_IMAGE_HORIZ = 30;
        public static int INFOVIEWBACK_CONTENT_STACKLAYOUT_PADDING_BOTTOM = 10;
        public static int INFOVIEWBACK_CONTENT_STACKLAYOUT_PADDING_LEFT = 10;
        public static int INFOVIEWBACK_CONTENT_STACKLAYOUT_PADDING_RIGHT = 0;
        public static int INFOVIEWBACK_CONTENT_STACKLAYOUT_PADDING_TOP = 0;
        public static int INFOVIEWCLOSE_CONTENT_CHILDREN_IMAGE_WIDTH = 27;
        public static int INFOVIEWCLOSE_CONTENT_PADDING_1 = 20;
        public static int INFOVIEWCLOSE_CONTENT_PADDING_2 = 15;
        public static int INFOVIEWCLOSE_CONTENT_ROWSPACING = 0;
        public static int PROFILEVIEW_CONTENTVIEW_PADDING_1 = 5;
        public static int PROFILEVIEW_CONTENTVIEW_PADDING_2 = 0;
        public static int PROFILEVIEW_GRID_1_COLUMNDEFINITION_1_WIDTH = 50;
        public static int PROFILEVIEW_GRID_1_COLUMNDEFINITION_2_WIDTH = 1;
        public static int PROFILEVIEW_GRID_1_LABEL_HEIGHT = 40;
        public static int PROFILEVIEW_GRID_1_ROWDEFINITION_HEIGHT = 40;
        public static int PROFILEVIEW_GRID_2_HEIGHT_1 = 1;
        public static int PROFILEVIEW_GRID_2_HEIGHT_2 = 50;
        public static int PROFILEVIEW_GRID_2_PADDING = 10;
        public static int PROFILEVIEW_STACKLAYOUT_2_BACKBUTTON_FONT_SIZE = 16;
        public static int PROFILEVIEW_STACKLAYOUT_2_BACKBUTTON_WIDTH = 130;
        public static int PROFILEVIEW_STACKLAYOUT_2_BUTTON_WIDTH = 130;
        public static int PROFILEVIEW_STACKLAYOUT_2_SPACING = 10;
        public static int PROFILEVIEW_STACKLAYOUT_3_BUTTON_WIDTH = 150;
        public static int VIEWMENU_BUTTON_PADDING_H = 60;
        public static int VIEWMENU_BUTTON_PADDING_V = 0;
        public static int VIEWMENU_GRID_2_COLUMNDEFINITION_1_WIDTH = 1;
        public static int VIEWMENU_GRID_2_COLUMNDEFINITION_2_WIDTH = 1;
        public static int VIEWMENU_GRID_2_COLUMNSPACING = 0;
        /// <summary>
        /// Declared as a double while rows 2 and 3 are ints. At 2.0 this row's value is twice each
        /// of the other two.
        /// </summary>
        public static double VIEWMENU_GRID_2_ROWDEFINITION_1_HEIGHT = 2.0;
        public static int VIEWMENU_GRID_2_ROWDEFINITION_2_HEIGHT = 1;
        public static int VIEWMENU_GRID_2_ROWDEFINITION_3_HEIGHT = 1;
        public static int VIEWMENU_GRID_2_ROWSPACING = 10;
        public static int VIEWMENU_LOGOSIZE = 70;
        public static int VIEWMENU_MSQ_FONT_SIZE = 14;
        /// <summary>
        /// 24 and 18 equal FONT_SIZE_24 and FONT_SIZE_18 but are written as literals. They keep
        /// these values even if those fields are reassigned.
        /// </summary>
        public static int VIEWMENU_QUEUE_FIRSTSTART_FS_1_FONT_SIZE =  24;
        public static int VIEWMENU_QUEUE_FIRSTSTART_FS_2_FONT_SIZE = 18;
        public static int VIEWMENU_QUEUE_FIRSTSTART_GRID_HEIGHTREQUEST = 80;
        public static int VIEWMENU_QUEUE_FIRSTSTART_GRID_IMAGE_HEIGHT = 60;
        public static int VIEWMENU_QUEUE_FIRSTSTART_GRID_PADDING_1 = 0;
        public static int VIEWMENU_QUEUE_FIRSTSTART_GRID_PADDING_2 = 0;
        public static int VIEWMENU_QUEUE_FIRSTSTART_GRID_WIDTHREQUEST = 60;
        public static int VIEWMENU_QUEUE_FIRSTSTART_PH_1 = 5;
        public static int VIEWMENU_QUEUE_FIRSTSTART_PH_2 = 2;
        public static int VIEWMENU_QUEUE_FIRSTSTART_PV_1 = 17;
        public static int VIEWMENU_QUEUE_FIRSTSTART_PV_2 = 20;
        public static int VIEWMENU_STACKLAYOUT_LABEL_FONT_SIZE = 22;
        public static int VIEWMENU_STACKLAYOUT_PADDING_2_HORIZ = 20;
        public static int VIEWMENU_STACKLAYOUT_PADDING_2_VERTICAL = 10;
        public static int VIEWMENU_STACKLAYOUT_SPACING = 10;
        /// <summary>
        /// The first three image buttons share 50 and the fourth uses 40. Each has its own field,
        /// so they can be changed one at a time.
        /// </summary>
        public static int VIEWMENU_VIEW_IMAGEBTN_1_ICONSIZE = 50;
        public static int VIEWMENU_VIEW_IMAGEBTN_2_ICONSIZE = 50;
        public static int VIEWMENU_VIEW_IMAGEBTN_3_ICONSIZE = 50;
        public static int VIEWMENU_VIEW_IMAGEBTN_4_ICONSIZE = 40;
        public static int CREATEEMPTYTITLE_PADDING = 5;
        public static int CREATEEMPTYTITLE_WIDTHREQUEST = 120;
        public static int CREATEINFOTITLE_STACKPANEL_PADDING = 5;
        public static int CREATEINFOTITLE_STACKPANEL_SPACING = 0;
        public static int CREATEINFOTITLE_STACKPANEL_WIDTH = 120;
        public static int CREATEOUTBOXTITLE_STACKPANEL_PADDING = 2;
        public static int CREATEOUTBOXTITLE_STACKPANEL_SPACING = 5;
        public static int TITLEVIEWS_CREATEABOUTTITLE_STACKLAYOUT_HEIGHT = 28;
        public static int TITLEVIEWS_CREATEABOUTTITLE_STACKLAYOUT_PADDING_H = 2;
        public static int TITLEVIEWS_CREATEABOUTTITLE_STACKLAYOUT_PADDING_V = 0;
        public static int TITLEVIEWS_CREATEABOUTTITLE_STACKLAYOUT_SPACING = 5;
        public static int TITLEVIEWS_CREATEAPPTITLE_PADDING = 0;
        public static int TITLEVIEWS_CREATEAPPTITLE_SPACING = 0;
        public static int TITLEVIEWS_CREATEPROFILETITLE_STACKLAYOUT_PADDING = 2;
        public static int TITLEVIEWS_CREATEPROFILETITLE_STACKLAYOUT_SPACING = 5;
        public static int TITLEVIEWS_CREATEPROGRESSTITLE_STACKLAYOUT_IMAGE_HEIGHT = 25;
        public static int TITLEVIEWS_CREATEPROGRESSTITLE_STACKLAYOUT_PADDING_1 = 0;
        public static int TITLEVIEWS_CREATEPROGRESSTITLE_STACKLAYOUT_PADDING_2 = 0;
        public static int TITLEVIEWS_CREATESENTTITLE_IMAGE_HEIGHT = 50;
        public static int TITLEVIEWS_CREATESENTTITLE_PADDING = 2;
        public static int TITLEVIEWS_CREATESENTTITLE_SPACING = 5;
        public static double TITLEVIEWS_ICON_HEIGHT = 50.0;
        public static int SACONTENTPAGE_CONTENTGRID_SPACING = 0;
        public static int SACONTENTPAGE_VIEWHEADER_EXITICON_PADDING_BOTTOM = 8;
        public static int SACONTENTPAGE_VIEWHEADER_EXITICON_PADDING_LEFT = 0;
        public static int SACONTENTPAGE_VIEWHEADER_EXITICON_PADDING_RIGHT = 20;
        public static int SACONTENTPAGE_VIEWHEADER_EXITICON_PADDING_TOP = 8;
        /// <summary>
        /// The three header column widths add up to 60 + 120 + 60 = 240. With left and right header
        /// padding at 0, that is 80 less than ScreenWidth of 320.
        /// </summary>
        public static int SACONTENTPAGE_VIEWHEADER_HEADER_COLUMNDEFINITION_WIDTH_1 = 60;
        public static int SACONTENTPAGE_VIEWHEADER_HEADER_COLUMNDEFINITION_WIDTH_2 = 120;
        public static int SACONTENTPAGE_VIEWHEADER_HEADER_COLUMNDEFINITION_WIDTH_3 = 60;
        public static int SACONTENTPAGE_VIEWHEADER_HEADER_PADDING_BOTTOM = 0;
        public static int SACONTENTPAGE_VIEWHEADER_HEADER_PADDING_LEFT = 0;
        public static int SACONTENTPAGE_VIEWHEADER_HEADER_PADDING_RIGHT = 0;
        public static int SACONTENTPAGE_VIEWHEADER_HEADER_PADDING_TOP = 20;
        public static int SACONTENTPAGE_VIEWHEADER_HEADER_SPACING = 0;
        public static int SACONTENTPAGE_VIEWHEADER_HEADERCONTENT_PADDING = 6;
        public static int BACKBUTTON_HEIGHTREQUEST = 32;
        public static int BACKBUTTON_SPACING = 5;
        /// <summary>
        /// CHECKBUTTON_COLUMN is 5 and CHECKBUTTON_ROW is 0, while CHECKBUTTON_COLUMNDEF_1 holds a
        /// width-like 27. The names differ in kind even though all three are plain ints.
        /// </summary>
        public static int CHECKBUTTON_COLUMN = 5; 
        public static int CHECKBUTTON_COLUMNDEF_1 = 27; 
        public static int CHECKBUTTON_FONT_SIZE = 14;
        public static int CHECKBUTTON_ROW = 0; 
        /// <summary>
        /// 300 is 20 less than ScreenWidth of 320. It is a fixed number, however, and does not
        /// change if ScreenWidth is reassigned.
        /// </summary>
        public static int CHECKBUTTON_WIDTHREQUEST = 300;
        public static int DATAEDITOR_FONTSIZE = 15;
        public static int DATAEDITOR_HEIGTH = 40;
        /// <summary>
        /// The cancel and OK buttons each get their own radius of 0 and border width of 1. Keeping
        /// the two pairs equal has to be done by hand.
        /// </summary>
        public static int DIALOGVIEW_BTCANCEL_BORDERRADIUS = 0;
        public static int DIALOGVIEW_BTCANCEL_BORDERWIDTH = 1;
        public static int DIALOGVIEW_BTCLOSE_WIDTH = 32;
        public static int DIALOGVIEW_BTOK_BORDERRADIUS = 0;
        public static int DIALOGVIEW_BTOK_BORDERWIDTH = 1;
        public static int DIALOGVIEW_GRID_COLUMNDEF_1 = 1;
        /// <summary>
        /// 32 matches DIALOGVIEW_BTCLOSE_WIDTH, but the two are separate fields. Changing the close
        /// button width does not widen this column.
        /// </summary>
        public static int DIALOGVIEW_GRID_COLUMNDEF_2 = 32;
        public static int DIALOGVIEW_GRID_PADDING = 15;
        public static int DIALOGVIEW_MAINGRID_PADDING = 15;
        public static int DIALOGVIEW_TOOLBAR_COLUMNDEF_1 = 1;
        public static int DIALOGVIEW_TOOLBAR_COLUMNDEF_2 = 1;
        public static int DIALOGVIEW_TOOLBAR_COLUMNSPACING = 0;
        public static int DIALOGVIEW_TOOLBAR_ROWSPACING = 0;
        /// <summary>
        /// At 140 this is one of the larger paddings in the class. Like every other field here it
        /// is applied without any scaling from this class.
        /// </summary>
        public static int DIALOGVIEW_VIEW_PADDING_BOTTOM = 140;
        public static int DROPDOWN_FONT_SIZE = 15;
        public static int IMAGEBUTTON_CONTENT_SPACING = 10;
        public static int IMAGEBUTTON_FONT_SIZE = 14;
        public static int IMAGEBUTTON_IMG_HEIGHT = 40;
        public static int IMAGEBUTTON_PAD = 25;
        public static int IMAGEBUTTON_PAD_PRIVACY = 10;
        public static int VIEWINDICATOR_CONTENT_HEIGHT = 75;
        public static int VIEWINDICATOR_CONTENT_PADDING = 20;
        public static int VIEWINDICATOR_CONTENT_SPACING = 10;
        public static int VIEWSENDFAIL_BTSENDAGAIN_FONTSIZE = 15;
        public static int VIEWSENDFAIL_CONTENT_IMAGE_SCALEH = 60;
        public static int VIEWSENDFAIL_CONTENT_PADDING_H = 15;
        public static int VIEWSENDFAIL_CONTENT_PADDING_V = 0;
        public static int VIEWSENDFAIL_CONTENT_SPACING = 10;
        public static int VIEWSENDFAIL_CONTENTVIEW_PADDING_H = 25;
        public static int VIEWSENDFAIL_CONTENTVIEW_PADDING_V = 0;
        public static int VIEWSENDFAIL_STACKLAYOUT_LABEL_HEIGHT = 20;
        public static int VIEWSENDFAIL_STACKLAYOUT_LABEL_WIDTH = 130;
        public static int VIEWSENDFAIL_STACKLAYOUT_PADDING = 5;
        public static int VIEWSENDFAIL_STACKLAYOUT_SPACING = 10;
        public static int VIEWSENDFAIL_STACKLAYOUT_WIDTHREQUEST = 100;

        /// <summary>
        /// The scale factors are declared last, but the helpers read them at call time rather than
        /// during initialization, so their position does not affect results. Any code may assign
        /// them, and every later ScaleSizeH or ScaleSizeV call uses the new values.
        /// </summary>
        public static double ScaleFactorX = 1;
        public static double ScaleFactorY = 1;
    }
}
