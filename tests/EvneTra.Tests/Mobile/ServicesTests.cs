using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using CyneZo.Framework;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Devices;
using CyneZo.Framework.Mobile.Documents;
using CyneZo.Framework.Mobile.Droid.Services.Image;
using CyneZo.Framework.Mobile.Droid.Services.Net;
using CyneZo.Framework.Mobile.Droid.UI;
using CyneZo.Framework.Mobile.Droid.UI.Renderers.Controls;
using CyneZo.Framework.Mobile.Droid.UI.Renderers.Editor;
using CyneZo.Framework.Mobile.Service;
using CyneZo.Framework.Mobile.Services;
using CyneZo.Framework.Mobile.Services.Net;
using CyneZo.Framework.Mobile.Services.PDF;
using CyneZo.Framework.Mobile.UI.Controls;
using CyneZo.Framework.Mobile.UI.Controls.Editors;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using CyneZo.Framework.Shared;
using SkiaSharp;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Platform = Xamarin.Forms.Platform.Android.Platform;

namespace EvneTra.Tests.Mobile
{
    [Collection("Platform")]
    public class ServicesTests
    {
        // The app's MainActivity in small: hands activity results and permission answers to the services, records intents.
        public class StandInActivity : FormsAppCompatActivity, IMainActivity
        {
            /// <summary>
            /// Every intent passed to StartActivityForResult, in order; tests read Single or Last
            /// to see what a service asked for.
            /// </summary>
            public readonly List<Intent> Started = new List<Intent>();
            /// <summary>
            /// When set, StartActivityForResult does not launch anything and instead answers the
            /// request with Ok and this intent.
            /// </summary>
            public Intent GalleryAnswer;
            public Android.App.Activity Activity => this;
            public bool PhotoTaking { get; set; }
            /// <summary>
            /// Hook a service sets to receive activity results; the photo tests expect it to be
            /// null again once a photo has been delivered.
            /// </summary>
            public Action<int, Result, Intent> StartActivityAction { get; set; }
            public void Show(Xamarin.Forms.Application app) => LoadApplication(app);

            public override void StartActivityForResult(Intent intent, int requestCode)
            {
                Started.Add(intent);
                // The answer is posted to the main thread rather than called inline, so it arrives
                // after the caller of StartActivityForResult has returned, as a real result would.
                if (GalleryAnswer == null) base.StartActivityForResult(intent, requestCode);
                else Xamarin.Forms.Device.BeginInvokeOnMainThread(() => OnActivityResult(requestCode, Result.Ok, GalleryAnswer));
            }
            /// <summary>
            /// Activity results go only to the hook; with no hook set they are dropped.
            /// </summary>
            protected override void OnActivityResult(int requestCode, Result resultCode, Intent data) => StartActivityAction?.Invoke(requestCode, resultCode, data);
            /// <summary>
            /// Any permission answer, granted or not, makes the photo service continue through
            /// AfterAndroidPremission.
            /// </summary>
            public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) => ServiceRepository.GetService<IPhotoService>().AfterAndroidPremission();
        }

        /// <summary>
        /// Shorthand for the service registered for T.
        /// </summary>
        static T Get<T>() => ServiceRepository.GetService<T>();

        /// <summary>
        /// Sets up the activity and services, and optionally a page holding the given views.
        /// UIUtils.MainActivity is assigned before Forms.Init and the service monitor, and the
        /// service contexts are set only after ServiceMonitor.Init.
        /// </summary>
        static StandInActivity Start(params Xamarin.Forms.View[] views)
        {
            BehindLicence.Enter();
            var act = new StandInActivity();
            UIUtils.MainActivity = act;
            Xamarin.Forms.Forms.Init(act, null);
            CyneZo.Framework.Mobile.Droid.ServiceMonitor.Init();
            Get<IPhotoService>().Context = act;
            Get<ISharingService>().Context = act;
            if (views.Length > 0)
            {
                var layout = new Xamarin.Forms.StackLayout();
                foreach (var v in views) layout.Children.Add(v);
                act.Show(new Xamarin.Forms.Application { MainPage = new Xamarin.Forms.ContentPage { Content = layout } });
                // The condition never becomes true, so the main looper runs for the whole span of
                // 50, letting queued layout work finish before the test looks up renderers.
                Looper.MainLooper.RunUntil(() => false, 50);
            }
            return act;
        }

