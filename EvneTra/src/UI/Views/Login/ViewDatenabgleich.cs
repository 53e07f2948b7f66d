/*
 * Builds a static waiting screen with a green background and no home icon. It shows a running
 * activity indicator above a centred localized text and uses the shared app title.
 */
using Xamarin.Forms;
using EvneTra.UI.Controls;

using EvneTra;
using EvneTra.User;
using EvneTra.UI.Services;

namespace EvneTra.UI.Views.Login
{
	/// <summary>
	/// Shows an acivity indicator when trying to register by an statutory insurance.
	/// </summary>
	internal class ViewDatenabgleich : SAContentViewBase
	{
		public ViewDatenabgleich()
			: base()
		{
			base.HasHomeIcon = false;

			base.BackgroundColor = Colors.Green;


			// The indicator starts running at construction and nothing in this class stops it, so
			// it spins for as long as the view is shown.
			Content = new StackLayout {
				HorizontalOptions = LayoutOptions.Center,
				Padding = new Thickness(LayoutService.VIEWDATENABGLEICH_CONTENT_PADDING_H,
										LayoutService.VIEWDATENABGLEICH_CONTENT_PADDING_V),
				Spacing = LayoutService.VIEWDATENABGLEICH_CONTENT_SPACING,
				Children = { 
					new ActivityIndicator { IsRunning = true, HeightRequest = LayoutService.VIEWINDICATOR_CONTENT_HEIGHT },
					new Label { 
						Style = Styles.LabelContent_Middle,
						Text = LanguageDefinitions.Datenabgleich, 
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
