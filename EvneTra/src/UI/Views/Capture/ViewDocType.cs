/*
 * Shows a screen for picking one of two document types and starts a capture for the chosen type.
 * Both buttons share one command, StartCapture, which turns its argument into a DocumentType by
 * name and passes it to CaptureProcess.Instance.StartCapture. The cancapture flag is shared by the
 * CaptureView.Cancelled handler, UpdateUI and StartCapture, and on Android a capture only begins
 * once that flag is true.
 */
using EvneTra.Capture;
using CyneZo.Framework.Mobile.Extensions;
using System;
using System.Threading.Tasks;
using EvneTra.SystemBase;
using EvneTra.UI;
using EvneTra.UI.Services;
using EvneTra.UI.Views.System;
using Xamarin.Forms;

namespace EvneTra.UI.Views.Capture
{
    internal class ViewDocType : SAContentViewBase
    {
        /// <summary>
        /// These substrings are removed from the argument's text before Enum.Parse, so "A B-C"
        /// becomes "ABC"; a result that matches no DocumentType name makes Enum.Parse throw.
        /// </summary>
        private static string[] spChar = new string[] { "-", " ", "\n" };

        public ViewDocType()
        {
            CanPerformAction = true;
            HasExitIcon = false;
            StatusBarStyle = StatusBarStyle.Default;
            BackgroundColor = Color.Transparent;

            var captureCommand = new Command(StartCapture);

            var topLabels = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(LayoutService.VIEWDOCTYP_STACKLAYOUT_THICKNESS_WIDTH),
                Children =
                {
                    new Label { Text=LanguageDefinitions.SelectDocType, HorizontalTextAlignment=TextAlignment.Center,TextColor=Colors.Blue, FontFamily=Styles.TextFontFamilyLight, FontSize=LayoutService.FONT_SIZE_22  }
                }
            };

            var btnAU = new ImageButton(Styles.IconDoc,
                LanguageDefinitions.DocTypeAU.ToUpper(),
                captureCommand,
                DocumentType.Krankmeldung, 0)
            { TextColor = Colors.Blue, IconSize = LayoutService.VIEWDOCTYP_BTAU_ICONSIZE, VerticalOptions = LayoutOptions.Start
            };
            
            var btnIM = new ImageButton(Styles.IconDoc,
                LanguageDefinitions.DocTypeIM.ToUpper(),
                captureCommand,
                DocumentType.Studienbescheinigung, 0
                )
            { TextColor = Colors.Blue, IconSize = LayoutService.VIEWDOCTYP_BTIM_ICONSIZE, VerticalOptions = LayoutOptions.Start };

            // The grid has two equal star columns and two rows in a 1:2 ratio: the heading spans
            // both columns of row 0, and the two buttons sit side by side in row 1.
            Grid.SetColumnSpan(topLabels, 2);
            Grid.SetRow(btnAU, 1);
            Grid.SetRow(btnIM, 1);
            Grid.SetColumn(btnIM, 1);

            Content = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width=new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition{ Width=new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height=new GridLength(1, GridUnitType.Star) },
                    new RowDefinition{ Height=new GridLength(2, GridUnitType.Star) }
                },
                Children =
                {
                    topLabels,
                    btnAU,
                    btnIM
                },
                RowSpacing = LayoutService.VIEWDOCTYP_CONTENT_ROWSPACING,
                Padding = new Thickness(
                    LayoutService.VIEWDOCTYP_CONTENT_PADDING_H,
                    LayoutService.VIEWDOCTYP_CONTENT_PADDING_V)
            };
            // Any cancellation of the capture view sets the flag, which releases an Android
            // StartCapture that is waiting in its polling loop.
            CaptureView.Cancelled += (s, e) => { cancapture = true; };
        }

        private bool cancapture;

        public override void Back() => SAContentPage.Instance.ShowView<ViewMenu>();

        private async void StartCapture(object doctype)
        {
            if (Device.RuntimePlatform == "Android")
            {
                // This loop checks every 200 ms and awaits between checks, so the UI thread is not
                // held; if cancapture never becomes true, the capture is never started.
                while (!cancapture)
                    await Task.Delay(200);
            }

            var typeName = doctype.ToString();
            foreach (var s in spChar)
                typeName = typeName.Replace(s, string.Empty);

            CaptureProcess.Instance.StartCapture((DocumentType)Enum.Parse(typeof(DocumentType), typeName));

        }

        public override View TitleView { get { return TitleViews.Progress1; } }
        public override void UpdateUI(object state)
        {
            // A null state counts as true; otherwise Convert.ToBoolean decides, so a false state
            // keeps an Android capture waiting until CaptureView.Cancelled fires. The capture view
            // reference is cleared on every update of this view.
            cancapture = state == null || Convert.ToBoolean(state);
            CaptureProcess.Instance.CapView = null;
        }
    }
}
