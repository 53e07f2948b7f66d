/*
 * Builds a login screen that collects a dialling prefix, a mobile number and an insurance number,
 * then hands them to the user service to log in. The constructor creates every control, wires the
 * shared login command to the button, the insurance field's Return key and the progress icon, and
 * fetches the system and user services. Login validates the input through ValidationService,
 * copies the trimmed values onto the current user and starts the login. UpdateUI refills the
 * editors from the current user and turns an integer state of 1 or 2 into an error message.
 */
using CyneZo.Framework;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Devices;
using CyneZo.Framework.Mobile.Extensions;
using EvneTra.UI.Controls;
using EvneTra.SystemBase;
using EvneTra.UI.Services;
using EvneTra.User;
using EvneTra.UI.Views.System;
using System;
using Xamarin.Forms;
using ReturnType = EvneTra.UI.Controls.ReturnType;


namespace EvneTra.UI.Views.Login
{
    /// <summary>
    /// Screen-level view whose UpdateUI override receives the refill and error state, while the
    /// private handlers react to taps and to the login command.
    /// </summary>
    internal class ViewLogin : SAContentViewBase
    {
        #region Instance + UICreater

        // Worker classes
        private LoggingService logger = LoggingService.Instance;
        /// <summary>
        /// Used only to open the tel: URI from the format label tap handler.
        /// </summary>
        private ISBKSystemService sys;
        /// <summary>
        /// Assigned as the constructor's last step; Login and UpdateUI both read CurrentUser
        /// through it, so neither may run before construction finishes.
        /// </summary>
        private IUserService us;

        // Selectable parameters
        internal static int DocSize = LayoutService.VIEWLOGIN_DOCSIZE;                      // Info View size

        // Parameters
        private Command cmdLogin;

        // Controls
        private DataEditor edPhone;
        /// <summary>
        /// Insurance number editor, trimmed and upper-cased before it is validated and stored.
        /// </summary>
        private DataEditor edVnr;
        /// <summary>
        /// Dialling prefix editor, prefilled with "+49" and saved to MobileNrVW.
        /// </summary>
        private DataEditor edVW;
        private Label lbErr;
        /// <summary>
        /// XLabel rather than Label because its Clicked event is used; the handler receives the tap
        /// position as the sender.
        /// </summary>
        private XLabel lbFormat;


        public ViewLogin()
        {
            {
                sys = ServiceRepository.GetService<ISBKSystemService>();

                // Behaviour
                HasHomeIcon = false;
                // One Command instance is shared by the button, the insurance editor's Return key
                // and the progress icon, so all three run the same validation.
                BackgroundColor = Colors.Green;

                // Behaviour
                cmdLogin = new Command(Login);

                Button btnNext = new Button
                {
                    Style = Styles.ButtonDark,
                    Text = LanguageDefinitions.BtnWeiter.ToUpper(),
                    Command = cmdLogin,
                    WidthRequest = LayoutService.VIEWLOGIN_BTNEXT_WIDTH,
                    FontSize = LayoutService.FONT_SIZE_16
                };

                ContentView cvInfoVW = new ContentView
                {
                    Content = new XImage
                    {
                        Source = Styles.Icon_Info
                    },
                    Padding = new Thickness(0, 0, LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_H, 0)
                };
                // Tapping an info icon opens a dialog instead of changing any input.
                cvInfoVW.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(ShowMobileNrInformation) });

