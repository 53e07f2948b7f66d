/*
 * Supplies shared UI resources for the app: embedded HTML text, image file names, font family
 * names, and Xamarin.Forms Style objects for buttons and labels. Each style property passes a name
 * and a factory method to GetStyle. GetStyle builds the Style on first request and returns that
 * same instance afterwards, so every element using a property shares one object. LoadHtml works
 * the same way for HTML: it reads an embedded resource through the system service resolved in the
 * static constructor and keeps the text in a dictionary. Both caches lock on their own dictionary,
 * so concurrent first requests for one key leave a single entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using CyneZo.Framework;
using EvneTra.SystemBase;


//http://stackoverflow.com/questions/32260268/flat-button-in-xamarin-forms

//http://stackoverflow.com/questions/18135637/xamarin-forms-button-pressed-highlight-color

//https://forums.xamarin.com/discussion/2897/xf-uwp-button-icon-and-text-example-needed-to-have-ui-parity-with-xf-ios


namespace EvneTra.UI
{
    public static class Styles
    {
        /// <summary>
        /// Runs once, before the first use of any static member, so sys is assigned before LoadHtml
        /// can need it. If sys ends up null, the first cache miss in LoadHtml throws when it calls
        /// LoadEmbeddedResource.
        /// </summary>
        static Styles()
        {
            sys = ServiceRepository.GetService<ISBKSystemService>();
        }

        //http://fontastic.me/

        #region html extensions

        /// <summary>
        /// key=resource name + html extension
        /// value=html
        /// </summary> 
        static Dictionary<string, string> htmlCache = new Dictionary<string, string>();

        /// <summary>
        /// Used only by LoadHtml, and only on a cache miss.
        /// </summary>
        static ISBKSystemService sys;
        /// <summary>
        /// Passed together with every resource key to LoadEmbeddedResource. It is computed once
        /// here instead of on each call.
        /// </summary>
        static Type type = typeof(Styles);

        /// <summary>
        /// Returns the HTML text for a resource name. For example, with nresName "help" the key is
        /// "help" followed by LanguageDefinitions.HtmlExt. The first call reads the whole embedded
        /// resource, and later calls with the same name return the cached string.
        /// </summary>
        internal static string LoadHtml(string nresName)
        {
            var key = nresName + LanguageDefinitions.HtmlExt;
            // The lock is held across the resource read, so two threads asking for the same
            // uncached name load it only once, while other callers wait until the read ends.
            lock (htmlCache) {

                // This initial value never survives, because TryGetValue's out parameter
                // overwrites it on both a hit and a miss.
                var result = "";

                if (!htmlCache.TryGetValue(key, out result)) {

                    // The stream and the reader are both disposed when the block ends, including
                    // when ReadToEnd throws.
                    using (var stream = sys.LoadEmbeddedResource(key, type))
                    using (var reader = new StreamReader(stream)) {
                        result = reader.ReadToEnd();
                    }

                    // The entry is added only after ReadToEnd succeeds, so a failed load or read
                    // leaves no entry and the next call tries again. Add cannot meet a duplicate
                    // key here, because the same lock covers the check.
                    htmlCache.Add(key, result);
                }

                return result;
            }

        }
        #endregion

        #region icons

        /// <summary>
        /// These are image file names referenced by pages. Some constants share one file name, such
        /// as Icon_About and Icon_About_White, or Icon_Back_Img and Icon_Left. Changing one of them
        /// does not change its twin.
        /// </summary>
        internal const string Icon_About = "icon_ueberapp.png";
        internal const string Icon_About_Blue = "icon_ueberapp_blau.png";
        internal const string Icon_About_White = "icon_ueberapp.png";

        internal const string Icon_Back_Img = "pfeil_links_weiss.png";
        internal const string Icon_Back_Img_Blue = "pfeil_links_blau.png";
        internal const string Icon_Capture = "ausloeser.png";
        internal const string Icon_Check = "icon_kreismithaken_weiss.png";
        internal const string Icon_Check_Black = "icon_kreismithaken_schwarz.png";
        internal const string Icon_Close = "icon_schliessenkreuz_blau.png";
        internal const string Icon_ConnectError = "loader_kreis_verbindungsfehler.png";
        internal const string Icon_Error = "loader_kreis_fehlgeschlagen.png";
        internal const string Icon_Error_Blue = "loader_kreis_fehlgeschlagen_blau.png";
        internal const string Icon_Exit = "icon_exit.png";
        internal const string Icon_FAQ = "icon_faq.png";
        internal const string Icon_Home = "icon_home_blau.png";
        internal const string Icon_Home_Light = "icon_home_weiss.png";
        internal const string Icon_Info = "icon_info_weiss.png";
        internal const string Icon_ItemDelete = "dokument_loeschen.png";
        internal const string Icon_Left = "pfeil_links_weiss.png";
        internal const string Icon_LegalInfo = "icon_impressum_blau.png";
        internal const string Icon_OutBlock = "warteschlange_zahl.png";
        internal const string Icon_Outbox = "icon_warteschlange.png";
        internal const string Icon_Outbox_Blue = "icon_warteschlange_zahl_blau.png";
        internal const string Icon_Outbox_Small = "icon_warteschlange_klein1.png";
        internal const string Icon_Privacy = "icon_rechtliches_blau.png";
        internal const string Icon_Profile = "icon_profil.png";
        internal const string Icon_Profile_Small = "icon_profil_klein.png";
        internal const string Icon_Progress_2_1 = "step_login_1.png";
        internal const string Icon_Progress_2_2 = "step_login_2.png";
        internal const string Icon_Progress_4_1 = "step_1_blau.png";
        internal const string Icon_Progress_4_2 = "step_2_blau.png";
        internal const string Icon_Progress_4_3 = "step_3_blau.png";
        internal const string Icon_Progress_4_4 = "step_4_blau.png";
        internal const string Icon_SentDoc = "icon_gesendetesdokument.png";
        internal const string Icon_SentDoc_Small = "icon_gesendetesdokument_klein.png";
        internal const string Icon_Start = "startscreen_icon.png";
        internal const string Icon_Success = "loader_kreis_erfolgreich.png";
        internal const string Icon_Uncheck = "icon_kreis_weiss.png";
        internal const string Icon_Uncheck_Black = "icon_kreis_schwarz.png";
        internal const string Icon114 = "icon114.png";
        internal const string Icon120 = "icon120.png";

        internal const string IconDoc = "icon_dokument_blau.png";
        internal const string IconTh = "thumbnail.png";
        internal const string IconWelcome = "startscreen_icon_weiss.png";


        #endregion icons

        #region Images
        internal const string Image_EGKV = "egkvorderseite.png";
        #endregion

        #region size

        /// <summary>
        /// This is a const, so it cannot be changed at runtime, unlike ImageQuality below.
        /// </summary>
        internal const int EditEntryFontSize = 8;
        #endregion

        #region images
        /// <summary>
        /// This is a public static field rather than a const, so any caller can change it for the
        /// whole app at runtime, and writes to it are not synchronized.
        /// </summary>
        public static float ImageQuality = 0.5f;
        #endregion images

        #region Fonts
        /// <summary>
        /// Font family names are passed as strings to FontFamilyProperty setters. The bold styles
        /// pair the separate bold family name with FontAttributes.Bold.
        /// </summary>
        public const string TextFontFamily = "ArialMT";
        public const string TextFontFamily_Bold = "ArialMT-Bold";
        /// <summary>
        /// This is an alias of TextFontFamily, so LabelContent renders in the same family as the
        /// other labels. Pointing it at another family changes LabelContent and any other user of
        /// this constant.
        /// </summary>
        internal const string TextFontFamilyLight = TextFontFamily;
        //http://icomoon.io/app/#/select/font
        //http://stackoverflow.com/questions/1983308/programmatically-generating-fonts-with-unicode-code-points
        //http://www.codepoints.net/U+1F34F?lang=ja
        #endregion Fonts

        /// <summary>
        /// スタイル名をキーとしたスタイルマップ
        /// </summary>
        static Dictionary<string, Style> styles = new Dictionary<string, Style>();

        #region Button

        /// <summary>
        /// Each property asks GetStyle for its own name, so the factory runs only on first access
        /// and every later access returns the same Style. Each string key must be unique per
        /// factory, or the first factory registered under that key wins for both properties.
        /// </summary>
        internal static Style ButtonDark { get { return GetStyle("ButtonDark", CreateButtonDark); } }
        internal static Style ButtonGreen { get { return GetStyle("ButtonGreen", CreateButtonGreen); } }
        internal static Style ButtonInfo { get { return GetStyle("ButtonInfo", CreateButtonInfo); } }

        internal static Style ButtonLink { get { return GetStyle("ButtonLink", CreateButtonLink); } }
        /// <summary>
        /// Builds the dark button style: corner radius 2, the light text color, bold text in the
        /// bold family. ButtonGreen repeats these setters with a different background and adds
        /// bottom alignment.
        /// </summary>
        private static Style CreateButtonDark()
        {
            var s = new Style(typeof(Button));
            s.Setters.Add(new Setter() { Property = Button.BorderRadiusProperty, Value = 2 }); //角丸
            s.Setters.Add(new Setter() { Property = Button.BackgroundColorProperty, Value = Colors.Blue });
            s.Setters.Add(new Setter() { Property = Button.TextColorProperty, Value = Colors.Light });
            s.Setters.Add(new Setter() { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold });
            s.Setters.Add(new Setter() { Property = Button.FontFamilyProperty, Value = TextFontFamily_Bold });
            return s;
        }
        private static Style CreateButtonGreen()
        {
            var s = new Style(typeof(Button));
            s.Setters.Add(new Setter() { Property = Button.BorderRadiusProperty, Value = 2 }); //角丸
            s.Setters.Add(new Setter() { Property = Button.BackgroundColorProperty, Value = Colors.Green });
            s.Setters.Add(new Setter() { Property = Button.TextColorProperty, Value = Colors.Light });
            s.Setters.Add(new Setter() { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold });
            s.Setters.Add(new Setter() { Property = Button.FontFamilyProperty, Value = TextFontFamily_Bold });
            // End places the button at the bottom of the space its parent layout gives it.
            s.Setters.Add(new Setter() { Property = Button.VerticalOptionsProperty, Value = LayoutOptions.End });
            return s;
        }
        private static Style CreateButtonInfo()
        {
            var s = new Style(typeof(Button));
            // HeightRequest and WidthRequest are both 30, so a radius of 15 is half a side. The
            // corners then meet and the button draws as a circle, as long as the layout grants the
            // requested size.
            s.Setters.Add(new Setter() { Property = Button.BorderRadiusProperty, Value = 15 }); //角丸   
            s.Setters.Add(new Setter() { Property = Button.BackgroundColorProperty, Value = Colors.Green });
            s.Setters.Add(new Setter() { Property = Button.TextColorProperty, Value = Colors.Light });
            s.Setters.Add(new Setter() { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold });
            s.Setters.Add(new Setter() { Property = Button.FontFamilyProperty, Value = TextFontFamily_Bold });
            // A 1-unit border in the light color outlines the circle against the green fill.
            s.Setters.Add(new Setter() { Property = Button.BorderColorProperty, Value = Colors.Light });
            s.Setters.Add(new Setter() { Property = Button.BorderWidthProperty, Value = 1 });
            s.Setters.Add(new Setter() { Property = Button.FontSizeProperty, Value = 16 });
            s.Setters.Add(new Setter() { Property = Button.HeightRequestProperty, Value = 30 });
            s.Setters.Add(new Setter() { Property = Button.WidthRequestProperty, Value = 30 });

            s.Setters.Add(new Setter() { Property = Button.VerticalOptionsProperty, Value = LayoutOptions.Center });
            return s;
        }

        /// <summary>
        /// This style targets Label, not Button, so it can only be set on Label elements. Its
        /// setters match LabelButtonGreen except for the centred text alignment.
        /// </summary>
        private static Style CreateButtonLink()
        {
            var s = new Style(typeof(Label));
            s.Setters.Add(new Setter() { Property = Label.BackgroundColorProperty, Value = Colors.Green });
            s.Setters.Add(new Setter() { Property = Label.TextColorProperty, Value = Colors.Light });
            s.Setters.Add(new Setter() { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            s.Setters.Add(new Setter() { Property = Label.FontFamilyProperty, Value = TextFontFamily_Bold });
            return s;
        }

        #endregion Button


        #region Label
        /// <summary>
        /// Label styles follow the same lazy pattern. All of them use the light text color except
        /// LabelDocTypeButton and LabelErrorMessage.
        /// </summary>
        internal static Style LabelAppTitle { get { return GetStyle("LabelAppTitle", CreateLabelAppTitle); } }
        internal static Style LabelAppTitleSubTitle { get { return GetStyle("LabelAppTitleSubTitle", CreateLabelAppTitleSubTitle); } }
        internal static Style LabelButtonGreen { get { return GetStyle("LabelButtonGreen", CreateLabelButtonGreen); } }
        internal static Style LabelContent { get { return GetStyle("LabelContent", CreateLabelContent); } }
        internal static Style LabelContent_Middle { get { return GetStyle("LabelContent_Middle", CreateLabelContent_Middle); } }
        internal static Style LabelDocTypeButton { get { return GetStyle("LabelDocTypeButton", CreateLabelDocTypeButton); } }
        internal static Style LabelErrorMessage { get { return GetStyle("LabelErrorMessage", CreateLabelErrorMessage); } }

        private static Style CreateLabelAppTitle()
        {
            var s = new Style(typeof(Label));
            s.Setters.Add(new Setter() { Property = Label.TextColorProperty, Value = Colors.Light });
            s.Setters.Add(new Setter() { Property = Label.FontFamilyProperty, Value = TextFontFamily });
            return s;
        }

        private static Style CreateLabelAppTitleSubTitle()
        {
            var s = new Style(typeof(Label));
            s.Setters.Add(new Setter() { Property = Label.TextColorProperty, Value = Colors.Light });
            s.Setters.Add(new Setter() { Property = Label.FontFamilyProperty, Value = TextFontFamily });
            // HorizontalOptions centres the label's own box in its parent. LabelContent_Middle
            // instead centres the text inside the box through HorizontalTextAlignment.
            s.Setters.Add(new Setter() { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.Center });

            return s;
        }

        private static Style CreateLabelButtonGreen()
        {
            var s = new Style(typeof(Label));
            s.Setters.Add(new Setter() { Property = Label.BackgroundColorProperty, Value = Colors.Green });
            s.Setters.Add(new Setter() { Property = Label.TextColorProperty, Value = Colors.Light });
            s.Setters.Add(new Setter() { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            s.Setters.Add(new Setter() { Property = Label.FontFamilyProperty, Value = TextFontFamily_Bold });

            // Centring on both axes keeps the text in the middle of the green background when the
            // label is laid out larger than its text.
            s.Setters.Add(new Setter() { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            s.Setters.Add(new Setter() { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            return s;
        }

        private static Style CreateLabelContent()
        {
            var s = new Style(typeof(Label));
            s.Setters.Add(new Setter() { Property = Label.TextColorProperty, Value = Colors.Light });
            s.Setters.Add(new Setter() { Property = Label.FontFamilyProperty, Value = TextFontFamilyLight });

            return s;
        }

        private static Style CreateLabelContent_Middle()
        {
            var s = new Style(typeof(Label));
            s.Setters.Add(new Setter() { Property = Label.TextColorProperty, Value = Colors.Light });
            s.Setters.Add(new Setter() { Property = Label.FontFamilyProperty, Value = TextFontFamily });
            s.Setters.Add(new Setter() { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });

            return s;
        }

        private static Style CreateLabelDocTypeButton()
        {
            var s = new Style(typeof(Label));
            // A transparent background lets whatever sits behind the label show through, unlike
            // the filled LabelButtonGreen.
            s.Setters.Add(new Setter() { Property = Label.BackgroundColorProperty, Value = Xamarin.Forms.Color.Transparent });
            s.Setters.Add(new Setter() { Property = Label.TextColorProperty, Value = Colors.Blue });
            s.Setters.Add(new Setter() { Property = Label.FontFamilyProperty, Value = TextFontFamily });
            s.Setters.Add(new Setter() { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            return s;
        }

        private static Style CreateLabelErrorMessage()
        {
            var s = new Style(typeof(Label));
            // This uses Colors.ErrorColor rather than Colors.Red, so changing the error text color
            // means editing ErrorColor.
            s.Setters.Add(new Setter() { Property = Label.TextColorProperty, Value = Colors.ErrorColor });
            s.Setters.Add(new Setter() { Property = Label.FontFamilyProperty, Value = TextFontFamily });
            return s;
        }

        #endregion Label


        #region Style
        /// <summary>
        /// スタイルを名称から取得する
        /// </summary>
        private static Style GetStyle(string name, Func<Style> action)
        {
            Style s;

            // The factory runs inside the lock, so concurrent first requests for one name build it
            // only once. Entries are never removed, so the dictionary holds one Style per name for
            // the app's lifetime.
            lock (styles) {
                if (!styles.TryGetValue(name, out s)) {
                    s = action();
                    styles.Add(name, s);
                }
            }
            // Every caller gets the same Style instance, so adding setters to a returned style
            // changes every element that uses it.
            return s;
        }
        #endregion
    }
}
