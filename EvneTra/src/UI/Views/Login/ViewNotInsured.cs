/*
 * Shows an error screen with an error icon, a centred localized message and a web view that
 * renders localized HTML. The constructor fetches the system service once and stores it. It then
 * wires the web view's Navigating event to a handler that sends some links out of the web view to
 * that service.
 */
using System;
using Xamarin.Forms;
using EvneTra.UI.Controls;
using CyneZo.Framework;

using EvneTra.SystemBase;
using EvneTra.UI.Services;

namespace EvneTra.UI.Views.Login
{
	/// <summary>
	/// This error ist shown when a User hasn't sucessfully been registrated in the previous login step.
	/// </summary>
    internal class ViewNotInsured : SAContentViewBase
    {
        public ViewNotInsured()
            :base()
        {
            base.BackgroundColor = Colors.Green;

            base.HasHomeIcon = false;
            // Kept in a field because Wv_Navigating uses it for every link it diverts.
            sys = ServiceRepository.GetService<ISBKSystemService>();

            // The width is the screen width minus a layout constant, so the HTML keeps a margin
            // beside it.
            var wv = new WebView{
				BackgroundColor = Colors.Green,
                Source = new HtmlWebViewSource { Html = LanguageDefinitions.HTML_ASS },
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = LayoutService.ScreenWidth - LayoutService.VIEWNOTINSURED_WEBVIEW_WIDTH,
                HeightRequest = LayoutService.VIEWNOTINSURED_WEBVIEW_HEIGHT,
            };
            wv.Navigating += Wv_Navigating;

            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness( LayoutService.VIEWNOTINSURED_STACKLAYOUT_THICKNESS_LEFT, LayoutService.VIEWNOTINSURED_STACKLAYOUT_THICKNESS_TOP,
										 LayoutService.VIEWNOTINSURED_STACKLAYOUT_THICKNESS_RIGHT, LayoutService.VIEWNOTINSURED_STACKLAYOUT_THICKNESS_BOTTOM),
                Spacing = LayoutService.VIEWNOTINSURED_STACKLAYOUT_SPACING,
                Children = {
                    new XImage{Source = Styles.Icon_Error, WidthRequest = LayoutService.VIEWNOTINSURED_IMAGE_WIDTH},
                    new Label {
                        Style = Styles.LabelContent_Middle,
                        Text = LanguageDefinitions.NotInsured1,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize = LayoutService.FONT_SIZE_24,
                    },
                    wv
                }
            };
        }

        /// <summary>
        /// A URL that contains a certain host name or the tel: scheme is not loaded in the web
        /// view; instead it is opened through the system service. Any other URL loads inside the
        /// web view itself. The check is a plain substring test, so the host name or tel: may
        /// appear anywhere in the URL.
        /// </summary>
        private void Wv_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Support for clickable navigations to the outside world
            if (e.Url.Contains("dravatro.org") || e.Url.Contains("tel:"))
            {
                e.Cancel = true;
                sys.OpenUrl(e.Url);
            }
        }

        ISBKSystemService sys;


        public override View TitleView { get { return TitleViews.AppTitle; } }


    }
}