        [Fact]
        public void OnPlatformRunsTheAndroidBranch()
        {
            Start();
            string ran = null;
            // The four actions are passed as iOS, Android, UWP and other; only the second may run
            // here.
            CyneZo.Framework.Mobile.Devices.DeviceHardware.OnPlatform(() => ran = "iOS", () => ran = "Android", () => ran = "UWP", () => ran = "other");
            Assert.Equal("Android", ran);
        }

        // A picture whose left half is red and right half blue.
        static byte[] Jpeg(int w, int h)
        {
            using (var b = new SKBitmap(w, h))
            using (var c = new SKCanvas(b))
            {
                // Drawing red over a blue background from x 0 to w/2 gives the left half red. For
                // 40 by 20 that is x 0 to 19 red and x 20 to 39 blue, which the rotation and photo
                // tests check by sampling pixels.
                c.Clear(SKColors.Blue);
                c.DrawRect(0, 0, w / 2, h, new SKPaint { Color = SKColors.Red });
                return b.Encode(SKEncodedImageFormat.Jpeg, 95).ToArray();
            }
        }

        static SKBitmap Decode(byte[] jpeg) => SKBitmap.Decode(jpeg);
        /// <summary>
        /// Each call makes a fresh temporary directory, so two calls with the same name never share
        /// a file.
        /// </summary>
        static string Temp(string name) => System.IO.Path.Combine(Directory.CreateTempSubdirectory().FullName, name);

        /// <summary>
        /// Writes a 200 by 300 PDF whose two pages both come from the same 40 by 20 picture buffer,
        /// and fails the test if the service reports failure.
        /// </summary>
        static string TwoPagePdf()
        {
            var file = Temp("two.pdf");
            var page = Tuple.Create((object)Jpeg(40, 20), ImageSheetType.Buffer);
            Assert.True(Get<IPDFService>().CreatePDFFromObjects(200, 300, new[] { page, page }, PictureFormat.Jpeg, file, "T", "A", "S"));
            return file;
        }

        /// <summary>
        /// Binding to port 0 lets the system choose a free port; the listener is stopped at once,
        /// so only the number is kept for another server.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Internal so the logger tests can use it too; the URL ends in a slash, as HttpListener
        /// prefixes must.
        /// </summary>
        internal static HttpListener Listen(out string url)
        {
            url = $"http://127.0.0.1:{FreePort()}/";
            var l = new HttpListener();
            l.Prefixes.Add(url);
            l.Start();
            return l;
        }

        [Fact]
        public void ServiceMonitorRegistersEveryService()
        {
            Start();
            var services = new object[] { Get<IDataService>(), Get<ISettingService>(), Get<IPhotoService>(), Get<IFTPService>(), Get<IDeviceUtils>(),
                Get<IImageProcessService>(), Get<ISharingService>(), Get<IResourceUpdater>(), Get<IPDFService>() };
            // The expected names follow the order of the interfaces above, so the image processing
            // and resource updater interfaces are served by ImageProcessingService and
            // ResourceUpdateService.
            Assert.Equal(new[] { "DataService", "SettingService", "PhotoService", "FTPService", "DeviceUtils", "ImageProcessingService", "SharingService", "ResourceUpdateService", "PDFService" },
                services.Select(s => s.GetType().Name));
            // The monitor also fills in both resource updater actions.
            Assert.NotNull(Get<IResourceUpdater>().CheckOnlineAction);
            Assert.NotNull(Get<IResourceUpdater>().DownloadAction);
        }

