/*
 * Shows the current user's profile and lets it be edited: phone prefix and number, the KVNr label,
 * first and last name and email. The constructor builds the editors and a two-row layout whose
 * bottom row holds a read-only toolbar and an edit toolbar. The editMode flag, applied through
 * UpdateUI, decides which toolbar shows and whether the editors accept input. UpdateUI and
 * OnCancel reload the editors from us.CurrentUser, so typed text is dropped unless Save ran first.
 * Save validates through ValidationService, writes trimmed values back into CurrentUser and calls
 * UpdateProfile only when a value changed.
 */
using System;
using System.Collections.Generic;
using CyneZo.Framework;
using CyneZo.Framework.Mobile.Services;
using EvneTra.User;
using EvneTra.UI.Controls;
using EvneTra.SystemBase;
using EvneTra.UI.Services;
using EvneTra.NOVOService;
using CyneZo.Framework.Mobile.Devices;
using CyneZo.Framework.Mobile.Extensions;
using Xamarin.Forms;
using ReturnType = EvneTra.UI.Controls.ReturnType;

namespace EvneTra.UI.Views.System
{
    internal class ProfileView : SAContentViewBase
    {
        #region Fields and Properties

        /// <summary>
        /// Holds the scrolled form; UpdateUI enables it and raises its opacity from 0.5 to 1 only
        /// in edit mode.
        /// </summary>
        StackLayout data;

        DataEditor edEmail;
        DataEditor edFirstname;
        /// <summary>
        /// False while viewing, true between OnEdit and Save or OnCancel.
        /// </summary>
        bool editMode;
        /// <summary>
        /// Editors whose IsEnabled UpdateUI sets from editMode and each editor's ReadOnly flag.
        /// </summary>
        DataEditor[] editors;
        StackLayout editToolbar;
        DataEditor edLastname;
        DataEditor edPhone;
        DataEditor edVW;

        /// <summary>
        /// True while the two-second timer started by TapGestuer is pending, so taps during that
        /// window don't start another timer.
        /// </summary>
        bool isTimerSet;
        Label lbErr;
        Label lbFormat;
        Label lbVnr;

        INovoService ns;

        StackLayout readonlyToolbar;

        /// <summary>
        /// Counts taps on lbVnr within the current two-second window, for the platform branch that
        /// uses TapGestuer.
        /// </summary>
        int tapCount;

        public override View TitleView => TitleViews.ProfileTitle;

        IUserService us;

        #endregion

