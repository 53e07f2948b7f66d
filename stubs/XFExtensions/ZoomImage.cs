// Stands in for XFExtensions.Controls.Abstractions.ZoomImage (an Image its platform renderer lets the user zoom
// and pan): the members the app sets; there is no renderer here, so it shows as a plain Image.
using Xamarin.Forms;

namespace XFExtensions.Controls.Abstractions
{
    public class ZoomImage : Image
    {
        public bool ZoomEnabled { get; set; }
        public bool ScrollEnabled { get; set; }
        public bool DoubleTapToZoomEnabled { get; set; }
        public double MaxZoom { get; set; }
    }
}
