/*
 * Turns raw touches on an ArchiveItem into swipe, open and delete actions. It keeps the x of the
 * finger-down point. A Cancel event then compares that point with the current x: moving right
 * resets the item and moving left swipes it. On Up, an unswiped item opens its document. A swiped
 * item is deleted only when the press started at or beyond deletePos.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Telephony;
using Android.Util;
using Android.Views;

using EvneTra.UI;
using EvneTra.UI.Services;
using EvneTra.UI.Views.Archive;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using View = Android.Views.View;
using Color = System.Drawing.Color;

[assembly: ExportRenderer(typeof(ArchiveItem), typeof(EvneTra.AndroidDevice.UI.ItemCellRenderer))]

namespace EvneTra.AndroidDevice.UI {
	public class ItemCellRenderer: ViewRenderer {
		ArchiveItem entry = null;
		float x1, x2, deletePos;
		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e) {
			base.OnElementChanged(e);
			// deletePos is worked out once, as screen width minus tool width converted to pixels;
			// for example, 360 dp minus 80 dp puts it at 280 dp in pixels.
			if (deletePos < 1) deletePos = DeviceLayout.ConvertDpToPixel(LayoutService.ScreenWidth - LayoutService.ARCHIVEITEM_TOOLWIDTH);
			if (e.NewElement == null || e.OldElement!=null) {
				Touch -= HandleTouch;
				entry = null;
			}
			if(e.NewElement != null) {
				entry = e.NewElement as ArchiveItem;
				Touch += HandleTouch;
			}
		}
		void HandleTouch(object sender, TouchEventArgs e) {
			switch (e.Event.Action) {
				case MotionEventActions.Down:
					x1 = e.Event.GetX();
					break;
				case MotionEventActions.Cancel:
					x2= e.Event.GetX();
					if (x1 < x2) entry.Reset(null,null);
					if (x1 > x2) entry.OnSwipe();
					break;
				case MotionEventActions.Up:
					if (!entry.IsSwiped){
						entry.OpenDocument();
					}else {
						if (x1 >= deletePos) {
							entry.OnDelete();
						}
					}
					break;
				default:
					break;
			}
		}
	}
}
