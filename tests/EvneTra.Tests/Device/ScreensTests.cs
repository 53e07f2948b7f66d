/*
 * Drives the app's screens the way a user moves through them and checks which view is shown after
 * each step. The F helper reads private fields and properties by name, which gives the tests the
 * page's current view, its dialog overlay, the capture process and the page's cache of built views
 * ("stacks"). Taps, button clicks and Back presses are sent on the main thread, and waits go
 * through AppHarness.Pump. Every test starts from Menu, a registered user's menu. Documents made
 * with Put are removed before the test ends, and Dispose restores Wi-Fi and returns the app to a
 * new user's start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Graphics;
using Android.Net;
using Android.Views;
using CyneZo.Framework;
using CyneZo.Framework.Mobile.Droid.Services.Image;
using CyneZo.Framework.Mobile.Droid.UI;
using CyneZo.Framework.Mobile.Services;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using EvneTra.AndroidDevice;
using EvneTra.AndroidDevice.UI;
using EvneTra.Archive;
using EvneTra.Capture;
using EvneTra.SystemBase;
using EvneTra.UI;
using EvneTra.UI.Controls;
using EvneTra.UI.Services;
using EvneTra.UI.Views.Archive;
using EvneTra.User;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using OpenCvFact = EvneTra.Tests.Mobile.ImageJobsTests.OpenCvFactAttribute;
using Image = Xamarin.Forms.Image;
using Label = Xamarin.Forms.Label;
using View = Xamarin.Forms.View;

namespace EvneTra.Tests.Device
{
    // The screens driven from the app's start as a user goes through them (no replacement server runs here).
    [Collection("Platform")]
    public class ScreensTests : IDisposable
    {
        /// <summary>
        /// Covers instance and static members of every visibility, so F and the Invoke calls reach
        /// private fields and methods.
        /// </summary>
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// The app's assembly, found from the page type, is used to look up types by full name when
        /// the tests cannot name them directly.
        /// </summary>
        static readonly Assembly App = typeof(SAContentPage).Assembly;
        /// <summary>
        /// The menu's key in the page's "stacks" dictionary. Removing that entry makes the next
        /// ShowView build a new menu.
        /// </summary>
        static readonly Type MenuType = App.GetType("EvneTra.ViewMenu");
        static SAContentPage Page => SAContentPage.Instance;
        static IArchiveService Ars => ServiceRepository.GetService<IArchiveService>();
        static ISBKSystemService Sys => ServiceRepository.GetService<ISBKSystemService>();

        /// <summary>
        /// Walks x's type and then each base type, checking for a field before a property of that
        /// name. When x is itself a Type, the member is read as static with a null target, as with
        /// F(type, "Instance"). If no type in the chain has the name, it throws
        /// MissingMemberException, so a renamed member fails the test at once.
        /// </summary>
        static object F(object x, string n)
        {
            for (var t = x as Type ?? x.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(n, All);
                if (f != null) return f.GetValue(x is Type ? null : x);
                var p = t.GetProperty(n, All);
                if (p != null) return p.GetValue(x is Type ? null : x);
            }
            throw new MissingMemberException(n);
        }
        /// <summary>
        /// Read again on every use, so a capture process that has been replaced is seen.
        /// </summary>
        static object Process => F(App.GetType("EvneTra.Capture.CaptureProcess"), "Instance");
        static object Current => F(Page, "CurrentView");
        /// <summary>
        /// Null while the page has no current view, so On and Shown simply keep waiting.
        /// </summary>
        static string Name => Current?.GetType().Name;
        static View Dialog => (View)F(Page, "dialog");
        static string Message => F(Dialog, "Message").ToString();
        /// <summary>
        /// Compares the message text as well as visibility, so one notice that follows another in
        /// the same overlay can be told apart.
        /// </summary>
        static bool Showing(string msg) => AppHarness.Pump(() => Dialog.IsVisible && Message == msg);
        /// <summary>
        /// Requires the content container to display the current view as well. CurrentView can
        /// change before Forms applies the content, and checking the name alone would pass too
        /// early.
        /// </summary>
        static bool On(string name) => Name == name && ((ContentView)F(Page, "contentContainer")).Content == Current;
        static bool Shown(string name) => AppHarness.Pump(() => On(name), 15000);
        // The current view changes to via and then to the one named.
        static void Via(string via, string name) { var seen = false; Assert.True(AppHarness.Pump(() => (seen |= Name == via) && On(name), 20000)); }
        /// <summary>
        /// Searches every descendant of root through IElementController, not just its direct
        /// children.
        /// </summary>
        static IEnumerable<T> In<T>(object root) => ((IElementController)root).Descendants().OfType<T>();
        // A user's input (and a change of the documents) runs on the main thread, as on the device.
        static void OnMain(Action a) { var done = false; Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { a(); done = true; }); Assert.True(AppHarness.Pump(() => done)); }
        /// <summary>
        /// Fires every tap recognizer on v. A view that has none gets no input, and nothing fails
        /// at this point.
        /// </summary>
        static void Tap(View v) => OnMain(() => { foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>()) g.SendTapped(v); });
        static void TapOn(string field) => Tap((View)F(Page, field));
        /// <summary>
        /// Picks the first visible button whose text equals the upper-cased caption. First throws
        /// when no button matches.
        /// </summary>
        static void Click(object root, string text) => OnMain(((IButtonController)In<Button>(root).First(b => b.IsVisible && b.Text == text.ToUpper())).SendClicked);
        static void Back(MainActivity act) => OnMain(act.OnBackPressed);
        /// <summary>
        /// Copies the sequence to a list before removing, because Clear passes the archive's own
        /// DocumentList and OutboxList, which Ars.Remove changes.
        /// </summary>
        static void Remove(IEnumerable<Document> docs) => OnMain(() => docs.ToList().ForEach(Ars.Remove));
        /// <summary>
        /// Taps the first view in the current view whose tap recognizer's CommandParameter passes
        /// the test. Menu tiles carry a target view Type, type tiles carry a DocumentType, and info
        /// tiles carry a string.
        /// </summary>
        static void Tile(Func<object, bool> parameter) => Tap(In<View>(Current).First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => parameter(g.CommandParameter))));
        static void Tile(string view) => Tile(p => (p as Type)?.Name == view);

        // The menu with a registered user, as a finished registration leaves the app.
        static MainActivity Menu()
        {
            var act = AppHarness.Start();
            UIUtils.MainActivity = act;
            User(UserLoginState.Registered);
            // When the login overlay is in use, CloseLogin hides it and leaves the menu beneath it
            // showing. Otherwise the menu is shown directly.
            if ((bool)F(Page, "useLoginView")) Page.GetType().GetMethod("CloseLogin", All).Invoke(Page, null);
            else Page.ShowView(MenuType);
            Assert.True(Shown("ViewMenu") && AppHarness.Pump(() => !((View)F(Page, "login")).IsVisible));
            return act;
        }

        /// <summary>
        /// Sets the user service's private userState, so the user counts as registered without
        /// going through registration.
        /// </summary>
        static void User(UserLoginState state) { var us = ServiceRepository.GetService<IUserService>(); us.GetType().GetField("userState", All).SetValue(us, state); }

        // Each test ends with the app as it starts for a new user: the welcome in the login overlay over the menu.
        public void Dispose()
        {
            // Offline tests set ActiveType to null. Wi-Fi is restored here so that a failed test
            // cannot leave the next one offline.
            ConnectivityManager.ActiveType = ConnectivityType.Wifi;
            AppHarness.ToNewUser();
        }

        static void Clear() => Remove(Ars.DocumentList.Concat(Ars.OutboxList));

        // A light page on a dark background (corners tl, tr, br, bl).
        static readonly float[] Corners = { 75, 100, 525, 100, 525, 700, 75, 700 };
        /// <summary>
        /// Draws a 600×800 dark-grey bitmap with the light quadrilateral at Corners and returns it
        /// as a JPEG at quality 100. Shoot expects corner detection to find each corner within 20
        /// pixels.
        /// </summary>
        static byte[] Picture()
        {
            var b = new SKBitmap(600, 800, SKColorType.Rgba8888, SKAlphaType.Premul);
            using (var c = new SKCanvas(b))
            using (var p = new SKPath())
            {
                c.Clear(new SKColor(40, 40, 40));
                // Pairs Corners[2i] with Corners[2i+1]. For example, i = 1 gives the top-right
                // point (525, 100).
                p.AddPoly(Enumerable.Range(0, 4).Select(i => new SKPoint(Corners[2 * i], Corners[2 * i + 1])).ToArray());
                c.DrawPath(p, new SKPaint { Color = new SKColor(235, 235, 225), IsAntialias = true });
            }
            return ImageProcessingService.BitmapToBuffer(new Bitmap(b), Bitmap.CompressFormat.Jpeg, 100);
        }

        /// <summary>
        /// Sends the document daysAgo days ago and captures it one day before that, with the test
        /// picture and a thumbnail made by the system service. It is stored on the main thread. In
        /// these tests, Captured documents show in the outbox and Executed or Read ones in the
        /// archive.
        /// </summary>
        static Document Put(DocumentType type, DocumentStatus status, int daysAgo)
        {
            var d = new Document { DocType = type, Status = status, SentAt = DateTime.Now.AddDays(-daysAgo), CapturedAt = DateTime.Now.AddDays(-daysAgo - 1) };
            d.SetImage(Picture());
            d.Thumbnail = Sys.CreateThumbnail(d.Image.ImageData);
            OnMain(() => Ars.UpdateDocument(d));
            return d;
        }

        /// <summary>
        /// Reads the StreamImageSource stream to its end, blocking on the task. The cast throws for
        /// any other kind of source.
        /// </summary>
        static byte[] Bytes(ImageSource s)
        {
            var ms = new MemoryStream();
            ((StreamImageSource)s).Stream(CancellationToken.None).Result.CopyTo(ms);
            return ms.ToArray();
        }

        [Fact]
        public void MenuTilesOpenTheirViewsAndStartNowBeginsACapture()
        {
            Menu();
            // Each tile must open its own view, and the home icon must lead back to the menu
            // before the next tile is tapped.
            foreach (var view in new[] { "ArchiveView", "OutboxView", "ProfileView", "AboutMenu" })
            {
                Tile(view);
                Assert.True(Shown(view));
                TapOn("homeIconView");
                Assert.True(Shown("ViewMenu"));
            }
            Click(Current, LanguageDefinitions.ButtonStartNow);
            Assert.True(Shown("ViewDocType"));
            TapOn("homeIconView");
            Assert.True(Shown("ViewMenu"));
        }

        // Documents come and go while another view shows, as a user's do.
        static void Elsewhere(Action act)
        {
            Tile("ArchiveView");
            Assert.True(Shown("ArchiveView"));
            act();
        }

        [Fact]
        public void OutboxTileShowsTheBadgeAndTheStartNoticeOpensOnce()
        {
            Menu();
            Clear();
            var docs = new List<Document>();
            // Three waiting documents, sent 0, 1 and 2 days ago, are added while the archive is
            // showing, so the menu is not on screen.
            Elsewhere(() => docs.AddRange(Enumerable.Range(0, 3).Select(i => Put(DocumentType.Krankmeldung, DocumentStatus.Captured, i))));
            ((IDictionary)F(Page, "stacks")).Remove(MenuType); // a start with documents waiting: a new menu
            TapOn("homeIconView");
            // A newly built menu with documents waiting shows the queue notice, and the notice's
            // single label holds the count.
            Assert.True(Shown("ViewMenu") && Showing(LanguageDefinitions.TxtHomeAlertWarteschlange));
            Assert.Equal("3", In<Label>(F(Dialog, "View")).Single().Text);
            var icon = (XImage)F(F(Current, "btOutbox"), "Image");
            // The badge is set as raw SourceData from CreateOutboxIcon(3), with Source cleared.
            Assert.Null(icon.Source);
            Assert.Equal(Sys.CreateOutboxIcon(3).Result, icon.SourceData);
            Tap((View)F(Dialog, "btClose"));
            Assert.True(AppHarness.Pump(() => !Dialog.IsVisible));

            // The array reference is kept so that a newly generated badge can be detected. The
            // count is still 3, so the check is on the reference, not on the content.
            var badge = icon.SourceData;
            Elsewhere(() => { });
            TapOn("homeIconView");
            Assert.True(Shown("ViewMenu") && AppHarness.Pump(() => icon.SourceData != badge));
            // Returning to the cached menu refreshes the badge but does not show the start notice
            // again.
            Assert.False(Dialog.IsVisible);
            Elsewhere(() => Remove(docs));
            TapOn("homeIconView");
            Assert.True(Shown("ViewMenu"));
            // Once the outbox is empty, the icon goes back to the plain style image.
            Assert.Equal(F(typeof(Styles), "Icon_Outbox"), icon.Source);
        }

        // The camera control stops at its licence check while Forms sets the camera screen's content, and Forms then
        // never applies a later content of that screen: each capture here gets a new camera screen, and a used one
        // is dropped (shown again, it would stop the page's content the same way).
        static void NewCamera() => ((IDictionary)F(Page, "stacks")).Remove(App.GetType("EvneTra.UI.Views.CaptureView"));

        // From the menu's "start now" to the corner editor; the sheet the camera would deliver is handed over as its
        // capture callback does.
        static (Document, ImageSheet) ToEditor()
        {
            NewCamera();
            Click(Current, LanguageDefinitions.ButtonStartNow);
            Assert.True(Shown("ViewDocType"));
            // Chooses the Krankmeldung tile by its DocumentType parameter.
            Tile(p => p is DocumentType t && t == DocumentType.Krankmeldung);
            Assert.True(Shown("CaptureView"));
            var doc = (Document)F(Process, "Document");
            // The capture process is running and holds the new document for the chosen type.
            Assert.True((bool)F(Process, "IsCapturing"));
            Assert.Equal(DocumentType.Krankmeldung, doc.DocType);
            return (doc, Shoot());
        }

        /// <summary>
        /// The camera view has no device camera (Camera is null). The test picture is set as the
        /// original image, and OnCaptured is invoked as the camera's callback would be.
        /// </summary>
        static ImageSheet Shoot()
        {
            var camera = In<ImageDocumentCameraView>(Current).Single();
            Assert.Null(camera.Camera);
            camera.Document.OriginalImage = Picture();
            Current.GetType().GetMethod("OnCaptured", All).Invoke(Current, null);
            Assert.True(Shown("ImageEditView"));
            // The used camera screen is dropped straight away, so that a later capture or a Back
            // press builds a fresh one.
            NewCamera();
            Assert.True(AppHarness.Pump(() => Indicator.AndHUD.Shared.Message == null)); // corner editing has begun
            var found = camera.Document.DetectedPoints;
            // Even i checks the X and odd i the Y of point i/2 against Corners[i] ± 20. For
            // example, i = 3 needs found[1].Y between 80 and 120. The detected points must come in
            // the order tl, tr, br, bl.
            for (int i = 0; i < 8; i++) Assert.InRange(i % 2 == 0 ? found[i / 2].X : found[i / 2].Y, Corners[i] - 20, Corners[i] + 20);
            return camera.Document;
        }

        /// <summary>
        /// Crops the sheet and checks that the result view's preview shows exactly the cropped
        /// bytes, and that the cropped image decodes 1168 pixels wide.
        /// </summary>
        static void Crop(ImageSheet sheet)
        {
            Click(Current, LanguageDefinitions.ButtonCrop);
            Assert.True(Shown("ImageCaptureResultView"));
            Assert.True(AppHarness.Pump(() => ((Image)F(Current, "previewImage")).Source != null));
            Assert.Equal((byte[])sheet.CroptedImage, Bytes(((Image)F(Current, "previewImage")).Source));
            Assert.Equal(1168, BitmapFactory.DecodeByteArray((byte[])sheet.CroptedImage, 0, ((byte[])sheet.CroptedImage).Length).Width);
        }

        [OpenCvFact]
        public void CaptureFromTheTypeToSendPutsTheDocumentIntoTheOutboxAndSendsIt()
        {
            var act = Menu();
            Clear();
            var (doc, sheet) = ToEditor();
            Back(act); // a new shot
            Assert.True(Shown("CaptureView"));
            // Back from the corner editor leaves the process without a capture view, and Shoot
            // then works on the newly built one.
            Assert.Null(F(Process, "CapView"));
            sheet = Shoot();
            Crop(sheet);
            Back(act); // the corners again
            Assert.True(Shown("ImageEditView") && AppHarness.Pump(() => Indicator.AndHUD.Shared.Message == null));
            Crop(sheet);

            Click(Current, LanguageDefinitions.ButtonSenden);
            // The send view must show the indicator at least once before it lands on the failure
            // view.
            Via("ViewIndicator", "ViewSendFail"); // the upload fails: no server answers
            Assert.Contains(doc, Ars.OutboxList);
            // A failed upload leaves the document in the outbox as Edited, with the cropped image
            // and a 40×40 thumbnail.
            Assert.Equal((DocumentStatus.Edited, DocumentType.Krankmeldung), (doc.Status, doc.DocType));
            Assert.Equal(sheet.CroptedImage, doc.Image.ImageData);
            var thumb = BitmapFactory.DecodeByteArray(doc.Thumbnail, 0, doc.Thumbnail.Length);
            Assert.Equal((40, 40), (thumb.Width, thumb.Height));
            Tap((View)F(Current, "btSendAgain"));
            // Try again goes through the same indicator-then-failure path.
            Via("ViewIndicator", "ViewSendFail");

            TapOn("homeIconView"); // ends the capture
            Assert.True(Shown("ViewMenu"));
            Assert.False((bool)F(Process, "IsCapturing"));
            // After the capture ends, the process holds a new document, while the failed one stays
            // in the outbox.
            Assert.NotSame(doc, F(Process, "Document"));
            Assert.Contains(doc, Ars.OutboxList);
            Remove(new[] { doc });
        }

        [OpenCvFact]
        public void OfflineSendOffersOnlyLaterAndTheDocumentStaysInTheOutbox()
        {
            Menu();
            Clear();
            var (doc, sheet) = ToEditor();
            Crop(sheet);
            // A null ActiveType means no connection. The finally block restores Wi-Fi even if an
            // assert fails.
            ConnectivityManager.ActiveType = null;
            try
            {
                Click(Current, LanguageDefinitions.ButtonSenden);
                Assert.True(Shown("ViewSendFail"));
                var again = (View)F(Current, "btSendAgain");
                // The disabled button ignores the tap, so both the view and the status stay
                // unchanged.
                Assert.False(again.IsEnabled);
                Tap(again);
                Assert.Equal(("ViewSendFail", DocumentStatus.Edited), (Name, doc.Status));
                Tap(In<View>(Current).Single(v => v.GetType().Name == "BackButton"));
                Assert.True(Shown("ViewMenu"));
            }
            finally { ConnectivityManager.ActiveType = ConnectivityType.Wifi; }
            // The outbox holds exactly this one document, with its thumbnail already made.
            Assert.Equal(new[] { doc }, Ars.OutboxList);
            Assert.NotNull(doc.Thumbnail);
            Assert.False((bool)F(Process, "IsCapturing"));
            Remove(new[] { doc });
        }

        /// <summary>
        /// Returns the ArchiveItem of each templated cell of the view's "list", in list order.
        /// </summary>
        static List<ArchiveItem> Rows()
        {
            var items = ((ITemplatedItemsView<Cell>)F(Current, "list")).TemplatedItems;
            return Enumerable.Range(0, items.Count).Select(i => (ArchiveItem)((ViewCell)items[i]).View).ToList();
        }

        // A row's renderer, as Android's list adapter creates it for a visible row, touched at x pixels.
        static void Touch(MainActivity act, ArchiveItem row, params (MotionEventActions, float)[] touches)
        {
            // A new renderer is made on each call, so any swipe state lasts only for the touches
            // passed in one call.
            var r = (ItemCellRenderer)Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(row, act);
            // Every event uses down and event time 0 and y = 40.
            OnMain(() => { foreach (var (a, x) in touches) r.DispatchTouchEvent(MotionEvent.Obtain(0, 0, a, x, 40, 0)); });
        }

        [Fact]
        public void SentAndOutboxListNewestFirstFilterByTypeOpenAndRemove()
        {
            var act = Menu();
            Clear();
            // Three sent documents go into the archive, newest first: neu (0 days), im (1 day) and
            // old (2 days). The waiting one goes only into the outbox.
            var old = Put(DocumentType.Krankmeldung, DocumentStatus.Executed, 2);
            var im = Put(DocumentType.Studienbescheinigung, DocumentStatus.Executed, 1);
            var neu = Put(DocumentType.Krankmeldung, DocumentStatus.Executed, 0);
            var waiting = Put(DocumentType.Studienbescheinigung, DocumentStatus.Captured, 0);
            OnMain(() => Ars.UpdateStatus(old, DocumentStatus.Read)); // a later status keeps its one row
            Tile("ArchiveView");
            Assert.True(Shown("ArchiveView"));
            // Rows are sorted by SentAt, newest first.
            Assert.Equal(new[] { neu, im, old }, Rows().Select(r => r.BindingContext));
            var names = LanguageDefinitions.DocTypMap.Split(',').Select(x => x.Trim()).ToArray();
            // DocTypMap is a comma-separated list of names. The expected labels put Krankmeldung
            // at index 1 and Studienbescheinigung at index 2.
            Assert.Equal(new[] { names[1], names[2], names[1] }, Rows().Select(r => ((Label)F(r, "type")).Text));
            // The archive row's date formats SentAt.
            Assert.Equal(string.Format(LanguageDefinitions.ArchiveItemFormatString, im.SentAt), ((Label)F(Rows()[1], "date")).Text);
            Assert.Equal(im.Thumbnail, ((XImage)F(Rows()[1], "image")).SourceData);

            // The arrow opens the drop-down's picker; the wheel sets the type, OK closes it.
            Tap(In<ContentView>(Current).First(v => v.Content is XImage && v.GestureRecognizers.Count > 0));
            // The Android dialog currently shown is the type picker.
            var picker = Android.App.Dialog.Shown.Window.DecorView;
            var wheel = picker.FindViewById<Android.Widget.NumberPicker>(Resource.Id.picker);
            // Wheel value 2 leaves only the Studienbescheinigung document. Value 0 shows all types
            // again.
            OnMain(() => wheel.ScrollToValue(2));
            Assert.Equal(new[] { im }, Rows().Select(r => r.BindingContext));
            OnMain(() => wheel.ScrollToValue(0));
            OnMain(() => picker.FindViewById<Android.Widget.Button>(Resource.Id.btOk).PerformClick());
            Assert.Null(Android.App.Dialog.Shown);
            Assert.Equal(3, Rows().Count);

            // A Down and Up at the same x count as a tap and open the document.
            Touch(act, Rows()[1], (MotionEventActions.Down, 100), (MotionEventActions.Up, 100));
            Assert.True(Shown("DocView"));
            Assert.Equal(im.Image.ImageData, Bytes(((Image)F(Current, "iv")).Source));
            Back(act);
            Assert.True(Shown("ArchiveView"));
            // Swiped left, the row shows its delete button at the right edge; a tap there removes the document.
            var del = DeviceLayout.ConvertDpToPixel(LayoutService.ScreenWidth - LayoutService.ARCHIVEITEM_TOOLWIDTH) + 20;
            // A Down, then a Cancel 300 pixels further left, is a left swipe. The Down and Up that
            // follow at the same spot tap the delete button it revealed.
            Touch(act, Rows()[0], (MotionEventActions.Down, del), (MotionEventActions.Cancel, del - 300), (MotionEventActions.Down, del), (MotionEventActions.Up, del));
            Assert.Equal(new[] { im, old }, Rows().Select(r => r.BindingContext));
            // The removed document is gone from the data store too, not just from the list.
            Assert.Null(ServiceRepository.GetService<IDataService>().LoadObject<Document>(neu.Id));

            TapOn("homeIconView");
            Assert.True(Shown("ViewMenu"));
            Tile("OutboxView");
            Assert.True(Shown("OutboxView"));
            // An outbox row's date formats CapturedAt, not SentAt.
            Assert.Equal(string.Format(LanguageDefinitions.OutboxItemFormatString, waiting.CapturedAt), ((Label)F(Rows().Single(), "date")).Text);
            Touch(act, Rows()[0], (MotionEventActions.Down, 100), (MotionEventActions.Up, 100));
            Assert.True(Shown("DocView"));
            // Remove in the document view deletes the waiting document and returns to the outbox.
            Click(Current, LanguageDefinitions.ButtonRemove);
            Assert.True(Shown("OutboxView"));
            Assert.Empty(Rows());
            Assert.Empty(Ars.OutboxList);
            Clear();
            TapOn("homeIconView");
            Assert.True(Shown("ViewMenu"));
        }

        // The app's activity: Android ends the app at its Finish; the process kill after it would stop the main loop
        // every test shares, so the test stops there.
        class Leaving : MainActivity
        {
            public bool Finished;
            /// <summary>
            /// Throws after marking, so the app's code after Finish does not run.
            /// </summary>
            public override void Finish() { Finished = true; throw new OperationCanceledException(); }
        }

        // After a Leaving activity finished: the app's activity is back and the exit's fade is undone.
        static void Stay(MainActivity act)
        {
            UIUtils.MainActivity = act;
            var back = (View)F(Page, "exitBack");
            // Hides the overlay and makes it fully transparent, so that later taps reach the page.
            back.IsVisible = false;
            back.Opacity = 0;
        }

        [Fact]
        public void ExitShowsTheQueueNoticeThenAsksAndYesEndsTheApp()
        {
            var act = Menu();
            Clear();
            // With no documents waiting, exit asks the question at once, and No only closes the
            // dialog.
            TapOn("exitIcon");
            Assert.True(Showing(LanguageDefinitions.ExitDialog));
            Click(Dialog, LanguageDefinitions.TxtNo);
            Assert.True(AppHarness.Pump(() => !Dialog.IsVisible));

            var doc = Put(DocumentType.Krankmeldung, DocumentStatus.Captured, 0);
            var leaving = new Leaving();
            UIUtils.MainActivity = leaving;
            try
            {
                TapOn("exitIcon");
                // With a document waiting, the queue notice comes first, and closing it leads on
                // to the exit question.
                Assert.True(Showing(LanguageDefinitions.TxtHomeAlertWarteschlange));
                Tap((View)F(Dialog, "btClose"));
                Assert.True(Showing(LanguageDefinitions.ExitDialog));
                Assert.False(leaving.Finished);
                Click(Dialog, LanguageDefinitions.TxtYes);
                Assert.True(AppHarness.Pump(() => leaving.Finished));
            }
            finally
            {
                Stay(act);
                Remove(new[] { doc });
            }
        }

        // The platform's action sheet: its item or Cancel button, pressed as the user would.
        static void Pick(string text)
        {
            Assert.True(AppHarness.Pump(() => Android.App.Dialog.Shown != null));
            var sheet = (Android.Views.ViewGroup)Android.App.Dialog.Shown.Window.DecorView;
            // Single throws unless exactly one direct child button carries the text.
            var button = Enumerable.Range(0, sheet.ChildCount).Select(sheet.GetChildAt).OfType<Android.Widget.Button>().Single(b => b.Text == text);
            OnMain(() => button.PerformClick());
        }

        [Fact]
        public void DebugLanguageSwitchSavesTheChoiceAndTheNextStartShowsIt()
        {
            var act = Menu();
            var rm = LanguageDefinitions.RM;
            var shown = rm.CurrentCulture;
            var other = rm.SupportedCultures.First(c => c != shown);
            var before = LanguageDefinitions.TxtStartPhoto;
            var settings = ServiceRepository.GetService<ISettingService>();
            Tile("AboutMenu");
            Assert.True(Shown("AboutMenu"));
            var version = In<Label>(Current).Single(l => l.Text.StartsWith("Version"));
            // Cancelling, or picking the language already shown, shows no dialog within 300 ms and
            // saves no "Language" setting.
            foreach (var pick in new[] { LanguageDefinitions.ButtonCancel, shown.NativeName })
            {
                Tap(version);
                Pick(pick);
                Assert.False(AppHarness.Pump(() => Dialog.IsVisible, 300));
                Assert.Null(settings.GetSetting<string>("Language", null));
            }
            var stacks = (IDictionary)F(Page, "stacks");
            var leaving = new Leaving();
            UIUtils.MainActivity = leaving;
            try
            {
                Tap(version);
                Pick(other.NativeName);
                // Picking another language shows the restart notice and saves that culture's name.
                Assert.True(Showing(LanguageDefinitions.RestartAfterSetup));
                Assert.Equal(other.Name, settings.GetSetting<string>("Language", null));
                Tap((View)F(Dialog, "btClose"));
                Assert.True(AppHarness.Pump(() => leaving.Finished));
                // The next start on the same data: the texts and a menu built anew are in the saved language.
                Module.Instance.Init(act);
                Assert.Equal(other, rm.CurrentCulture);
                // The menu is rebuilt so that it takes its texts from the new culture.
                stacks.Remove(MenuType);
                OnMain(() => Page.ShowView(MenuType));
                Assert.True(Shown("ViewMenu"));
                // The start label now shows the new language's text, which differs from the text
                // before the switch.
                Assert.Contains(In<Label>(Current), l => l.Text == LanguageDefinitions.TxtStartPhoto && l.Text != before);
            }
            finally
            {
                Stay(act);
                // Saves the original language and runs the start again, so that the texts return.
                // The menu is dropped so that Menu builds it anew.
                settings.SaveSetting("Language", shown.Name);
                Module.Instance.Init(act);
                stacks.Remove(MenuType);
            }
            Assert.Equal(before, LanguageDefinitions.TxtStartPhoto);
            Menu();
        }

        [Fact]
        public void BackKeyAndHeaderIconsLeadToEachViewsTarget()
        {
            var act = Menu();
            // The menu has no view to go back to.
            Assert.False(Page.GotoBack());
            Assert.Throws<OperationCanceledException>(() => new Leaving().OnBackPressed()); // Android's Back: the app closes
            // On the menu, the header shows exit and not home.
            Assert.Equal((true, false), (((View)F(Page, "exitIcon")).IsVisible, ((View)F(Page, "homeIconView")).IsVisible));
            foreach (var view in new[] { "ArchiveView", "OutboxView", "ProfileView", "AboutMenu" })
            {
                Tile(view);
                Assert.True(Shown(view));
                Assert.True(((View)F(Page, "homeIconView")).IsVisible);
                Back(act);
                Assert.True(Shown("ViewMenu"));
            }
            Tile("AboutMenu");
            Assert.True(Shown("AboutMenu"));
            // The info tile, with a string parameter, opens the generic back-enabled info view.
            Tile(p => p is string);
            Assert.True(Shown("InfoViewBack`1"));
            Back(act);
            Assert.True(Shown("AboutMenu"));
            Back(act);
            Assert.True(Shown("ViewMenu"));

            Click(Current, LanguageDefinitions.ButtonStartNow);
            Assert.True(Shown("ViewDocType"));
            // Inside a capture, the header swaps exit for home.
            Assert.Equal((false, true), (((View)F(Page, "exitIcon")).IsVisible, ((View)F(Page, "homeIconView")).IsVisible));
            NewCamera();
            Tile(p => p is DocumentType);
            Assert.True(Shown("CaptureView"));
            Back(act);
            // Back from the camera returns to type selection and ends the capture.
            Assert.True(Shown("ViewDocType") && AppHarness.Pump(() => !(bool)F(Process, "IsCapturing")));
            NewCamera();
            Back(act);
            Assert.True(Shown("ViewMenu"));

            Page.ShowView(App.GetType("EvneTra.UI.Views.Login.ViewLogin"));
            Assert.True(Shown("ViewLogin"));
            // The login view does not go back either. Menu then restores the menu.
            Assert.False(Page.GotoBack());
            Menu();
        }

        [Fact]
        public void SendFailOffersTryAgainOnlyOnline()
        {
            Menu();
            foreach (var online in new[] { true, false })
            {
                ConnectivityManager.ActiveType = online ? ConnectivityType.Wifi : (ConnectivityType?)null;
                try
                {
                    Page.ShowView(App.GetType("EvneTra.UI.Controls.ViewSendFail"));
                    Assert.True(Shown("ViewSendFail"));
                    var again = (View)F(Current, "btSendAgain");
                    // Online, try again is enabled and green. Offline, it is disabled and grey.
                    Assert.Equal((online, online ? Colors.Green : Colors.Gray), (again.IsEnabled, again.BackgroundColor));
                }
                finally { ConnectivityManager.ActiveType = ConnectivityType.Wifi; }
                // Rebuilds the menu before the next round, and again at the end.
                Menu();
            }
        }

        [Fact]
        public void OutboxBadgeAboveNineTakesTheTwoDigitSize()
        {
            Menu();
            Clear();
            var docs = new List<Document>();
            var icon = (XImage)F(F(Current, "btOutbox"), "Image");
            // A count of 9 takes the one-digit font size and 10 takes the two-digit size.
            foreach (var (count, size) in new[] { (9, LayoutService.VIEWMENU_QUEUE_FIRSTSTART_FS_1_FONT_SIZE), (10, LayoutService.VIEWMENU_QUEUE_FIRSTSTART_FS_2_FONT_SIZE) })
            {
                var before = icon.SourceData;
                // Adds documents only up to count, so the second round adds just one. Each is sent
                // as many days ago as its index.
                Elsewhere(() => { while (docs.Count < count) docs.Add(Put(DocumentType.Krankmeldung, DocumentStatus.Captured, docs.Count)); });
                TapOn("homeIconView");
                Assert.True(Shown("ViewMenu") && AppHarness.Pump(() => icon.SourceData != before));
                Assert.Equal(Sys.CreateOutboxIcon(count).Result, icon.SourceData);
                TapOn("exitIcon");
                Assert.True(Showing(LanguageDefinitions.TxtHomeAlertWarteschlange));
                // The queue notice on exit shows the count in its single label, at the size for
                // that number of digits.
                var label = In<Label>(F(Dialog, "View")).Single();
                Assert.Equal((count.ToString(), (double)size), (label.Text, label.FontSize));
                Tap((View)F(Dialog, "btClose"));
                Assert.True(Showing(LanguageDefinitions.ExitDialog));
                Click(Dialog, LanguageDefinitions.TxtNo);
                Assert.True(AppHarness.Pump(() => !Dialog.IsVisible));
            }
            Elsewhere(() => Remove(docs));
            TapOn("homeIconView");
            Assert.True(Shown("ViewMenu"));
        }
    }
}
