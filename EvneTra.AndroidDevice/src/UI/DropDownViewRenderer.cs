/*
 * Renders DropDownView on Android as a styled label that opens a custom dialog with a NumberPicker
 * instead of the default picker popup. The dialog is built on the first open and reused
 * afterwards. Both a tap on the native control and the DropDownView's own Clicked event lead here,
 * and the Clicked event closes the dialog when it is already showing. Scrolling the picker writes
 * each new value straight into SelectedIndex; the OK button only dismisses, while Back restores
 * the index saved when the dialog opened. Each open and close is reported through FiredOpenState.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using EvneTra.UI;
using Android.Graphics.Drawables;
using Android.Views;
using Android.App;
using System.Linq;
using EvneTra;
using EvneTra.UI.Controls;
using EvneTra.AndroidDevice.UI;
using EvneTra.UI.Services;
using EvneTra.SystemBase;
using Android.Widget;
using Android.Graphics;
using Android.Content;
using Android.OS;
using CyneZo.Framework.Logging;

[assembly: ExportRenderer(typeof(DropDownView), typeof(DropDownViewRenderer))]

namespace EvneTra.AndroidDevice.UI
{
    public class DropDownViewRenderer : PickerRenderer
    {
        LoggingService logger = LoggingService.Instance;
        DropDownView ddv;
        AlertDialog alert;
        Android.Widget.Button bt;
        NumberPicker nPicker;
        /// <summary>
        /// Selection at the moment the dialog was last opened, restored when Back is pressed.
        /// </summary>
        int oldIndex;

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {   
                try
                {
                    ddv = e.NewElement as DropDownView;
                    oldIndex = ddv.SelectedIndex;
                    Control.SetTextColor(Colors.Light.ToAndroid());
                    Control.Gravity = GravityFlags.Center;
                    Control.TextSize = EvneTra.UI.Services.LayoutService.DROPDOWN_FONT_SIZE;
                    Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
                    // Two entry points: a tap on the native control opens the dialog, and the
                    // element's Clicked event toggles it.
                    Control.Click += OnClicked;
                    ddv.Clicked += OnDDVClicked;
                }
                catch (Exception exc)
                {
                    // Errors are logged and swallowed, so a failure here can leave the control
                    // styled but without its click handlers.
                    logger.Debug("DropDownViewRenderer", exc.ToString());
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Detaches the handlers attached in OnElementChanged and OnClicked; each field is
            // null-checked because the dialog may never have been built.
            if(ddv!= null)
                ddv.Clicked -= OnDDVClicked;
            if(Control != null)
                Control.Click -= OnClicked;
            if(nPicker != null)
                nPicker.ValueChanged -= NPicker_ValueChanged;
            if(alert != null)
                alert.KeyPress -= Alert_KeyPress;
            ddv = null;
        }

        private void OnDDVClicked(object sender, EventArgs e)
        {
            if (Control != null)
            {
                // A showing dialog is closed as if OK were pressed; otherwise it is opened.
                if (alert != null && alert.IsShowing)
                {
                    ButtonClick(null, EventArgs.Empty);
                }
                else
                {
                    OnClicked(null, EventArgs.Empty);
                }
            }
        }

        private void NPicker_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            // Runs on every scroll step, so the element's selection changes before the user
            // confirms.
            ddv.SelectedIndex = nPicker.Value;
        }

        private void OnClicked(object sender, EventArgs e)
        {   
            // Built once; the items are read only here, so the picker shows the list present at
            // first open.
            if (alert == null)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(Forms.Context);
                // Tapping outside does not dismiss the dialog; it closes through the OK button or
                // the Back handler.
                builder.SetCancelable(false);

                Android.Views.View vAlert = Android.Views.View.Inflate(Context, Resource.Layout.DocumentView_PickerDialog, null);

                if(bt != null)
                    bt.Click -= ButtonClick;
                bt = vAlert.FindViewById<Android.Widget.Button>(Resource.Id.btOk);
                nPicker = vAlert.FindViewById<NumberPicker>(Resource.Id.picker);
                string[] values = ddv.Items.ToArray<string>();
                nPicker.SetDisplayedValues(values);

                // Example: a HeightInPixel of 1920 gives a minimum height of 576 pixels.
                nPicker.SetMinimumHeight((int)(DeviceLayout.HeightInPixel * 0.3f));
                // Keeps the picker's inner text field from taking focus, so values are scrolled,
                // not typed.
                nPicker.DescendantFocusability = DescendantFocusability.BlockDescendants;

                nPicker.MinValue = 0;
                // With three items the range is 0 to 2, matching SelectedIndex positions.
                nPicker.MaxValue = values.Length - 1;
                nPicker.ValueChanged += NPicker_ValueChanged;
                nPicker.SetBackground(new ColorDrawable(Colors.Green.MultiplyAlpha(0.7).ToAndroid()));

                bt.Text = LanguageDefinitions.ButtonSelectionConfirmed.ToUpper();
                bt.Click += ButtonClick;                

                builder.SetView(vAlert);
                alert = builder.Create();
                alert.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));

                alert.KeyPress += Alert_KeyPress;
            }
            // Saved on every open so Back reverts only the changes made during this showing.
            oldIndex = ddv.SelectedIndex;
            nPicker.Value = ddv.SelectedIndex;
            Open();
            alert.Show();
        }

        private void Alert_KeyPress(object sender, DialogKeyEventArgs e)
        {
            if (e.KeyCode == Keycode.Back)
            {
                ButtonClick(sender, e);
                // Runs after ButtonClick so the dialog is already closed and reported closed
                // before the old selection is put back.
                ddv.SelectedIndex = oldIndex;
            }
        }

        private void ButtonClick(object sender, EventArgs e)
        {
            alert.Dismiss();
            // Reports the closed state only after the dialog has been dismissed.
            Close();
        }


        private void Close()
        {
            ddv.FiredOpenState(false);
        }

        private void Open()
        {
            ddv.FiredOpenState(true);
        }
    }
}
