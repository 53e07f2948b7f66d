/*
 * Builds a two-row grid whose top row holds the image view and whose bottom row holds a toolbar;
 * the constructor's flag picks between capture mode and edit mode. The constructor sizes the
 * bottom row and builds the toolbar, and Setcontent then places the image view. SetText switches
 * the labels between the crop state and the send state. A tap on the capture icon or on the send
 * button raises Apply, and a tap on the back button raises Cancel, through delegates the owner
 * assigns.
 */
using System;
using Xamarin.Forms;
using EvneTra.UI;
using EvneTra.UI.Controls;
using EvneTra.SystemBase;
using EvneTra.Capture;
using EvneTra.UI.Services;
using CyneZo.Framework.Mobile.UI.ImageProcessing;

namespace EvneTra
{
    /// <summary>
    /// Basis ImageView of the capture process and the editable ImageView
    /// </summary>
    public class ImageBaseView : Grid
    {
        /// <summary>
        /// Both are set by the owning code. While they are null, taps do nothing, because OnApply
        /// and OnCancel invoke them with the null-conditional operator.
        /// </summary>
        internal Action Apply, Cancel;
        /// <summary>
        /// read the image from scanner
        /// </summary>
        Image CaptureButton;

        /// <summary>
        /// Info text about adjusting the image
        /// </summary>
        Label lbInfo;

        /// <summary>
        /// back button, to select another documenttype 
        /// (if there are more than one) - 
        /// to select a new image from galerie - 
        /// to cancel the edit process
        /// </summary>
        BackButton btBack;

        /// <summary>
        /// Fixed at construction. It decides the bottom-row height, the row spacing, which toolbar
        /// controls are visible and the first back-button text.
        /// </summary>
        bool isEditView;

        /// <summary>
        /// button to finish the send or edit process
        /// </summary>
        Button btSend;

        /// <summary>
        /// Kept so Setcontent can change the toolbar background when a camera view is laid under
        /// it.
        /// </summary>
        View buttomBar;

        public ImageBaseView(bool editView)
        {

            isEditView = editView;
            // Edit mode uses its own fixed height, because its toolbar also stacks the info label
            // above the buttons.
            var buttomBarheight = editView ? LayoutService.IMAGEEDITVIEW_HEIGHT : LayoutService.BottomBarHeight;
            // Row 0 takes all the remaining height for the content, and row 1 has the toolbar's
            // absolute height.
            RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition()
                {
                    Height = new GridLength(1d,GridUnitType.Star)
                },
                new RowDefinition()
                {
                    Height = new GridLength(buttomBarheight,GridUnitType.Absolute)
                },
            };
            RowSpacing = editView ? LayoutService.IMAGEEDITVIEW_BTSEND_GRID_ROW : 0;
            // Must run after isEditView is assigned, since GettoolBar reads it for visibility and
            // text.
            buttomBar = GettoolBar();
            this.Children.Add(buttomBar, 0, 1);
        }

