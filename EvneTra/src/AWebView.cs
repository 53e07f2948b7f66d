/*
 * A WebView subclass that carries a TextZoom value, defaulting to 100.
 */
using Xamarin.Forms;
using EvneTra.UI.Services;

namespace EvneTra
{
    public class AWebView : WebView
    {
        public int TextZoom { get; set; } = 100;

        public AWebView()
        {
        }
    }
}
