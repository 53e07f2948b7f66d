/*
 * Provides two views that show web content and return to a parent view given as the type argument.
 * Each looks up its parent instance once when it is built and borrows that parent's title and home
 * icon; when no parent is found, it uses the info title and shows the home icon. Back shows the
 * parent again. InfoViewBack renders every state as HTML below a tappable back header, while
 * InfoViewClose accepts HTML or an address and places a close icon over the web view. Both cancel
 * links that match their filters and open them through ISBKSystemService.OpenUrl instead.
 */
using CyneZo.Framework;
using System;
using System.Linq;
using Xamarin.Forms;
using EvneTra.SystemBase;
using EvneTra.UI;
using EvneTra.UI.Services;

namespace EvneTra.UI.Views.System
{
    /// <summary>
    /// This is an info page with a back header above an AWebView; AboutMenu opens it with one of
    /// its strings.
    /// </summary>
    internal class InfoViewBack<ParentView> : SAContentViewBase where ParentView : ISAContentView
    {
        public InfoViewBack()
        {
            wv = new AWebView();

            CanPerformAction = true;
            sys = ServiceRepository.GetService<ISBKSystemService>();
            BackgroundColor = Colors.Light;
            // The web view takes the star-sized second row, and the header stays in row 0 by
            // default.
            Grid.SetRow(wv, 1);

            Content = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition{Height=LayoutService.INFOVIEWBACK_CONTENT_ROWDEF_HEIGHT_1},
                    new RowDefinition{ Height = new GridLength(LayoutService.INFOVIEWBACK_CONTENT_ROWDEF_HEIGHT_2, GridUnitType.Star)}
                },
                Padding = new Thickness(
                    LayoutService.INFOVIEWBACK_CONTENT_PADDING_1,
                    LayoutService.INFOVIEWBACK_CONTENT_PADDING_2),
                RowSpacing = LayoutService.INFOVIEWBACK_CONTENT_ROWSPACING,
                Children =
                {
                    new StackLayout
                    {
                        // The whole header, arrow and label alike, is the tap target that calls
                        // Back.
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                           new Controls.XImage
                           {
                               Source=Styles.Icon_Back_Img_Blue,
                               HeightRequest=LayoutService.INFOVIEWBACK_CONTENT_STACKLAYOUT_IMAGE_HORIZ
                           },
                        new ContentView
                        {
                            Content=new Label
                            {
                                Style=Styles.LabelContent_Middle,
                                Text = LanguageDefinitions.ButtonBack.ToUpper(),
                                FontSize=LayoutService.FONT_SIZE_16,
                                TextColor=Colors.Blue,
                                VerticalTextAlignment=TextAlignment.Center
                            },
                            VerticalOptions=LayoutOptions.CenterAndExpand,
                            Padding=new Thickness(
                                LayoutService.INFOVIEWBACK_CONTENT_STACKLAYOUT_CONTENTVIEW_PADDING_LEFT,
                                LayoutService.INFOVIEWBACK_CONTENT_STACKLAYOUT_CONTENTVIEW_PADDING_TOP,
                                LayoutService.INFOVIEWBACK_CONTENT_STACKLAYOUT_CONTENTVIEW_PADDING_RIGHT,
                                LayoutService.INFOVIEWBACK_CONTENT_STACKLAYOUT_CONTENTVIEW_PADDING_BOTTOM)
                        }
                        },
                        Padding=new Thickness(
                            LayoutService.INFOVIEWBACK_CONTENT_STACKLAYOUT_PADDING_LEFT,
                            LayoutService.INFOVIEWBACK_CONTENT_STACKLAYOUT_PADDING_TOP,
                            LayoutService.INFOVIEWBACK_CONTENT_STACKLAYOUT_PADDING_RIGHT,
                            LayoutService.INFOVIEWBACK_CONTENT_STACKLAYOUT_PADDING_BOTTOM),
                        VerticalOptions=LayoutOptions.Center,
                           GestureRecognizers={ new TapGestureRecognizer() { Command=new Command(()=> { Back(); }) } }
                    },
                    wv
                }
            };

            // The parent is resolved once here, so HasHomeIcon and TitleView reflect whichever
            // instance existed when this view was built.
            parentView = SAContentPage.Instance.GetView<ParentView>();
            // Contains is a substring test, so https and any URL holding these texts anywhere are
            // caught. Such navigations are cancelled and handed to the system, so only the HTML
            // from UpdateUI and links matching none of the texts load inside the view.
            wv.Navigating += (sender, e) => { if (e.Url.Contains("http") || e.Url.Contains("tel:") || e.Url.Contains("mail")) { e.Cancel = true; sys.OpenUrl(e.Url); } };
        }

        private ParentView parentView;
        private ISBKSystemService sys;
        private AWebView wv;

        public override void Back() => SAContentPage.Instance.ShowView<ParentView>();
        public override bool HasHomeIcon => parentView == null || parentView.HasHomeIcon;
        public override View TitleView => parentView == null ? TitleViews.InfoTitle : parentView.TitleView;

        public override void UpdateUI(object state)
        {
            // The state is rendered as HTML without any check; it must not be null, since ToString
            // is called on it.
            wv.Source = new HtmlWebViewSource { Html = state.ToString() };
        }
    }

    /// <summary>
    /// This variant closes through an overlaid icon instead of a header, and it can also load an
    /// address.
    /// </summary>
    internal class InfoViewClose<ParentView> : SAContentViewBase where ParentView : ISAContentView
    {
        public InfoViewClose()
        {
            wv = new WebView();
            BackgroundColor = Colors.Light;
            sys = ServiceRepository.GetService<ISBKSystemService>();
            // The grid has no row or column definitions, so the web view and the close icon share
            // one cell, and the icon, added later, sits over the top right corner of the web view.
            Content = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = LayoutService.INFOVIEWCLOSE_CONTENT_ROWSPACING,
                Children =
                {
                    new ContentView
                    {
                        Content =wv,
                        Padding=new Thickness(
                            LayoutService.INFOVIEWCLOSE_CONTENT_PADDING_1,
                            LayoutService.INFOVIEWCLOSE_CONTENT_PADDING_2)
                    },
                    
                    new ContentView
                    {
                        Padding=new Thickness(
                            LayoutService.INFOVIEWCLOSE_CONTENT_PADDING_1,
                            LayoutService.INFOVIEWCLOSE_CONTENT_PADDING_2),
                        Content=new Controls.XImage
                        {
                            Source=Styles.Icon_Close,
                            WidthRequest = LayoutService.INFOVIEWCLOSE_CONTENT_CHILDREN_IMAGE_WIDTH
                        },
                        HorizontalOptions=LayoutOptions.End,
                        VerticalOptions=LayoutOptions.Start,
                        GestureRecognizers={ new TapGestureRecognizer { Command=new Command(()=> { Back(); }) } }
                    }
                }
            };

            // The parent is looked up once here. In the handler below, an HTML source makes the
            // cast return null, so the address comparison never matches and every link fitting the
            // filters is forwarded.
            parentView = SAContentPage.Instance.GetView<ParentView>();
            // This one checks "mailto" where InfoViewBack checks "mail", so the two views forward
            // slightly different sets of links. The address this view was given loads in it.
            wv.Navigating += (sender, e) => { if (e.Url != (wv.Source as UrlWebViewSource)?.Url && (e.Url.Contains("http") || e.Url.Contains("tel:") || e.Url.Contains("mailto"))) { e.Cancel = true; sys.OpenUrl(e.Url); } };
        }

        private ParentView parentView;
        private ISBKSystemService sys;
        private WebView wv;
        public override void Back() => SAContentPage.Instance.ShowView<ParentView>();
        public override bool HasHomeIcon => parentView == null || parentView.HasHomeIcon;
        public override View TitleView => parentView == null ? TitleViews.InfoTitle : parentView.TitleView;

        public override void UpdateUI(object state)
        {

            var s = state.ToString();
            // Only the first character is tested: "<p>Hi</p>" is rendered as HTML, while any other
            // string, including HTML with leading spaces, is loaded as an address.
            if (s.StartsWith("<")) // Ist HTML String
                wv.Source = new HtmlWebViewSource { Html = s };
            else // Ist Url
                wv.Source = new UrlWebViewSource { Url = s };
        }
    }
}
