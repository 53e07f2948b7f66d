/*
 * Builds the about screen: a heading and text, four buttons laid out two per row, and a version
 * line. Every button shares the Navigate command, which opens InfoViewBack<AboutMenu> with a
 * string, so the info view's Back returns here. The version label reads the app version and the
 * dev flag from ISBKSystemService. Tapping it runs Setup, which in dev builds lets the user pick a
 * display language, stores it as a setting and closes the app.
 */
using CyneZo.Framework;
using CyneZo.Framework.Mobile.Extensions;
using EvneTra.SystemBase;
using EvneTra.UI;
using EvneTra.UI.Services;
using EvneTra.UI.Views.System;
using System;
using System.Linq;
using Xamarin.Forms;

namespace EvneTra.UI.Views.System
{
    class AboutMenu : SAContentViewBase
    {
        /// <summary>
        /// The system service is fetched once in the constructor; both the version text and Setup's
        /// dev-only check read it.
        /// </summary>
        private ISBKSystemService sys;

        public AboutMenu()
        {
            CanPerformAction = true;
            BackgroundColor = Color.Transparent;

            sys = ServiceRepository.GetService<ISBKSystemService>();

            var infoStackLayout = new StackLayout
            {
                Children =
                {

                    new Label
                    {
                        // The heading reuses the about button text with its line breaks removed.
                        Style = Styles.LabelContent_Middle,
                        FontSize = LayoutService.FONT_SIZE_22,
                        TextColor=Colors.Blue,
                        Text = LanguageDefinitions.ButtonAbout.Replace("\n", string.Empty),
                        FontFamily = Styles.TextFontFamilyLight
                    },
                    new Label
                    {
                        Style = Styles.LabelContent,
                        FontFamily = Styles.TextFontFamilyLight,
                        TextColor=Colors.Blue,
                        Text = LanguageDefinitions.TxtAbout,
                        FontSize = LayoutService.FONT_SIZE_16,
                    }
                },
                Padding = new Thickness(
                     LayoutService.ABOUTMENU_STACKLAYOUT_PADDING_HORIZ,
                     LayoutService.ABOUTMENU_STACKLAYOUT_PADDING_VERTICAL),
                Spacing = LayoutService.ABOUTMENU_STACKLAYOUT_SPACING
            };
            Grid.SetColumnSpan(infoStackLayout, 2);

            var btnCommand = new Command(Navigate);

            // Each button pairs an icon and an upper-cased caption with a LanguageDefinitions
            // HTML_ value; only the privacy button uses a different padding value.
            var btnMore = new View[]
            {
                new ImageButton(
                    Styles.Icon_About_Blue,
                    LanguageDefinitions.ButtonAboutUns.ToUpper(),
                    btnCommand,
                    LanguageDefinitions.HTML_AboutIS,
                    LayoutService.IMAGEBUTTON_PAD){ TextColor=Colors.Blue },
                new ImageButton(
                    Styles.Icon_FAQ,
                    LanguageDefinitions.ButtonFAQ.ToUpper(),
                    btnCommand,
                    LanguageDefinitions.HTML_FAQ,
                    LayoutService.IMAGEBUTTON_PAD){ TextColor=Colors.Blue },
                new ImageButton(
                    Styles.Icon_LegalInfo,
                    LanguageDefinitions.ButtonLegalInfo.ToUpper(),
                    btnCommand,
                    LanguageDefinitions.HTML_LegalInfo,
                    LayoutService.IMAGEBUTTON_PAD){ TextColor=Colors.Blue },
                new ImageButton(
                    Styles.Icon_Privacy,
                    LanguageDefinitions.ButtonPrivacy.ToUpper(),
                    btnCommand,
                    LanguageDefinitions.HTML_Privacy,
                    LayoutService.IMAGEBUTTON_PAD_PRIVACY){ TextColor=Colors.Blue }
            };

            // There are five rows. Row 0 holds the heading block spanning both columns, the
            // buttons start at row 1, and the last row is a fixed 10 units high rather than a star
            // share.
            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(LayoutService.ABOUTMENU_GRID_ROWDEFINITIONS_1_HEIGHT, GridUnitType.Star) },
                    new RowDefinition{ Height = new GridLength(LayoutService.ABOUTMENU_GRID_ROWDEFINITIONS_2_HEIGHT, GridUnitType.Star) },
                    new RowDefinition{ Height = new GridLength(LayoutService.ABOUTMENU_GRID_ROWDEFINITIONS_3_HEIGHT, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(LayoutService.ABOUTMENU_GRID_ROWDEFINITIONS_4_HEIGHT, GridUnitType.Star) },
                    new RowDefinition{ Height = new GridLength(10) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(LayoutService.ABOUTMENU_GRID_COLUMNDEFINITIONS_1_WIDTH, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(LayoutService.ABOUTMENU_GRID_COLUMNDEFINITIONS_2_WIDTH, GridUnitType.Star) }
                },
                RowSpacing = LayoutService.ABOUTMENU_GRID_ROWSPACING,
                ColumnSpacing = 0,
                Children = { infoStackLayout },
                Padding = new Thickness(
                    LayoutService.ABOUTMENU_GRID_PADDING_HORIZ,
                    LayoutService.ABOUTMENU_GRID_PADDING_VERTICAL)
            };

