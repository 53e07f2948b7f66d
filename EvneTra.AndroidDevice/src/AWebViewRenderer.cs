/*
 * Android renderer for AWebView that copies the element's TextZoom into the native WebView
 * settings once the native view exists.
 */
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(EvneTra.AWebView), typeof(EvneTra.AndroidDevice.AWebViewRenderer))]

namespace EvneTra.AndroidDevice
{
    public class AWebViewRenderer : WebViewRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e) 
        {
            base.OnElementChanged(e);
            // Skipped when no native view exists.
            if (Control != null)
                Control.Settings.TextZoom = ((AWebView)Element).TextZoom;                
        }
    }
}
