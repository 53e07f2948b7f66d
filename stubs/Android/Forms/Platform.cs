// Stands in for Xamarin.Forms.Platform.Android's Platform (renderers made through Xamarin.Forms' renderer registry,
// the renderer attached to each element), FormsAppCompatActivity (LoadApplication shows the app's main page and
// creates the exported renderer of each element on it, now and as elements come and go, and shows the action sheets
// its pages ask for as dialogs), and the extensions.
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Xamarin.Forms.Internals;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public static class Platform
    {
        public static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) { return (IVisualElementRenderer)bindable.GetValue(RendererProperty); }
        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value) { bindable.SetValue(RendererProperty, value); }

        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context) ?? new DefaultRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }

        [Obsolete("Use CreateRendererWithContext")]
        public static IVisualElementRenderer CreateRenderer(VisualElement element) { return CreateRendererWithContext(element, Forms.Context); }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Page shown;
        bool layoutPending;

        protected void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, OnActionSheet);
            application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Show(application.MainPage); };
            Show(application.MainPage);
            application.SendStart();
        }

        // Shows the page at the size of the display, with renderers for the elements that export one.
        void Show(Page page)
        {
            if (shown != null)
            {
                shown.DescendantAdded -= OnDescendantAdded;
                shown.DescendantRemoved -= OnDescendantRemoved;
                foreach (var e in ((IElementController)shown).Descendants()) Detach(e);
                Detach(shown);
                shown.SendDisappearing();
            }
            shown = page;
            if (page == null) return;
            page.DescendantAdded += OnDescendantAdded;
            page.DescendantRemoved += OnDescendantRemoved;
            Attach(page);
            foreach (var e in ((IElementController)page).Descendants()) Attach(e);
            var m = Resources.DisplayMetrics;
            page.Layout(new Rectangle(0, 0, m.WidthPixels / m.Density, m.HeightPixels / m.Density));
            page.SendAppearing();
        }

        // The page shown here asks: a dialog with the title, the buttons and Cancel answers with the one chosen, and
        // with Cancel when it is dismissed.
        void OnActionSheet(Page sender, ActionSheetArguments args)
        {
            if (sender != shown) return;
            var buttons = args.Buttons.ToArray();
            var builder = new global::Android.App.AlertDialog.Builder(this).SetTitle(args.Title)
                .SetItems(buttons, (s, e) => args.Result.TrySetResult(buttons[e.Which]));
            if (args.Cancel != null) builder.SetPositiveButton(args.Cancel, (s, e) => args.Result.TrySetResult(args.Cancel));
            var dialog = builder.Create();
            dialog.CancelEvent += (s, e) => args.Result.TrySetResult(args.Cancel);
            dialog.Show();
        }

        // New elements get their renderer, and the page is laid out again once the current work is done.
        void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            Attach(e.Element);
            if (layoutPending) return;
            layoutPending = true;
            Device.BeginInvokeOnMainThread(() => { layoutPending = false; shown?.ForceLayout(); });
        }

        void OnDescendantRemoved(object sender, ElementEventArgs e) { Detach(e.Element); }

        // Forms lays out and measures only elements that are on a platform.
        static readonly System.Reflection.PropertyInfo platformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled");

        void Attach(Element element)
        {
            var ve = element as VisualElement;
            if (ve == null) return;
            platformEnabled.SetValue(ve, true);
            if (Platform.GetRenderer(ve) != null || Registrar.Registered.GetHandlerTypeForObject(ve) == null) return;
            var renderer = Platform.CreateRendererWithContext(ve, this);
            for (var p = ve.Parent; p != null; p = p.Parent)
            {
                var parent = p is VisualElement pv ? Platform.GetRenderer(pv) : null;
                if (parent == null) continue;
                parent.ViewGroup.AddView(renderer.View);
                break;
            }
            Platform.SetRenderer(ve, renderer);
        }

        static void Detach(Element element)
        {
            var ve = element as VisualElement;
            if (ve == null) return;
            platformEnabled.SetValue(ve, false);
            var renderer = Platform.GetRenderer(ve);
            if (renderer == null) return;
            renderer.View.RemoveFromParent();
            Platform.SetRenderer(ve, null);
            renderer.Dispose();
        }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self)
        {
            Func<double, byte> b = c => (byte)Math.Round(Math.Max(0, Math.Min(1, c)) * 255);
            return new AColor(b(self.R), b(self.G), b(self.B), b(self.A));
        }
    }

    public static class ViewExtensions
    {
        public static void RemoveFromParent(this AView view) { (view?.Parent as ViewGroup)?.RemoveView(view); }
    }
}
