/*
 * An empty view that requests zero width and height, taking no layout space.
 */
using Xamarin.Forms;

namespace EvneTra.UI.Controls
{
    class BRView : View
    {
        public BRView() : base()
        {
            WidthRequest = 0;
            HeightRequest = 0;
        }
    }
}