            for (var i = 0; i < btnMore.Length; i++)
            {
                // Integer division puts two buttons in each row starting at row 1, and the
                // remainder picks the column; for example, i = 3 lands in row 2, column 1, and a
                // fifth button would start row 3.
                Grid.SetRow(btnMore[i], 1 + i / 2);
                Grid.SetColumn(btnMore[i], i % 2);
                grid.Children.Add(btnMore[i]);
            }

            var label = new Label
            {
                Text = $"Version: {sys.AppVersion}" + (sys.IsDev ? $"(Dev. Version)" : string.Empty),
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = LayoutService.FONT_SIZE_8,
                TextColor = Colors.Blue
            };

            // This tap is the only way into Setup, and in non-dev builds Setup returns without
            // doing anything.
            label.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(Setup)
            });
            grid.AddControl(label, 4, 0, 1, 2);

            label.FontFamily = Styles.TextFontFamily;
            Content = grid;
        }

        public override void Back() => SAContentPage.Instance.ShowView<ViewMenu>();

        /// <summary>
        /// The argument is passed on as a string state for the info view; it must not be null,
        /// since ToString is called on it.
        /// </summary>
        void Navigate(object trg)
        {
            SAContentPage.Instance.ShowView<InfoViewBack<AboutMenu>>(trg.ToString());
        }

        async void Setup()
        {
            if (sys.IsDev)
            {
                // Supported cultures are listed by native name, and the chosen text is later
                // matched back to a culture by that same name.
                var cults = LanguageDefinitions.RM.SupportedCultures.Select(x => x.NativeName).ToArray();
                var action = await SAContentPage.Instance.DisplayActionSheet(LanguageDefinitions.Setup, LanguageDefinitions.ButtonCancel, null, cults);

                if (action != LanguageDefinitions.ButtonCancel)
                {
                    // If the sheet returns text that is no culture's native name, FirstOrDefault
                    // yields null and nothing changes; if two cultures share a name, the first one
                    // wins.
                    var newCul = LanguageDefinitions.RM.SupportedCultures.FirstOrDefault(x => x.NativeName.Equals(action));
                    if (newCul != null)
                    {
                        // Choosing the culture already in use does nothing. Otherwise the
                        // culture's Name is saved under the "Language" setting, and the app exits
                        // from the message callback.
                        if (newCul != LanguageDefinitions.RM.CurrentCulture)
                        {
                            ServiceRepository.GetService<CyneZo.Framework.Mobile.Services.ISettingService>().SaveSetting("Language", newCul.Name);
                            SAContentPage.Instance.ShowMessage(
                                LanguageDefinitions.RestartAfterSetup,
                                callback: () =>
                                {
                                    SAContentPage.Instance.Exit();
                                },
                                style: Controls.DialogStyle.Message);
                        }
                    }
                }
            }
        }

        public override View TitleView { get { return TitleViews.AboutTitle; } }
    }
}
