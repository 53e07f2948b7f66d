/*
 * Shows an overlay made of a black backdrop and a transparent panel that slides up from the
 * bottom. Open places the panel one height below the top and animates it up while the backdrop
 * darkens to 0.7. Close slides the panel back down, fades the backdrop out and then asks
 * SAContentPage to remove the login.
 */
using Xamarin.Forms;
using EvneTra.SystemBase;
using EvneTra.UI;
using EvneTra.UI.Services;

namespace EvneTra
{
    class LoginContainer : ContentView
    {
        private ContentView back;
        private ContentView container;

        public LoginContainer()
        {
            back = new ContentView
            {
                BackgroundColor = Color.Black,
                Opacity = 0,
            };
            container = new ContentView
            {
                BackgroundColor = Color.Transparent,
            };

            BackgroundColor = Color.Transparent;

            // The backdrop is added first, so the panel is drawn over it.
            Content = new Grid
            {
                Children = { back, container, },
            };
        }

        internal async void Close()
        {
            back.Opacity = 0.5;
            // Sends the panel back to one full height below the top, which is out of view.
            await container.LayoutTo(new Rectangle(0, Height, Width, Height), LayoutService.AnimateTime, Easing.SinInOut);
            await back.FadeTo(0, 100);
            SAContentPage.Instance.RemoveLogin();
        }

        internal void Open()
        {
            IsVisible = true;

            // Starts the panel out of view before the animation moves it.
            container.Layout(new Rectangle(0, Height, Width, Height));
            // Calls OnOpen every 24 ms with d rising from 0 to 1.
            this.Animate("open", OnOpen, 24, LayoutService.AnimateTime, Easing.SinIn);
        }

        internal void SetContent(View view)
        {
            container.Content = null;
            container.Content = view;
        }
        
        internal void OpenBackOnly()
        {
            back.FadeTo(0.7, 250);
        }

        void OnOpen(double d)
        {
            // At d = 0.5 the backdrop opacity is 0.35 and the panel top is at half the height.
            back.Opacity = d * 0.7;
            container.Layout(new Rectangle(0, (1 - d) * Height, Width, Height));
        }
    }
}