        #region Constructor
        public ProfileView()
        {
            // The Send return key on this last field is wired to Save at the end of the
            // constructor.
            edEmail = new DataEditor()
            {
                Placeholder = LanguageDefinitions.Login2EMailAdresse.ToUpper(),
                InputType = InputType.Email,
                ReturnType = ReturnType.Send
            };

            edFirstname = new DataEditor()
            {
                Placeholder = LanguageDefinitions.Login2Vorname.ToUpper(),
                ReturnType = ReturnType.Next
            };

            edLastname = new DataEditor()
            {
                Placeholder = LanguageDefinitions.Login2Nachname.ToUpper(),
                ReturnType = ReturnType.Next
            };

            edPhone = new DataEditor()
            {
                Placeholder = LanguageDefinitions.Handynummer.ToUpper(),
                InputType = InputType.Phone,
                ReturnType = ReturnType.Next
            };

            // Phone prefix editor, prefilled with +49 until InitData loads the user's stored
            // prefix.
            edVW = new DataEditor()
            {
                Placeholder = "+49",
                Text = "+49"
            };

            lbErr = new Label { Style = Styles.LabelErrorMessage, FontSize = LayoutService.FONT_SIZE_16 };
            lbFormat = new Label { Style = Styles.LabelContent, FontSize = LayoutService.FONT_SIZE_16, TextColor = Colors.Blue };

            // CanPerformAction and IndicatorRequired are settings of the base class.
            CanPerformAction = true;

            this.IndicatorRequired = true;

            editors = new DataEditor[] {
                edVW, edPhone,                
                edVW, edFirstname, edLastname, edEmail  };

            // Return on each field moves focus down the form, from phone to first name, last name
            // and email. edVW is not part of this chain.
            edPhone.NextEditor = edFirstname;
            edFirstname.NextEditor = edLastname;
            edLastname.NextEditor = edEmail;

            us = ServiceRepository.GetService<IUserService>();
            ns = ServiceRepository.GetService<INovoService>();

            data = new StackLayout()
            {
                Opacity = 0.5
            };

            var grid1 = new Grid();            
            grid1.RowDefinitions.Add(new RowDefinition() { Height = LayoutService.PROFILEVIEW_GRID_1_ROWDEFINITION_HEIGHT });
            grid1.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(LayoutService.PROFILEVIEW_GRID_1_COLUMNDEFINITION_1_WIDTH, GridUnitType.Absolute) });
            grid1.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(LayoutService.PROFILEVIEW_GRID_1_COLUMNDEFINITION_2_WIDTH, GridUnitType.Star) });

            lbVnr = new Label { HeightRequest = LayoutService.PROFILEVIEW_GRID_1_LABEL_HEIGHT, FontSize = LayoutService.FONT_SIZE_15, FontFamily = Styles.TextFontFamily, TextColor = Colors.Blue, VerticalTextAlignment = TextAlignment.Center };
            // The KVNr reset gesture is added only when the system service reports IsDev. One
            // platform branch uses a built-in double-tap recognizer; the other counts single taps
            // in TapGestuer.
            if (ServiceRepository.GetService<ISBKSystemService>().IsDev)
            {
                 DeviceHardware.OnPlatform(() =>
                 {
                    lbVnr.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 2,
                        Command = new Command(ResetKVNR)
                    });
                 },
                 () =>
                 {
                     lbVnr.GestureRecognizers.Add(new TapGestureRecognizer
                     {
                         Command = new Command(TapGestuer)
                     });
                 });
            }

            // Prefix and number share one grid row, with an absolute-width column for the prefix
            // and a star column for the number.
            grid1.AddControl(edVW, 0, 0, 1, 1);
            grid1.AddControl(edPhone, 0, 1, 1, 1);
            
            data.Children.Add(CreateLabel(LanguageDefinitions.Handynummer));            
            data.Children.Add(grid1);
            data.Children.Add(CreateLabel(LanguageDefinitions.Versichertennummer));
            data.Children.Add(new ContentView { Content = lbVnr, Padding = new Thickness(LayoutService.PROFILEVIEW_CONTENTVIEW_PADDING_1, LayoutService.PROFILEVIEW_CONTENTVIEW_PADDING_2), BackgroundColor = Colors.Light, VerticalOptions = LayoutOptions.Center });
            data.Children.Add(CreateLabel(LanguageDefinitions.Login2Vorname));
            data.Children.Add(edFirstname);
            data.Children.Add(CreateLabel(LanguageDefinitions.Login2Nachname));
            data.Children.Add(edLastname);
            data.Children.Add(CreateLabel(LanguageDefinitions.Login2EMailAdresse));
            data.Children.Add(edEmail);
            data.Children.Add(lbErr);
            data.Children.Add(lbFormat);

            // Adds a 200-unit spacer below the form on the second platform branch only.
            DeviceHardware.OnPlatform(null, () => data.Children.Add(new ContentView { HeightRequest = 200 }));

            var scrollView = new ScrollView { Content = data, IsEnabled = true, VerticalOptions = LayoutOptions.FillAndExpand };

            var saveCommand = new Command(Save);

            // Starts hidden; UpdateUI shows it and hides readonlyToolbar when editMode is true.
            editToolbar = new StackLayout
            {
                Children =
                {                    
                    new BackButton{ Text = LanguageDefinitions.ButtonCancel.ToUpper(), GestureRecognizers = { new TapGestureRecognizer { Command = new Command(OnCancel) } }, WidthRequest = LayoutService.PROFILEVIEW_STACKLAYOUT_2_BACKBUTTON_WIDTH, TextColor = Colors.Blue, IconSource = Styles.Icon_Back_Img_Blue, FontSize = LayoutService.PROFILEVIEW_STACKLAYOUT_2_BACKBUTTON_FONT_SIZE},
                    new Button { Style = Styles.ButtonGreen, Text = LanguageDefinitions.ButtonSave.ToUpper(), FontSize = LayoutService.FONT_SIZE_16, Command = saveCommand, WidthRequest = LayoutService.PROFILEVIEW_STACKLAYOUT_2_BUTTON_WIDTH }
                },
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = LayoutService.PROFILEVIEW_STACKLAYOUT_2_SPACING,
                IsVisible = false
            };

            readonlyToolbar = new StackLayout
            {
                Children =
                {
                    new Button { Style = Styles.ButtonGreen, Text = LanguageDefinitions.ButtonEdit.ToUpper(), Command = new Command(OnEdit), WidthRequest = LayoutService.PROFILEVIEW_STACKLAYOUT_3_BUTTON_WIDTH, FontSize = LayoutService.FONT_SIZE_16}
                },
                HorizontalOptions = LayoutOptions.Center,
            };

            // Both toolbars sit in the fixed-height second row of the outer grid. Only one is
            // visible at a time, so they never overlap.
            Grid.SetRow(editToolbar, 1);
            Grid.SetRow(readonlyToolbar, 1);

            Content = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(LayoutService.PROFILEVIEW_GRID_2_HEIGHT_1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(LayoutService.PROFILEVIEW_GRID_2_HEIGHT_2, GridUnitType.Absolute) }
                },
                Children = { scrollView, editToolbar, readonlyToolbar },
                Padding = new Thickness(LayoutService.PROFILEVIEW_GRID_2_PADDING),
                BackgroundColor = Colors.Gray
            };

            edEmail.ReturnCommand = saveCommand;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Drops any unsaved edits and leaves edit mode before navigating to ViewMenu.
        /// </summary>
        public override void Back()
        {
            OnCancel();

            SAContentPage.Instance.ShowView<ViewMenu>();
        }
        #endregion     

        #region Private methods
        Label CreateLabel(string text)
        {
            return new Label
            {
                Style = Styles.LabelAppTitleSubTitle,
                Text = text,
                TextColor = Colors.Blue,
                FontSize = LayoutService.FONT_SIZE_11,
                HorizontalOptions = LayoutOptions.Start
            };
        }

        /// <summary>
        /// Copies every shown value from us.CurrentUser into the controls. This overwrites whatever
        /// the user typed.
        /// </summary>
        void InitData()
        {
            edVW.Text = this.us.CurrentUser.MobileNrVW;
            edPhone.Text = this.us.CurrentUser.MobileNr;
            lbVnr.Text = this.us.CurrentUser.KVNr;
            edFirstname.Text = this.us.CurrentUser.FirstName;
            edLastname.Text = this.us.CurrentUser.LastName;
            edEmail.Text = this.us.CurrentUser.Email;
        }

        /// <summary>
        /// Reports whether b differs from src and, if so, stores the trimmed b in src. Example: src
        /// "Anna", b " Anna " gives false and src is unchanged. src "Anna", b "Ann" gives true and
        /// src becomes "Ann". src empty, b " x " gives true and src becomes "x". When src has
        /// content, b.Trim() is called, so b must not be null there.
        /// </summary>
        bool IsChanged(ref string src, string b)
        {
            if (string.IsNullOrWhiteSpace(src))
            {
                if (string.IsNullOrWhiteSpace(b))
                {
                    return false;
                }
            }
            else if (src.Equals(b.Trim()))
            {
                return false;
            }

            src = b.Trim();

            return true;
        }

        /// <summary>
        /// Clears both message labels, leaves edit mode and reloads the stored values. Edits are
        /// discarded without being written back.
        /// </summary>
        void OnCancel()
        {
            if (lbErr != null)
            {
                lbErr.Text = string.Empty;
            }

            if (lbFormat != null)
            {
                lbFormat.Text = string.Empty;
            }

            this.editMode = false;
            this.UpdateUI();

            this.InitData();
        }

        /// <summary>
        /// Editing is allowed only while the Novo service reports the network as available.
        /// Otherwise a message is shown and the view stays read-only.
        /// </summary>
        void OnEdit()
        {
            if (this.ns.NetAvaliable)
            {
                this.editMode = true;
                this.UpdateUI();
            }
            else
            {
                SAContentPage.Instance.ShowMessage(LanguageDefinitions.ProfileNoNetDialog);
            }
        }

        /// <summary>
        /// Clears KVNr and the phone number, saves the profile through UpdateProfile(false), stores
        /// false under the VIPWELCOME setting and then exits the page.
        /// </summary>
        void ResetKVNR()
        {
            us.CurrentUser.KVNr = string.Empty;
            us.CurrentUser.MobileNr = string.Empty;

            us.UpdateProfile(false);

            ServiceRepository.GetService<ISettingService>().SaveSetting("VIPWELCOME", false);
            SAContentPage.Instance.Exit();
        }

        /// <summary>
        /// Each check below writes its own message into lbErr or lbFormat. The first failure
        /// returns, so the view stays in edit mode with the user's input kept.
        /// </summary>
        void Save()
        {
            if (lbErr != null)
            {
                lbErr.Text = string.Empty;
            }

            if (lbFormat != null)
            {
                lbFormat.Text = string.Empty;
            }

            if (!ValidationService.VerifyHandyNummer(edVW, edPhone, lbErr, lbFormat))
            {
                return;
            }

            if (!ValidationService.VerifyName(edFirstname, lbErr, lbFormat))
            {
                return;
            }

            if (!ValidationService.VerifyName(edLastname, lbErr, lbFormat))
            {
                return;
            }

            if (!ValidationService.VerifyEmail(edEmail, lbErr, lbFormat))
            {
                return;
            }

            // The non-short-circuit | makes every IsChanged call run, so each field is written
            // back. With || the fields after the first change would be skipped. Passing these
            // members by ref requires them to be fields, not properties.
            bool changed = (
                            this.IsChanged(ref us.CurrentUser.MobileNrVW, edVW.Text) |
                            this.IsChanged(ref us.CurrentUser.MobileNr, edPhone.Text) |
                            this.IsChanged(ref us.CurrentUser.FirstName, edFirstname.Text) |
                            this.IsChanged(ref us.CurrentUser.LastName, edLastname.Text) |
                            this.IsChanged(ref us.CurrentUser.Email, edEmail.Text)
                        );

            // UpdateUI reloads the editors from CurrentUser, which now holds the trimmed values
            // just stored.
            editMode = false;
            this.UpdateUI();

            if (changed)
            {
                this.us.UpdateProfile(true);
            }
        }

        /// <summary>
        /// Two taps within the window trigger ResetKVNR. Example: the first tap sets tapCount to 1
        /// and starts a two-second timer. A second tap before it fires reaches 2, resets the count
        /// and calls ResetKVNR. If the timer fires first, it zeroes the count. The timer callback
        /// returns false, so it runs once.
        /// </summary>
        void TapGestuer(object o)
        {
            tapCount++;
            if (tapCount >= 2)
            {
                tapCount = 0;
                ResetKVNR();
            }

            if (!isTimerSet)
            {
                isTimerSet = true;
                Device.StartTimer(new TimeSpan(0, 0, 0, 2, 0), () =>
                           {
                               isTimerSet = false;
                               tapCount = 0;
                               return false;
                           });
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Applies editMode to the form, both toolbars and every editor, then reloads the values
        /// through InitData.
        /// </summary>
        public override void UpdateUI(object state = null)
        {
            base.UpdateUI(state);

            data.IsEnabled = editMode;
            readonlyToolbar.IsVisible = !editMode;
            editToolbar.IsVisible = editMode;
            data.Opacity = editMode ? 1 : 0.5;

            editors.ForEach(x =>
            {
                // Read-only editors stay disabled even in edit mode.
                x.IsEnabled = !x.ReadOnly && editMode;
                x.SetVerifyState(true);
            });

            this.InitData();
        }
        #endregion
    }
}
