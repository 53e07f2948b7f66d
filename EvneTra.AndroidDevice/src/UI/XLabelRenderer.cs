/*
 * Extends the stock label renderer so an XLabel can be forced onto one line, drawn underlined and
 * report taps. Underlining is added to the native paint flags when the element attaches and added
 * again whenever TextColor changes. Every finger-down becomes a FireClick call, with the touch
 * point converted from pixels to dp, and the event is always reported as consumed.
 */
using System;
using System.ComponentModel;

using Android.Graphics;
using Android.Views;

using CyneZo.Framework.Logging;

using EvneTra.UI.Controls;

using CyneZo.Framework;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using P = Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

[assembly: ExportRenderer(typeof(XLabel), typeof(EvneTra.AndroidDevice.UI.XLabelRenderer))]

namespace EvneTra.AndroidDevice.UI {
    public class XLabelRenderer : LabelRenderer {
        XLabel label = null;
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e) {
            base.OnElementChanged(e);
            // The old element is unhooked before the new one is hooked, so a reused renderer never
            // reacts to a label it no longer shows.
            if (e.OldElement != null)
                e.OldElement.PropertyChanged -= Label_PropertyChanged;
            if(e.NewElement!=null) {
                label = (XLabel)e.NewElement;
                if (label.SingleLine)
                {
                    Control.SetSingleLine();
                }
                label.PropertyChanged += Label_PropertyChanged;

                try
                {
                    if (label.Underline)
                    {
                        Control.PaintFlags |= PaintFlags.UnderlineText;
                    }
                }
                catch (Exception ex)
                {
                    LoggingService.Instance.E(GetType().Name, ex);
                }

            }
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if (label != null)
                label.PropertyChanged -= Label_PropertyChanged;
        }
        
        void Label_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only the underline is reapplied here, because SingleLine is set once at attach time
            // and is not watched.
            if(e.PropertyName.Equals("TextColor"))
            {
                    if (label.Underline)
                {
                    Control.PaintFlags |= PaintFlags.UnderlineText;
                }
             }
           
        }
		public override bool OnTouchEvent(MotionEvent e) {
			if (e.Action==MotionEventActions.Down && label!=null)
				label.FireClick(
				    new Xamarin.Forms.Point(DeviceLayout.ConvertPixelsToDp(e.GetX()), DeviceLayout.ConvertPixelsToDp(e.GetY())));
			return true;
		}

	}
}
