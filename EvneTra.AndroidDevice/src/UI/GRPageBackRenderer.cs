/*
 * Gives GRPageBack the same kind of native View, filled with a gradient from gray at the
 * bottom-left corner to light at the top-right. Each renderer builds the view only once and reuses
 * it for later elements. It disposes the view when the old element goes away with none in its
 * place.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using EvneTra.UI;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(EvneTra.UI.Controls.GRPageBack), typeof(EvneTra.AndroidDevice.UI.GRPageBackRenderer))]

namespace EvneTra.AndroidDevice.UI {
	public class GRPageBackRenderer: ViewRenderer {
		View view=null;
		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e) {
			base.OnElementChanged(e);
			if (e.NewElement == null && e.OldElement!=null) {
				if (view != null) view.Dispose();
			} else {
				if (Control == null) {
					if (view == null) {
						view = new View(Context);
						view.SetBackground(new GradientDrawable(GradientDrawable.Orientation.BlTr, new int[] { Colors.Gray.ToAndroid().ToArgb(), Colors.Light.ToAndroid().ToArgb() }));
					}
					SetNativeControl(view);
				}
			}
		}
	}
}