        [Fact]
        public void DeviceUtilsKeepsFilesUnderLibraryAndEncryptsThem()
        {
            Start();
            var du = Get<IDeviceUtils>();
            // The expected root is the Library folder next to the Personal folder, with the path
            // resolved through its parent.
            var lib = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "..", "Library"));
            // All three paths end in a slash, which is why the directory check below appends one.
            Assert.Equal(new[] { lib + "/Docs/", lib + "/Data/", lib + "/Temp/" }, new[] { du.DocPath, du.DataPath, du.TempPath });
            Assert.True(Directory.Exists(du.DocPath) && Directory.Exists(du.DataPath) && Directory.Exists(du.TempPath));
            // Without an argument GetTempfilePath uses .tmp, and each call gives a new file name.
            string a = du.GetTempfilePath(".jpeg"), b = du.GetTempfilePath();
            Assert.Equal(du.TempPath, System.IO.Path.GetDirectoryName(a) + "/");
            Assert.EndsWith(".jpeg", a);
            Assert.EndsWith(".tmp", b);
            Assert.NotEqual(System.IO.Path.GetFileNameWithoutExtension(a), System.IO.Path.GetFileNameWithoutExtension(b));

            var data = Encoding.UTF8.GetBytes("Ausweis Seite 1");
            // Without a key argument the run's own key is used; the second file gets an explicit
            // key.
            du.EncryptFile(a, data);
            du.EncryptFile(b, data, "eigener Schlüssel");
            // The stored bytes differ from the plain text, yet decrypt back to it with the
            // matching key.
            Assert.NotEqual(data, File.ReadAllBytes(a));
            Assert.Equal(data, du.DecryptFile(a));
            Assert.Equal(data, du.DecryptFile(b, "eigener Schlüssel"));
            // Different keys over the same content give different files.
            Assert.NotEqual(File.ReadAllBytes(a), File.ReadAllBytes(b));
            // The same content under the run's key gives two different files.
            du.EncryptFile(b, data);
            Assert.NotEqual(File.ReadAllBytes(a), File.ReadAllBytes(b));
        }

        [Fact]
        public void ExportedRenderersSetUpTheirNativeControls()
        {
            // Each element is given values before Start so the renderers must copy them onto their
            // native controls when first created.
            var entry = new EditEntry { Text = "Anna", Placeholder = "Name" };
            var picker = new EditPicker { ItemsSource = new[] { "a", "b", "c" }, SelectedIndex = 1 };
            var date = new EditDatePicker { Date = new DateTime(2026, 3, 4), Format = "dd.MM.yyyy" };
            var html = new HtmlTextView { Text = "<b>Hallo</b>" };
            var pdf = new PDFView();
            var box = new BorderContainer { BorderWidth = 2, BorderColor = Xamarin.Forms.Color.Red };
            Start(entry, picker, date, html, pdf, box);
            pdf.PDFFile = TwoPagePdf();

            // Text maps to the control's text and Placeholder to its hint.
            var e = Assert.IsType<EditEntryRenderer>(Platform.GetRenderer(entry));
            Assert.Equal(("Anna", "Name"), (e.Control.Text, e.Control.Hint));
            // SelectedIndex 1 shows the second item, b.
            Assert.Equal("b", Assert.IsType<EditPickerRenderer>(Platform.GetRenderer(picker)).Control.Text);
            // The element's Format string is applied to its date to make the control's text.
            Assert.Equal("04.03.2026", Assert.IsType<EditDatePickerRenderer>(Platform.GetRenderer(date)).Control.Text);
            Assert.Equal("<b>Hallo</b>", Assert.IsType<HtmlTextViewRenderer>(Platform.GetRenderer(html)).Control.LoadedData);
            // The PDF control's first child holds one ImageView per page; the second page's bitmap
            // has the page size of 200 by 300, not the 40 by 20 size of the picture.
            var pages = (ViewGroup)Assert.IsType<PDFViewRenderer>(Platform.GetRenderer(pdf)).Control.GetChildAt(0);
            Assert.Equal(2, pages.ChildCount);
            var bmp = ((BitmapDrawable)((ImageView)pages.GetChildAt(1)).Drawable).Bitmap;
            Assert.Equal((200, 300), (bmp.Width, bmp.Height));
            // Another file replaces the pages.
            var one = Temp("one.pdf");
            Assert.True(Get<IPDFService>().CreatePDFFromObjects(200, 300, new[] { Tuple.Create((object)Jpeg(40, 20), ImageSheetType.Buffer) }, PictureFormat.Jpeg, one, "T", "A", "S"));
            pdf.PDFFile = one;
            // The same pages container is kept and refilled, so the reference taken above now has
            // one child.
            Assert.Equal(1, pages.ChildCount);
            // Renderers given a new element show that element's text and file.
            var hr = (HtmlTextViewRenderer)Platform.GetRenderer(html);
            hr.SetElement(new HtmlTextView { Text = "<i>neu</i>" });
            ((PDFViewRenderer)Platform.GetRenderer(pdf)).SetElement(new PDFView { PDFFile = TwoPagePdf() });
            // After SetElement the same pages container holds the new file's two pages.
            Assert.Equal(("<i>neu</i>", 2), (hr.Control.LoadedData, pages.ChildCount));
            var border = (GradientDrawable)Assert.IsType<BorderContainerRenderer>(Platform.GetRenderer(box)).View.Background;
            // A border width of 2 shows as a stroke of 6; the later test sees 4 become 12, so the
            // width is multiplied by three.
            Assert.Equal((6, Xamarin.Forms.Color.Red.ToAndroid()), (border.StrokeWidth, border.StrokeColor));
        }

        [Fact]
        public void EditorsSyncBothWaysAndPickerDialogsChoose()
        {
            var entry = new EditEntry();
            var picker = new EditPicker { ItemsSource = new[] { "a", "b", "c" }, SelectedIndex = 0 };
            var date = new EditDatePicker { Date = new DateTime(2026, 1, 2) };
            var html = new HtmlTextView();
            var box = new BorderContainer();
            var empty = new EditPicker();
            // The input method manager is taken from the activity Start returns, so the keyboard
            // state can be checked.
            var keyboard = (Android.Views.InputMethods.InputMethodManager)Start(entry, picker, date, html, box, empty).GetSystemService(Context.InputMethodService);

            var e = (EditEntryRenderer)Platform.GetRenderer(entry);
            // Typing into the native control updates the element, and setting the element updates
            // the control.
            e.Control.Text = "getippt";
            Assert.Equal("getippt", entry.Text);
            entry.Text = "gesetzt";
            entry.Placeholder = "Name";
            Assert.Equal(("gesetzt", "Name"), (e.Control.Text, e.Control.Hint));
            // Entering the Editing state shows the keyboard; the Done editor action leaves editing
            // and hides it again.
            entry.EditState = EditState.Editing;
            Assert.True(keyboard.IsActive);
            e.Control.OnEditorAction(Android.Views.InputMethods.ImeAction.Done);
            Assert.Equal((EditState.NotEditing, false), (entry.EditState, keyboard.IsActive));

            // The picker's dialog: a scroll of the wheel sets the index, Back restores the old one, the button keeps the choice.
            var p = (EditPickerRenderer)Platform.GetRenderer(picker);
            // Clicking the control opens the dialog; its wheel and button are found by the tags
            // ddList and ddButton.
            p.Control.PerformClick();
            var dialog = Dialog.Shown;
            var wheel = (NumberPicker)dialog.Window.DecorView.FindViewWithTag("ddList");
            Assert.Equal(new[] { "a", "b", "c" }, wheel.DisplayedValues);
            Assert.Equal(EditState.Editing, picker.EditState);
            // The index changes as the wheel moves, before any button is pressed.
            wheel.ScrollToValue(2);
            Assert.Equal((2, "c"), (picker.SelectedIndex, p.Control.Text));
            // Back puts the index back to its value before the dialog opened, 0 here, closes the
            // dialog and ends editing.
            dialog.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Back));
            Assert.Equal((0, false, EditState.NotEditing), (picker.SelectedIndex, dialog.IsShowing, picker.EditState));
            // Setting EditState to Begin reopens the dialog; the test keeps using the same dialog
            // object, so the renderer shows one dialog again rather than making a new one.
            picker.EditState = EditState.Begin;
            wheel.ScrollToValue(1);
            ((Button)dialog.Window.DecorView.FindViewWithTag("ddButton")).PerformClick();
            Assert.Equal((1, false), (picker.SelectedIndex, dialog.IsShowing));
            // Reopened after a choice made in code, the wheel stands on that choice.
            picker.SelectedIndex = 2;
            // The wheel starts on the index set in code, so pressing the button at once keeps 2.
            p.Control.PerformClick();
            ((Button)dialog.Window.DecorView.FindViewWithTag("ddButton")).PerformClick();
            Assert.Equal(2, picker.SelectedIndex);
            // Items set after the first open show on the next; a picker without items opens too.
            picker.ItemsSource = new[] { "a", "b", "c", "d" };
            p.Control.PerformClick();
            wheel.ScrollToValue(3);
            ((Button)dialog.Window.DecorView.FindViewWithTag("ddButton")).PerformClick();
            Assert.Equal(3, picker.SelectedIndex);
            ((EditPickerRenderer)Platform.GetRenderer(empty)).Control.PerformClick();
            ((Button)Dialog.Shown.Window.DecorView.FindViewWithTag("ddButton")).PerformClick();
            // With no items the dialog still opens and the button leaves the index at -1.
            Assert.Equal(-1, empty.SelectedIndex);

            // The date dialog: the spinner's date reaches the element, Back closes it and keeps the spinner's date.
            var d = (EditDatePickerRenderer)Platform.GetRenderer(date);
            d.Control.PerformClick();
            var spinner = (Android.Widget.DatePicker)Dialog.Shown.Window.DecorView.FindViewWithTag("ddList");
            // The spinner opens on the element's date.
            Assert.Equal(new DateTime(2026, 1, 2), spinner.DateTime);
            // Android's DatePicker counts months from zero, so month 4 passed here arrives at the
            // element as May.
            spinner.UpdateDate(2027, 4, 9);
            Assert.Equal(new DateTime(2027, 5, 9), date.Date);
            Assert.Equal(date.Date.ToString(date.Format), d.Control.Text);
            Dialog.Shown.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Back));
            // Back closes the dialog without undoing the date the spinner set; the two pickers
            // differ here.
            Assert.Equal((new DateTime(2027, 5, 9), EditState.NotEditing), (date.Date, date.EditState));
            Assert.Null(Dialog.Shown);

            // Later changes to the element's text and border width still reach the native view.
            html.Text = "<p>neu</p>";
            Assert.Equal("<p>neu</p>", ((HtmlTextViewRenderer)Platform.GetRenderer(html)).Control.LoadedData);
            box.BorderWidth = 4;
            Assert.Equal(12, ((GradientDrawable)Platform.GetRenderer(box).View.Background).StrokeWidth);
            // A disposed picker renderer no longer hears its element.
            p.Dispose();
            picker.TextColor = Xamarin.Forms.Color.Red;
        }

        [Fact]
        public void LongClickAttachesToTheRendererOnScreen()
        {
            var html = new HtmlTextView();
            Start(html);
            var view = Platform.GetRenderer(html).View;
            // The view must accept long clicks before SetLongClick is called.
            view.LongClickable = true;
            var clicked = false;
            var du = Get<IDeviceUtils>();
            // SetLongClick is looked up on the service's runtime type by reflection; it returns
            // true once the action is attached to the renderer's view.
            Assert.True((bool)du.GetType().GetMethod("SetLongClick").Invoke(du, new object[] { html, (Action)(() => clicked = true) }));
            view.PerformLongClick();
            Assert.True(clicked);
        }

        [Fact]
        public void TakePhotoStoresTheCamerasPictureEncrypted()
        {
            var act = Start();
            // Clearing the granted permissions under their lock makes the photo service ask for
            // the camera permission before it can continue.
            lock (Context.GrantedPermissions) Context.GrantedPermissions.Clear();
            var jpeg = Jpeg(64, 48);
            // The camera will return this 64 by 48 picture.
            Android.Hardware.Camera.Scene = BitmapFactory.DecodeByteArray(jpeg, 0, jpeg.Length);
            string file = null;
            Get<IPhotoService>().TakePhoto("foto", f => file = f, quality: 0.9f);
            // RunUntil returns true only if the callback delivered a path within the time limit.
            Assert.True(Looper.MainLooper.RunUntil(() => file != null, 10000));
            Assert.Equal(Android.Provider.MediaStore.ActionImageCapture, act.Started.Single().Action);
            Assert.Contains(Android.Manifest.Permission.Camera, Context.GrantedPermissions);
            // The photo is stored encrypted under the temp path and decrypts with the run's key.
            Assert.StartsWith(Get<IDeviceUtils>().TempPath, file);
            var shot = Decode(Get<IDeviceUtils>().DecryptFile(file));
            Assert.Equal((64, 48), (shot.Width, shot.Height));
            // With a width of 64 the red half ends at x 31, so x 5 must stay red and x 60 blue.
            Assert.True(shot.GetPixel(5, 24).Red > 200 && shot.GetPixel(60, 24).Blue > 200);
            // After delivery the service has cleared the activity's photo flag and its result
            // hook.
            Assert.False(act.PhotoTaking);
            Assert.Null(act.StartActivityAction);
        }

        [Fact]
        public void TakePhotoFromTheGallerySamplesThePictureDown()
        {
            var act = Start();
            var picked = Temp("picked.jpg");
            File.WriteAllBytes(picked, Jpeg(64, 48));
            // Setting GalleryAnswer makes the activity answer the pick request at once with this
            // file's URI.
            act.GalleryAnswer = new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(picked)));
            var target = Temp("album.jpeg");
            string file = null;
            // capture false picks from the gallery instead of the camera; the target path given is
            // the one handed back.
            Get<IPhotoService>().TakePhoto(target, f => file = f, capture: false, width: 16);
            Assert.True(Looper.MainLooper.RunUntil(() => file != null, 10000));
            Assert.Equal((Intent.ActionGetContent, "image/*"), (act.Started.Single().Action, act.Started.Single().Type));
            Assert.Equal(target, file);
            var shot = Decode(Get<IDeviceUtils>().DecryptFile(file));
            // Asking for width 16 from a 64 by 48 picture gives 32 by 24, halved in both sides
            // rather than scaled to exactly 16.
            Assert.Equal((32, 24), (shot.Width, shot.Height));
        }

        [Fact]
        public async Task EditPhotoRotatesAndScales()
        {
            Start();
            var photo = Get<IPhotoService>();
            // Rotating left turns 40 by 20 into 20 by 40 and moves the red left half to the
            // bottom, so y 35 is red and y 5 blue; the last argument is 0 for rotations.
            var left = Decode(await photo.EditPhoto(PhotoEditAction.RotateLeft, Jpeg(40, 20), 0));
            Assert.Equal((20, 40), (left.Width, left.Height));
            Assert.True(left.GetPixel(10, 35).Red > 200 && left.GetPixel(10, 5).Blue > 200);
            var right = Decode(await photo.EditPhoto(PhotoEditAction.RotateRight, Jpeg(40, 20), 0));
            // Rotating right moves the red half to the top instead.
            Assert.True(right.GetPixel(10, 5).Red > 200);
            // For Scale the last argument is the factor: 2 doubles both sides, 0.5 halves them.
            var big = Decode(await photo.EditPhoto(PhotoEditAction.Scale, Jpeg(40, 20), 2));
            var small = Decode(await photo.EditPhoto(PhotoEditAction.Scale, Jpeg(40, 20), 0.5));
            Assert.Equal((80, 40, 20, 10), (big.Width, big.Height, small.Width, small.Height));
        }

        [Fact]
        public void SharingStartsTheChooserWithTheImageOrFile()
        {
            var act = Start();
            var share = Get<ISharingService>();
            // The image is sent through a chooser that wraps an ActionSend intent carrying the
            // file as its stream.
            share.SharingImage(Jpeg(40, 20), ImageSheetType.Object, PictureFormat.Jpeg, null, "Teilen");
            var chooser = act.Started.Single();
            var send = (Intent)chooser.Extras.Get(Intent.ExtraIntent);
            Assert.Equal((Intent.ActionChooser, Intent.ActionSend, "image/jpg"), (chooser.Action, send.Action, send.Type));
            var shared = ((Android.Net.Uri)send.Extras.Get(Intent.ExtraStream)).Path;
            // The shared file holds the picture until the service deletes it, which must happen
            // within the time limit below.
            Assert.Equal(40, Decode(File.ReadAllBytes(shared)).Width);
            Assert.True(Looper.MainLooper.RunUntil(() => !File.Exists(shared), 5000));

            var zip = Temp("akte.zip");
            // A file is shared from its own path, with the zip MIME type and the new task and
            // clear when task reset flags.
            share.SharingFile(DocumentType.Binary, zip, null);
            send = (Intent)act.Started.Last().Extras.Get(Intent.ExtraIntent);
            Assert.Equal(("application/zip", zip, ActivityFlags.NewTask | ActivityFlags.ClearWhenTaskReset),
                (send.Type, ((Android.Net.Uri)send.Extras.Get(Intent.ExtraStream)).Path, send.Flags));
        }

        [Fact]
        public void PdfIsWrittenPagePerImageAndItsMetadataRead()
        {
            Start();
            var file = TwoPagePdf();
            // The file is read back with Android's PdfRenderer to check page count and page size.
            var pages = new Android.Graphics.Pdf.PdfRenderer(ParcelFileDescriptor.Open(new Java.IO.File(file), ParcelFileMode.ReadOnly));
            Assert.Equal((2, 200, 300), (pages.PageCount, pages.OpenPage(1).Width, pages.OpenPage(1).Height));
            var pdf = Get<IPDFService>();
            // A page given as a string with the Completed sheet type makes creation report false.
            Assert.False(pdf.CreatePDFFromObjects(200, 300, new[] { Tuple.Create((object)"x", ImageSheetType.Completed) }, PictureFormat.Jpeg, file, "", "", ""));
            // A page kept as an encrypted file, as the editor keeps it, is drawn from that file.
            var sheet = Temp("seite.tmp");
            Get<IDeviceUtils>().EncryptFile(sheet, Jpeg(40, 20));
            Assert.True(pdf.CreatePDFFromObjects(200, 300, new[] { Tuple.Create((object)sheet, ImageSheetType.Edittable) }, PictureFormat.Jpeg, file, "", "", ""));

            // Hand-written file to check GetMetadata: the version comes from the header, the page
            // count from the Pages object's Count, and title, author and creation date from the
            // XMP block.
            File.WriteAllText(file, "%PDF-1.3\n1 0 obj <</Type /Pages /Kids [2 0 R 3 0 R] /Count 2>> endobj\n" + new string(' ', 256) +
                "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><xap:Title>Akte</xap:Title><xap:Author>Anna</xap:Author><xap:CreateDate>2026-03-04T10:00:00</xap:CreateDate></x:xmpmeta>");
            var meta = pdf.GetMetadata(file);
            Assert.Equal(("1.3", 2u, "Akte", "Anna", new DateTime(2026, 3, 4, 10, 0, 0)), (meta.PDFVersion, meta.Pagecount, meta.Title, meta.Author, meta.CreationDate));
            // FileSize is the file's length on disk, also for a file without an XMP block below.
            Assert.Equal(new FileInfo(file).Length, meta.FileSize);
            File.WriteAllText(file, "%PDF-1.4\n1 0 obj <</Type /Pages /Count 1>> endobj\n%%EOF");
            Assert.Equal(new FileInfo(file).Length, pdf.GetMetadata(file).FileSize);
        }

        [Fact]
        public async Task FtpUploadsListsDownloadsAndDeletes()
        {
            Start();
            // Debian's vsftpd on loopback, anonymous users may write under akten/.
            var root = Directory.CreateTempSubdirectory().FullName;
            var port = FreePort();
            // The server root and the writable akten directory need these modes before the server
            // starts.
            File.SetUnixFileMode(root, (UnixFileMode)0x1ED);
            File.SetUnixFileMode(Directory.CreateDirectory(System.IO.Path.Combine(root, "akten")).FullName, (UnixFileMode)0x1FF);
            File.WriteAllText(root + ".conf", $"listen=YES\nlisten_address=127.0.0.1\nlisten_port={port}\nbackground=NO\nseccomp_sandbox=NO\nanonymous_enable=YES\n" +
                $"no_anon_password=YES\nanon_root={root}\nwrite_enable=YES\nanon_upload_enable=YES\nanon_mkdir_write_enable=YES\nanon_other_write_enable=YES\nanon_umask=022\n");
            // The server reads the configuration written above and runs in the foreground, so it
            // can be killed in the finally block.
            using (var server = System.Diagnostics.Process.Start("/usr/sbin/vsftpd", root + ".conf"))
            {
                try
                {
                    // Polls every 100 until a TCP connection succeeds; once the 10 seconds have
                    // passed, the last connect failure is rethrown.
                    for (var until = DateTime.Now.AddSeconds(10); ; await Task.Delay(100))
                        try { using (new TcpClient("127.0.0.1", port)) break; } catch (SocketException) { if (DateTime.Now > until) throw; }
                    var ftp = Get<IFTPService>();
                    var url = $"ftp://127.0.0.1:{port}";
                    var cred = new NetworkCredential("anonymous", "evne@tra");
                    string err = null;
                    // The callback's first argument is the message; after a successful upload it
                    // is the empty string.
                    Assert.True(await ftp.UploadFile(url, "akten/2026", cred, "a.bin", new byte[] { 1, 2, 3 }, (m, i, n) => err = m));
                    Assert.Equal("", err);
                    Assert.True(await ftp.UploadBatch(url, "akten/2026", cred, new[] { Tuple.Create("b.bin", new byte[] { 4 }), Tuple.Create("c.bin", new byte[] { 5, 6 }) }, null));
                    Assert.Equal(new[] { "a.bin", "b.bin", "c.bin" }, Directory.GetFiles(System.IO.Path.Combine(root, "akten", "2026")).Select(System.IO.Path.GetFileName).OrderBy(x => x));
                    // A directory of one level is made too, for one file and for a batch.
                    Assert.True(await ftp.UploadFile(url + "/akten", "neu", cred, "e.bin", new byte[] { 7 }, null));
                    Assert.True(await ftp.UploadBatch(url + "/akten", "stapel", cred, new[] { Tuple.Create("f.bin", new byte[] { 8 }) }, null));
                    Assert.True(File.Exists(System.IO.Path.Combine(root, "akten", "neu", "e.bin")) && File.Exists(System.IO.Path.Combine(root, "akten", "stapel", "f.bin")));
                    long got = 0;
                    // TimeSpan.Zero is passed as the timeout; the call returns a local path, and
                    // the callback's third argument reports the byte count, 2 for c.bin.
                    var local = await ftp.DownloadFile(url, "akten/2026", cred, TimeSpan.Zero, "c.bin", (m, i, n) => got = n);
                    Assert.Equal(new byte[] { 5, 6 }, File.ReadAllBytes(local));
                    Assert.Equal(2, got);
                    Assert.True(await ftp.DeleteFile(url, "akten/2026", cred, "a.bin"));
                    Assert.False(File.Exists(System.IO.Path.Combine(root, "akten", "2026", "a.bin")));
                    // Credentials the server does not accept make the upload return false.
                    Assert.False(await ftp.UploadFile(url, "akten/2026", new NetworkCredential("niemand", "x"), "d.bin", new byte[1], null));
                }
                finally { server.Kill(); }
            }
        }

        [Fact]
        public async Task DownloadActionReadsVersionDigestAndResource()
        {
            var appid = Guid.NewGuid();
            using (var http = Listen(out var url))
            {
                // Serves exactly three requests: version.txt answers version 7 and a digest,
                // anything else the resource bytes. The first call below fetches version.txt and
                // the resource, and the second fetches version.txt only.
                var serving = Task.Run(async () =>
                {
                    for (int i = 0; i < 3; i++)
                    {
                        var ctx = await http.GetContextAsync();
                        var body = ctx.Request.Url.AbsolutePath.EndsWith("version.txt") ? Encoding.UTF8.GetBytes("7\r\nab12cd\r\n") : new byte[] { 9, 8, 7 };
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                });
                // Called with current version 6, so version 7 is newer and the resource is
                // downloaded.
                var data = await NetActions.DefaultDownloadResourceAction(appid, "6", url);
                Assert.Equal(("7", "ab12cd"), (data.ResourceVersion, data.ResourceDigest));
                Assert.Equal(new byte[] { 9, 8, 7 }, data.Resource);
                // With current version 7 there is nothing newer and the action returns null.
                Assert.Null(await NetActions.DefaultDownloadResourceAction(appid, "7", url));
            }
        }
    }

    public class DebugLoggerTests
    {
        [Fact]
        public async Task WritesAcceptedEntriesAndPostsThemAsJson()
        {
            // The logger's only constructor is non-public and is invoked by reflection.
            var logger = (DebugLogger)typeof(DebugLogger).GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)[0].Invoke(null);
            var console = new StringWriter();
            var old = Console.Out;
            using (var http = ServicesTests.Listen(out var url))
            {
                // Entries are posted to this URL and written to the console.
                logger.MonitorUrl = url;
                ServiceRepository.Register(logger);
                Console.SetOut(console);
                try
                {
                    LoggingService.Instance.I("Akte", "gespeichert: {0} \"Seite\"", 3);
                    // This warning is not among the accepted levels, so it reaches neither the
                    // console nor the listener.
                    LoggingService.Instance.W("Akte", "nicht angenommen");
                }
                finally { Console.SetOut(old); logger.AcceptLevels = 0; }
                JsonElement json;
                // Posts are read until the one with category Akte arrives, skipping any other
                // entry posted in between.
                do
                {
                    var ctx = await http.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
                    json = JsonDocument.Parse(new StreamReader(ctx.Request.InputStream).ReadToEnd()).RootElement;
                    ctx.Response.Close();
                } while (json.GetProperty("category").GetString() != "Akte");
                Assert.Equal("Info", json.GetProperty("level").GetString());
                // The message arrives as Base64 of its UTF-8 text, with the format argument
                // already filled in.
                Assert.Equal("gespeichert: 3 \"Seite\"", Encoding.UTF8.GetString(Convert.FromBase64String(json.GetProperty("message").GetString())));
            }
            // The console line shows category and level followed by the formatted message.
            Assert.Contains(" Akte:Info=> gespeichert: 3 \"Seite\"", console.ToString());
            Assert.DoesNotContain("nicht angenommen", console.ToString());
        }
    }
}
