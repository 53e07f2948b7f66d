/*
 * Builds a static connection-error screen with a green background and no home icon. It shows an
 * error icon above a centred localized text and uses the shared app title.
 */
using Xamarin.Forms;

using EvneTra;
using EvneTra.UI.Services;

namespace EvneTra.UI.Views.Login
{
	/// <summary>
	/// This error ist shown when a client can't negotiate a network connection for the login.
	/// </summary>
	internal class ViewVerbindungNichtMoeglich : SAContentViewBase
	{
		public ViewVerbindungNichtMoeglich() 
			: base()
		{
			// These are the same inherited properties that the sibling screens set through base.
			BackgroundColor = Colors.Green;
			HasHomeIcon = false;
			// Unlike the sibling screens, the icon here is a plain Image rather than an XImage.
			Content = new StackLayout {
				HorizontalOptions = LayoutOptions.Center,
				Padding = new Thickness(LayoutService.VIEWVERBINDUNGNICHTMOEGLICH_STACKLAYOUT_THICKNESS_HORIZ,
					                    LayoutService.VIEWVERBINDUNGNICHTMOEGLICH_STACKLAYOUT_THICKNESS_VERTICAL),
				Spacing = LayoutService.VIEWVERBINDUNGNICHTMOEGLICH_STACKLAYOUT_SPACING,
				Children = {
					new Image { Source = Styles.Icon_ConnectError, WidthRequest = LayoutService.VIEWVERBINDUNGNICHTMOEGLICH_IMAGE_WIDTH },
					new Label { 
						Style = Styles.LabelContent_Middle,
						Text = LanguageDefinitions.VerbindungNichtMoeglich, 
						HorizontalTextAlignment = TextAlignment.Center, 
						FontSize = LayoutService.FONT_SIZE_24
					},
				}
			};
		}

		/// <summary>
		/// Same title view as the other login screens.
		/// </summary>
		public override View TitleView { get { return TitleViews.AppTitle; } }
	}
}
