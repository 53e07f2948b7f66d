/*
 * Android renderer for BorderContainer that draws the background as a white, square-cornered
 * GradientDrawable. Its stroke width comes from BorderWidth, converted from dp to pixels, and its
 * colour from BorderColor. The drawable is built when the first element is attached, and later
 * property changes whose names start with "Border" restroke it.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using CyneZo.Framework.Mobile.Droid.UI;
using CyneZo.Framework.Mobile.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CyneZo.Framework.Mobile.UI.Controls.BorderContainer), typeof(CyneZo.Framework.Mobile.UI.Controls.BorderContainerRenderer))]
namespace CyneZo.Framework.Mobile.UI.Controls
{
    public class BorderContainerRenderer : FrameRenderer
    {
        private GradientDrawable border;

        private BorderContainer container;

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);
            // Setup runs only for the first element; a later NewElement keeps the original
            // container and drawable.
            if (e.NewElement != null && container == null)
            {
                container = (BorderContainer)e.NewElement;

                border = new GradientDrawable();
                border.SetColor(Android.Graphics.Color.White.ToArgb());
                border.SetCornerRadius(0);
                border.SetStroke(UIUtils.ConvertDpToPixel(container.BorderWidth), container.BorderColor.ToAndroid());
                ViewGroup.Background = border;

                SetBorder();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // border stays null until OnElementChanged has run, so earlier property changes are
            // ignored.
            if (border != null && e.PropertyName.StartsWith("Border", StringComparison.Ordinal))
            {
                SetBorder();
            }
        }

        /// <summary>
        /// Only the stroke is reapplied; the fill colour and corner radius keep the values set at
        /// creation.
        /// </summary>
        private void SetBorder()
        {
            border.SetStroke(UIUtils.ConvertDpToPixel(container.BorderWidth), container.BorderColor.ToAndroid());
        }
    }
}
