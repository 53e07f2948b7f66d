/*
 * Hosts every screen of the app inside one page: a cached view per type sits under a header bar
 * with home and exit icons, or inside a login container while login is active, with a dialog and a
 * fade overlay stacked on top. A view change goes through ShowView, which finds or creates the
 * view on a worker task, may show a busy indicator, and then switches on the main thread in
 * ShowView_Intern. CurrentView, the stacks cache and the useLoginView flag are shared by these
 * paths and by the header tap handlers. Start shows the menu and, once the menu is current, begins
 * login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using CyneZo.Framework;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Devices;
using EvneTra.Archive;
using EvneTra.Capture;
using EvneTra.NOVOService;
using EvneTra.SystemBase;
using EvneTra.User;
using EvneTra.UI.Controls;
using EvneTra.UI.Services;

namespace  EvneTra.UI
{
    public class SAContentPage : ContentPage
    {
        private const string LOG_CATEGORY = "SAContentPage";
        private LoggingService logger;

        IArchiveService ars;
        ISBKSystemService sys;
        Xamarin.Forms.Grid header;
        Xamarin.Forms.ContentView headerContent;
        Xamarin.Forms.ContentView homeIconView;
        Xamarin.Forms.ContentView exitIcon;
        Xamarin.Forms.Grid contentGrid;

        INovoService novo;


        /// <summary>
        /// Shared by both ShowMessage overloads: each message overwrites the previous text, error
        /// text, style, view and image.
        /// </summary>
        private DialogView dialog = new DialogView();

        /// <summary>
        /// Sits in the same grid row as contentContainer; while useLoginView is set, views are
        /// placed in it instead.
        /// </summary>
        private LoginContainer login = new LoginContainer();

        private ContentView contentContainer;
        /// <summary>
        /// Set from IUserService.ShouldLogin in Login and cleared by CloseLogin; ShowView_Intern
        /// reads it to choose the target container.
        /// </summary>
        private bool useLoginView;

        IDeviceUtils device;

        /// <summary>
        /// Black overlay kept hidden and fully transparent until Exit fades it to 0.9 opacity; as
        /// the last child of the page grid it covers everything else.
        /// </summary>
        private ContentView exitBack = new ContentView
        {
            BackgroundColor = Color.Black,
            Opacity = 0,
            IsVisible = false
        };

        /// <summary>
        /// Private; the static Instance field below obtains the page through Unique.GetInstance.
        /// </summary>
        private SAContentPage()
        {
            device = ServiceRepository.GetService<IDeviceUtils> ();
            // The cast below requires the registered INovoService to be a NovoService, otherwise
            // an InvalidCastException is thrown.
            novo = ServiceRepository.GetService<INovoService> ();
            ((NovoService)novo).Page = this;
            sys = ServiceRepository.GetService<ISBKSystemService> ();
            logger = LoggingService.Instance;
            ars = ServiceRepository.GetService<IArchiveService> ();

            contentContainer = new ContentView ();
            // Both share row 1 under the header; visibility decides which of them shows.
            Grid.SetRow(contentContainer, 1);
            Grid.SetRow(login, 1);

            dialog.IsVisible = false;
            login.IsVisible = false;

            // Row 0 holds the header at a fixed height and row 1 takes the rest; ShowView_Intern
            // moves contentContainer to row 0 with span 2 when a view has no title view.
            contentGrid = new Xamarin.Forms.Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = (double)LayoutService.HeaderHeight },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                Children =
                {
                    Header,
                    contentContainer,
                    login
                },
                RowSpacing = LayoutService.SACONTENTPAGE_CONTENTGRID_SPACING
            };


            // Later children draw on top: background, content, dialog, then the exit overlay.
            Content = new Xamarin.Forms.Grid
            {
                Children =
                {
                    new GRPageBack(),
                    contentGrid,
                    dialog,
                    exitBack
                }
            };

        }


        /// <summary>
        /// Built once on first access, which the constructor triggers, so homeIcon, headerContent
        /// and exitIcon exist before any view is shown.
        /// </summary>
        View Header
        {
            get
            {
                if (header == null)
                {
                    headerContent = new ContentView
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.Center,
                        BackgroundColor = Color.Aqua
                    };

                    homeIcon = new XImage { Source = Styles.Icon_Home, HeightRequest = LayoutService.TITLEVIEWS_ICON_HEIGHT };
                    homeIconView = new ContentView
                    {
                        Content = homeIcon,
                        Padding = new Thickness(LayoutService.SACONTENTPAGE_VIEWHEADER_HEADERCONTENT_PADDING),
                        GestureRecognizers =
                        {
                            new TapGestureRecognizer
                            {
                                Command = new Command(() =>
                                {

                                    // The tap is ignored while the current view reports it cannot
                                    // act; with no view yet it is allowed.
                                    if (CurrentView == null || CurrentView.CanPerformAction)
                                    {
                                        ShowView<ViewMenu> ();
                                        CaptureProcess.Instance.Home ();
                                    }
                                })
                            }
                        }
                    };
                    exitIcon = new ContentView
                    {
                        Content = new XImage { Source = Styles.Icon_Exit },
                        Padding = new Thickness(LayoutService.SACONTENTPAGE_VIEWHEADER_EXITICON_PADDING_LEFT, LayoutService.SACONTENTPAGE_VIEWHEADER_EXITICON_PADDING_TOP, LayoutService.SACONTENTPAGE_VIEWHEADER_EXITICON_PADDING_RIGHT, LayoutService.SACONTENTPAGE_VIEWHEADER_EXITICON_PADDING_BOTTOM),
                        GestureRecognizers =
                        {
                            new TapGestureRecognizer
                            {
                                Command = new Command(() =>
                                {
                                    if (CurrentView == null || CurrentView.CanPerformAction)
                                    {
                                        OnExit();
                                    }
                                })
                            }
                        },
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    // homeIconView stays in the default column 0; the middle column gets the
                    // screen width minus a constant.
                    Grid.SetColumn(headerContent,1);
                    Grid.SetColumn(exitIcon, 2);
                    header = new Grid
                    {
                        BackgroundColor = Color.Transparent,
                        RowSpacing = (double)LayoutService.SACONTENTPAGE_VIEWHEADER_HEADER_SPACING,

                        Padding = new Thickness ( LayoutService.SACONTENTPAGE_VIEWHEADER_HEADER_PADDING_LEFT,
                            LayoutService.SACONTENTPAGE_VIEWHEADER_HEADER_PADDING_TOP,
                            LayoutService.SACONTENTPAGE_VIEWHEADER_HEADER_PADDING_RIGHT,
                            LayoutService.SACONTENTPAGE_VIEWHEADER_HEADER_PADDING_BOTTOM),
                        ColumnDefinitions =
                        {
                          new ColumnDefinition{Width=(double)LayoutService.SACONTENTPAGE_VIEWHEADER_HEADER_COLUMNDEFINITION_WIDTH_1  },
                          new ColumnDefinition{Width=(double)(LayoutService.ScreenWidth-LayoutService.SACONTENTPAGE_VIEWHEADER_HEADER_COLUMNDEFINITION_WIDTH_2) },
                          new ColumnDefinition { Width = (double)LayoutService.SACONTENTPAGE_VIEWHEADER_HEADER_COLUMNDEFINITION_WIDTH_3}
                        },
                        Children =
                        {
                            homeIconView,
                            headerContent,
                            exitIcon
                        }
                    };



                }
                return header;
            }
        }

        /// <summary>
        /// Returns false on the menu and the login view, leaving the back press unhandled by this
        /// page; otherwise the view's Back runs and true is returned. With no current view nothing
        /// happens, yet true is still returned.
        /// </summary>
        public bool GotoBack ()
        {

            if (CurrentView != null)
            {
                if (CurrentView is ViewMenu || CurrentView is EvneTra.UI.Views.Login.ViewLogin)
                {
                    return false;
                }
                else
                {
                    CurrentView.Back();
                    return true;
                }
            }
            else {

                return true;
            }

        }

        /// <summary>
        /// The badge count is capped at 99, and counts below 10 pick the one-digit font size and
        /// padding. For example, 7 outbox items show "7" with the _1 constants, while 150 items
        /// show "99" with the _2 constants. The callback is handed to the dialog's Show.
        /// </summary>
        internal void ShowQueueView (Action callback = null)
        {
            var queueView = new Grid
            {
                Children =
                {
                    new XImage {Source=Styles.Icon_Outbox_Blue, HeightRequest=(double)LayoutService.VIEWMENU_QUEUE_FIRSTSTART_GRID_IMAGE_HEIGHT },
                    new ContentView
                    {
                        Content=new Label
                        {
                            FontFamily=Styles.TextFontFamily_Bold,
                            FontAttributes =  FontAttributes.Bold,
                            FontSize =  (double)Math.Min(99,ars.OutboxList.Count())<10?(double)LayoutService.VIEWMENU_QUEUE_FIRSTSTART_FS_1_FONT_SIZE:(double)LayoutService.VIEWMENU_QUEUE_FIRSTSTART_FS_2_FONT_SIZE,
                            TextColor=Colors.Light,
                            Text=Math.Min(99,ars.OutboxList.Count()).ToString(),
                            HorizontalTextAlignment = TextAlignment.Center},
                        VerticalOptions=LayoutOptions.EndAndExpand,
                        HorizontalOptions=LayoutOptions.EndAndExpand,
                        Padding = new Thickness((double)LayoutService.VIEWMENU_QUEUE_FIRSTSTART_GRID_PADDING_1,
                            (double)LayoutService.VIEWMENU_QUEUE_FIRSTSTART_GRID_PADDING_2,
                            Math.Min(99,ars.OutboxList.Count())<10?(double)LayoutService.VIEWMENU_QUEUE_FIRSTSTART_PH_1:(double)LayoutService.VIEWMENU_QUEUE_FIRSTSTART_PH_2,
                            Math.Min(99,ars.OutboxList.Count())<10?(double)LayoutService.VIEWMENU_QUEUE_FIRSTSTART_PV_1:(double)LayoutService.VIEWMENU_QUEUE_FIRSTSTART_PV_2)
                    },

                },
                HeightRequest = (double)LayoutService.VIEWMENU_QUEUE_FIRSTSTART_GRID_HEIGHTREQUEST,
                WidthRequest = (double)LayoutService.VIEWMENU_QUEUE_FIRSTSTART_GRID_WIDTHREQUEST
            };
            Instance.ShowMessage(LanguageDefinitions.TxtHomeAlertWarteschlange, "", callback, DialogStyle.Message, queueView);


        }


        /// <summary>
        /// With items in the outbox the queue notice comes first and the exit dialog opens from its
        /// callback; with an empty outbox the exit dialog opens directly.
        /// </summary>
        public void OnExit()
        {

            if (ars.OutboxList.Count()>0)
            {
                ShowQueueView(new Action(() => { ShowExitDialog(); }));
            }
            else
            {
                ShowExitDialog();
            }
        }

        void ShowExitDialog(){
            // Exit runs only from the dialog callback, and its Task is not awaited.
            ShowMessage(LanguageDefinitions.ExitDialog, "", new Action(() =>
            {
                Exit();
            }), DialogStyle.Dialog);
        }

        /// <summary>
        /// Returns once the work is queued; the fade and sys.Exit run later on the main thread.
        /// </summary>
        public Task Exit()
        {

            return Task.Run(() =>
            {

                // The first platform branch waits for the 500 ms fade to 0.9 opacity before
                // calling sys.Exit; the second starts the fade and calls sys.Exit at once.
                DeviceHardware.OnPlatform(() =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        exitBack.IsVisible = true;
                        await exitBack.FadeTo(0.9, 500);
                        sys.Exit();
                    });
                }, () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        exitBack.IsVisible = true;
                        exitBack.FadeTo(0.9, 500);
                        sys.Exit();
                    });

                });
            });
        }


        /// <summary>
        /// ShowView is asynchronous, so the menu is not yet CurrentView when it returns. The timer
        /// polls every 200 ms, returning true to keep polling until the menu is current; it then
        /// calls Login once and returns false to stop.
        /// </summary>
        public void Start()
        {
            
            ShowView(typeof(ViewMenu), null);
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (!(CurrentView is ViewMenu)) return true;
                Login();
                return false;
            });
        }

        /// <summary>
        /// Each header tap shows the next type in the list and wraps to the first after the last;
        /// the handler goes on header, which the constructor has already built through Header.
        /// </summary>
        private void UITest()
        {
            Type[] views = new Type[] 
            {
                typeof(Views.Capture.ViewDocType),
                typeof(Views.Login.ViewLogin2),
                typeof(Views.Login.ViewLogin),
                typeof(Views.Login.ViewDatenabgleich),
                typeof(Views.System.AboutMenu),
                typeof(ViewMenu),
                typeof(Views.Archive.OutboxView),
                typeof(Views.Login.ViewWelcome),
                typeof(Views.Login.ViewLogin),
                typeof(Controls.ViewSendFail),
                typeof(Views.System.ProfileView),
                typeof(Controls.ViewIndicator),

                typeof(Views.Login.ViewSuccessRegistrierung),
                typeof(Views.Login.ViewVerbindungNichtMoeglich),
                typeof(Views.Login.ViewNotInsured),
            };

            header.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (uitestIdx >= views.Length)
                    {
                        uitestIdx = 0;
                    }
                    ShowView(views[uitestIdx++]);
                })
            });


            ShowView(views[uitestIdx++]);
        }

        XImage homeIcon;
        private int uitestIdx;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, showing the platform-specific unsupported-device message
            // whenever sys flags the device.
            if (sys.IsUnsupportedDevice)
            {
                DeviceHardware.OnPlatform(() =>
                {
                    ShowMessage(LanguageDefinitions.UnsupportedIOS);
                }, () =>
                {
                    ShowMessage(LanguageDefinitions.UnsupportedAndroid);
                });
            }
        }

        /// <summary>
        /// ShouldLogin is read before us.Start runs, and that captured value decides whether views
        /// go to the login container. The second platform branch opens the container after a
        /// one-shot 100 ms timer.
        /// </summary>
        private void Login()
        {
            if (us == null)
            {
                us = ServiceRepository.GetService<IUserService>();
            }


            useLoginView = us.ShouldLogin;
            us.Start();

            if (useLoginView)
            {
                DeviceHardware.OnPlatform(() =>
                {
                    login.Open();
                }, () =>
                {
                    Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                    {
                        login.Open();
                        return false;
                    });
                });
            }
        }

        /// <summary>
        /// The flag is cleared first, so views shown from now on land in contentContainer even
        /// while the close is still pending on the 100 ms timer.
        /// </summary>
        internal void CloseLogin()
        {
            useLoginView = false;
            DeviceHardware.OnPlatform(() =>
            {
                login.Close();
            }, () =>
            {
                Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                {
                    login.Close();
                    return false;
                });
            });
        }

        /// <summary>
        /// If the menu is already current it is refreshed on the main thread with a null state
        /// instead of being shown again.
        /// </summary>
        internal void RemoveLogin()
        {
            login.IsVisible = false;
            if (CurrentView is ViewMenu)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    (CurrentView as ViewMenu).UpdateUI(null);
                });
            }
            else
            {
                ShowView<ViewMenu>();
            }
        }

        /// <summary>
        /// Returns at once; the type-based overload does the work on a pool thread.
        /// </summary>
        internal void ShowView<T>(object obj = null) where T : ISAContentView
        {
            Task.Run(() =>
            {
                ShowView(typeof(T), obj);

            });

        }

        /// <summary>
        /// Views are cached per type, so the same instance is reused each time its type is shown
        /// and is refreshed through UpdateUI(obj). The lock guards stacks against concurrent calls
        /// from pool threads, and creation needs a public parameterless constructor. If creation
        /// fails, view stays null, the call below fails on it, and that exception is only logged.
        /// </summary>
        public void ShowView(Type type, object obj = null)
        {
            Task.Run(async () =>
            {

                ISAContentView view = null;
                lock (stacks)
                {
                    try
                    {
                        if (!stacks.TryGetValue(type, out view))
                        {
                            try
                            {
                                view = (ISAContentView)Activator.CreateInstance(type);
                                stacks.Add(type, view);
                            }
                            catch ( Exception e)
                            {
                                logger.Debug(LOG_CATEGORY,e.ToString());
                            }
                        }


                    }
                    catch (Exception e)
                    {
                        logger.Debug(LOG_CATEGORY, e.ToString());
                    }
                }



                {
                    try
                    {
                        await ShowView(view, obj);

                    }
                    catch ( Exception e)
                    {
                        logger.Debug(LOG_CATEGORY, e.ToString());
                    }
                }

            });
        }


        /// <summary>
        /// Wraps the text in a single blue span and defers to the FormattedString overload.
        /// </summary>
        internal void ShowMessage(string msg, string errorMsg = "", Action callback = null,
            DialogStyle style = DialogStyle.Message, View view = null, string img = "")
        {
            var fs = new FormattedString();
            fs.Spans.Add(new Span { Text = msg, ForegroundColor = Colors.Blue, FontSize = (double)LayoutService.VIEWMENU_MSQ_FONT_SIZE, FontFamily = Styles.TextFontFamily });
            ShowMessage(fs, errorMsg, callback, style, view,img);
        }

        /// <summary>
        /// Any earlier dialog content is replaced; the image is set after Show has been called.
        /// </summary>
        internal void ShowMessage(FormattedString msg, string errorMsg = "", Action callback = null, DialogStyle style = DialogStyle.Message, View view = null, string img = "")
        {
            dialog.Message = msg;
            dialog.ErrorMessage = errorMsg;
            dialog.DialogStyle = style;
            dialog.View = view;
            dialog.Show(callback);
            dialog.ImageSource = img;

        }

        /// <summary>
        /// The indicator opened here is closed by SAContentViewBase.UpdateUI, and the 100 ms delay
        /// comes before the switch. The returned Task completes once the switch is queued on the
        /// main thread, not when the view is on screen.
        /// </summary>
        internal async Task ShowView(ISAContentView view, object obj = null)
        {
            if (view.IndicatorRequired)
            {
                device.ShowIndicator("", -1f, "", null);
                await Task.Delay(100);
            }

            Device.BeginInvokeOnMainThread(async () =>
            {

                await ShowView_Intern(view, obj);

            });

        }

        private async Task ShowView_Intern(ISAContentView view, object obj = null)
        {

            var oldView = contentContainer.Content;



            // Set before the delay below, so an older request still waiting sees a newer view and
            // returns.
            CurrentView = view;

            try
            {
                if (useLoginView)
                {
                    login.SetContent(view as View);
                }
                else
                {
                    await Task.Delay(10);
                    // Delays that end together resume newest first: a view asked for later has won already.
                    if (CurrentView != view) return;

                    if (oldView == null)
                    {
                        contentContainer.Content = view as View;
                    }
                    else
                    {
                        contentContainer.Content = view as View;
                    }
                }


                sys.SetStatusBar(view.StatusBarStyle);

                View TitleView = view.TitleView;
                // Without a title view the header is removed and contentContainer spans both rows,
                // filling the page; returning here also skips the UpdateUI call further down.
                if (TitleView == null)
                {
                    contentGrid.Children.Remove(header);
                    Grid.SetRow(contentContainer, 0);
                    Grid.SetRowSpan(contentContainer, 2);

                    return;
                }
                // Re-adds the header only if a previous view removed it, and restores
                // contentContainer to row 1.
                if (contentGrid.Children.Contains(header) == false)
                {
                    Grid.SetRow(contentContainer, 1);
                    Grid.SetRowSpan(contentContainer, 1);
                    contentGrid.Children.Add(header);
                }



                homeIconView.IsVisible = view.HasHomeIcon;
                // Reassigned only when it differs, so the same title view is not set again.
                if (headerContent.Content != TitleView)
                {
                    headerContent.Content = TitleView;
                }
                headerContent.BackgroundColor = TitleView.BackgroundColor;
                header.BackgroundColor = headerContent.BackgroundColor;

                // A blue header gets the light home icon and any other colour gets the normal one;
                // the source is replaced only when it differs, ignoring case.
                string homeImg = header.BackgroundColor == Colors.Blue ? Styles.Icon_Home_Light : Styles.Icon_Home;

                if (homeIcon.Source == null || homeIcon.Source.Equals(homeImg, StringComparison.CurrentCultureIgnoreCase) == false)
                {
                    homeIcon.Source = homeImg;
                }
                exitIcon.IsVisible = view.HasExitIcon;
                // Without an exit icon the title spans columns 1 and 2, taking over the exit
                // icon's space.
                SetColumnSpan(headerContent, view.HasExitIcon ? 1 : 2);


                view.UpdateUI(obj);
            }
            catch (Exception e)
            {
                logger.Debug(LOG_CATEGORY,e.ToString());
            }
        }

        /// <summary>
        /// Writes the span only when it differs from the current value.
        /// </summary>
        void SetColumnSpan(View view, int span)
        {
            if (Grid.GetColumnSpan(view) != span)
            {
                Grid.SetColumnSpan(view, span);
            }
        }

        /// <summary>
        /// Needs CurrentView to be set; it re-reads that view's TitleView into the header.
        /// </summary>
        public void UpdateTitleView()
        {
            headerContent.Content = CurrentView.TitleView;
        }

        /// <summary>
        /// Returns the cached instance of T, or default when that type was never shown; it never
        /// creates one.
        /// </summary>
        internal T GetView<T>() where T : ISAContentView
        {
            ISAContentView view = null;
            lock (stacks)
            {
                stacks.TryGetValue(typeof(T), out view);
            }
            if (view != null)
            {
                return (T)view;
            }

            return default(T);
        }

        IUserService us;

        /// <summary>
        /// One view per type, filled by ShowView(Type) and guarded by its lock.
        /// </summary>
        internal Dictionary<Type, ISAContentView> stacks = new Dictionary<Type, ISAContentView>();
        /// <summary>
        /// Set on the main thread in ShowView_Intern as soon as a switch starts; read by the header
        /// taps, GotoBack, Start's timer and RemoveLogin.
        /// </summary>
        internal ISAContentView CurrentView;

        public static SAContentPage Instance = Unique.GetInstance<SAContentPage>();
    }
}
