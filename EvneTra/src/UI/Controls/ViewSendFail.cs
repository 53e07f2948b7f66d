/*
 * Shows the screen displayed when a document could not be sent: an error icon and text, a "send
 * later" back button and a "try again" label that acts as a button. The network service is fetched
 * once in the constructor and is used both to gate retries and, in UpdateUI, to enable and colour
 * the retry label.
 */
using CyneZo.Framework;
using EvneTra.NOVOService;
using EvneTra.SystemBase;
using EvneTra.UI.Services;
using System;
using Xamarin.Forms;

namespace EvneTra.UI.Controls
{
	internal class ViewSendFail : SAContentViewBase
	{
		INovoService ns;
		/// <summary>
		/// The service is resolved before btSendAgain is built, because UpdateUI reads it on every
		/// refresh.
		/// </summary>
		public ViewSendFail() : base()
		{
			this.HasExitIcon = false;
			this.StatusBarStyle = StatusBarStyle.Default;
			ns = ServiceRepository.GetService<INovoService>();
			this.BackgroundColor = Color.Transparent;
			btSendAgain = new Label()
			{
				Style = Styles.LabelButtonGreen,
				Text = LanguageDefinitions.ButtonSendTryAgain.ToUpper(),
				FontSize = LayoutService.VIEWSENDFAIL_BTSENDAGAIN_FONTSIZE,
				GestureRecognizers =
						{
					new TapGestureRecognizer()
					{
								Command = new Command(SendAgain)
					}
				},
				WidthRequest = LayoutService.VIEWSENDFAIL_STACKLAYOUT_LABEL_WIDTH,
				HeightRequest = LayoutService.VIEWSENDFAIL_STACKLAYOUT_LABEL_HEIGHT,
			};

			Content = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(LayoutService.VIEWSENDFAIL_CONTENT_PADDING_H, LayoutService.VIEWSENDFAIL_CONTENT_PADDING_V),
				Spacing = LayoutService.VIEWSENDFAIL_CONTENT_SPACING,
				Children =
				{
					new XImage()
					{
						Source = Styles.Icon_Error_Blue,
						WidthRequest = LayoutService.VIEWSENDFAIL_CONTENT_IMAGE_SCALEH,
					},
					new ContentView()
					{
						Content = new Label()
						{
							Style = Styles.LabelContent_Middle,
							Text = LanguageDefinitions.TxtNetError,
							TextColor = Colors.Blue,
							HorizontalTextAlignment = TextAlignment.Center,
							FontSize = LayoutService.FONT_SIZE_24,
						},
						Padding = new Thickness(LayoutService.VIEWSENDFAIL_CONTENTVIEW_PADDING_H, LayoutService.VIEWSENDFAIL_CONTENTVIEW_PADDING_V),
					},
					new StackLayout()
					{
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions=LayoutOptions.Center,
						Padding = LayoutService.VIEWSENDFAIL_STACKLAYOUT_PADDING,
						Spacing = LayoutService.VIEWSENDFAIL_STACKLAYOUT_SPACING,
						Children =
						{
							new  BackButton
							{
								Text = LanguageDefinitions.ButtonSendLater.ToUpper(),
								GestureRecognizers =
								{
									new TapGestureRecognizer()
									{
										Command = new Command(SendLater)
									}
								},
								WidthRequest = LayoutService.VIEWSENDFAIL_STACKLAYOUT_WIDTHREQUEST,
								VerticalOptions=LayoutOptions.Center,
								FontSize = LayoutService.FONT_SIZE_16,
								TextColor = Colors.Blue,
								IconSource = Styles.Icon_Back_Img_Blue,
							},
						btSendAgain
						}
					}
				}
			};
		}

		private async void SendAgain()
		{
			// With no network the tap does nothing. Otherwise the busy indicator is shown first so
			// it stays up while the send is awaited.
			if (ns.NetAvaliable)
			{
				SAContentPage.Instance.ShowView<ViewIndicator>(LanguageDefinitions.TxtVersenden);
				await Unique.GetInstance<Capture.CaptureProcess>().SendDocument();
			}
		}
		/// <summary>
		/// Closes the current capture document without sending and returns to the menu.
		/// </summary>
		void SendLater()
		{
			Unique.GetInstance<Capture.CaptureProcess>().CloseDocument();
			SAContentPage.Instance.ShowView<ViewMenu>(null);
		}


		public override View TitleView
		{
			get
			{

				return TitleViews.EmptyTitle;
			}
		}

		/// <summary>
		/// The state argument is ignored. The retry label is enabled and green only while the
		/// network is available, and disabled and gray otherwise.
		/// </summary>
		public override void UpdateUI(Object state)
		{
			this.btSendAgain.IsEnabled = ns.NetAvaliable;
			this.btSendAgain.BackgroundColor = ns.NetAvaliable ? Colors.Green : Colors.Gray;
		}

		#region View Declatations
		Label btSendAgain;
		#endregion
	}
}