                ContentView cvInfoKV = new ContentView
                {
                    Content = new XImage
                    {
                        Source = Styles.Icon_Info
                    },
                    Padding = new Thickness(0, 0, LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_H, 0)
                };
                cvInfoKV.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(ShowKvNrInformation) });


                {
                    edVW = new DataEditor
                    {
                        Placeholder = "+49",
                        Text = "+49"
                    };
                    // edVnr is still null at this point, so the NextEditor set in this initializer
                    // has no editor to move to; the assignment after edVnr is created supplies the
                    // real one.
                    edPhone = new DataEditor
                    {
                        Placeholder = LanguageDefinitions.Handynummer.ToUpper(),
                        InputType = InputType.Phone,
                        ReturnType = ReturnType.Next,
                        NextEditor = edVnr
                    };
                    edVnr = new DataEditor
                    {
                        Placeholder = LanguageDefinitions.Versichertennummer.ToUpper(),
                        InputType = InputType.TextNum,
                        ReturnType = ReturnType.Continue,
                        ReturnCommand = cmdLogin
                    };
                    // Re-links the phone editor to the now existing insurance editor so Next moves
                    // focus there.
                    edPhone.NextEditor = edVnr;
                }

                lbErr = new Label
                {
                    Style = Styles.LabelErrorMessage,
                    FontSize = LayoutService.FONT_SIZE_16
                };

                lbFormat = new XLabel
                {
                    Style = Styles.LabelContent,
                    FontSize = LayoutService.FONT_SIZE_16
                };

                // On the second platform branch only, the error label takes the format label's
                // font size.
                DeviceHardware.OnPlatform(null, () => { lbErr.FontSize = lbFormat.FontSize; }, null);

                Grid gridInput = new Grid
                {
                    RowDefinitions =
                        {
                            new RowDefinition{ Height = LayoutService.VIEWLOGIN_GRID_ROW_HEIGHT_0 },
                            new RowDefinition{ Height = LayoutService.VIEWLOGIN_GRID_ROW_HEIGHT_1 },
                        },
                    ColumnDefinitions =
                        {
                            new ColumnDefinition{ Width = new GridLength(LayoutService.VIEWLOGIN_GRID_COL_WIDTH_0, GridUnitType.Absolute) },
                            new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition{ Width = new GridLength(LayoutService.VIEWLOGIN_GRID_COL_WIDTH_2 + LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_H, GridUnitType.Absolute) }
                        }
                };
                gridInput.AddControl(cvInfoKV, 1, 2, 1, 1);
                gridInput.AddControl(cvInfoVW, 0, 2, 1, 1);
                gridInput.AddControl(edVW, 0, 0, 1, 1);
                gridInput.AddControl(edPhone, 0, 1, 1, 1);
                // The insurance editor sits alone in the second grid row, with the insurance info
                // icon beside it; the prefix, phone and mobile info icon share the first row.
                gridInput.AddControl(edVnr, 1, 0, 1, 2);

                StackLayout loginDataLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Padding = new Thickness(LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_H, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Spacing = LayoutService.VIEWLOGIN_STACKLAYOUT_SPACING,
                    Children =
                    {
                        new StackLayout
                        {
                            Padding = new Thickness(LayoutService.VIEWLOGIN_STACKLAYOUT_STACKLAYOUT_THICKNESS_H, LayoutService.VIEWLOGIN_STACKLAYOUT_STACKLAYOUT_THICKNESS_V),
                            Children =
                            {
                                new Label
                                {
                                    Style = Styles.LabelContent_Middle,
                                    Text = LanguageDefinitions.LoginInfo,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    FontSize = LayoutService.FONT_SIZE_24
                                }
                            }
                        },
                        gridInput,
                        lbErr,
                        lbFormat,
                        new ContentView
                        {
                            Content = btnNext,
                            Padding = new Thickness(LayoutService.VIEWLOGIN_CONTENTVIEW_THICKNESS_H, LayoutService.VIEWLOGIN_CONTENTVIEW_THICKNESS_V)
                        }
                    }
                };
                // On the second platform branch, a 100-unit empty view is appended below the
                // button as extra scrollable space.
                DeviceHardware.OnPlatform(null, () => { loginDataLayout.Children.Add(new ContentView { HeightRequest = 100 }); }, null);

                ScrollView svlogindata = new ScrollView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = loginDataLayout
                };

                // Each side column is the progress image height × 2.64 plus twice the horizontal
                // padding, and both use the same formula, so the star column between them stays
                // centred. Row 0 is the image height plus twice the vertical padding, which
                // matches cvInfo: an image of that height with that vertical padding above and
                // below.
                Grid titleGrid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = new GridLength ( (LayoutService.TITLEVIEWS_CREATEPROGRESSTITLE_STACKLAYOUT_IMAGE_HEIGHT*2.64) + (LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_H * 2), GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength (1, GridUnitType.Star) },
                        new ColumnDefinition{ Width = new GridLength ((LayoutService.TITLEVIEWS_CREATEPROGRESSTITLE_STACKLAYOUT_IMAGE_HEIGHT*2.64) + (LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_H * 2), GridUnitType.Absolute) },
                    },
                    RowDefinitions =
                    {
                        new RowDefinition{ Height = new GridLength (LayoutService.TITLEVIEWS_CREATEPROGRESSTITLE_STACKLAYOUT_IMAGE_HEIGHT + (LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_V * 2), GridUnitType.Absolute) },
                        new RowDefinition{ Height = new GridLength (1, GridUnitType.Star) },
                    }
                };

                titleGrid.Padding = new Thickness(0, 0);

                // gridHlp and gridInfo are not new grids; both refer to titleGrid, so help link,
                // progress icon and scroll content all land in the same grid.
                Grid gridHlp = titleGrid;
                ContentView cvHlp = new ContentView
                {
                    Content = new Label
                    {
                        Text = LanguageDefinitions.ButtonHelp.ToUpper(),
                        FontFamily = Styles.TextFontFamily,
                        TextColor = Colors.Blue,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = LayoutService.CHECKBUTTON_FONT_SIZE
                    }
                };

                cvHlp.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(this.OnHelp) });
                cvHlp.Padding = new Thickness(LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_H, LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_V);
                gridHlp.AddControl(cvHlp, 0, 0, 1, 1);

                Grid gridInfo = titleGrid;
                ContentView cvInfo = new ContentView
                {
                    Content = new XImage
                    {
                        Source = Styles.Icon_Progress_2_1,
                        HeightRequest = LayoutService.TITLEVIEWS_CREATEPROGRESSTITLE_STACKLAYOUT_IMAGE_HEIGHT,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                    }
                };
                cvInfo.Padding = new Thickness(LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_H, LayoutService.VIEWLOGIN_STACKLAYOUT_THICKNESS_V);
                // Tapping the progress image runs Login directly, the same as pressing the button.
                cvInfo.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(this.Login) });
                gridInfo.AddControl(cvInfo, 0, 2, 1, 1);

                // The scrollable form goes in the lower star row and spans the full width below
                // the help link and the progress icon.
                gridInfo.AddControl(svlogindata, 1, 0, 1, 3);

                Content = gridInfo;
            }

            // Fetched after the layout is built; nothing in the constructor itself reads us.
            us = ServiceRepository.GetService<IUserService>();
        }

        #endregion

        #region TitleView

        public override View TitleView
        {
            // Shows the shared application title rather than a title built for this screen.
            get { return TitleViews.AppTitle; }
        }

        #endregion

        #region Event handler

        /// <summary>
        /// Dials the tel: URI only when the tap falls in one of two zones of the format label: zone
        /// one lies between 50% and 75% of its height at or beyond 60% of its width, zone two lies
        /// at or below 75% of its height within the first 40% of its width. For a 200×100 label,
        /// top=50, bottom=75, right=80 and left=120. A tap at (150,60) is in zone one and (50,90)
        /// is in zone two; (100,60) falls in neither.
        /// </summary>
        private void LbFormat_Clicked(object sender, EventArgs e)
        {
            // The sender is a Point, not a control; the XLabel reports the tap position this way.
            Point pt = (Point)sender;

            double top = (lbFormat.Height * 0.5);
            double bottom = (lbFormat.Height * 0.75);
            double right = (lbFormat.Width * 0.4);
            double left = (lbFormat.Width * 0.6);

            if (((pt.Y >= top && pt.Y <= bottom) && (pt.X >= left)) || (pt.Y >= bottom && pt.X <= right))
            {
                sys.OpenUrl("tel:080001234567890");
            }
        }

        /// <summary>
        /// Both checks use &amp;&amp;, so the insurance number is validated only after the phone
        /// number passes. On failure nothing is saved, and the messages the validator set stay
        /// visible.
        /// </summary>
        private void Login()
        {
            HasHomeIcon = false;

            if (!string.IsNullOrWhiteSpace(edVnr.Text))
            {
                // Transpose some invalid entries
                edVnr.Text = edVnr.Text.Trim().ToUpper();
            }

            // Check mobile phone number
            if (ValidationService.VerifyHandyNummer(edVW, edPhone, lbErr, lbFormat) && ValidationService.VerifyVersicherungsNummer(edVnr, lbErr, lbFormat))
            {
                // Save current input
                us.CurrentUser.MobileNrVW = edVW.Text.Trim();
                // Values are trimmed again when stored, so surrounding spaces never reach the user
                // record.
                us.CurrentUser.MobileNr = edPhone.Text.Trim();
                us.CurrentUser.KVNr = edVnr.Text.Trim().ToUpper();
                // Clean up messages
                lbErr.Text = string.Empty;
                // Clears old messages before the login starts, so an earlier error does not remain
                // beside a new attempt.
                lbFormat.Text = string.Empty;

                // Do login
                ServiceRepository.GetService<IUserService>().Login();
            }
        }

        /// <summary>
        /// The URL is chosen per platform: one branch takes the FAQ from the language definitions,
        /// another points to the faq.html file bundled as an Android asset. The remaining branches
        /// pass null, so url keeps its initial value.
        /// </summary>
        private void OnHelp()
        {
            string url = string.Empty;

            DeviceHardware.OnPlatform(() => url = LanguageDefinitions.HTML_FAQ,
                                      () => url = "file:///android_asset/faq.html",
                                      null,
                                      null);

            // The chosen URL is passed to an InfoViewClose view typed with ViewLogin.
            SAContentPage.Instance.ShowView<InfoViewClose<ViewLogin>>(url);
        }

        /// <summary>
        /// Shows the insurance number help with a caution text and the insurance card image.
        /// </summary>
        private void ShowKvNrInformation()
        {
            SAContentPage.Instance.ShowMessage(LanguageDefinitions.LoginDialogVerifyVersicherungsNummer,
                                               LanguageDefinitions.LoginDialogVerifyVersicherungsNummerAchtung,
                                               null,
                                               DialogStyle.Message,
                                               null,
                                               Styles.Image_EGKV);
        }

        /// <summary>
        /// Same dialog as the insurance help but with only the main text; no caution text or image
        /// is supplied.
        /// </summary>
        private void ShowMobileNrInformation()
        {
            SAContentPage.Instance.ShowMessage(LanguageDefinitions.LoginDialogHandyNummer,
                                               "",
                                               null,
                                               DialogStyle.Message,
                                               null,
                                               "");
        }

        #endregion

        #region Event handler

        #region IViewBase

        /// <summary>
        /// Restores only fields whose stored value is non-blank, so an empty record leaves
        /// prefilled text such as the "+49" prefix in place. Messages are cleared only when a
        /// current user exists.
        /// </summary>
        public override void UpdateUI(object state)
        {
            if (us.CurrentUser != null)
            {
                if (!string.IsNullOrWhiteSpace(us.CurrentUser.MobileNrVW))
                {
                    edVW.Text = us.CurrentUser.MobileNrVW;
                }
                if (!string.IsNullOrWhiteSpace(us.CurrentUser.MobileNr))
                {
                    edPhone.Text = us.CurrentUser.MobileNr;
                }
                if (!string.IsNullOrWhiteSpace(us.CurrentUser.KVNr))
                {
                    edVnr.Text = us.CurrentUser.KVNr;
                }
                // Clean up messages
                lbErr.Text = string.Empty;
                lbFormat.Text = string.Empty;
            }

            if (state != null)
            {
                try
                {
                    // state can be any object; a value that Convert cannot turn into an int throws
                    // and is logged. Values other than 1 and 2 change nothing.
                    int err = Convert.ToInt32(state);
                    if (err == 1)
                    {
                        // Both error codes mark the insurance editor as failed, because that is
                        // the field the message refers to.
                        edVnr.SetVerifyState(false);
                        lbErr.Text = LanguageDefinitions.RegTryError1;
                        lbFormat.Text = LanguageDefinitions.RegTryMsg1;
                        // Removing the handler before adding it keeps exactly one subscription
                        // when state 1 arrives several times; otherwise each call would add
                        // another and a single tap would dial repeatedly.
                        lbFormat.Clicked -= LbFormat_Clicked;
                        lbFormat.Clicked += LbFormat_Clicked;
                    }
                    else if (err == 2)
                    {
                        edVnr.SetVerifyState(false);
                        lbErr.Text = LanguageDefinitions.RegTryError2;
                        lbFormat.Text = LanguageDefinitions.RegTryMsg2;
                    }
                }
                catch (Exception ex)
                {
                    // Conversion or UI errors are only logged under the view's type name; the
                    // screen stays as the branches above left it.
                    logger.E(GetType().Name, ex);
                }
            }
        }

        #endregion

        #endregion
    }
}
