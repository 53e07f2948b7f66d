/*
 * Converts between Android PointF and Xamarin.Forms Point both ways, narrowing double coordinates
 * to float when producing a PointF.
 */
using Android.Graphics;

namespace CyneZo.Framework.Mobile.Droid.UI.Extensions
{
    public static class DataExtensions
    {
        public static Xamarin.Forms.Point ToPoint(this PointF pf)
        {
            return new Xamarin.Forms.Point(pf.X, pf.Y);
        }

        public static PointF ToPointF(this Xamarin.Forms.Point pf)
        {
            return new PointF((float)pf.X, (float)pf.Y);
        }
    }
}
