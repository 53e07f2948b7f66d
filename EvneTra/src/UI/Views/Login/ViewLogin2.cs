/*
 * Builds the second login screen with optional first-name, last-name and email editors, two
 * consent check buttons, back and start-login controls, and a title grid holding help and progress
 * icons. Tapping the start label or pressing return in the email editor runs Verify. Verify
 * validates the fields, requires both consent buttons to be checked, then copies trimmed values
 * into the user service's current user and calls Login. UpdateUI refreshes the check buttons and
 * refills the editors from the current user. Back and the progress icon both hand control to the
 * user service's BacktoLogin.
 */
namespace EvneTra.UI.Views.Login
{
   
    using global::System;
    using global::System.Diagnostics;
    using Xamarin.Forms;
    using ReturnType = EvneTra.UI.Controls.ReturnType;
    using UI;
    using SystemBase;
    using Controls;
    using Services;
    using CyneZo.Framework;
    using CyneZo.Framework.Mobile.Extensions;
    using CyneZo.Framework.Mobile.Devices;
    using EvneTra.User;
    using CyneZo.Framework.Logging;


    internal class ViewLogin2 : SAContentViewBase
    {
        public ViewLogin2()
        {
            BackgroundColor = Colors.Green;
            HasHomeIcon = false;

              
                /**
                 *  Zweite Ansicht Login-Dialog
                 */
            btnext = new Label
            { 
                Style = Styles.LabelButtonGreen,
                Text = LanguageDefinitions.StartLogin.ToUpper(),
                BackgroundColor = Colors.Blue,
                WidthRequest = LayoutService.ScreenWidth / 2d - LayoutService.VIEWLOGIN2_STACKLAYOUT_THICKNESS_H,
                MinimumWidthRequest = LayoutService.ScreenWidth / 2d - LayoutService.VIEWLOGIN2_STACKLAYOUT_THICKNESS_H,
                FontSize = LayoutService.VIEWLOGIN2_BUTTON_FONT_SIZE,
                HeightRequest = LayoutService.BACKBUTTON_HEIGHTREQUEST * 1.5,
                
            };
     

            // One Command instance serves both the start label tap and the email editor's return
            // key, so both paths run the same Verify.
            var cmd = new Command(Verify);

            btnext.GestureRecognizers.Add(new TapGestureRecognizer { Command = cmd });

            edEmail.ReturnCommand = cmd;

            // Chains the editors as first name, then last name, then email; email has no next
            // editor and ends with the Join return command instead.
            edFirstname.NextEditor = edLastname;
            edLastname.NextEditor = edEmail;

            // The error label starts empty and is passed to the validation helpers, which can
            // write into it; Verify clears it before each run.
            lbErr = new Label
            {
                Style = Styles.LabelErrorMessage,
                Text = string.Empty,
                FontSize = LayoutService.FONT_SIZE_14
            };

            // The order in cbs matters: Verify weights index 0 as 1 and index 1 as 2, so swapping
            // these would swap the error messages shown. Both buttons report clicks to
            // LinkClicked, which matches the received string by suffix.
            var btnDRAVATRO = new CheckButton(LanguageDefinitions.Login_DRAVATRO, false, LinkClicked, false, LayoutService.VIEWLOGIN2_BTNACCEPTSBK_HEIGHT);
            var btnDatenschutz = new CheckButton(LanguageDefinitions.Login_Privacy, false, LinkClicked, false, LayoutService.VIEWLOGIN2_BTNACCEPTDATENSCHUTZ_HEIGHT);
            cbs = new CheckButton[] { btnDRAVATRO, btnDatenschutz };

            var back = new BackButton()
            {
                Text = LanguageDefinitions.ButtonBack.ToUpper(),
                TextColor = Colors.Blue,
                IconSource = Styles.Icon_Back_Img_Blue,
                FontSize = LayoutService.CHECKBUTTON_FONT_SIZE
            };
            back.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(this.Back) });

