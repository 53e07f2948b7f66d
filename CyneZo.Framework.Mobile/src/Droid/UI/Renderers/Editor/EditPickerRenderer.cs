/*
 * Renders an EditPicker on Android with a custom dialog in place of the standard picker. Tapping
 * the field calls BeginEdit, saves the selected index and shows an AlertDialog holding a
 * NumberPicker wheel and a confirm button; the dialog is built once from the ViewDropDown layout
 * and reused. Each wheel change is copied to the element's SelectedIndex at once. The confirm
 * button copies the value, closes the dialog and calls EndEdit. Back does the same and then
 * restores the index saved on open. Property changes on the element restyle the native control,
 * and setting EditState to Begin opens the dialog as if the field were tapped.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using CyneZo.Framework.Mobile.UI.Controls.Editors;
using CyneZo.Framework.Mobile.Droid.UI.Renderers.Controls;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CyneZo.Framework.Mobile.UI.Controls.Editors.EditPicker), typeof(CyneZo.Framework.Mobile.Droid.UI.Renderers.Editor.EditPickerRenderer))]
namespace CyneZo.Framework.Mobile.Droid.UI.Renderers.Editor
{
    public class EditPickerRenderer : Xamarin.Forms.Platform.Android.PickerRenderer, NumberPicker.IOnValueChangeListener, NumberPicker.IOnScrollListener
    {
        private AlertDialog alert;
        private Android.Widget.Button bt;
        private NumberPicker nPicker;
        /// <summary>
        /// The SelectedIndex when the dialog opened, restored when Back is pressed.
        /// </summary>
        private int oldIndex;
        private EditPicker picker;
        private static System.Reflection.FieldInfo PickerTextField;

        /// <summary>
        /// Detaches every handler this renderer attached and drops the element reference after base
        /// disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (Control != null)
                Control.Click -= Control_Click;
            if (nPicker != null)
                nPicker.ValueChanged -= NPicker_ValueChanged;
            if (alert != null)
                alert.KeyPress -= Alert_KeyPress;
            if (picker != null)
                picker.PropertyChanged -= Picker_PropertyChanged;
            picker = null;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
            {
                if (Control != null)
                {
                    Control.Click -= Control_Click;
                }
                if (picker != null)
                {
                    picker.PropertyChanged -= Picker_PropertyChanged;

                }
            }
            else
            {
                // Setup runs only while picker is null, that is, for the first element this
                // renderer receives.
                if (picker == null)
                {
                    picker = (EditPicker)e.NewElement;

                    EditorRendererHelper.InitEdit(Control, picker.TextColor, false, false, picker.UseNativeBorder);

                    Control.Click += Control_Click;

                    picker.PropertyChanged += Picker_PropertyChanged;

                    Control.SetTextColor(picker.TextColor.ToAndroid());

                    Control.SetHintTextColor(picker.PlaceholderColor.ToAndroid());

                    Control.SetTextSize(Android.Util.ComplexUnitType.Dip, (float)picker.FontSize);

                    if (!picker.UseNativeBorder)
                    {
                        Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
                    }
                }
            }
        }

        private void Picker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Control == null) return;

            if (e.PropertyName == Xamarin.Forms.Picker.TextColorProperty.PropertyName)
            {
                Control.SetTextColor(picker.TextColor.ToAndroid());
            }
            else if (e.PropertyName == EditPicker.FontSizeProperty.PropertyName)
            {
                Control.SetTextSize(Android.Util.ComplexUnitType.Dip, (float)picker.FontSize);
            }
            else if (e.PropertyName == EditPicker.EditStateProperty.PropertyName)
            {
                // Only the Begin state opens the dialog. Other states are ignored here.
                if (picker.EditState == EditState.Begin)
                    Control_Click(Control, EventArgs.Empty);
            }
            else if (e.PropertyName == EditPicker.UseNativeBorderProperty.PropertyName)
            {
                if (!picker.UseNativeBorder)
                {
                    Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
                }
            }
            else if (e.PropertyName == EditPicker.PlaceholderColorProperty.PropertyName)
            {
                Control.SetHintTextColor(picker.PlaceholderColor.ToAndroid());
            }
        }

        public void OnScrollStateChange(NumberPicker view, [GeneratedEnum] NumberPickerScrollState scrollState)
        {
        }

        /// <summary>
        /// Both this listener and the ValueChanged event call Update, so one wheel change sets
        /// SelectedIndex twice with the same value.
        /// </summary>
        public void OnValueChange(NumberPicker picker, int oldVal, int newVal)
        {
            Update();
        }

        private void Alert_KeyPress(object sender, DialogKeyEventArgs e)
        {
            if (e.KeyCode == Keycode.Back)
            {
                // Runs the confirm path first, which copies the wheel value and calls EndEdit. The
                // index is then overwritten with the one saved on open, so Back acts as cancel.
                ButtonClick(sender, e);
                picker.SelectedIndex = oldIndex;
            }
        }

        private void ButtonClick(object sender, EventArgs e)
        {
            Update();
            alert.Dismiss();
            picker.EndEdit();
        }

        private void Control_Click(object sender, EventArgs e)
        {
            picker.BeginEdit();
            oldIndex = picker.SelectedIndex;

            // The dialog and wheel are built once; the wheel takes the picker's items on each open
            // below.
            if (alert == null)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(Forms.Context);
                // Not cancelable, so a touch outside does not close the dialog. Back still reaches
                // Alert_KeyPress.
                builder.SetCancelable(false);

               Android.Views.View dialog =  Android.Views.View.Inflate(Context, Resource.Layout.ViewDropDown, null);
                if (bt != null) bt.Click -= ButtonClick;
                bt = (Android.Widget.Button)dialog.FindViewWithTag("ddButton");
                nPicker = (NumberPicker)dialog.FindViewWithTag("ddList");

                // Gives the wheel at least a third of the screen height.
                nPicker.SetMinimumHeight(Resources.DisplayMetrics.HeightPixels / 3);
                // Keeps the wheel's inner text field from taking focus and opening the keyboard.
                nPicker.DescendantFocusability = DescendantFocusability.BlockDescendants;
                nPicker.MinValue = 0;
                nPicker.ValueChanged += NPicker_ValueChanged;

                Xamarin.Forms.Color backgroundColor = this.Element.BackgroundColor;

                try
                {
                    // A default background is replaced by the shared picker colour, and its alpha
                    // is then scaled by the element's opacity setting. Any failure leaves the
                    // wheel's own background.
                    if (backgroundColor == Xamarin.Forms.Color.Default)
                    {
                        backgroundColor = UIUtils.PickerBackColor;
                    }

                    backgroundColor = backgroundColor.MultiplyAlpha(picker.BackgroundColorOpacity_Android);
                    ColorDrawable colorDrawable = new ColorDrawable(backgroundColor.ToAndroid());
                    nPicker.SetBackground(colorDrawable);
                }
                catch
                {
                }

                nPicker.SetOnScrollListener(this);
                nPicker.SetOnValueChangedListener(this);

                if (picker.UsePopupTextColorForPickerSelector_Android)
                    SetNumberPickerTextColor(picker.PopupTextColor_Android.ToAndroid());

                bt.SetBackgroundColor(picker.PickerButtonBackground_Android.ToAndroid());

                bt.SetTextColor(picker.PickerButtonTextColor_Android.ToAndroid());

                bt.Text = picker.ConfirmButtonText;

                bt.Click += ButtonClick;

                builder.SetView(dialog);

                alert = builder.Create();
                alert.Window.SetBackgroundDrawable(new ColorDrawable(picker.PopupBackground_Android.ToAndroid()));

                alert.KeyPress += Alert_KeyPress;

            }

            // The values are cleared before the range changes, as the wheel checks them against it.
            // With no items the wheel keeps its range: MaxValue may not fall below 0.
            var items = picker.Items.ToArray();
            if (items.Length > 0)
            {
                nPicker.SetDisplayedValues(null);
                nPicker.MaxValue = items.Length - 1;
                nPicker.SetDisplayedValues(items);
            }

            // Set after the range so the value lies inside it. This call runs on every open, so
            // the wheel always starts at the current selection.
            nPicker.Value = picker.SelectedIndex;
            alert.Show();
        }

        private void NPicker_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            Update();
        }

        private bool SetNumberPickerTextColor(Android.Graphics.Color color)
        {
            for (int i = 0; i < nPicker.ChildCount; i++)
            {
                Android.Views.View child = nPicker.GetChildAt(i);
                if (child is EditText)
                {
                    try
                    {
                        (child as EditText).SetTextColor(color);
                        // Non-selected items are painted with a private Paint reached by
                        // reflection. When the field is not found, only the EditText's text colour
                        // changes.
                        var field = nPicker.GetType().GetField("mSelectorWheelPaint", System.Reflection.BindingFlags.NonPublic);
                        if (field != null)
                        {
                            (field.GetValue(nPicker) as Android.Graphics.Paint).Color = color;
                        }
                        (child as EditText).Invalidate();
                    }
                    catch (System.Exception)
                    { }
                }
            }
            nPicker.Invalidate();
            // Returns true whatever happened in the loop.
            return true;
        }

        private void Update()
        {
            // The wheel value maps one-to-one to the item index, since MinValue is 0 and the
            // displayed values are the items in order.
            picker.SelectedIndex = nPicker.Value;
        }
    }
}
