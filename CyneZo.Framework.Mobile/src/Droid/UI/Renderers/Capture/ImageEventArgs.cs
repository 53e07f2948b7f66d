/*
 * Event data that carries a bitmap, set once through the constructor.
 */
using System;

using Android.Graphics;

namespace CyneZo.Framework.Mobile.Droid.UI.Renderers.Capture
{
    public class ImageEventArgs : EventArgs
    {
        public ImageEventArgs(Bitmap img)
        {
            Image = img;
        }

        public Bitmap Image { get; private set; }
    }
}
