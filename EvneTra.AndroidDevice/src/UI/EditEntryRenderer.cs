/*
 * Renders a DataEditor as a single-line native Android EditText and keeps the two in step. The
 * renderer builds one UIEditEntryView and hands it the element through the Editor setter, which
 * wires the events and copies the initial placeholder, text, input type and IME action. Typed text
 * flows to editor.Text on each TextChanged, and editor changes flow back through PropertyChanged.
 * StateChanged switches the view between its normal look and a red error look. The return key
 * writes the text, then runs ReturnCommand or moves focus to the next editor's native view.
 */
using System;
using System.ComponentModel;

using Android.Content;
using Android.Graphics.Drawables;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using DRAVATROApp.AndroidDevice.UI;
using EvneTra.UI.Controls;
using Color = Android.Graphics.Color;
using ReturnType = EvneTra.UI.Controls.ReturnType;
using AImeAction = Android.Views.InputMethods.ImeAction;
using AGravityFlags = Android.Views.GravityFlags;

[assembly: ExportRenderer(typeof(DataEditor), typeof(EvneTra.AndroidDevice.UI.EditEntryRenderer))]

namespace EvneTra.AndroidDevice.UI
{
    public class EditEntryRenderer : ViewRenderer<DataEditor, UIEditEntryView>
    {
        /// <summary>
        /// The native view is built on the first element that arrives with no control and is held
        /// until Dispose releases it.
        /// </summary>
        UIEditEntryView ev;
        protected override void OnElementChanged(ElementChangedEventArgs<DataEditor> e)
        {
            base.OnElementChanged(e);
            // With no new element, disposal of the native control is posted to the main thread
            // rather than done inside this call.
            if (e.NewElement == null)
            {
                if (Control != null)
                    Device.BeginInvokeOnMainThread(() => Control.Dispose());
            }

            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    if (ev == null)
                    {
                        ev = new UIEditEntryView(Context)
                        {
                            Editor = e.NewElement
                        };
                    }
                    SetNativeControl(ev);
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (ev != null)
            {
                ev.Dispose();
                ev = null;
            }
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }
    }
    public class UIEditEntryView : Android.Widget.EditText
    {
        DataEditor editor;
        /// <summary>
        /// This is the error border thickness: 2 dp in pixels, so a density of 3 gives 6 px.
        /// </summary>
        int LineWidth = (int)DeviceLayout.ConvertDpToPixel(2);
        GradientDrawable layer;
        int textColor;

        internal DataEditor Editor
        {
            get
            {
                return editor;
            }
            set
            {
                editor = value;
                editor.PropertyChanged += Editor_PropertyChanged;
                editor.StateChanged += Editor_StateChanged;

                // Setting Responder to this native view lets the previous field's OnEditorAction
                // find it and request focus.
                editor.Responder = this;
                this.Hint = editor.Placeholder;
                this.Text = editor.Text;
                this.TextSize = EvneTra.UI.Services.LayoutService.FONT_SIZE_16;
                this.SetHintTextColor(EvneTra.UI.Colors.Gray.ToAndroid());
                // Input types other than Email, Phone and TextNum leave the EditText default in
                // place.
                switch (editor.InputType)
                {
                    case EvneTra.UI.Controls.InputType.Email:
                        this.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationEmailAddress;
                        break;
                    case EvneTra.UI.Controls.InputType.Phone:
                        this.InputType = Android.Text.InputTypes.ClassPhone;
                        break;
                    case EvneTra.UI.Controls.InputType.TextNum:
                        this.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPhonetic;
                        break;
                    default:
                        break;
                }
                switch (editor.ReturnType)
                {
                    // Join, Continue and Default all map to Go, so the key looks the same for
                    // these return types.
                    case ReturnType.Join: case ReturnType.Continue:
                        this.ImeOptions = AImeAction.Go;
                        break;
                    case ReturnType.Search:
                        this.ImeOptions = AImeAction.Search;
                        break;
                    case ReturnType.Next:
                        this.ImeOptions = AImeAction.Next;
                        break;
                    case ReturnType.Done:
                        this.ImeOptions = AImeAction.Done;
                        break;
                    case ReturnType.Send:
                        this.ImeOptions = AImeAction.Send;
                        break;
                    case ReturnType.Default:
                        this.ImeOptions = AImeAction.Go;
                        break;
                    default:
                        break;
                }
            }
        }

