/*
 * Builds the start menu: a header spanning the top row with a logo, a prompt and a start button,
 * and four navigation tiles below it, two per row. The start button hands over to CaptureProcess.
 * Each tile passes a view type to Navigate, which asks SAContentPage to show that view from a
 * background task. The archive service's ListChanged event and UpdateUI both refresh the outbox
 * tile's icon with the outbox count; on first display with a non-empty outbox this also opens the
 * queue view. ImageButton is the tile: an icon above a label, with the whole tile tappable.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Linq;
using EvneTra.SystemBase;
using EvneTra.UI.Controls;
using EvneTra.UI.Views.System;
using EvneTra.UI.Views.Archive;
using EvneTra.Capture;
using EvneTra.Archive;
using EvneTra.User;
using EvneTra.UI;
using EvneTra.UI.Services;
using CyneZo.Framework;

namespace EvneTra
{
    class ViewMenu : SAContentViewBase
    {
        /// <summary>
        /// Points to the outbox tile, bts[1], whose icon is replaced with a count image.
        /// </summary>
        ImageButton btOutbox;
        IArchiveService ars;
        ISBKSystemService sys;
        IUserService us;
        /// <summary>
        /// True until the first UpdateUI ends. Only a refresh that starts while it is true opens
        /// the queue view.
        /// </summary>
        bool firstStart = true;

        public ViewMenu()
        {
            CanPerformAction = true;
            HasHomeIcon = false;

            // The constructor depends on these three services already being registered in
            // ServiceRepository.
            us = ServiceRepository.GetService<IUserService>();
            ars = ServiceRepository.GetService<IArchiveService>();
            sys = ServiceRepository.GetService<ISBKSystemService>();

            // Subscribed for the lifetime of the view; the handler itself checks whether this menu
            // is the current view.
            ars.ListChanged += Ars_ListChanged;

            var header = new Grid
            {
                Children =
                {
                    new GRBack(),

                    // UPPER CONTENT
                    new StackLayout
                    {
                        Children =
                        {
                            new XImage{
                                Source = Styles.Icon_Start,
                                HorizontalOptions = LayoutOptions.Center,
                                WidthRequest = LayoutService.VIEWMENU_LOGOSIZE,
                                HeightRequest = LayoutService.VIEWMENU_LOGOSIZE,
                            },
                            new Label
                            {
                                Style = Styles.LabelContent,
                                FontSize = LayoutService.VIEWMENU_STACKLAYOUT_LABEL_FONT_SIZE,
                                TextColor = Colors.Blue,
                                Text = LanguageDefinitions.TxtStartPhoto,
                                HorizontalTextAlignment = TextAlignment.Center,
                            },
                            new ContentView()
                            {
                                Content = new Button
                                {
                                    Style = Styles.ButtonGreen,
                                    Text = LanguageDefinitions.ButtonStartNow.ToUpper(),
                                    FontSize = LayoutService.FONT_SIZE_16,
                                    Command = new Command(CaptureSelected)
                                },
                                Padding = new Thickness(LayoutService.VIEWMENU_BUTTON_PADDING_H, LayoutService.VIEWMENU_BUTTON_PADDING_V),
                            }
                        },
                        Padding = new Thickness(
                                LayoutService.VIEWMENU_STACKLAYOUT_PADDING_2_HORIZ,
                                LayoutService.VIEWMENU_STACKLAYOUT_PADDING_2_VERTICAL),
                        Spacing = LayoutService.VIEWMENU_STACKLAYOUT_SPACING,
                    }
                }
            };

            // Navigation IMAGE VIEWS
            Command cmdNav = new Command(Navigate);
            // Each tile's command parameter is the view type that Navigate receives. The order
            // matters, because index 1 is taken as the outbox tile.
            var bts = new[] {
                new ImageButton(Styles.Icon_SentDoc, LanguageDefinitions.ButtonSent.ToUpper(), cmdNav, typeof(ArchiveView), LayoutService.IMAGEBUTTON_PAD) { IconSize = LayoutService.VIEWMENU_VIEW_IMAGEBTN_1_ICONSIZE },
                new ImageButton(Styles.Icon_Outbox, LanguageDefinitions.ButtonOutbox.ToUpper(), cmdNav, typeof(OutboxView), LayoutService.IMAGEBUTTON_PAD) { IconSize = LayoutService.VIEWMENU_VIEW_IMAGEBTN_2_ICONSIZE },
                new ImageButton(Styles.Icon_Profile, LanguageDefinitions.ButtonProfile.ToUpper(), cmdNav, typeof(ProfileView), LayoutService.IMAGEBUTTON_PAD) { IconSize = LayoutService.VIEWMENU_VIEW_IMAGEBTN_3_ICONSIZE },
                new ImageButton(Styles.Icon_About_White, LanguageDefinitions.ButtonAbout.ToUpper(), cmdNav, typeof(AboutMenu), LayoutService.IMAGEBUTTON_PAD) { IconSize = LayoutService.VIEWMENU_VIEW_IMAGEBTN_4_ICONSIZE},
            };

            btOutbox = bts[1];

            // The header spans both columns of row 0.
            Grid.SetColumnSpan(header, 2);

            var grid = new Grid
            {
                BackgroundColor = Colors.Blue,

                RowDefinitions =
                {
                    new RowDefinition(){ Height = new GridLength(LayoutService.VIEWMENU_GRID_2_ROWDEFINITION_1_HEIGHT, GridUnitType.Star) },
                    new RowDefinition(){ Height = new GridLength(LayoutService.VIEWMENU_GRID_2_ROWDEFINITION_2_HEIGHT, GridUnitType.Star) },
                    new RowDefinition(){ Height = new GridLength(LayoutService.VIEWMENU_GRID_2_ROWDEFINITION_3_HEIGHT, GridUnitType.Star) },
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition(){ Width = new GridLength(LayoutService.VIEWMENU_GRID_2_COLUMNDEFINITION_1_WIDTH, GridUnitType.Star) },
                    new ColumnDefinition(){ Width = new GridLength(LayoutService.VIEWMENU_GRID_2_COLUMNDEFINITION_2_WIDTH, GridUnitType.Star) },
                },

                RowSpacing = LayoutService.VIEWMENU_GRID_2_ROWSPACING,
                ColumnSpacing = LayoutService.VIEWMENU_GRID_2_COLUMNSPACING,

                Children = { header },
            };

            // Places the tiles two per row in rows 1 and 2: i = 0 → (1,0), 1 → (1,1), 2 → (2,0), 3
            // → (2,1).
            for (int i = 0; i < bts.Length; i++)
            {
                Grid.SetRow(bts[i], 1 + i / 2);
                Grid.SetColumn(bts[i], i % 2);
                grid.Children.Add(bts[i]);
            }

            Content = grid;

        }

        public override Xamarin.Forms.View TitleView
        {
            get
            {
                return TitleViews.AppTitle;
            }
        }

        /// <summary>
        /// Runs on list changes and from UpdateUI. It does nothing unless this menu is the current
        /// view and no login is pending.
        /// </summary>
        async void Ars_ListChanged(object sender, EventArgs e)
        {
            if (SAContentPage.Instance.CurrentView == this && !us.ShouldLogin)
            {
                var count = ars.OutboxList.Count();
                // An empty outbox restores the plain outbox icon.
                if (count == 0) btOutbox.Image.Source = Styles.Icon_Outbox;
                else
                {
                    // Caps the badge number, so 150 entries show as 99.
                    count = Math.Min(count, 99);
                    // Read before the await, because UpdateUI sets firstStart to false as soon as
                    // this call yields.
                    var first = firstStart;
                    // The generated icon data replaces the image, and Source is then cleared.
                    btOutbox.Image.SourceData = await sys.CreateOutboxIcon(count);
                    btOutbox.Image.Source = null;
                    if (first) SAContentPage.Instance.ShowQueueView(null);
                }
            }
        }

        void CaptureSelected()
        {
            CaptureProcess.Instance.Select();
        }

        void Navigate(object trg)
        {
            // Runs the view switch on a thread-pool task; a null parameter casts to a null Type
            // and is skipped.
            Task.Run(() =>
            {
                var t = (Type)trg;
                if (t != null)
                    SAContentPage.Instance.ShowView(t, null);
            });
        }

        /// <summary>
        /// Refreshes the outbox icon only when no login is needed. Either way, it clears firstStart
        /// afterwards.
        /// </summary>
        public override void UpdateUI(object state)
        {
            if (!us.ShouldLogin)
                Ars_ListChanged(null, EventArgs.Empty);
            firstStart = false;
        }
    }

    /// <summary>
    /// A tappable tile with an icon stacked above a light centered label; the tap runs cmd with
    /// cmdP as its parameter.
    /// </summary>
    class ImageButton : ContentView
    {
        internal UI.Controls.XImage Image;
        private Label label;

        public ImageButton(string icon, string text, Command cmd, object cmdP, double pad)
        {
            label = new Label
            {
                FontFamily = Styles.TextFontFamilyLight,
                Text = text,
                FontSize = LayoutService.IMAGEBUTTON_FONT_SIZE,
                TextColor = Colors.Light,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            // The initial height here is overridden when a caller sets IconSize in an object
            // initializer, because that runs after the constructor.
            Image = new UI.Controls.XImage
            {
                Source = icon,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = LayoutService.IMAGEBUTTON_IMG_HEIGHT,
            };

            Content = new StackLayout
            {
                Children =
                {
                    Image,
                    label,
                },

                Padding = new Thickness(pad, pad / 2),
                Spacing = LayoutService.IMAGEBUTTON_CONTENT_SPACING,
            };

            VerticalOptions = LayoutOptions.Start;
            HorizontalOptions = LayoutOptions.Center;

            GestureRecognizers.Add(new TapGestureRecognizer { Command = cmd, CommandParameter = cmdP });
        }

        public double FontSize
        {
            get { return label.FontSize; }
            set { label.FontSize = value; }
        }

        public Color TextColor
        {
            get { return label.TextColor; }
            set { label.TextColor = value; }
        }

        /// <summary>
        /// The setter writes width and height together so the icon stays square; the getter returns
        /// the width only.
        /// </summary>
        public double IconSize
        {
            get { return Image.WidthRequest; }
            set
            {
                Image.WidthRequest = value;
                Image.HeightRequest = value;
            }
        }
    }
}
