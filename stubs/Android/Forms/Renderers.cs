// Stands in for Xamarin.Forms.Platform.Android's renderers: a renderer is a native view group that is given its
// element (OnElementChanged), told of the element's property changes (OnElementPropertyChanged), and laid out at
// the element's bounds (in pixels, relative to the renderer it is nested in); the stock renderers create their
// native control from the element and hand native text changes back to it.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Android.Widget;
using AView = Android.Views.View;
using AWebView = Android.Webkit.WebView;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }
        ViewGroup ViewGroup { get; }
        AView View { get; }
        void SetElement(VisualElement element);
        SizeRequest GetDesiredSize(int widthMeasureSpec, int heightMeasureSpec);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        bool layoutPending;

        protected VisualElementRenderer(Context context) : base(context) { }
        protected VisualElementRenderer() : base(Forms.Context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element { get { return Element; } }
        public ViewGroup ViewGroup { get { return this; } }
        public AView View { get { return this; } }

        /// <summary>
        /// Unlike Xamarin.Forms, no renderers are made here for the element's children. Only bounds
        /// are tracked, so changes to visibility, opacity or background colour do not reach the
        /// native view.
        /// </summary>
        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnPropertyChanged;
            Element = (TElement)element;
            if (Element != null) Element.PropertyChanged += OnPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
            ScheduleLayout();
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "X" || e.PropertyName == "Y" || e.PropertyName == "Width" || e.PropertyName == "Height") ScheduleLayout();
            OnElementPropertyChanged(sender, e);
        }

        // Lays the view out at the element's bounds once the current work on the main thread is done.
        void ScheduleLayout()
        {
            if (layoutPending) return;
            layoutPending = true;
            Device.BeginInvokeOnMainThread(() => { layoutPending = false; UpdateLayout(); });
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        public virtual SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            Measure(widthConstraint, heightConstraint);
            return new SizeRequest(new Size(MeasuredWidth, MeasuredHeight));
        }

        void UpdateLayout()
        {
            var e = Element;
            if (e == null || Handle == IntPtr.Zero || e.Width <= 0 || e.Height <= 0) return;
            double x = 0, y = 0;
            for (Element p = e; p is VisualElement v; p = p.Parent)
            {
                if (p != e && Platform.GetRenderer(v)?.View == Parent) break;
                x += v.X; y += v.Y;
            }
            var d = Resources.DisplayMetrics.Density;
            Layout((int)(x * d), (int)(y * d), (int)((x + e.Width) * d), (int)((y + e.Height) * d));
        }

        protected override void Dispose(bool disposing)
        {
            if (Element != null) Element.PropertyChanged -= OnPropertyChanged;
            base.Dispose(disposing);
        }
    }

    internal class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }
        protected ViewRenderer() { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            // Enabled is copied from IsEnabled once. Xamarin.Forms' renderers update the control
            // whenever IsEnabled changes, but this stub does not pass later changes on.
            control.Enabled = Element == null || Element.IsEnabled;
            AddView(control);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            if (Control == null) return;
            Control.Measure(MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly));
            Control.Layout(0, 0, r - l, b - t);
        }

        public override SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            if (Control == null) return base.GetDesiredSize(widthConstraint, heightConstraint);
            Control.Measure(widthConstraint, heightConstraint);
            return new SizeRequest(new Size(Control.MeasuredWidth, Control.MeasuredHeight));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Control != null)
            {
                Control.RemoveFromParent();
                Control.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public class ViewRenderer : ViewRenderer<View, AView>
    {
        public ViewRenderer(Context context) : base(context) { }
        public ViewRenderer() { }
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context) { }
    }

    public class FormsTextView : TextView
    {
        public FormsTextView(Context context) : base(context) { }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context) { }
        public EntryRenderer() { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // Only the text and placeholder present when the element is attached reach the
            // EditText. With no OnElementPropertyChanged override, later Text or Placeholder
            // changes on the Entry don't update the control as they do in Xamarin.Forms.
            if (e.NewElement == null || Control != null) return;
            var text = new FormsEditText(Context) { Text = e.NewElement.Text, Hint = e.NewElement.Placeholder };
            text.TextChanged += (s, a) =>
            {
                if (Element != null && text.Text != (Element.Text ?? "")) ((IElementController)Element).SetValueFromRenderer(Entry.TextProperty, text.Text);
            };
            SetNativeControl(text);
        }
    }

    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context) { }
        public PickerRenderer() { }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            // A non-focusable EditText with no click handler, so tapping it opens no list, unlike
            // Xamarin.Forms' picker dialog. Changes to Items alone don't refresh the shown text.
            if (Control == null) SetNativeControl(new EditText(Context) { Focusable = false });
            UpdatePicker();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Picker.SelectedIndexProperty.PropertyName || e.PropertyName == Picker.TitleProperty.PropertyName) UpdatePicker();
        }

        void UpdatePicker()
        {
            Control.Hint = Element.Title;
            Control.Text = Element.SelectedIndex >= 0 && Element.SelectedIndex < Element.Items.Count ? Element.Items[Element.SelectedIndex] : null;
        }
    }

    public class DatePickerRenderer : ViewRenderer<DatePicker, EditText>
    {
        public DatePickerRenderer(Context context) : base(context) { }
        public DatePickerRenderer() { }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            // As with the picker, no date dialog opens on tap, and the field only shows the
            // element's date in its format.
            if (Control == null) SetNativeControl(new EditText(Context) { Focusable = false });
            Control.Text = Element.Date.ToString(Element.Format);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == DatePicker.DateProperty.PropertyName || e.PropertyName == DatePicker.FormatProperty.PropertyName)
                Control.Text = Element.Date.ToString(Element.Format);
        }
    }

    public class LabelRenderer : ViewRenderer<Label, FormsTextView>
    {
        public LabelRenderer(Context context) : base(context) { }
        public LabelRenderer() { }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            // Only Text is mirrored. FormattedText, colours and fonts set on the Label are not
            // applied, unlike in Xamarin.Forms.
            if (Control == null) SetNativeControl(new FormsTextView(Context));
            Control.Text = Element.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName) Control.Text = Element.Text;
        }
    }

    /// <summary>
    /// This stub draws no background, border, corner radius or shadow and adds no content renderer.
    /// Xamarin.Forms' frame renderer draws the frame and hosts its content.
    /// </summary>
    public class FrameRenderer : VisualElementRenderer<Frame>
    {
        public FrameRenderer(Context context) : base(context) { }
        public FrameRenderer() { }
    }

    public class WebViewRenderer : ViewRenderer<WebView, AWebView>, IWebViewDelegate
    {
        public WebViewRenderer(Context context) : base(context) { }
        public WebViewRenderer() { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(new AWebView(Context));
            Element.Source?.Load(this);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName) Element.Source?.Load(this);
        }

        public void LoadHtml(string html, string baseUrl) { Control.LoadDataWithBaseURL(baseUrl ?? "file:///android_asset/", html, "text/html", "UTF-8", null); }
        // As Xamarin.Forms' renderer does, a URL load is first offered to Navigating, which may cancel it.
        public void LoadUrl(string url)
        {
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            ((IWebViewController)Element).SendNavigating(args);
            // Only Navigating is raised here. Xamarin.Forms also raises Navigated once the page
            // has loaded, which this stub never does.
            if (!args.Cancel) Control.LoadUrl(url);
        }
    }
}