            // PositionProportional with X 0 and Y 0.5 pins the back button to the left edge,
            // vertically centred; btnext below uses X 1 to pin it to the right edge.
            AbsoluteLayout.SetLayoutFlags(back, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(back, new Rectangle(0, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AbsoluteLayout.SetLayoutFlags(btnext, AbsoluteLayoutFlags.PositionProportional);
            // The start label's bounds reuse the back button's MinimumWidthRequest and
            // HeightRequest rather than its own size requests.
            AbsoluteLayout.SetLayoutBounds(btnext, new Rectangle(1, 0.5, back.MinimumWidthRequest, back.HeightRequest));

            var backandbutton = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            backandbutton.Children.Add(back);
            backandbutton.Children.Add(btnext);
            backandbutton.Padding = new Thickness(0, LayoutService.VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_CONTENTVIEW_THICKNESS_TOP, 0, LayoutService.VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_CONTENTVIEW_THICKNESS_BOTTOM);

            /**
             * Login-Content
             */
            var inner = new ScrollView();
            var stack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_H, LayoutService.VIEWLOGIN2_STACKLAYOUT_THICKNESS_V * Math.Max(1d, LayoutService.ScaleFactorY)),
                            Spacing = LayoutService.VIEWLOGIN2_STACKLAYOUT_SPACING_HEIGTH
            };

            stack.Children.Add(new ContentView() { HorizontalOptions = LayoutOptions.Center, Content = new Label { Style = Styles.LabelContent, Text = LanguageDefinitions.Login2Titel, VerticalOptions = LayoutOptions.Center, FontSize = LayoutService.FONT_SIZE_24 } });

               var innerstack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(LayoutService.VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_1_PADDING),
                    Spacing = LayoutService.VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_1_SPACING_HEIGTH,
                };

                innerstack.Children.Add(new Label { Style = Styles.LabelAppTitleSubTitle, Text = LanguageDefinitions.Login2Optional.ToUpper(), HorizontalOptions = LayoutOptions.Start, FontSize = LayoutService.FONT_SIZE_10 });

                 innerstack.Children.Add(edFirstname);

                innerstack.Children.Add(edLastname);

                innerstack.Children.Add(edEmail);

                stack.Children.Add(innerstack);
            
            stack.Children.Add(lbErr);

