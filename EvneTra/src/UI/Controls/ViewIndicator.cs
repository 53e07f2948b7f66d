/*
 * Shows a full-screen busy state, with a running spinner above a centred blue message on a
 * transparent background, with no exit icon and an empty title.
 */
using System;
using EvneTra.SystemBase;
using EvneTra.UI.Services;
using Xamarin.Forms;

namespace EvneTra.UI.Controls
{
	internal class ViewIndicator : SAContentViewBase
	{
		Label msg;

		public ViewIndicator() : base()
		{
			this.HasExitIcon = false;
			this.StatusBarStyle = StatusBarStyle.Default;
			this.BackgroundColor = Color.Transparent;
			msg = new Label()
			{
				Style = Styles.LabelContent_Middle,
				Text = LanguageDefinitions.Datenabgleich,
				TextColor = Colors.Blue,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = LayoutService.FONT_SIZE_24,
			};
			this.VerticalOptions = LayoutOptions.FillAndExpand;
			Content = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(LayoutService.VIEWINDICATOR_CONTENT_PADDING),
				Spacing = LayoutService.VIEWINDICATOR_CONTENT_SPACING,
				Children =
				{
						new ActivityIndicator ()
						{
							HeightRequest = LayoutService.VIEWINDICATOR_CONTENT_HEIGHT,
							IsRunning=true,
						},
						msg
					},
			};
		}

		public override View TitleView
		{
			get
			{

				return TitleViews.EmptyTitle;
			}
		}

		/// <summary>
		/// A null state restores the default text; any other state is shown through its ToString,
		/// so callers can pass a progress message.
		/// </summary>
		public override void UpdateUI(Object state)
		{
			msg.Text = state == null ? LanguageDefinitions.Datenabgleich : state.ToString();
		}
	}
}
