/*
 * Builds a horizontal back control: an XImage icon followed by a centred label wrapped in a
 * ContentView. The public properties forward to those two children. FontSize is cached and
 * reapplied, and IconVerctorSize scales its input before storing it.
 */
using System;
using CyneZo.Framework.Mobile.Devices;
using Xamarin.Forms;
using EvneTra.UI.Services;

namespace EvneTra.UI.Controls
{
    class BackButton : StackLayout
    {
        XImage icon;
        internal Label TextLabel;
        /// <summary>
        /// Starts at the 14-point layout size and is applied to the label in the constructor. The
        /// FontSize setter later overwrites it.
        /// </summary>
        double fontsize = LayoutService.FONT_SIZE_14;

        public BackButton()
        {
            icon = new XImage
            {
                Source = Styles.Icon_Back_Img,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = LayoutService.BACKBUTTON_HEIGHTREQUEST,
            };

            // Only Android gets an action here. When the vertical scale factor exceeds 1, the icon
            // is centred instead of bottom-aligned.
            DeviceHardware.OnPlatform
                (
                    iOS: null,
                    android: () =>
                    {
                        if (LayoutService.ScaleFactorY > 1)
                        {
                            icon.VerticalOptions = LayoutOptions.Center;
                        }
                    },
                    winPhone: null,
                    others: null
                );

            TextLabel = new Label();
            Orientation = StackOrientation.Horizontal;
            Children.Add(icon);
            // The ContentView wrapper lets the label expand and centre vertically inside the
            // horizontal stack.
            Children.Add(new ContentView { VerticalOptions = LayoutOptions.CenterAndExpand, Padding = new Thickness(0), Content = TextLabel });
            Spacing = LayoutService.BACKBUTTON_SPACING;
            TextLabel.Style = Styles.LabelContent_Middle;
            TextLabel.FontSize = fontsize;
            TextLabel.VerticalTextAlignment = TextAlignment.Center;
            TextLabel.HorizontalTextAlignment = TextAlignment.Center;
            VerticalOptions = LayoutOptions.Center;
        }

        public double FontSize
        {
            get
            {
                return fontsize;
            }
            set
            {
                // Keeps the cached value and the label's font size in step, so the getter matches
                // what is displayed.
                fontsize = value;
                TextLabel.FontSize = fontsize;
            }
        }

        public String IconSource
        {
            get { return icon.Source; }
            set { icon.Source = value; }
        }
        public double IconVerctorSize
        {
            get { return icon.HeightRequest; }
            // The stored height is the scaled value. Reading the property back returns
            // LayoutService.ScaleSizeV of what was assigned, not the raw input.
            set
            {
                icon.HeightRequest = LayoutService.ScaleSizeV(value);
            }
        }


        public String Text
        {
            get { return TextLabel.Text; }
            set { TextLabel.Text = value; }
        }
        public Color TextColor
        {
            get { return TextLabel.TextColor; }
            set { TextLabel.TextColor = value; }
        }
    }
}