                var consentStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(LayoutService.VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_THICKNESS_LEFT, LayoutService.VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_THICKNESS_TOP, LayoutService.VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_THICKNESS_RIGHT, LayoutService.VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_THICKNESS_BOTTOM),
                    Spacing = LayoutService.VIEWLOGIN2_STACKLAYOUT_STACKLAYOUT_2_SPACING,
                };

                consentStack.Children.Add(btnDRAVATRO);
                consentStack.Children.Add(btnDatenschutz);

                stack.Children.Add(consentStack);
            
            stack.Children.Add(backandbutton);
            inner.Content = stack;

            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0, 0)
            };

            // Each side column is 2.64 times the title image height plus horizontal padding on
            // both sides, and the star column in the middle takes the rest; with image height 20
            // and padding 10 that is 52.8 + 20 = 72.8.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(LayoutService.TITLEVIEWS_CREATEPROGRESSTITLE_STACKLAYOUT_IMAGE_HEIGHT * 2.64 + LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_H * 2, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(LayoutService.TITLEVIEWS_CREATEPROGRESSTITLE_STACKLAYOUT_IMAGE_HEIGHT * 2.64 + LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_H * 2, GridUnitType.Absolute) });

            // The title row is exactly the image height plus the vertical padding above and below
            // it.
            grid.RowDefinitions.Add(new RowDefinition
                { Height = new GridLength(LayoutService.TITLEVIEWS_CREATEPROGRESSTITLE_STACKLAYOUT_IMAGE_HEIGHT + LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_V * 2, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
              var cvHlp = new ContentView()
              {
                  Content = new Label { Text = LanguageDefinitions.ButtonHelp.ToUpper(), FontFamily = Styles.TextFontFamily, TextColor = Colors.Blue, VerticalTextAlignment = TextAlignment.Center, FontSize = LayoutService.CHECKBUTTON_FONT_SIZE }
              };
              cvHlp.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnHelp) });
              cvHlp.Padding = new Thickness(LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_H, LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_V);
              grid.AddControl(cvHlp, 0, 0, 1, 1);

              var cvInfo = new ContentView()
              {
                  Content = new XImage { Source =Styles.Icon_Progress_2_2, HeightRequest = LayoutService.TITLEVIEWS_CREATEPROGRESSTITLE_STACKLAYOUT_IMAGE_HEIGHT, HorizontalOptions = LayoutOptions.EndAndExpand }
              };
              // Tapping the progress icon goes back as well, the same as the back button.
              cvInfo.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(this.Back) });
              cvInfo.Padding = new Thickness(LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_H, LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_V);
              grid.AddControl(cvInfo, 0, 2, 1, 1);
            grid.AddControl(inner, 1, 0, 1, 3);

            Content = grid;

            // Resolved last in the constructor; Back, Verify and UpdateUI dereference this field.
            us = ServiceRepository.GetService<IUserService>();
        }

        public override void Back()
        {
            us.BacktoLogin();
        }

        /// <summary>
        /// Dispatches on the ending of the received string, ignoring case; a string matching none
        /// of the three suffixes does nothing.
        /// </summary>
        void LinkClicked(string url)
        {
            if (url.EndsWith("AGB", StringComparison.OrdinalIgnoreCase))
            {
                SAContentPage.Instance.ShowView<UI.Views.System.InfoViewClose<ViewLogin2>>(LanguageDefinitions.HTML_AGB);
            }
            else
           if (url.EndsWith("Privacy", StringComparison.OrdinalIgnoreCase))
            {
                // OnPlatform takes two actions; the first shows the privacy view at once, the
                // second defers it by 100 milliseconds on a timer.
                DeviceHardware.OnPlatform(() =>
                {
                    SAContentPage.Instance.ShowView<UI.Views.System.InfoViewClose<ViewLogin2>>(LanguageDefinitions.HTML_Privacy);
                },
                () =>
                {
                        Device.StartTimer(new TimeSpan(0, 0, 0, 0, 100), () =>
               {
                   SAContentPage.Instance.ShowView<UI.Views.System.InfoViewClose<ViewLogin2>>(LanguageDefinitions.HTML_Privacy);
                   // Returning false stops the timer, so the view is shown only once.
                   return false;
               });
                });


            }
            else
            if (url.EndsWith("DRAVATRO", StringComparison.OrdinalIgnoreCase))
            {
                // The DRAVATRO link shows a message box rather than opening a page.
                SAContentPage.Instance.ShowMessage(LanguageDefinitions.LoginDialogHandyNummer2, "");
            }
        }

        void OnHelp()
        {

            string url = string.Empty;
            DeviceHardware.OnPlatform(() =>{
                url = LanguageDefinitions.HTML_FAQ;
                },
                () =>
                {
                    // The second platform action uses a bundled asset file instead of the
                    // language-defined FAQ address.
                    url = "file:///android_asset/faq.html";
                } );

            // Any exception while showing the help view is logged under the class name and not
            // rethrown, so the tap does not propagate the error.
            try
            {
                SAContentPage.Instance.ShowView<UI.Views.System.InfoViewClose<ViewLogin2>>(url);
                
            }
            catch (Exception ex)
            {
                logger.E(GetType().Name, ex);
            }

        }

  
        void ShowInformation()
        {
            SAContentPage.Instance.ShowMessage(LanguageDefinitions.LoginDialogVerifyVersicherungsNummer, "");
        }

        void Verify()
        {

            lbErr.Text = string.Empty;

            // The && chain short-circuits: validation stops at the first failing field, so lbErr
            // carries only that field's error.
            verified = ValidationService.VerifyName(edFirstname, lbErr) 
               && ValidationService.VerifyName(edLastname, lbErr) 
               && ValidationService.VerifyEmail(edEmail, lbErr);

            if (verified)
            {
                var count = 0;
                // Each checked button adds its index plus one: the first adds 1 and the second
                // adds 2, so both checked gives 3. SetVerified is called with every button's own
                // state.
                for (int i = 0; i < cbs.Length; i++)
                {
                    cbs[i].SetVerified(cbs[i].State);
                    count += cbs[i].State ? i + 1 : 0;
                }

                    // Field validation can pass and the result still turn false here unless both
                    // consent buttons are checked.
                    verified &= count == 3;

                    // Count 0 means neither was checked; 1 means only the first, so the privacy
                    // message is shown; 2 means only the second, so the contact message is shown.
                    // Count 3 falls through with no message.
                    switch (count)
                    {
                        case 0:
                            SAContentPage.Instance.ShowMessage(LanguageDefinitions.ViewLogin2_ErrorAll, "");
                            break;
                        case 1:
                            SAContentPage.Instance.ShowMessage(LanguageDefinitions.ViewLogin2_ErrorPrivacy, "");
                            break;
                        case 2:
                            SAContentPage.Instance.ShowMessage(LanguageDefinitions.ViewLogin2_ErrorContact, "");
                            break;
                    }

            }


            // Tested again because the consent check above may have cleared it.
            if (verified)
            {
                // Null or whitespace-only input is stored as an empty string; anything else is
                // trimmed.
                us.CurrentUser.FirstName = string.IsNullOrWhiteSpace(edFirstname.Text) ? string.Empty : edFirstname.Text.Trim();
                us.CurrentUser.LastName = string.IsNullOrWhiteSpace(edLastname.Text) ? string.Empty : edLastname.Text.Trim();
                // dob is not assigned anywhere else in this class, so this writes
                // DateTime.MinValue.
                us.CurrentUser.DateOfBirth = dob;
                us.CurrentUser.Email = string.IsNullOrWhiteSpace(edEmail.Text) ? string.Empty : edEmail.Text.Trim();
                ServiceRepository.GetService<IUserService>().Login();
            }
        }

        /// <summary>
        /// Kept as a field between calls but recomputed from scratch on each Verify run.
        /// </summary>
        private bool verified = false;

        private DateTime dob = DateTime.MinValue;


		/// <summary>
		/// Filled in the constructor; Verify and UpdateUI iterate it.
		/// </summary>
		CheckButton[] cbs;
		/// <summary>
		/// The editors are field initializers, so they already exist when the constructor body
		/// wires their commands and next editors.
		/// </summary>
		DataEditor edEmail = new DataEditor { Placeholder = LanguageDefinitions.Login2EMailAdresse.ToUpper(), InputType = InputType.Email, ReturnType = ReturnType.Join };
		DataEditor edFirstname = new DataEditor { Placeholder = LanguageDefinitions.Login2Vorname.ToUpper(), ReturnType = ReturnType.Next };
		DataEditor edLastname = new DataEditor { Placeholder = LanguageDefinitions.Login2Nachname.ToUpper(), ReturnType = ReturnType.Next };

		Label btnext;
		Label lbErr;


		IUserService us;

        LoggingService logger = LoggingService.Instance;

          /// <summary>
          /// Always returns null.
          /// </summary>
          public Image ProcessIcon
        {
              get { return null; }
        }

        public override View TitleView
        {
            get { return TitleViews.AppTitle; }
        }

        /// <summary>
        /// Calls Update on every consent button, then refills the editors from the current user.
        /// Only non-blank stored values overwrite editor text; blank ones leave what was typed in
        /// place, and a null current user skips the refill entirely.
        /// </summary>
        public override void UpdateUI(object state)
        {
            foreach (var cb in cbs)
            {
                cb.Update();
            }

            if (us.CurrentUser != null)
            {
                if (!string.IsNullOrWhiteSpace(us.CurrentUser.Email))
                {
                    edEmail.Text = us.CurrentUser.Email;
                }

                 if (!string.IsNullOrWhiteSpace(us.CurrentUser.FirstName))
                {
                    edFirstname.Text = us.CurrentUser.FirstName;
                }

                 if (!string.IsNullOrWhiteSpace(us.CurrentUser.LastName))
                {
                    edLastname.Text = us.CurrentUser.LastName;
                }
            }
        }

      
    }
}
