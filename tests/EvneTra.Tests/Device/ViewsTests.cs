/*
 * Drives the running Android app through reflection and simulated input to check its views. Each
 * test starts the app through AppHarness, brings it to the menu with the login overlay closed,
 * opens a view by tapping its tile or calling ShowView, and then reads private fields and native
 * renderers to check what is shown. AppHarness.Pump polls a condition while the UI runs, so every
 * step that changes the screen is followed by a pumped assertion before the next step relies on
 * it. Launches outside the app are caught by swapping UIUtils.MainActivity for a Recorder. Most
 * tests end back at the menu, and the class fixture resets the app once after the last test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Views;
using View = Xamarin.Forms.View;
using CyneZo.Framework;
using CyneZo.Framework.Mobile.Droid.UI;
using CyneZo.Framework.Mobile.Services;
using EvneTra.AndroidDevice;
using EvneTra.AndroidDevice.UI;
using EvneTra.Archive;
using EvneTra.Capture;
using EvneTra.UI;
using EvneTra.UI.Controls;
using EvneTra.UI.Services;
using EvneTra.UI.Views.Archive;
using EvneTra.User;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace EvneTra.Tests.Device
{
    // After these tests the app is again as it starts for a new user: the welcome in the login overlay over the menu.
    public class NewUserAfterwards : IDisposable
    {
        /// <summary>
        /// xUnit disposes a class fixture once, after the last test of the class, so the reset to a
        /// new user happens once rather than between tests.
        /// </summary>
        public void Dispose()
        {
            AppHarness.ToNewUser();
        }
    }

    /// <summary>
    /// Tests in the same named collection never run in parallel, so these tests do not compete for
    /// the one running app and its single page.
    /// </summary>
    [Collection("Platform")]
    public class ViewsTests : IClassFixture<NewUserAfterwards>
    {
        /// <summary>
        /// Covers public and private instance members, because the tests read private fields such
        /// as "login" and call the private CloseLogin.
        /// </summary>
        internal const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        static SAContentPage Page { get { return SAContentPage.Instance; } }
        /// <summary>
        /// Looks the field up on the runtime type. Private fields declared only on a base class are
        /// not found with these flags, and GetField then returns null.
        /// </summary>
        internal static object Field(object o, string name) { return o.GetType().GetField(name, Any).GetValue(o); }
        /// <summary>
        /// The page's CurrentView field, read fresh on every access so that pumped conditions see
        /// each change of view.
        /// </summary>
        static object Shown { get { return Field(Page, "CurrentView"); } }
        // Whether that view is current and in place.
        internal static bool IsShown(string name) { return Shown?.GetType().Name == name && ((Element)Shown).Parent != null; }
        /// <summary>
        /// Resolves the full type name in the app's assembly. The optional state is handed on to
        /// ShowView; the hotline test passes 1.
        /// </summary>
        static void Show(string type, object state = null) { Page.ShowView(typeof(SAContentPage).Assembly.GetType(type), state); }

        // Brings the app to the menu with the login overlay closed, as a finished registration does.
        static MainActivity Menu()
        {
            // Start returns the activity, and setting UIUtils.MainActivity makes app code that
            // starts activities go through it. Started relies on this when it swaps the activity.
            var act = AppHarness.Start();
            UIUtils.MainActivity = act;
            var login = (View)Field(Page, "login");
            // Waits until the page has its user service and either shows the login overlay or does
            // not use one. This keeps the CloseLogin below from running before startup has put the
            // overlay up.
            Assert.True(AppHarness.Pump(() => Field(Page, "us") != null && (login.IsVisible || !(bool)Field(Page, "useLoginView"))));
            // CloseLogin is private and is invoked through reflection, as the end of a
            // registration would do.
            if ((bool)Field(Page, "useLoginView")) typeof(SAContentPage).GetMethod("CloseLogin", Any).Invoke(Page, null);
            Assert.True(AppHarness.Pump(() => !login.IsVisible));
            // If the menu does not appear within the short wait, it is shown directly. The next
            // assertion then waits the default time for it.
            if (!AppHarness.Pump(() => IsShown("ViewMenu"), 50)) Show("EvneTra.ViewMenu");
            Assert.True(AppHarness.Pump(() => IsShown("ViewMenu")));
            return act;
        }

        /// <summary>
        /// done is set only after a returns on the main thread. An action that throws therefore
        /// never sets it, and the pump fails.
        /// </summary>
        static void Ui(Action a)
        {
            var done = false;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { a(); done = true; });
            Assert.True(AppHarness.Pump(() => done));
        }

        /// <summary>
        /// Raises every tap recognizer on the view, as a finger tap would. A view without one is
        /// left as it is.
        /// </summary>
        static void Tap(View v) { foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>()) g.SendTapped(v); }
        /// <summary>
        /// Returns the first descendant, in tree order, that has a tap recognizer whose
        /// CommandParameter passes the test. Menu tiles carry a Type and the about entries carry
        /// their HTML string; p =&gt; true takes the first tappable view.
        /// </summary>
        static View Tappable(Element root, Func<object, bool> parameter) { return All<View>(root).First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => parameter(g.CommandParameter))); }
        /// <summary>
        /// Button texts are compared against the upper-cased text, so the buttons' Text must be in
        /// capitals. SendClicked raises Clicked as a press would.
        /// </summary>
        static void Click(Element root, string text) { ((IButtonController)All<Button>(root).First(b => b.Text == text.ToUpper())).SendClicked(); }
        /// <summary>
        /// Descendants walks the whole logical tree under root, not only the direct children.
        /// </summary>
        static IEnumerable<T> All<T>(Element root) { return ((IElementController)root).Descendants().OfType<T>(); }
        /// <summary>
        /// The renderer's native view is a group whose first child is the control itself.
        /// </summary>
        static T Native<T>(VisualElement e) where T : Android.Views.View { return (T)((Android.Views.ViewGroup)Platform.GetRenderer(e).View).GetChildAt(0); }
        /// <summary>
        /// A DataEditor renders to a UIEditEntryView inside that group.
        /// </summary>
        static UIEditEntryView Native(object editor) { return Native<UIEditEntryView>((DataEditor)editor); }

        // Opens a view from the menu by its tile, as a tap does.
        static Element Open(string viewName)
        {
            // Every open starts from a fresh menu, so the tile is searched in the menu view.
            Menu();
            // A tile's CommandParameter is the Type of the view it opens, matched here by its
            // class name.
            Tap(Tappable((Element)Shown, p => (p as Type)?.Name == viewName));
            Assert.True(AppHarness.Pump(() => IsShown(viewName)));
            return (Element)Shown;
        }

        static User.User StoredUser()
        {
            AppHarness.Start();
            var us = ServiceRepository.GetService<IUserService>();
            var u = us.CurrentUser;
            // Fills every field the profile view shows with known values, so the assertions can
            // compare against them.
            u.MobileNrVW = "+49"; u.MobileNr = "1701234567"; u.KVNr = "A123456789"; u.FirstName = "Anna"; u.LastName = "Muster"; u.Email = "anna@example.org";
            // Stores the profile. The returned object is the one the service holds, so later
            // changes made by the view show up on it.
            us.UpdateProfile(false);
            return u;
        }

        /// <summary>
        /// Reads the named DataEditor fields in the order given, so the indexes used in the tests
        /// follow that order.
        /// </summary>
        static DataEditor[] Editors(Element view, params string[] names) { return names.Select(n => (DataEditor)Field(view, n)).ToArray(); }

        [Fact]
        public void ProfileShowsTheUserEditsOnlineAndSavesTheChange()
        {
            var u = StoredUser();
            var view = Open("ProfileView");
            var eds = Editors(view, "edVW", "edPhone", "edFirstname", "edLastname", "edEmail");
            // The native controls, not the Forms elements, must show the stored values.
            Assert.Equal(new[] { "+49", "1701234567", "Anna", "Muster", "anna@example.org" }, eds.Select(e => Native(e).Text));
            Assert.Equal("A123456789", ((Label)Field(view, "lbVnr")).Text);
            // The profile opens read-only: every editor stays disabled until Edit is pressed.
            Assert.All(eds, e => Assert.False(Native(e).Enabled));

            // A null ActiveType stands for no network. The finally restores Wifi even if the click
            // throws, so later tests are not left offline.
            ConnectivityManager.ActiveType = null;
            try { Click(view, LanguageDefinitions.ButtonEdit); }
            finally { ConnectivityManager.ActiveType = ConnectivityType.Wifi; }
            var dialog = (View)Field(Page, "dialog");
            Assert.True(AppHarness.Pump(() => dialog.IsVisible));
            // The dialog's first label carries the no-network text.
            Assert.Equal(LanguageDefinitions.ProfileNoNetDialog, All<Label>(dialog).First().FormattedText.ToString());
            // Refused for lack of network, the profile stays out of edit mode.
            Assert.False(Native(eds[2]).Enabled);
            // Any tappable view in the dialog closes it.
            Tap(Tappable(dialog, p => true));
            Assert.True(AppHarness.Pump(() => !dialog.IsVisible));

            Click(view, LanguageDefinitions.ButtonEdit);
            Assert.All(eds, e => Assert.True(Native(e).Enabled));
            // The surrounding blanks are trimmed on save: " Berta " is stored as "Berta".
            Native(eds[2]).Text = " Berta ";
            Click(view, LanguageDefinitions.ButtonSave);
            Assert.Equal("Berta", u.FirstName);
            // Besides the in-memory user, the copy kept by the data service has the change.
            Assert.Equal("Berta", ServiceRepository.GetService<IDataService>().LoadObject<User.User>(u.Id).FirstName);
            // Online the profile goes to the server behind the busy screen, which gives way to the profile again.
            Assert.True(AppHarness.Pump(() => IsShown("ViewIndicator")));
            Assert.True(AppHarness.Pump(() => IsShown("ProfileView")));
            // After the upload the view leaves edit mode but keeps the new text.
            Assert.False(Native(eds[2]).Enabled);
            Assert.Equal("Berta", Native(eds[2]).Text);
            // Returns to the menu so the next test starts from known ground.
            Menu();
        }

        [Fact]
        public void ProfileSaveStopsAtAnInvalidFieldAndUnchangedOrCancelledEditsUploadNothing()
        {
            var u = StoredUser();
            var view = Open("ProfileView");
            var eds = Editors(view, "edLastname", "edEmail");
            Click(view, LanguageDefinitions.ButtonEdit);
            // An e-mail without a domain fails verification.
            Native(eds[1]).Text = "anna@";
            // The last name is changed as well, to show that one invalid field stops the whole
            // save.
            Native(eds[0]).Text = "Meier";
            Click(view, LanguageDefinitions.ButtonSave);
            // lbErr names the failing field and lbFormat shows the hint for it.
            Assert.Equal(LanguageDefinitions.Login2EMailAdresse, ((Label)Field(view, "lbErr")).Text);
            Assert.Equal(LanguageDefinitions.Login2Optional, ((Label)Field(view, "lbFormat")).Text);
            // The failing editor stays enabled, so the user can correct it.
            Assert.True(Native(eds[1]).Enabled);
            // No part of the edit reached the user, not even the valid last name.
            Assert.Equal("Muster", u.LastName);

            // Cancel drops the edits; the stored values come back.
            Tap(All<View>(view).Single(v => v.GetType().Name == "BackButton"));
            // Cancelling restores the stored values in the native editors.
            Assert.Equal(new[] { "Muster", "anna@example.org" }, eds.Select(e => Native(e).Text));
            // Cancelling also clears the error text.
            Assert.Equal("", ((Label)Field(view, "lbErr")).Text);

            // Saving the same values (up to blanks) leaves edit mode without an upload.
            Click(view, LanguageDefinitions.ButtonEdit);
            // "Muster " trims to the stored "Muster", so the save finds nothing changed.
            Native(eds[0]).Text = "Muster ";
            Click(view, LanguageDefinitions.ButtonSave);
            Assert.False(Native(eds[0]).Enabled);
            // Pump stays false for the whole 500-unit wait: the busy screen never replaces the
            // profile, so nothing was uploaded.
            Assert.False(AppHarness.Pump(() => !IsShown("ProfileView"), 500));
            Assert.Equal("Muster", u.LastName);

            // A change saved after the network went away is stored, not uploaded.
            Click(view, LanguageDefinitions.ButtonEdit);
            Native(eds[0]).Text = "Meier";
            // Offline while saving this time, unlike the first test, where the Edit press was
            // refused.
            ConnectivityManager.ActiveType = null;
            try { Click(view, LanguageDefinitions.ButtonSave); }
            finally { ConnectivityManager.ActiveType = ConnectivityType.Wifi; }
            // The change reaches the data service's stored copy even though it could not be sent.
            Assert.Equal("Meier", ServiceRepository.GetService<IDataService>().LoadObject<User.User>(u.Id).LastName);
            // No busy screen appears, because without a network there is no upload.
            Assert.False(AppHarness.Pump(() => !IsShown("ProfileView"), 500));
            Menu();
        }

        /// <summary>
        /// An activity that records each intent it is asked to start and launches nothing. It is
        /// never shown, and serves only as UIUtils.MainActivity.
        /// </summary>
        class Recorder : Android.App.Activity
        {
            public readonly List<string> Started = new List<string>();
            /// <summary>
            /// Each record is the action and the data joined by a space, the form the Dial constant
            /// uses.
            /// </summary>
            public override void StartActivity(Android.Content.Intent intent) { Started.Add(intent.Action + " " + intent.Data); }
        }

        // What the app starts outside itself while a runs.
        static string[] Started(Action a)
        {
            var rec = new Recorder();
            // The real activity is kept so the finally can put it back even if a throws.
            var main = UIUtils.MainActivity;
            UIUtils.MainActivity = rec;
            try { a(); }
            finally { UIUtils.MainActivity = main; }
            // The recorded intents, in the order they were started.
            return rec.Started.ToArray();
        }

        // Links the user taps in the page, as the web view reports them; true for those kept from the page.
        static bool[] Follow(WebView wv, params string[] urls)
        {
            // Each URL is sent as a NewPage navigating event from the view's current source.
            // Cancel set to true means the view's handler stopped the page from loading it.
            return urls.Select(u =>
            {
                var e = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, wv.Source, u);
                ((IWebViewController)wv).SendNavigating(e);
                return e.Cancel;
            }).ToArray();
        }

        /// <summary>
        /// The record a Recorder makes for a dial intent to the hotline number.
        /// </summary>
        const string Dial = "android.intent.action.DIAL tel:080001234567890";

        [Fact]
        public void AboutOpensTheFourPagesWithTheirHtmlAndSendsLinksOutside()
        {
            var about = Open("AboutMenu");
            // The about menu shows a label starting with the version.
            Assert.StartsWith("Version: 1.0", All<Label>(about).Single(l => l.Text.StartsWith("Version")).Text);
            // The system info string starts with the app name, its version and the platform.
            Assert.StartsWith("EvneTra 1.0; Android", ServiceRepository.GetService<EvneTra.SystemBase.ISBKSystemService>().SystemInfo);
            foreach (var html in new[] { LanguageDefinitions.HTML_AboutIS, LanguageDefinitions.HTML_FAQ, LanguageDefinitions.HTML_LegalInfo, LanguageDefinitions.HTML_Privacy })
            {
                Tap(Tappable(about, p => (string)p == html));
                // The CLR names a generic type with a backtick and its number of type parameters,
                // so "InfoViewBack`1" is the one-parameter generic InfoViewBack.
                Assert.True(AppHarness.Pump(() => IsShown("InfoViewBack`1")));
                var info = (SAContentViewBase)Shown;
                // The info page reuses the about menu's title view instead of building its own.
                Assert.Same(((SAContentViewBase)about).TitleView, info.TitleView);
                var wv = All<AWebView>(info).Single();
                var native = Native<Android.Webkit.WebView>(wv);
                // The native web view must end up holding exactly the HTML of the tapped entry.
                Assert.True(AppHarness.Pump(() => native.LoadedData == html));
                if (html == LanguageDefinitions.HTML_LegalInfo)
                {
                    // Confirms the legal page really contains the tel link that is followed below.
                    Assert.Contains("href=\"tel:080001234567890\"", html);
                    bool[] kept = null;
                    // Phone, web and mail links each start an outside activity, in order, and
                    // "about:blank" starts none.
                    Assert.Equal(new[] { Dial, "android.intent.action.VIEW https://www.example.org/", "android.intent.action.VIEW mailto:info@example.org" },
                        Started(() => kept = Follow(wv, "tel:080001234567890", "https://www.example.org/", "mailto:info@example.org", "about:blank")));
                    // The three outside links are stopped inside the page, while "about:blank" may
                    // load in it.
                    Assert.Equal(new[] { true, true, true, false }, kept);
                }
                // The first tappable view of the info page leads back to the about menu.
                Tap(Tappable(info, p => true));
                Assert.True(AppHarness.Pump(() => IsShown("AboutMenu")));
            }
            Menu();
        }

        [Fact]
        public void LoginHelpOpensTheFaqFullScreenAndItsCloseIconGoesBack()
        {
            Menu();
            Show("EvneTra.UI.Views.Login.ViewLogin");
            Assert.True(AppHarness.Pump(() => IsShown("ViewLogin")));
            // The help control is a ContentView holding a label, not a Button, so it is found by
            // the label's upper-case text and tapped rather than clicked.
            Tap(All<ContentView>((Element)Shown).First(v => (v.Content as Label)?.Text == LanguageDefinitions.ButtonHelp.ToUpper()));
            Assert.True(AppHarness.Pump(() => IsShown("InfoViewClose`1")));
            var info = (Element)Shown;
            var wv = All<WebView>(info).Single();
            // The FAQ is loaded from the app's bundled assets.
            Assert.Equal("file:///android_asset/faq.html", ((UrlWebViewSource)wv.Source).Url);
            // Opening the asset throws if it is missing, so this checks that the file ships with
            // the app.
            Assert.NotNull(UIUtils.MainActivity.Assets.Open("faq.html"));
            // Only mailto links leave this view; a page named "mail" stays inside.
            Assert.Single(Started(() => Assert.Equal(new[] { true, false }, Follow(wv, "mailto:info@example.org", "file:///android_asset/mail.html"))));
            // A web address given to the view is loaded in it, not sent outside.
            var r = new WebViewRenderer(UIUtils.MainActivity);
            // The URL is given to the view before the renderer binds to it, and neither step may
            // start an outside activity.
            Assert.Empty(Started(() =>
            {
                ((SAContentViewBase)info).UpdateUI("https://www.example.org/faq.html");
                ((IVisualElementRenderer)r).SetElement(wv);
            }));
            // The renderer's native control loads the given web address itself.
            Assert.Equal("https://www.example.org/faq.html", r.Control.Url);
            Tap(Tappable(info, p => true));
            // The close icon returns to the login view that opened the FAQ.
            Assert.True(AppHarness.Pump(() => IsShown("ViewLogin")));
            Menu();
        }

        [Fact]
        public void XImageShowsTheOutboxBadgeFromItsDataAndThePlainIconByName()
        {
            Menu();
            var us = ServiceRepository.GetService<IUserService>();
            // Sets the user service's private state to Registered directly, for the outbox badge
            // shown in the menu.
            us.GetType().GetField("userState", Any).SetValue(us, UserLoginState.Registered);
            var ars = ServiceRepository.GetService<IArchiveService>();
            // A captured document that has not been sent yet, which is the state the outbox
            // counts.
            var doc = new Document { DocType = DocumentType.Krankmeldung, CapturedAt = DateTime.Now, Status = DocumentStatus.Captured };
            var iv = Native<Android.Widget.ImageView>((XImage)Field(Field(Shown, "btOutbox"), "Image"));
            // The bitmap width tells the two images apart: 150 for one and 1 for the other.
            Func<int> width = () => ((BitmapDrawable)iv.Drawable).Bitmap.Width;
            // Archive changes are posted to the main thread, where the image updates run.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => ars.UpdateDocument(doc));
            Assert.True(AppHarness.Pump(() => width() == 150));
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => ars.Remove(doc));
            // Removing the document changes the image back.
            Assert.True(AppHarness.Pump(() => width() == 1));
        }

        [Fact]
        public void XLabelTapOnTheHotlineLinesOfTheTryAgainTextDials()
        {
            Menu();
            // State 1 opens the login view with the try-again text in lbFormat.
            Show("EvneTra.UI.Views.Login.ViewLogin", 1);
            Assert.True(AppHarness.Pump(() => IsShown("ViewLogin")));
            var lb = (XLabel)Field(Shown, "lbFormat");
            Assert.Equal(LanguageDefinitions.RegTryMsg1, lb.Text);
            // The label must be laid out before the fractions of its size mean anything.
            Assert.True(AppHarness.Pump(() => lb.Width > 0 && lb.Height > 0));
            var r = Platform.GetRenderer(lb).View;
            // Taps at fractions of the label's size; two of them fall where the text gives the hotline.
            Assert.Equal(new[] { Dial, Dial }, Started(() =>
            {
                // Each point becomes a Down event at the label's size times the fraction,
                // converted from dp to pixels. For example, 0.5 of a 200 dp wide label is 100 dp,
                // which is 200 px at density 2.
                foreach (var p in new[] { new Point(0.2, 0.2), new Point(0.8, 0.6), new Point(0.5, 0.6), new Point(0.2, 0.9) })
                    r.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, DeviceLayout.ConvertDpToPixel((float)(p.X * lb.Width)), DeviceLayout.ConvertDpToPixel((float)(p.Y * lb.Height)), 0));
            }));
            // Returns to the menu from the login view, away from the try-again text.
            Menu();
        }

        [Fact]
        public void DataEditorCarriesTextKeyboardAndImeActionsAndShowsItsVerifyState()
        {
            Menu();
            Show("EvneTra.UI.Views.Login.ViewLogin");
            Assert.True(AppHarness.Pump(() => IsShown("ViewLogin")));
            var view = (Element)Shown;
            var eds = Editors(view, "edVW", "edPhone", "edVnr");
            UIEditEntryView vw = Native(eds[0]), ph = Native(eds[1]), vnr = Native(eds[2]);
            // Prefix as plain text, phone number as phone input, and insurance number as text with
            // the phonetic variation.
            Assert.Equal(new[] { Android.Text.InputTypes.ClassText, Android.Text.InputTypes.ClassPhone, Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPhonetic }, new[] { vw.InputType, ph.InputType, vnr.InputType });
            // Next on the phone editor moves on, and Go on the last editor submits.
            Assert.Equal(new[] { Android.Views.InputMethods.ImeAction.Next, Android.Views.InputMethods.ImeAction.Go }, new[] { ph.ImeOptions, vnr.ImeOptions });
            // A Forms text reaches the native editor.
            eds[0].Text = "+43";
            Assert.Equal("+43", vw.Text);
            // A native text reaches the Forms editor.
            ph.Text = "1701234567";
            Assert.Equal("1701234567", eds[1].Text);
            ph.OnEditorAction(Android.Views.InputMethods.ImeAction.Next);
            // Next moves focus to the following editor.
            Assert.Same(vnr, UIUtils.MainActivity.CurrentFocus);
            vnr.Text = "X12";
            // Go runs verification. "X12" is not a valid insurance number, so that field's error
            // shows.
            vnr.OnEditorAction(Android.Views.InputMethods.ImeAction.Go);
            Assert.Equal(LanguageDefinitions.Versichertennummer, ((Label)Field(view, "lbErr")).Text);
            // The valid phone editor has no border stroke, while the invalid one gets a 2 dp
            // stroke converted to pixels.
            Assert.Equal(new[] { 0, (int)DeviceLayout.ConvertDpToPixel(2) }, new[] { ph, vnr }.Select(e => ((GradientDrawable)e.Background).StrokeWidth));
            // The hint colour shows the verify state too: gray for valid, the error colour for
            // invalid.
            Assert.Equal(new[] { Colors.Gray.ToAndroid(), Colors.ErrorColor.ToAndroid() }, new[] { ph.HintTextColor, vnr.HintTextColor });
            // the valid phone number's text is not in the error colour
            Assert.NotEqual(Colors.ErrorColor.ToAndroid(), ph.TextColor);
            Menu();
        }

        [Fact]
        public void DropDownPickerOkKeepsTheTypeAndBackRestoresIt()
        {
            var view = Open("ArchiveView");
            // The archive view holds exactly one drop-down.
            var ddv = All<DropDownView>(view).Single();
            // The user's taps and keys, on the main thread (the arrow's turn awaits its animation there).
            Ui(() =>
            {
                // Clicking the native field opens the picker dialog. Android.App.Dialog.Shown is
                // the dialog showing at that moment.
                Native<Android.Widget.EditText>(ddv).PerformClick();
                var dialog = Android.App.Dialog.Shown;
                var picker = dialog.Window.DecorView.FindViewById<Android.Widget.NumberPicker>(Resource.Id.picker);
                // The wheel offers the document types from the comma-separated map, with each
                // entry trimmed.
                Assert.Equal(LanguageDefinitions.DocTypMap.Split(',').Select(x => x.Trim()), picker.DisplayedValues);
                picker.ScrollToValue(2);
                // Scrolling the wheel changes the selection at once, before any OK.
                Assert.Equal(2, ddv.SelectedIndex);
                dialog.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Back));
                Assert.Null(Android.App.Dialog.Shown);
                // Back closes the dialog and restores the selection held before it opened.
                Assert.Equal(0, ddv.SelectedIndex);
                // The arrow opens it too, its wheel on the restored choice, and, while it shows, closes it keeping the choice.
                Tap(Tappable(view, p => true));
                // The wheel reopens on the restored choice, 0, and not on the 2 that was scrolled
                // before.
                Assert.Equal(0, picker.Value);
                picker.ScrollToValue(1);
                Tap(Tappable(view, p => true));
                Assert.Null(Android.App.Dialog.Shown);
                // Closing through the arrow keeps the scrolled choice, unlike Back.
                Assert.Equal(1, ddv.SelectedIndex);
                Native<Android.Widget.EditText>(ddv).PerformClick();
                picker.ScrollToValue(0);
                // The OK button also closes the dialog and keeps the scrolled choice.
                dialog.Window.DecorView.FindViewById<Android.Widget.Button>(Resource.Id.btOk).PerformClick();
                Assert.Equal(0, ddv.SelectedIndex);
            });
            Menu();
        }

        [Fact]
        public void RenderersDrawTheGradientsAndZoomTheWebText()
        {
            var act = Menu();
            // The gradient runs from gray to light, compared as ARGB ints.
            var colors = new[] { Colors.Gray.ToAndroid().ToArgb(), Colors.Light.ToAndroid().ToArgb() };
            // The menu's background and the page's background are each drawn with that gradient.
            foreach (var e in new VisualElement[] { All<GRBack>((Element)Shown).Single(), All<GRPageBack>(Page).Single() })
                Assert.Equal(colors, ((GradientDrawable)Native<Android.Views.View>(e).Background).Colors);
            // The renderer is created directly for an element that is not on any page, to check
            // the mapping on its own.
            var wv = (AWebViewRenderer)Platform.CreateRendererWithContext(new AWebView { TextZoom = 150, Source = new HtmlWebViewSource { Html = "<p/>" } }, act);
            Assert.Equal(150, wv.Control.Settings.TextZoom);
            // HTML given as the source ends up as the native view's loaded data.
            Assert.Equal("<p/>", wv.Control.LoadedData);
        }

        [Fact]
        public void ArchiveItemSwipesOpenAndBackAndOpensItsDocumentOnlyUnswiped()
        {
            var act = Menu();
            var ars = ServiceRepository.GetService<IArchiveService>();
            // A sent, executed document with an image, so the archive lists it.
            var doc = new Document { DocType = DocumentType.Krankmeldung, CapturedAt = DateTime.Now, SentAt = DateTime.Now, Status = DocumentStatus.Executed };
            doc.SetImage(new byte[] { 1, 2, 3 });
            ars.UpdateDocument(doc);
            try
            {
                var items = ((ITemplatedItemsView<Cell>)Field(Open("ArchiveView"), "list")).TemplatedItems;
                // Finds the archive row bound to this document among the list's cells.
                var row = Enumerable.Range(0, items.Count).Select(i => (ArchiveItem)((ViewCell)items[i]).View).Single(x => x.BindingContext == doc);
                // A renderer created directly for the row receives the synthetic touches.
                var r = Platform.CreateRendererWithContext(row, act).View;
                // All touches share y = 40, so only x decides the direction of movement.
                Action<MotionEventActions, float> touch = (a, x) => r.DispatchTouchEvent(MotionEvent.Obtain(0, 0, a, x, 40, 0));
                // Down at 400 followed by a cancel at 100 is a 300-pixel move to the left, which
                // swipes the row open.
                touch(MotionEventActions.Down, 400); touch(MotionEventActions.Cancel, 100);
                Assert.True(row.IsSwiped);
                // A tap on a swiped row is used up by the row and opens nothing.
                touch(MotionEventActions.Down, 100); touch(MotionEventActions.Up, 100);
                // A 300-pixel move to the right swipes the row back.
                touch(MotionEventActions.Down, 100); touch(MotionEventActions.Cancel, 400);
                Assert.False(row.IsSwiped);
                // Nothing is removed by the tap on the swiped row, and the archive stays on
                // screen.
                Assert.Contains(doc, ars.DocumentList);
                Assert.True(IsShown("ArchiveView"));
                // Only a tap on an unswiped row opens its document.
                touch(MotionEventActions.Down, 100); touch(MotionEventActions.Up, 100);
                Assert.True(AppHarness.Pump(() => IsShown("DocView")));
            }
            finally { ars.Remove(doc); }
            Menu();
        }

        [Fact]
        public void EachDeviceProfileSetsTheSizesTheViewsRead()
        {
            AppHarness.Start();
            // The layout sizes are public static fields shared by the whole app. Every writable
            // one is saved and restored, so the profiles set here do not leak into other tests.
            var fields = typeof(LayoutService).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => !f.IsInitOnly && !f.IsLiteral).ToArray();
            var saved = fields.Select(f => f.GetValue(null)).ToArray();
            Func<int[]> sizes = () => new[] { LayoutService.HeaderHeight, LayoutService.BottomBarHeight, LayoutService.ContentHeight, LayoutService.FONT_SIZE_16 };
            try
            {
                // Each profile's reference screen (at density 2): scale 1 and that profile's sizes.
                var expected = new[] { new[] { 50, 80, 405, 13 }, new[] { 50, 95, 517, 14 }, new[] { 60, 96, 507, 16 }, new[] { 60, 100, 594, 16 } };
                // Screen sizes in dp. Each is doubled into pixels below, with density 2.
                var screens = new[] { new[] { 320, 480 }, new[] { 384, 592 }, new[] { 360, 592 }, new[] { 411, 679 } };
                for (int i = 0; i < 4; i++)
                {
                    DeviceLayout.Init(new Android.Util.DisplayMetrics { WidthPixels = screens[i][0] * 2, HeightPixels = screens[i][1] * 2, Density = 2 });
                    // A profile's own reference screen gives a scale factor of 1 on both axes.
                    Assert.Equal(new[] { 1.0, 1.0 }, new[] { LayoutService.ScaleFactorX, LayoutService.ScaleFactorY });
                    Assert.Equal(expected[i], sizes());
                }
                // The DataEditor height follows from the layout state set last.
                Assert.Equal(33, new DataEditor().HeightRequest);
                // Twice the largest reference screen doubles the scaled sizes.
                DeviceLayout.Init(new Android.Util.DisplayMetrics { WidthPixels = 822, HeightPixels = 1358, Density = 1 });
                // 822 × 1358 px at density 1 is twice the 411 × 679 reference, so the sizes
                // double: 60 → 120, 100 → 200, and 16 → 32. The content height is the screen
                // height minus 120 and 25.
                Assert.Equal(new[] { 120, 200, 1358 - 120 - 25, 32 }, sizes());
            }
            finally
            {
                // Put back in field order, matching the values saved above.
                for (int i = 0; i < fields.Length; i++) fields[i].SetValue(null, saved[i]);
            }
        }
    }
}
