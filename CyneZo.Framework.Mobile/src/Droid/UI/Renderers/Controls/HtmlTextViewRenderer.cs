/*
 * Renders the shared HtmlTextView control on Android as a WebView, loading the element's Text as
 * an HTML page when an element is attached and again whenever its Text property changes.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Xamarin.Forms.Platform.Android;
using CyneZo.Framework.Mobile.UI.Controls;
using Android.Text.Style;
using Android.Text;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CyneZo.Framework.Mobile.UI.Controls.HtmlTextView), typeof(CyneZo.Framework.Mobile.Droid.UI.Renderers.Controls.HtmlTextViewRenderer))]
namespace CyneZo.Framework.Mobile.Droid.UI.Renderers.Controls
{
    public class HtmlTextViewRenderer : ViewRenderer<HtmlTextView, WebView>
    {
        /// <summary>
        /// The WebView is created only once, for the first non-null element. Later element swaps
        /// reuse it and load the new element's text.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<HtmlTextView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                if (Control == null)
                    SetNativeControl(new WebView(this.Context));
                UpdateText();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only Text triggers a reload; other property changes are left to the base renderer.
            if (e.PropertyName.Equals("Text"))
            {
                UpdateText();
            }
        }

        void UpdateText()
        {
            // Element.Text is loaded as a complete HTML document with MIME type text/html,
            // replacing whatever page was shown; the null encoding and history URL leave those to
            // WebView defaults.
            Control.LoadDataWithBaseURL("", Element.Text, "text/html", null, null);
        }

        /// <summary>
        /// Wraps a URLSpan so a tap opens its URL through Xamarin.Forms; a missing span or a blank
        /// URL makes the tap do nothing.
        /// </summary>
        class ClickSpan : ClickableSpan
        {
            URLSpan urlSpan;
            public ClickSpan(URLSpan us)
            {
                urlSpan = us;
            }
            public override void OnClick(View widget)
            {
                if (urlSpan != null &&  !string.IsNullOrWhiteSpace(urlSpan.URL))
                    Xamarin.Forms.Device.OpenUri(new Uri(urlSpan.URL));
            }
        }

    }

}
