// Stands in for Android.App: Activity (lifecycle, permissions, started activities), Instrumentation (how the
// system drives an activity's lifecycle; the host and tests call it), AlertDialog (a title, a list of items and a
// positive button, each a view in its window) and its window.
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    public class Activity : Context
    {
        public IWindowManager WindowManager { get; } = new Views.WindowManager();
        public View CurrentFocus { get { return View.Focused; } }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed() { Finish(); }
        public virtual void Finish() { }

        public void RunOnUiThread(Action action)
        {
            if (Looper.OnMainThread) action();
            else Looper.Post(action);
        }

        // The device's user grants what is asked; the answer comes back on the main thread.
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            lock (GrantedPermissions) GrantedPermissions.UnionWith(permissions);
            Looper.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
        }

        public virtual void StartActivity(Intent intent) { }

        // The device's camera app answers a capture with the camera's picture (as the "data" extra); nothing else
        // on the device answers, so other requests come back cancelled.
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            Intent data = null;
            if (intent.Action == Provider.MediaStore.ActionImageCapture && Hardware.Camera.Scene != null)
                data = new Intent().PutExtra("data", Graphics.Bitmap.CreateBitmap(Hardware.Camera.Scene));
            Looper.Post(() => OnActivityResult(requestCode, data == null ? Result.Canceled : Result.Ok, data));
        }

        internal void Create(Bundle b) { OnCreate(b); }
        internal void Resume() { OnResume(); }
        internal void Pause() { OnPause(); }
    }

    public class Instrumentation : Java.Lang.Object
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) { activity.Create(icicle); }
        public void CallActivityOnResume(Activity activity) { activity.Resume(); }
        public void CallActivityOnPause(Activity activity) { activity.Pause(); }
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context) { DecorView = new Widget.FrameLayout(context); }
        public View DecorView { get; }
        public void SetBackgroundDrawable(Drawable drawable) { DecorView.Background = drawable; }
    }

    public class Dialog : Java.Lang.Object
    {
        // The dialog showing on top, if any.
        public static Dialog Shown { get; private set; }

        internal Dialog(Context context) { Window = new Window(context); }
        public Window Window { get; }
        public bool IsShowing { get; private set; }
        internal bool Cancelable = true;

        public void Show() { IsShowing = true; Shown = this; }
        public void Dismiss() { IsShowing = false; if (Shown == this) Shown = null; }

        public event EventHandler<DialogKeyEventArgs> KeyPress;
        public event EventHandler CancelEvent;

        // A key pressed while the dialog shows: its key handlers see it; Back cancels a cancelable dialog.
        public bool DispatchKeyEvent(KeyEvent e)
        {
            var args = new DialogKeyEventArgs(e);
            KeyPress?.Invoke(this, args);
            if (KeyPress == null && Cancelable && e.KeyCode == Keycode.Back) { Dismiss(); CancelEvent?.Invoke(this, EventArgs.Empty); }
            return KeyPress != null && args.Handled;
        }
    }

    public class AlertDialog : Dialog
    {
        AlertDialog(Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;
            readonly Context context;
            public Builder(Context context) { dialog = new AlertDialog(context); this.context = context; }
            public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }
            public Builder SetView(View view) { ((ViewGroup)dialog.Window.DecorView).AddView(view); return this; }
            public Builder SetTitle(string title) { return SetView(new Widget.TextView(context) { Text = title }); }

            // Each item is a button; a click closes the dialog and tells the handler the item's index.
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                for (int i = 0; i < items.Length; i++) SetButton(items[i], handler, i);
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { return SetButton(text, handler, -1); }

            Builder SetButton(string text, EventHandler<DialogClickEventArgs> handler, int which)
            {
                var button = new Widget.Button(context) { Text = text };
                button.Click += (s, e) => { dialog.Dismiss(); handler(dialog, new DialogClickEventArgs(which)); };
                return SetView(button);
            }

            public AlertDialog Create() { return dialog; }
        }
    }
}

namespace Android.Content
{
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class DialogKeyEventArgs : EventArgs
    {
        public DialogKeyEventArgs(Views.KeyEvent e) { Event = e; }
        public bool Handled { get; set; } = true;
        public Views.Keycode KeyCode { get { return Event.KeyCode; } }
        public Views.KeyEvent Event { get; }
    }
}
