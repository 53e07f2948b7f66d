// Stands in for Android.Widget (text views, buttons, images, layouts, pickers, toasts), Android.Text, Android.Webkit,
// Android.Provider and Android.Telephony. Values are stored and read back; text changes and editor actions raise
// their events. Text is measured with SkiaSharp for layout.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using SkiaSharp;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";
        float textSize;

        public TextView(Context context) : base(context) { textSize = 14 * Resources.DisplayMetrics.Density; }

        public string Text
        {
            get { return text; }
            set
            {
                var old = text;
                text = value ?? "";
                // The event fires only when the text differs here; Android notifies its text
                // watchers on every set, even to the same text.
                if (old != text) TextChanged?.Invoke(this, new TextChangedEventArgs(text));
            }
        }

        public string Hint { get; set; }
        public Color TextColor { get; private set; }
        public int CurrentTextColor { get { return TextColor.ToArgb(); } }
        public Color HintTextColor { get; private set; }
        public GravityFlags Gravity { get; set; }
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public ImeAction ImeOptions { get; set; }
        public PaintFlags PaintFlags { get; set; }
        public int MaxLines { get; private set; } = int.MaxValue;

        // In pixels; set in scaled points, as on Android.
        public float TextSize { get { return textSize; } set { textSize = value * Resources.DisplayMetrics.Density; } }

        /// <summary>
        /// Every unit but Px is scaled by Density here, so sp ignores the font scale and pt, in and
        /// mm are treated as dp; Android converts each unit its own way.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) { textSize = unit == ComplexUnitType.Px ? size : size * Resources.DisplayMetrics.Density; }
        public void SetTextColor(Color color) { TextColor = color; }
        public void SetHintTextColor(Color color) { HintTextColor = color; }
        public void SetSingleLine() { MaxLines = 1; }
        public void SetMaxLines(int maxLines) { MaxLines = maxLines; }
        public void SetLines(int lines) { MaxLines = lines; }
        public void SetCursorVisible(bool visible) { }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        // The keyboard's action key: the EditorAction handlers see it.
        public virtual void OnEditorAction(ImeAction actionCode)
        {
            // Only the handlers run here; Android, when none handles the action, moves focus on
            // Next and hides the keyboard on Done.
            EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode, null));
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            using (var font = new SKFont { Size = textSize })
            {
                // The text is measured as one line with no padding, wrapping or line limit;
                // Android wraps to the given width and adds padding.
                int w = (int)Math.Ceiling(font.MeasureText(text)), h = (int)Math.Ceiling(font.Spacing);
                SetMeasuredDimension(ResolveSize(Math.Max(w, SuggestedMinimumWidth), widthMeasureSpec), ResolveSize(Math.Max(h, SuggestedMinimumHeight), heightMeasureSpec));
            }
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Focusable = true; FocusableInTouchMode = true; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Focusable = true; }
    }

    public class ImageView : View
    {
        public enum ScaleType { Matrix, FitXy, FitStart, FitCenter, FitEnd, Center, CenterCrop, CenterInside }

        public ImageView(Context context) : base(context) { }

        public Drawable Drawable { get; private set; }
        public Matrix ImageMatrix { get; } = new Matrix();
        public bool CropToPadding { get; set; }
        public void SetImageBitmap(Bitmap bm) { Drawable = bm == null ? null : new BitmapDrawable(bm); }
        /// <summary>
        /// Ignored here; Android keeps both settings and uses them in measuring and drawing the
        /// image.
        /// </summary>
        public void SetScaleType(ScaleType scaleType) { }
        public void SetAdjustViewBounds(bool adjustViewBounds) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        // Each child gets the size its LayoutParams ask for (else the whole frame), centred when asked.
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            int w = right - left, h = bottom - top;
            for (int i = 0; i < ChildCount; i++)
            {
                var c = GetChildAt(i);
                var lp = c.LayoutParameters;
                // Match-parent and wrap-content children both get the whole frame, and gravities
                // other than Center are ignored; Android gives wrap-content children their
                // measured size.
                int cw = lp != null && lp.Width > 0 ? lp.Width : w, ch = lp != null && lp.Height > 0 ? lp.Height : h;
                bool center = (lp as LayoutParams)?.Gravity == GravityFlags.Center;
                int x = center ? (w - cw) / 2 : 0, y = center ? (h - ch) / 2 : 0;
                c.Layout(x, y, x + cw, y + ch);
            }
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        /// <summary>
        /// Children are never positioned here and keep the bounds they had; Android stacks them
        /// along the orientation.
        /// </summary>
        public Orientation Orientation { get; set; }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
    }

    public enum NumberPickerScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }

    public class NumberPicker : LinearLayout
    {
        int value, maxValue;
        IOnValueChangeListener valueListener;

        public NumberPicker(Context context) : base(context) { AddView(new EditText(context)); }

        public string[] DisplayedValues { get; private set; }
        /// <summary>
        /// A negative minimum is accepted here; Android throws for it.
        /// </summary>
        public int MinValue { get; set; }
        // As on Android, a negative maximum is refused.
        public int MaxValue { get { return maxValue; } set { if (value < 0) throw new ArgumentException("maxValue must be >= 0"); maxValue = value; } }
        public int Value { get { return value; } set { this.value = Math.Max(MinValue, Math.Min(MaxValue, value)); } }

        public void SetDisplayedValues(string[] displayedValues) { DisplayedValues = displayedValues; }
        public void SetOnValueChangedListener(IOnValueChangeListener listener) { valueListener = listener; }
        public void SetOnScrollListener(IOnScrollListener listener) { }

        // As the user's scroll of the wheel: the value changes and the listeners are told.
        public void ScrollToValue(int newValue)
        {
            var old = value;
            Value = newValue;
            if (old == value) return;
            ValueChanged?.Invoke(this, new ValueChangeEventArgs(old, value));
            valueListener?.OnValueChange(this, old, value);
        }

        public event EventHandler<ValueChangeEventArgs> ValueChanged;

        public class ValueChangeEventArgs : EventArgs
        {
            public ValueChangeEventArgs(int oldVal, int newVal) { OldVal = oldVal; NewVal = newVal; }
            public int OldVal { get; }
            public int NewVal { get; }
        }

        public interface IOnValueChangeListener : IJavaObject { void OnValueChange(NumberPicker picker, int oldVal, int newVal); }
        public interface IOnScrollListener : IJavaObject { void OnScrollStateChange(NumberPicker view, [GeneratedEnum] NumberPickerScrollState scrollState); }
    }

    public class DatePicker : FrameLayout
    {
        int year = DateTime.Today.Year, month = DateTime.Today.Month - 1, day = DateTime.Today.Day;
        IOnDateChangedListener listener;

        public DatePicker(Context context) : base(context) { }

        public bool CalendarViewShown { get; set; } = true;
        public long MinDate { get; set; }
        public long MaxDate { get; set; }
        public DateTime DateTime { get { return new DateTime(year, month + 1, day); } }

        public void Init(int year, int monthOfYear, int dayOfMonth, IOnDateChangedListener onDateChangedListener)
        {
            this.year = year; month = monthOfYear; day = dayOfMonth;
            listener = onDateChangedListener;
        }

        // Sets the date as the user's choice does: the listener hears of a change.
        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            if (this.year == year && this.month == month && day == dayOfMonth) return;
            this.year = year; this.month = month; day = dayOfMonth;
            listener?.OnDateChanged(this, year, month, dayOfMonth);
        }

        public interface IOnDateChangedListener : IJavaObject { void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth); }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        // What the last shown toast said.
        public static string LastText { get; private set; }
        string text;
        public static Toast MakeText(Context context, string text, ToastLength duration) { return new Toast { text = text }; }
        public void Show() { LastText = text; }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { ClassText = 1, ClassNumber = 2, ClassPhone = 3, TextVariationUri = 0x10, TextVariationEmailAddress = 0x20, TextVariationPassword = 0x80, TextVariationPhonetic = 0xc0 }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text) { Text = text; }
        public string Text { get; }
    }
}

namespace Android.Text.Style
{
    public abstract class ClickableSpan : Java.Lang.Object
    {
        public abstract void OnClick(Views.View widget);
    }

    public class URLSpan : ClickableSpan
    {
        public URLSpan(string url) { URL = url; }
        public string URL { get; }
        /// <summary>
        /// Does nothing here; Android opens the URL with a view intent.
        /// </summary>
        public override void OnClick(Views.View widget) { }
    }
}

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public int TextZoom { get; set; } = 100;
    }

    public class WebView : Views.ViewGroup
    {
        public WebView(Content.Context context) : base(context) { }
        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        // What was loaded last (HTML or a URL), for reading back.
        public string LoadedData { get; private set; }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) { Url = baseUrl; LoadedData = data; }
        public void LoadUrl(string url) { Url = url; LoadedData = url; }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
    }
}

namespace Android.Telephony
{
    // 001's ItemCellRenderer imports this namespace.
    public class TelephonyManager : Java.Lang.Object { }
}