        public UIEditEntryView(Android.Content.Context context) : base(context)
        {
            this.Gravity = AGravityFlags.Fill;
            this.SetMaxLines(1);
            this.SetLines(1);
            this.SetSingleLine();
            // The transparent colour is replaced by the GradientDrawable set below. That
            // drawable's zero-width stroke is the border that Editor_StateChanged widens on error.
            this.SetBackgroundColor(Color.Transparent);
            this.FocusableInTouchMode = true;
            this.SetCursorVisible(true);
            // The text colour valid input goes back to.
            textColor = this.CurrentTextColor;
            layer = new GradientDrawable();
            layer.SetColor(Color.White.ToArgb());
            layer.SetCornerRadius(0);
            layer.SetStroke(0, EvneTra.UI.Colors.ErrorColor.ToAndroid());

            // Each keystroke is pushed to editor.Text, so the shared model is current before any
            // return action or validation.
            TextChanged += this.SetText;
            this.SetBackground(layer);

            UpdateTFUI(0, 0);

        }

        public override void OnEditorAction(AImeAction actionCode)
        {
            base.OnEditorAction(actionCode);
            // The text is copied first so that ReturnCommand sees the final input. A ReturnCommand
            // takes precedence, and focus moves to NextEditor only when there is none and the
            // return type is Next.
            editor.Text = this.Text;
            if (editor.ReturnCommand != null)
            {
                editor.ReturnCommand.Execute(null);
            }
            else
            {
                if (editor.ReturnType == ReturnType.Next)
                {
                    if (editor.NextEditor != null)
                    {
                        (editor.NextEditor.Responder as Android.Widget.EditText).RequestFocus();
                    }
                }
            }
        }

        protected override void OnFocusChanged(bool gainFocus, Android.Views.FocusSearchDirection direction, Android.Graphics.Rect previouslyFocusedRect)
        {
            // The hint is cleared while the field has focus and restored from the placeholder when
            // it loses focus.
            this.Hint = gainFocus ? string.Empty : editor.Placeholder;
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
            // Gaining focus forces the soft keyboard open, even when focus came from RequestFocus
            // in a previous field's return action.
            if (gainFocus)
            {
                (Xamarin.Forms.Forms.Context.GetSystemService("input_method") as Android.Views.InputMethods.InputMethodManager)
                .ShowSoftInput(this, Android.Views.InputMethods.ShowFlags.Forced);
            }
        }
        void Editor_StateChanged(object sender, EventArgs e)
        {
            // The sender is cast to a boolean validity flag. When true, the stroke width goes back
            // to 0, the saved text colour returns and the hint turns gray. When false, the border
            // is drawn LineWidth wide in ErrorColor, and the text and hint take ErrorColor too.
            if ((bool)sender)
            {
                UpdateTFUI(0, 0);
                layer.SetStroke(0, EvneTra.UI.Colors.ErrorColor.ToAndroid());
                this.SetTextColor(new Color(textColor));
                this.SetHintTextColor(EvneTra.UI.Colors.Gray.ToAndroid());
            }
            else
            {
                layer.SetStroke(LineWidth, EvneTra.UI.Colors.ErrorColor.ToAndroid());
                this.SetTextColor(EvneTra.UI.Colors.ErrorColor.ToAndroid());
                this.SetHintTextColor(EvneTra.UI.Colors.ErrorColor.ToAndroid());
            }
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Unhooking both ways drops the references between the view and the editor's events.
            this.TextChanged -= this.SetText;
            editor.StateChanged -= Editor_StateChanged;
            editor.PropertyChanged -= Editor_PropertyChanged;
        }

        void EditDone(object sender, EventArgs e)
        {
            this.SetText(sender, e);
        }
        void SetText(object sender, EventArgs e)
        {
            editor.Text = this.Text;
        }
        void Editor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Placeholder"))
            {
                Hint = this.Editor.Placeholder;
            }
            else
                if (e.PropertyName.Equals("IsEnabled"))
            {
                Enabled = this.Editor.IsEnabled;
            }
            else
                if (e.PropertyName.Equals("Text") && !this.Text.Equals(Editor.Text))
            {
                Text = Editor.Text;
            }
        }

        void UpdateTFUI(int tfh, int tfPaddingV)
        {
        }
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
        }
    }
}
