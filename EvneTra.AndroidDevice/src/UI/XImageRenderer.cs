/*
 * Shows an XImage in a native ImageView. The bitmap comes from the element's raw SourceData bytes
 * when Source is blank, or otherwise from a drawable resource named by Source. The resource id is
 * found by reflection on Resource.Drawable after a trailing .png is dropped, so a Source of
 * "logo.png" reads the field logo. Each SourceChanged decodes the image again and applies it.
 * Dispose unhooks the handler and releases the bitmap and the view.
 */
using System;
using System.IO;
using System.Reflection;

using Android.Content;
using Android.Graphics;
using Android.Widget;

using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Droid.UI;

using EvneTra.UI.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(XImage), typeof(EvneTra.AndroidDevice.UI.XImageRenderer))]

namespace EvneTra.AndroidDevice.UI
{
	public class XImageRenderer: Xamarin.Forms.Platform.Android.ViewRenderer {
		XImage ximg;
		ImageView imgView;
		Bitmap img;
		const string PKGNAME = "EvneTra.Android";
		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e) {
			if (e.NewElement == null) {
				if (Control != null)
					Device.BeginInvokeOnMainThread(() => Control.Dispose());
			}
			if (e.NewElement != null) {
				ximg = (XImage)e.NewElement;
				ximg.SourceChanged += Ximg_SourceChanged;
				imgView = new ImageView(Context);
				imgView.SetScaleType(ImageView.ScaleType.FitCenter);
				SetNativeControl(imgView);
				// Called once directly, so the first source shows without waiting for a change.
				Ximg_SourceChanged(null, System.EventArgs.Empty);
			}
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			if (imgView != null) {
				if (img != null) img.Dispose();
				imgView.Dispose();
			}
			if (ximg != null) {
				ximg.SourceChanged -= Ximg_SourceChanged;
				ximg = null;
			}
		}

		static Type ImgType = typeof(Resource.Drawable);
		void Ximg_SourceChanged(object sender, System.EventArgs e) {
			// When neither path yields a bitmap, img keeps its last value and that image is
			// applied again.
			if (string.IsNullOrWhiteSpace(ximg.Source)) {
				if (ximg.SourceData != null)
					img =
						BitmapFactory.DecodeStream(new MemoryStream(ximg.SourceData));
			} else {

				var field = ImgType.GetField(PureName(ximg.Source));
				if (field != null)
				{
					var resId = (int)field.GetValue(null);

					img = BitmapFactory.DecodeResource(UIUtils.MainActivity.Resources, resId);
				}
			}
			
			try {
				imgView.SetImageBitmap(img);
			} catch (Exception ex) {
				LoggingService.Instance.Error(this.GetType().Name, ex);
			}
		}
		string PureName(string src) {
			if (src.EndsWith(".png", StringComparison.CurrentCultureIgnoreCase))
				return src.Substring(0, src.Length - 4);
			else return src;
		}

	}
}
