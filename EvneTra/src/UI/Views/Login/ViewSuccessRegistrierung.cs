/*
 * Builds a static confirmation screen with a green background and no home icon. It shows a success
 * icon above a centred localized text and uses the shared app title.
 */
using Xamarin.Forms;
using EvneTra.UI.Controls;

using EvneTra;
using EvneTra.SystemBase;
using EvneTra.User;
using CyneZo.Framework;
using EvneTra.UI.Services;

namespace EvneTra.UI.Views.Login
{
	/// <summary>
	/// The view who acknowledges your sucessfull login.
	/// </summary>
    internal class ViewSuccessRegistrierung : SAContentViewBase
    {
        public ViewSuccessRegistrierung()
            :base()
        {
            base.BackgroundColor = Colors.Green;
            // Unlike the other login screens shown here, this one sets CanPerformAction to true.
            CanPerformAction = true;
            base.HasHomeIcon = false;
            // The column is centred horizontally, with padding and spacing taken from layout
            // constants: the icon comes first and the text below it.
            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(LayoutService.VIEWSUCCESSREGISTRIERUNG_STACKLAYOUT_THICKNESS_H, LayoutService.VIEWSUCCESSREGISTRIERUNG_STACKLAYOUT_THICKNESS_V),
                Spacing = LayoutService.VIEWSUCCESSREGISTRIERUNG_STACKLAYOUT_SPACING,
                Children = {
                    new XImage
                    {
                        // The icon width comes from a layout constant.
                        Source = Styles.Icon_Success,
                        WidthRequest = LayoutService.VIEWSUCCESSREGISTRIERUNG_IMAGE_WIDTH,
                    },
                    new Label
                    {
                        Style = Styles.LabelContent_Middle,
                        Text = LanguageDefinitions.SuccessRegistrierung,
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize = LayoutService.FONT_SIZE_24,
                    }
                }
            };
        }

        /// <summary>
        /// Same title view as the other login screens.
        /// </summary>
        public override View TitleView { get { return TitleViews.AppTitle; } }
    }
}