        /// <summary>
        /// Returns a stack of the info label above a two-column grid. The back button sits in
        /// column 0, the send button in column 1, and the capture icon spans both columns. In
        /// capture mode only the icon and the back button are visible; in edit mode the label, back
        /// and send buttons are visible.
        /// </summary>
        View GettoolBar()
        {
            CaptureButton = new Image

            {
                Source = Styles.Icon_Capture,
                HeightRequest = LayoutService.BottomBarHeight / 2,
                WidthRequest = LayoutService.BottomBarHeight / 2,
                IsVisible = !isEditView,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                GestureRecognizers = {
                    new TapGestureRecognizer
                    {
                        // The capture icon and the send button both lead to the same Apply
                        // callback.
                        Command = new Command( ()=>OnApply()),
                    }
                },
            };
            
            btBack = new BackButton
            {
                TextColor = Colors.Light,
                FontSize = LayoutService.CAPTUREVIEW_BACKBUTTON_FONTSIZE,
                IconVerctorSize = LayoutService.IMAGEEDITVIEW_GETTOOLBAR_BACKBUTTON_VECTORSIZE,
                GestureRecognizers = {
                    new TapGestureRecognizer {
                        Command = new Command(()=> OnCancel()),
                    }
                }
            };
            // In edit mode this gives the same back text that SetText(true) sets, so a fresh edit
            // view starts in the crop state.
            btBack.Text = isEditView ? LanguageDefinitions.NewCapture.ToUpper() : LanguageDefinitions.ChangeDocType.ToUpper();
            Grid.SetColumn(btBack, 0);
            // The icon has no column set, so it starts in column 0 and spans both; with centered
            // options it sits in the middle of the full toolbar width.
            Grid.SetColumnSpan(CaptureButton, 2);
            lbInfo = new Label
            {
                Style = Styles.LabelContent,
                Text = LanguageDefinitions.TxtAdjustImage,
                    FontSize = LayoutService.FONT_SIZE_14,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(LayoutService.IMAGEEDITVIEW_GETTOOLBAR_CONTENTVIEW_PADDING_H,
                            LayoutService.IMAGEEDITVIEW_GETTOOLBAR_CONTENTVIEW_PADDING_V),
                IsVisible = isEditView,
            };

            btSend = new Button
            {
                Style = Styles.ButtonGreen,
                Text = LanguageDefinitions.ButtonCrop.ToUpper(),
                FontSize = LayoutService.FONT_SIZE_14,
                Command = new Command(()=>OnApply()),
                IsVisible = isEditView,};
            Grid.SetColumn(btSend, 1);

            return new StackLayout {
                BackgroundColor = Colors.Blue,
                Padding = new Thickness(LayoutService.IMAGEEDITVIEW_BTSEND_GRID_PADDING),
                Children = {
                    lbInfo,
                    new Grid{
                        ColumnDefinitions = new ColumnDefinitionCollection()
                        {
                            new ColumnDefinition()
                            {
                                Width = new GridLength(1d, GridUnitType.Star),
                            },
                            new ColumnDefinition()
                            {
                                Width = new GridLength(1d, GridUnitType.Star),
                            },
                        },
                        Children ={
                            btBack,CaptureButton,btSend
                        }
                    }
                }};
        }

        /// <summary>
        /// Set the new content (view) 
        /// </summary>
        /// <param name="view"></param>
        internal void Setcontent(View view)
        {
            // A camera view fills both rows and is inserted at index 0, so it is drawn beneath the
            // toolbar. The toolbar's alpha is scaled to 0.3 of its value so the preview shows
            // through.
            if (view is ImageDocumentCameraView)
            {
                Grid.SetRowSpan(view, 2);
                this.Children.Insert(0, view);
                buttomBar.BackgroundColor = Colors.Blue.MultiplyAlpha(.3);
            }
            else
            {
                // Any other view goes into row 0 only, and the toolbar returns to solid blue.
                this.Children.Add(view, 0, 0);
                buttomBar.BackgroundColor = Colors.Blue;
            }
        }

        /// <summary>
        /// Set the button text
        /// </summary>
        /// <param name="isEditMode">Determine the button text</param>
        internal void SetText(bool isEditMode)
        {
            // True gives the crop state (crop, adjust hint, new capture). False gives the send
            // state (send, question hint, new crop).
            if (isEditMode)
            {
                btSend.Text = LanguageDefinitions.ButtonCrop.ToUpper();
                lbInfo.Text = LanguageDefinitions.TxtAdjustImage;
                btBack.Text = LanguageDefinitions.NewCapture.ToUpper();
            }
            else
            {
                btSend.Text = LanguageDefinitions.ButtonSenden.ToUpper();
                lbInfo.Text = LanguageDefinitions.TxtQuestionAdjustImage;
                btBack.Text = LanguageDefinitions.NewCrop.ToUpper();
            }
        }

        void OnApply()
        {
            Apply?.Invoke();
        }

        void OnCancel()
        {
            Cancel?.Invoke();
        }
    }
}
