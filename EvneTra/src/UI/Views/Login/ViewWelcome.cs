/*
 * Builds the welcome screen: a fixed top image and a scrollable column holding localized intro
 * texts, two prerequisite rows and a login button. The prerequisite rows are read-only,
 * pre-checked CheckButtons, so tapping them changes nothing. The button's command asks
 * ServiceRepository for IUserService only when it runs and then calls Login, so the view keeps no
 * service reference.
 */
using System;
using Xamarin.Forms;


using EvneTra;
using EvneTra.SystemBase;
using EvneTra.User;
using CyneZo.Framework;
using EvneTra.UI.Controls;
using EvneTra.UI.Services;

namespace EvneTra.UI.Views.Login
{
	/// <summary>
	/// The Welcome-View of the App.
	/// </summary>
	internal class ViewWelcome : SAContentViewBase
	{
		public ViewWelcome()
			: base()
		{
			base.HasHomeIcon = false;

			// The Button
			btLogin = new Button { Style = Styles.ButtonDark, Text = LanguageDefinitions.StartLogin.ToUpper(), FontSize = LayoutService.FONT_SIZE_16, Command = new Command(() => ServiceRepository.GetService<IUserService>().Login()) };

			// The button is created before sl because sl's initializer adds btLogin as a child; if
			// it were created later, sl would hold null in its place.
			base.BackgroundColor = Colors.Green;
			// Inner column: the need text, two prerequisite rows, an empty Label and the button.
			// The stack spacing from the layout constant applies between every pair of children,
			// so the empty Label adds one more gap.
			var sl = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = LayoutService.VIEWWELCOME_GRID_ROWSPACING,
				Padding = new Thickness(LayoutService.VIEWWELCOME_GRID_THICKNESS_HORIZ, LayoutService.VIEWWELCOME_GRID_THICKNESS_VERT),
				Children = {
					new ContentView { Content = new Label { Text = LanguageDefinitions.WelcomeNeed, 
															Style = Styles.LabelContent_Middle, 
															FontSize = LayoutService.CHECKBUTTON_FONT_SIZE, 
															HorizontalOptions = LayoutOptions.Center },
					},
					new CheckButton(LanguageDefinitions.WelcomeVerischertennummer, true, null, true, LayoutService.VIEWWELCOME_GRID_ROW_1_HEIGHT), 
					new CheckButton(LanguageDefinitions.WelcomeInternetverbindung, true, null, true, LayoutService.VIEWWELCOME_GRID_ROW_1_HEIGHT),
					
					new Label(), // filler label to set the button in a different position

					btLogin,
				}
			};


			// Outer column: the image stays above the ScrollView, while the intro texts, the
			// prerequisite rows and the button scroll together inside it.
			Content = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				Padding = new Thickness(LayoutService.VIEWWELCOME_STACKLAYOUT_THICKNESS_LEFT, LayoutService.VIEWWELCOME_STACKLAYOUT_THICKNESS_TOP,
										LayoutService.VIEWWELCOME_STACKLAYOUT_THICKNESS_RIGHT, LayoutService.VIEWWELCOME_STACKLAYOUT_THICKNESS_BOTTOM),
				Spacing = LayoutService.VIEWWELCOME_STACKLAYOUT_SPACING_HEIGHT,
				Children = {                                                            
					new Image {Source = Styles.IconWelcome, WidthRequest = LayoutService.VIEWWELCOME_STACKLAYOUT_IMAGE_WIDTH, HeightRequest = LayoutService.VIEWWELCOME_STACKLAYOUT_IMAGE_HEIGHT, HorizontalOptions = LayoutOptions.Center },
					new ScrollView {
						Content = new StackLayout  
						{
							Children = {
								new ContentView { HorizontalOptions = LayoutOptions.Center, 
												  Padding = new Thickness(LayoutService.VIEWWELCOME_STACKLAYOUT_STACKLAYOUT_0_THICKNESS_H,
																		  LayoutService.VIEWWELCOME_STACKLAYOUT_STACKLAYOUT_0_THICKNESS_TOP,
																		  LayoutService.VIEWWELCOME_STACKLAYOUT_STACKLAYOUT_0_THICKNESS_H,
																		  LayoutService.VIEWWELCOME_STACKLAYOUT_STACKLAYOUT_0_THICKNESS_BOTTOM),
												  Content = new Label { Text = LanguageDefinitions.WelcomeAppService, 
																		Style = Styles.LabelContent_Middle, 
																		FontSize = LayoutService.FONT_SIZE_24,
																		HorizontalTextAlignment = TextAlignment.Center }},
								new ContentView { HorizontalOptions = LayoutOptions.Center, Padding = new Thickness(LayoutService.VIEWWELCOME_STACKLAYOUT_STACKLAYOUT_1_THICKNESS_H, 0),
												  Content = new Label { Text = LanguageDefinitions.WelcomeInfo, 
																		Style = Styles.LabelContent_Middle, 
																		FontSize = LayoutService.FONT_SIZE_16 }},
								sl
							}
						}
					}
				}
			};
		}


		#region View properties

		/// <summary>
		/// Assigned once in the constructor and read only when sl is built.
		/// </summary>
		private Button btLogin;

		#endregion


		/// <summary>
		/// Same title view as the other login screens.
		/// </summary>
		public override View TitleView { get { return TitleViews.AppTitle; } }
	}
}
