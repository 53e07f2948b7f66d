/*
 * Replaces the date entry with a custom non-cancelable dialog inflated from a layout holding a
 * spinner DatePicker tagged "ddList" and a button tagged "ddButton". A tap on the field, or the
 * element being set to Editing, calls BeginEdit and shows the dialog. The dialog is built on first
 * use and reused after that. Every spinner change is written straight to the element's Date. The
 * confirm button or Back dismisses the dialog and calls EndEdit. Text color, size and border
 * follow the element's properties.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views.InputMethods;
using Android.Widget;
using CyneZo.Framework.Mobile.Droid.UI.Renderers.Controls;
using CyneZo.Framework.Mobile.UI.Controls.Editors;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;
using Android.Views;
using System.ComponentModel;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CyneZo.Framework.Mobile.UI.Controls.Editors.EditDatePicker), typeof(CyneZo.Framework.Mobile.Droid.UI.Renderers.Editor.EditDatePickerRenderer))]
namespace CyneZo.Framework.Mobile.Droid.UI.Renderers.Editor
{
    public class EditDatePickerRenderer : Xamarin.Forms.Platform.Android.DatePickerRenderer, Android.Widget.DatePicker.IOnDateChangedListener
    {
        private Android.App.AlertDialog alert;
        private Android.Widget.Button bt;

        private Android.Widget.DatePicker nPicker;
        private int oldIndex;
		
        private EditDatePicker picker;
		
        /// <summary>
        /// Unhooks the click and key handlers this renderer attached and drops the cached element.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (Control != null)
            {
                Control.Click -= Control_Click;
            }
            if (alert != null)
            {
                alert.KeyPress -= Alert_KeyPress;
            }
            picker = null;
        }
		
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
        {
            base.OnElementChanged(e);
			// The cached picker gates this block, so handlers are attached once per renderer, for
			// the first element it receives.
			if (picker == null && Element != null)
            {
                picker = (EditDatePicker)this.Element;
                // Focusable-in-touch-mode and the cursor are turned off, so the field is not
                // text-edited by touch and taps reach Control_Click.
                EditorRendererHelper.InitEdit(Control, picker.TextColor, false, false, picker.UseNativeBorder);

                Control.EditorAction += OnEditorAction;
                Control.Click += Control_Click;

                Control.SetTextColor(picker.TextColor.ToAndroid());
                Control.SetTextSize(ComplexUnitType.Dip, (float)picker.FontSize);

                if (!picker.UseNativeBorder) Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }

            // When the element goes away only the editor-action handler is removed here; the click
            // handler comes off in Dispose.
            if (Element == null && Control != null)
            {
                Control.EditorAction -= OnEditorAction;
            }
        }




        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Control == null) return;
            if (e.PropertyName == Xamarin.Forms.DatePicker.TextColorProperty.PropertyName)
            {
                SetTextColor();
            }
            else if (e.PropertyName == EditDatePicker.FontSizeProperty.PropertyName)
            {
                SetFontSize();
            }
            else if (e.PropertyName == EditDatePicker.EditStateProperty.PropertyName)
            {
                // Setting the element to Editing from code opens the dialog the same way a tap
                // does.
                if (picker.EditState == EditState.Editing)
                {
                    Control_Click(Control, System.EventArgs.Empty);
                }
            }
            else if (e.PropertyName.Equals(EditDatePicker.UseNativeBorderProperty.PropertyName))
            {
                if (!picker.UseNativeBorder) Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
        }
		
        /// <summary>
        /// Android months are zero-based, so monthOfYear 0 becomes month 1 (January) in the
        /// DateTime.
        /// </summary>
        public void OnDateChanged(Android.Widget.DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            picker.Date = new DateTime(year, monthOfYear + 1, dayOfMonth);
        }

        /// <summary>
        /// The dialog is not cancelable, so Back is handled here. It closes the dialog like the
        /// button does, then copies the spinner's date to the element, which means EndEdit runs
        /// before this last date write.
        /// </summary>
        void Alert_KeyPress(object sender, DialogKeyEventArgs e)
        {
            if (e.KeyCode == Keycode.Back)
            {
                ButtonClick(sender, e);
                picker.Date = nPicker.DateTime;
            }
        }

        void ButtonClick(object sender, EventArgs e)
        {
            alert.Dismiss();
            picker.EndEdit();
        }

        void Control_Click(object sender, EventArgs e)
        {
            picker.BeginEdit();
            // Later opens reuse the built dialog and only reset the spinner's range and date.
            if (alert == null)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(Forms.Context);
                builder.SetCancelable(false);

                View view = View.Inflate(Context, Resource.Layout.ViewDropDownDate, null);

                // The handler is detached from any earlier button before the reference is
                // replaced, so it is never attached twice.
                if (bt != null) bt.Click -= ButtonClick;
                bt = (Android.Widget.Button)view.FindViewWithTag("ddButton");


                nPicker = (Android.Widget.DatePicker)view.FindViewWithTag("ddList");
                nPicker.CalendarViewShown = false;
                InitNPicker();

                // The spinner gets at least a third of the screen height, for example 640 pixels
                // on a 1920-pixel-high display.
                nPicker.SetMinimumHeight(Resources.DisplayMetrics.HeightPixels / 3);


                Color color = picker.BackgroundColor;

                // A default element background falls back to the shared picker color, and either
                // color is drawn at 70% of its alpha. If anything here fails, the spinner keeps
                // its own background.
                try
                {
                    if (color == Color.Default)
                    {
                        color = UIUtils.PickerBackColor;
                    }
                    color = color.MultiplyAlpha(0.7);
                    ColorDrawable drawable = new ColorDrawable(color.ToAndroid());
                    nPicker.SetBackground(drawable);
                }
                catch
                {


                }

                bt.SetBackgroundColor(Color.Transparent.ToAndroid());
                bt.Text = picker.ConfirmButtonText;
                bt.Click += ButtonClick;

                builder.SetView(view);
                alert = builder.Create();
                // A transparent window background lets the inflated layout's own look show instead
                // of the dialog frame.
                alert.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
                alert.KeyPress += Alert_KeyPress;
            }
            else
            {
                InitNPicker();
            }
            alert.Show();
        }

        private void InitNPicker()
        {
            if (!ViewExtensions.IsDisposedOrNull(nPicker))
            {
                // DatePicker takes milliseconds since 1970-01-01; for example, 1970-01-02 gives
                // 86,400,000.
                nPicker.MinDate = (long)(picker.MinimumDate - new DateTime(1970, 1, 1)).TotalMilliseconds;
                nPicker.MaxDate = (long)(picker.MaximumDate - new DateTime(1970, 1, 1)).TotalMilliseconds;
                var d1 = picker.Date;
                // An unset date (DateTime.MinValue) opens the spinner on today instead.
                if (d1 == DateTime.MinValue) d1 = DateTime.Today;

                // Init takes a zero-based month and registers this renderer as the change
                // listener, which feeds OnDateChanged.
                nPicker.Init(d1.Year, d1.Month - 1, d1.Day, this);
            }
        }

        void OnEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // DateTime.Parse reads the text with the current culture and throws on text it can't
            // parse.
            picker.Date = DateTime.Parse(Control.Text);
            picker.EndEdit();
        }

        void SetFontSize()
        {
            Control.SetTextSize(ComplexUnitType.Dip, (float)picker.FontSize);
        }

        void SetTextColor()
        {
            Control.SetTextColor(picker.TextColor.ToAndroid());
        }
    }
}
