using Xamarin.Forms;

namespace CyneZo.Framework.Mobile.iOS.UI.Controls
{
    /// <summary>
    /// Holds content that the iOS renderer lets the user zoom; elsewhere a plain ContentView.
    /// </summary>
    public class ZoomContainer : ContentView
    {
    }
}
