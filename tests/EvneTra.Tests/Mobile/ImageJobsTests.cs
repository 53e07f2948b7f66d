/*
 * Exercises the Android image pipeline: document detection, cropping, sharpness and luminosity
 * measurement, encoded-image filters, how sheets hold images, the live camera previewer with its
 * edge overlay, and the corner editor. Each test first calls Start, which enters the licence,
 * fixes the display metrics, creates a host activity and initialises Forms and the service
 * monitor, so that services and renderers resolve. Doc draws the test pictures with SkiaSharp as a
 * light quadrilateral on a dark ground, so the expected corners are known exactly. Near then
 * checks a detection against those corners within a tolerance.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Android.Graphics;
using Android.Hardware;
using Android.OS;
using Android.Views;
using Android.Widget;
using CyneZo.Framework;
using CyneZo.Framework.Mobile.Devices;
using CyneZo.Framework.Mobile.Droid.Services.Image;
using CyneZo.Framework.Mobile.Droid.UI;
using CyneZo.Framework.Mobile.Droid.UI.Renderers.Capture;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Bitmap = Android.Graphics.Bitmap;
using AView = Android.Views.View;

namespace EvneTra.Tests.Mobile
{
    /// <summary>
    /// Tests in this collection run one after another, because Start rewrites process-wide state
    /// such as UIUtils.MainActivity and the display metrics.
    /// </summary>
    [Collection("Platform")]
    public class ImageJobsTests
    {
        public sealed class OpenCvFactAttribute : FactAttribute
        {
            /// <summary>
            /// The test is marked skipped on any process architecture other than x86-64, so OpenCV
            /// tests report as skipped there instead of failing.
            /// </summary>
            public OpenCvFactAttribute() { if (RuntimeInformation.ProcessArchitecture != Architecture.X64) Skip = "OpenCV (OpenCvSharp's runtime) is served for x86-64 only"; }
        }

        public sealed class OpenCvTheoryAttribute : TheoryAttribute
        {
            /// <summary>
            /// The theory counterpart of OpenCvFact, with the same skip rule.
            /// </summary>
            public OpenCvTheoryAttribute() { if (RuntimeInformation.ProcessArchitecture != Architecture.X64) Skip = "OpenCV (OpenCvSharp's runtime) is served for x86-64 only"; }
        }

        class Host : FormsAppCompatActivity
        {
            /// <summary>
            /// Wraps the page in a new Application as MainPage, so Forms creates its renderers on
            /// this activity.
            /// </summary>
            public void Show(Page page) { LoadApplication(new Xamarin.Forms.Application { MainPage = page }); }
        }

        /// <summary>
        /// Camera callback that keeps the delivered JPEG bytes; tests poll Jpeg until it is
        /// non-null.
        /// </summary>
        class Shutter : Java.Lang.Object, Android.Hardware.Camera.IPictureCallback
        {
            public byte[] Jpeg;
            public void OnPictureTaken(byte[] data, Android.Hardware.Camera camera) { Jpeg = data; }
        }

        static Host Start()
        {
            BehindLicence.Enter();
            var m = Android.Content.Res.Resources.System.DisplayMetrics; // the stand-in's default display
            // These metrics are set before the activity and Forms are created, so every layout
            // sees a 1080x1776 screen at density 3; the corner editor test's screen coordinates
            // depend on these numbers.
            m.WidthPixels = 1080; m.HeightPixels = 1776; m.Density = 3;
            var host = new Host();
            UIUtils.MainActivity = host;
            Forms.Init(host, null);
            CyneZo.Framework.Mobile.Droid.ServiceMonitor.Init();
            return host;
        }

        // A light page (corners tl, tr, br, bl) on a dark background.
        static Bitmap Doc(int w, int h, params float[] q)
        {
            var b = new SKBitmap(w, h, SKColorType.Rgba8888, SKAlphaType.Premul);
            using (var c = new SKCanvas(b))
            using (var p = new SKPath())
            {
                // The dark ground (40) and light page (235) give detection a strong edge, and they
                // set the luminosity and filter values the tests expect.
                c.Clear(new SKColor(40, 40, 40));
                p.MoveTo(q[0], q[1]);
                // q must hold four x,y pairs; the loop adds corners two to four, and the fill
                // closes the path back to the first corner.
                for (int i = 2; i < 8; i += 2) p.LineTo(q[i], q[i + 1]);
                c.DrawPath(p, new SKPaint { Color = new SKColor(235, 235, 225), IsAntialias = true });
            }
            return new Bitmap(b);
        }

        /// <summary>
        /// Corners in tl, tr, br, bl order: 384 wide (64..448) and 513 high (85..598) in a 512x683
        /// picture.
        /// </summary>
        static readonly float[] Page = { 64, 85, 448, 85, 448, 598, 64, 598 };

        static void Near(float[] q, System.Collections.Generic.IList<PointF> pts, float tol)
        {
            // Exactly four points are required, in the same order as q, so a detection that
            // returns its corners in another order fails here.
            Assert.Equal(4, pts.Count);
            for (int i = 0; i < 4; i++)
            {
                Assert.InRange(pts[i].X, q[2 * i] - tol, q[2 * i] + tol);
                Assert.InRange(pts[i].Y, q[2 * i + 1] - tol, q[2 * i + 1] + tol);
            }
        }

        static SKColor Pixel(Bitmap b, int x, int y) { return b.SKBitmap.GetPixel(x, y); }

        [OpenCvFact]
        public void ProcessingFindsCropsAndMeasuresAPage()
        {
            Start();
            var doc = Doc(512, 683, Page);
            // Item2 is the list of corners; Item1, the score, is checked in the repeat test.
            var found = ImageProcessingService.DetectImage(doc).Result.Item2;
            Near(Page, found, 16);

            // A width of -1 keeps the natural size, about 384x513. Up to 32 px extra is allowed
            // because detected corners may lie slightly outside the page.
            var crop = ImageProcessingService.Crop(doc, found.ToArray(), -1);
            Assert.InRange(crop.Width, 384 - 4, 384 + 32);
            Assert.InRange(crop.Height, 513 - 4, 513 + 32);
            Assert.True(Pixel(crop, crop.Width / 2, crop.Height / 2).Red > 200);
            var narrow = ImageProcessingService.Crop(doc, found.ToArray(), 200);
            Assert.Equal(200, narrow.Width);
            // A width of 200 scales the height by the same ratio: with a 384x513 crop, 200*513/384
            // gives 267, with ±1 for rounding.
            Assert.InRange(narrow.Height, 200 * crop.Height / crop.Width - 1, 200 * crop.Height / crop.Width + 1);

            // Item1 is sharpness and Item2 is luminosity.
            var m = ImageProcessingService.CalcSharpnessdAndLuminosity(doc).Result;
            // Scaling down to 64x85 and back up softens the edges, so the sharpness reading must
            // fall below half of the original.
            var blurred = new Bitmap(doc.SKBitmap.Resize(new SKImageInfo(64, 85), new SKSamplingOptions(SKFilterMode.Linear)).Resize(new SKImageInfo(512, 683), new SKSamplingOptions(SKFilterMode.Linear)));
            var mb = ImageProcessingService.CalcSharpnessdAndLuminosity(blurred).Result;
            Assert.True(m.Item1 > 2 * mb.Item1);
            Assert.InRange(m.Item2, 50, 70);
            // A picture the page fully covers reads brighter (88..95) than one that is partly dark
            // ground.
            Assert.InRange(ImageProcessingService.CalcSharpnessdAndLuminosity(Doc(200, 200, 0, 0, 200, 0, 200, 200, 0, 200)).Result.Item2, 88, 95);

            // Enhence keeps the size but raises the page tone from 235 to 255 at the centre.
            var sharpened = Detection.Enhence(doc);
            Assert.Equal((512, 683), (sharpened.Width, sharpened.Height));
            Assert.True(Pixel(sharpened, 256, 340).Red == 255 && Pixel(doc, 256, 340).Red == 235);
        }

        [OpenCvFact]
        public void FiltersRotateAndThumbnailsWorkOnEncodedImages()
        {
            Start();
            // The filters take and return encoded bytes as object; px decodes the result and reads
            // its centre pixel.
            var svc = ServiceRepository.GetService<IImageProcessService>();
            var colour = new SKBitmap(300, 400, SKColorType.Rgba8888, SKAlphaType.Premul);
            colour.Erase(new SKColor(200, 40, 40));
            var png = ImageProcessingService.BitmapToBuffer(new Bitmap(colour), Bitmap.CompressFormat.Png);
            Func<object, SKColor> px = o => BitmapFactory.DecodeByteArray((byte[])o, 0, ((byte[])o).Length).SKBitmap.GetPixel(150, 200);

            var gray = px(svc.Gray(png, false).Result);
            // Gray brings the channels level, and MonoEffect must produce the same pixel.
            Assert.InRange(gray.Red - gray.Blue, -3, 3);
            Assert.Equal(gray, px(svc.MonoEffect(png, false).Result));
            // Contrast and ABC both lift the green of 40 to about 60, while Brightness leaves it
            // near 40.
            Assert.InRange(px(svc.Contrast(png, false).Result).Green, 57, 63);
            Assert.InRange(px(svc.ABC(png, false).Result).Green, 57, 63);
            Assert.InRange(px(svc.Brightness(png, false).Result).Green, 38, 43);
            var turned = (byte[])svc.Rotate(png, 90, false).Result;
            // A quarter turn of a 300x400 picture makes it 400 wide.
            Assert.Equal(400, BitmapFactory.DecodeByteArray(turned, 0, turned.Length).Width);
            // Thumbnails come back as base64. A width of 120 keeps the 3:4 ratio (160 high), a
            // width of 600 enlarges to 800 high, and bytes that do not decode give an empty
            // string.
            var thumb = Convert.FromBase64String(svc.CreateThumbnail(png, 120));
            var t = BitmapFactory.DecodeByteArray(thumb, 0, thumb.Length);
            Assert.Equal((120, 160), (t.Width, t.Height));
            thumb = Convert.FromBase64String(svc.CreateThumbnail(png, 600));
            Assert.Equal(800, BitmapFactory.DecodeByteArray(thumb, 0, thumb.Length).Height);
            Assert.Equal(string.Empty, svc.CreateThumbnail(new byte[] { 1, 2, 3 }, 120));
        }

        [OpenCvFact]
        public void DetectImageScoresRepeatsAndRejectsWideOrSkewedQuads()
        {
            Start();
            var first = ImageProcessingService.DetectImage(Doc(512, 683, Page)).Result;
            var again = ImageProcessingService.DetectImage(Doc(512, 683, Page)).Result;
            // A second detection of the same picture scores 1 and repeats the corners exactly; a
            // page shifted by 12 px still gives four corners but scores below 1.
            Assert.Equal(1d, again.Item1);
            Assert.Equal(first.Item2.Select(p => (p.X, p.Y)), again.Item2.Select(p => (p.X, p.Y)));
            var moved = ImageProcessingService.DetectImage(Doc(512, 683, Page.Select(v => v + 12).ToArray())).Result;
            Assert.Equal(4, moved.Item2.Count);
            Assert.InRange(moved.Item1, 0, 0.99);

            // A wide landscape page (432x240) and a skewed parallelogram are both rejected with no
            // corners.
            Assert.Empty(ImageProcessingService.DetectImage(Doc(512, 300, 40, 30, 472, 30, 472, 270, 40, 270)).Result.Item2);
            var skewed = Doc(512, 683, 10, 85, 394, 85, 502, 598, 118, 598);
            Assert.Empty(ImageProcessingService.DetectImage(skewed).Result.Item2);
            // With true, the rejected frame returns the previous accepted result: the same list
            // instance and score as the shifted page.
            var last = ImageProcessingService.DetectImage(skewed, true).Result;
            Assert.Same(moved.Item2, last.Item2);
            Assert.Equal(moved.Item1, last.Item1);
        }

        [OpenCvTheory]
        [InlineData(ImageSheetType.Raw)]
        [InlineData(ImageSheetType.Completed)]
        [InlineData(ImageSheetType.Edittable)]
        public void SheetTypeDecidesHowAnImageIsHeld(ImageSheetType type)
        {
            Start();
            // BitmapToObject and ObjectToBitmap are private static, so they are reached by
            // reflection.
            var t = typeof(ImageProcessingService);
            var doc = Doc(120, 160, 10, 10, 110, 10, 110, 150, 10, 150);
            var held = t.GetMethod("BitmapToObject", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { doc, type, PictureFormat.Png, 90 });
            // Raw holds encoded bytes, Completed the bitmap itself, and Edittable a file path.
            Assert.IsType(type == ImageSheetType.Raw ? typeof(byte[]) : type == ImageSheetType.Completed ? typeof(Bitmap) : typeof(string), held);
            if (held is string path)
                Assert.Null(BitmapFactory.DecodeByteArray(File.ReadAllBytes(path), 0, (int)new FileInfo(path).Length));
            var back = (Bitmap)t.GetMethod("ObjectToBitmap", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { held, type, PictureFormat.Png });
            // PNG is lossless, so size and pixels match both inside the page and on the ground.
            Assert.Equal((120, 160), (back.Width, back.Height));
            Assert.Equal(Pixel(doc, 60, 80), Pixel(back, 60, 80));
            Assert.Equal(Pixel(doc, 5, 5), Pixel(back, 5, 5));
        }

        [OpenCvFact]
        public void LiveCaptureDetectsTheDocumentAndTakesThePicture()
        {
            var host = Start();
            // This is the picture the camera delivers in this test: a 450x600 page in a 600x800
            // frame.
            Android.Hardware.Camera.Scene = Doc(600, 800, 75, 100, 525, 100, 525, 700, 75, 700);
            var view = new ImageDocumentCameraView { EdgeStrokeWidth = 8, Document = new ImageSheet { SheetType = ImageSheetType.Custom } };
            // Creating the renderer throws and no camera gets attached.
            Assert.ThrowsAny<Exception>(() => Platform.CreateRendererWithContext(view, host));
            Assert.Null(view.Camera);

            // Behind the control's licence check: the previewer it starts and lays out.
            var scores = 0;
            // Every change of DocumentDetectedScore counts as one processed frame.
            view.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(view.DocumentDetectedScore)) scores++; };
            var cam = new GLCameraPreviewer(host, view, null);
            var frame = new FrameLayout(host);
            frame.AddView(cam);
            cam.EnableView();
            // This layout gives the preview a 720x960 surface, so the 600x800 scene is shown at
            // 1.2x.
            frame.Layout(0, 0, 720, 960);
            SensorManager.Light = 100;
            // RunUntil pumps the main looper until the condition holds or the timeout in
            // milliseconds runs out.
            Assert.True(Looper.MainLooper.RunUntil(() => scores >= 3, 15000));
            Assert.True(view.IsRunning);
            Assert.True(view.Sharpness > 0);
            Assert.InRange(view.Luminosity, 25, 90);
            // With the light sensor reading 100, Lightness must be 20, compared to three decimal
            // places.
            Assert.Equal(20, view.Lightness, 3);

            // The outline: on the page's edges in view pixels (the scene shows at 1.2x).
            var shot = Bitmap.CreateBitmap(720, 960, Bitmap.Config.Argb8888);
            ((AView)cam.GetChildAt(1)).Draw(new Canvas(shot));
            // Child 1 of the previewer is the overlay. Its outline is found by scanning the centre
            // column and the centre row for green pixels.
            var rows = Enumerable.Range(0, 960).Where(y => Pixel(shot, 360, y).Green > 100).ToArray();
            var cols = Enumerable.Range(0, 720).Where(x => Pixel(shot, x, 480).Green > 100).ToArray();
            // The expected edges are 100*1.2=120, 700*1.2=840, 75*1.2=90 and 525*1.2=630, with ±20
            // for the 8 px stroke and detection error.
            Assert.InRange(rows.First(), 120 - 20, 120 + 20);
            Assert.InRange(rows.Last(), 840 - 20, 840 + 20);
            Assert.InRange(cols.First(), 90 - 20, 90 + 20);
            Assert.InRange(cols.Last(), 630 - 20, 630 + 20);

            // A new surface size (e.g. rotation) keeps the preview and detection going.
            var before = scores;
            // Only the height changes, from 960 to 900.
            frame.Layout(0, 0, 720, 900);
            Assert.True(Looper.MainLooper.RunUntil(() => scores >= before + 3, 15000));

            var shutter = new Shutter();
            cam.TakePicture(shutter);
            Assert.True(Looper.MainLooper.RunUntil(() => shutter.Jpeg != null, 5000));
            var picture = ImageProcessingService.BufferToBitmap(shutter.Jpeg);
            // The still picture is 1600x1200, larger than the preview frames.
            Assert.Equal((1600, 1200), (picture.Width, picture.Height));
            // In sensor orientation: the scene at 2x, turned a quarter left.
            Near(new float[] { 200, 150, 1400, 150, 1400, 1050, 200, 1050 }, ImageProcessingService.DetectImage(picture).Result.Item2, 40);

            cam.DisableView();
            Assert.False(view.IsRunning);
            // A size change after the camera was released is ignored.
            frame.Layout(0, 0, 720, 960);
            // The looper is pumped for 300 ms with nothing to wait for; the test only needs the
            // ignored layout not to throw.
            Looper.MainLooper.RunUntil(() => false, 300);
            // Enabled again while its surface stayed (the screen off and on), it previews and detects again.
            before = scores;
            cam.EnableView();
            Assert.True(Looper.MainLooper.RunUntil(() => scores >= before + 3, 15000));
            Assert.True(view.IsRunning);
            cam.DisableView();
            // The previewer is stopped before it is disposed.
            cam.Dispose();
        }

        [Fact]
        public void EdgeViewScalesAFrameThatArrivesBeforeLayout()
        {
            var host = Start();
            // EdgeView is internal, so it is created and updated through reflection.
            var type = typeof(GLCameraPreviewer).Assembly.GetType("CyneZo.Framework.Mobile.Droid.UI.Renderers.Capture.EdgeView");
            var edge = (AView)Activator.CreateInstance(type, new object[] { host, new ImageDocumentCameraView { EdgeStrokeWidth = 8 } });
            var update = type.GetMethod("UpdatePoint", BindingFlags.Instance | BindingFlags.NonPublic);
            var quad = new System.Collections.Generic.List<PointF> { new PointF(150, 200), new PointF(450, 200), new PointF(450, 600), new PointF(150, 600) };
            // The first update arrives while the view is still unlaid, with zero size. After
            // layout, the same 600x800 frame must scale by 0.5, putting x 150 and 450 at 75 and
            // 225, with ±6 for the stroke.
            update.Invoke(edge, new object[] { 600, 800, quad });
            edge.Layout(0, 0, 300, 400);
            update.Invoke(edge, new object[] { 600, 800, quad });
            var shot = Bitmap.CreateBitmap(300, 400, Bitmap.Config.Argb8888);
            edge.Draw(new Canvas(shot));
            var cols = Enumerable.Range(0, 300).Where(x => Pixel(shot, x, 200).Green > 100).ToArray();
            Assert.InRange(cols.FirstOrDefault(), 75 - 6, 75 + 6);
            Assert.InRange(cols.LastOrDefault(), 225 - 6, 225 + 6);
        }

        [OpenCvTheory]
        [InlineData(ImageSheetType.Raw)]
        [InlineData(ImageSheetType.Completed)]
        [InlineData(ImageSheetType.Edittable)]
        public void CornerEditorShowsMovesAndCropsTheCorners(ImageSheetType type)
        {
            var host = Start();
            ImageProcessingService.EditImageWidth = -1; // as on the album path: no preview frame was detected
            var doc = Doc(600, 800, 75, 100, 525, 100, 525, 700, 75, 700);
            var utils = ServiceRepository.GetService<IDeviceUtils>();
            var png = ImageProcessingService.BitmapToBuffer(doc, Bitmap.CompressFormat.Png);
            var file = utils.GetTempfilePath();
            // The Edittable sheet receives a path to this encrypted copy, Raw the PNG bytes, and
            // Completed the bitmap.
            utils.EncryptFile(file, png);
            var sheet = new ImageSheet { SheetType = type, Format = PictureFormat.Png, OriginalImage = type == ImageSheetType.Raw ? png : type == ImageSheetType.Completed ? (object)doc : file };
            var edit = new ImageDocumentEditView { Document = sheet };
            host.Show(new ContentPage { Content = edit });

            var editor = ((ImageDocumentEditViewRenderer)Platform.GetRenderer(edit)).Control;
            // The editor's first child holds the image view at index 0 and the region editor at
            // index 1. The region's first four children are the corner handles, tl first.
            var region = (ViewGroup)((ViewGroup)editor.GetChildAt(0)).GetChildAt(1);
            var tl = region.GetChildAt(0);
            // The test waits until edit mode is on and the handle has been positioned.
            Assert.True(Looper.MainLooper.RunUntil(() => edit.IsEditMode && tl.GetX() > 0, 5000));
            Near(new float[] { 75, 100, 525, 100, 525, 700, 75, 700 }, sheet.DetectedPoints.Select(p => new PointF((float)p.X, (float)p.Y)).ToList(), 16);
            // The edit copy is screen-wide (1080 = 1.8 x 600) and centred: 1440 high in 1776.
            var loc = new int[2];
            tl.GetLocationOnScreen(loc);
            // The expected handle centre is x = 75*1.8 = 135 and y = 168 + 100*1.8 = 348, where
            // 168 is (1776-1440)/2.
            float x = loc[0] + tl.Width / 2, y = loc[1] + tl.Height / 2;
            Assert.InRange(x, 75 * 1.8 - 30, 75 * 1.8 + 30);
            Assert.InRange(y, 168 + 100 * 1.8 - 30, 168 + 100 * 1.8 + 30);

            var before = sheet.DetectedPoints[0];
            tl.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x, y, 0));
            tl.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Move, x + 90, y + 90, 0));
            // Down and Move add the loupe as a fifth child, and Up removes it.
            Assert.Equal(5, region.ChildCount);
            tl.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, x + 90, y + 90, 0));
            Assert.Equal(4, region.ChildCount);
            // A 90 px screen drag is 90/1.8 = 50 image pixels, hence the 49..51 window.
            Assert.InRange(sheet.DetectedPoints[0].X, before.X + 49, before.X + 51);
            Assert.InRange(sheet.DetectedPoints[0].Y, before.Y + 49, before.Y + 51);

            var applied = false;
            // Apply runs on the main thread; the callback only sets the flag.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => edit.Apply(() => applied = true));
            Assert.True(Looper.MainLooper.RunUntil(() => applied, 10000));
            // The crop is shown and the corner editor leaves edit mode.
            Assert.True(Looper.MainLooper.RunUntil(() => !edit.IsEditMode && region.Parent == null, 5000));
            var shown = ((Android.Graphics.Drawables.BitmapDrawable)((ImageView)((ViewGroup)editor.GetChildAt(0)).GetChildAt(0)).Drawable).Bitmap;
            Assert.False(shown.IsRecycled);
            var held = sheet.CroptedImage;
            var crop = held is Bitmap b ? b : held is byte[] bytes ? ImageProcessingService.BufferToBitmap(bytes)
                : ImageProcessingService.BufferToBitmap(utils.DecryptFile((string)held));
            Assert.IsType(type == ImageSheetType.Raw ? typeof(byte[]) : type == ImageSheetType.Completed ? typeof(Bitmap) : typeof(string), held);
            // With tl moved to (125,150), the top edge runs 125..525 (400 wide) and the left edge
            // 150..700 (about 550 high), allowing ±25.
            Assert.InRange(crop.Width, 400 - 25, 400 + 25);
            Assert.InRange(crop.Height, 552 - 25, 552 + 25);
            // Once the crop is applied, the sheet must no longer be dirty.
            Assert.False(sheet.IsDirty);
            // Leaving the page disposes the editor; a Completed sheet keeps its own bitmaps.
            host.Show(new ContentPage());
            // Only a Completed sheet holds bitmaps that disposing the editor could recycle.
            if (held is Bitmap)
                Assert.False(crop.IsRecycled || doc.IsRecycled);
        }

        [Fact]
        public void RegionEditorWithoutPointsStartsWithAnUncrossedQuad()
        {
            var host = Start();
            // ImageWidth and ImageHeight are private, so they are set by reflection before the
            // first layout reads them.
            var region = new ViewRegionEditor(host, null, new ImageDocumentEditView());
            // The image size the editor would give it.
            typeof(ViewRegionEditor).GetField("ImageWidth", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(region, 600);
            typeof(ViewRegionEditor).GetField("ImageHeight", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(region, 800);
            region.Layout(0, 0, 600, 800);
            var centres = Enumerable.Range(0, 4).Select(i => region.GetChildAt(i)).Select(v => (v.GetX() + v.Width / 2, v.GetY() + v.Height / 2));
            // Without points, the handles sit 100 px in from each side of the 600x800 image, in
            // tl, tr, br, bl order, so the quad does not cross itself.
            Assert.Equal(new[] { (100f, 100f), (500f, 100f), (500f, 700f), (100f, 700f) }, centres);
        }

        [Fact]
        public void RegionEditorLoupeShowsOnATapAndLeavesOnACancelledTouch()
        {
            var host = Start();
            var region = new ViewRegionEditor(host, null, new ImageDocumentEditView { Document = new ImageSheet() });
            typeof(ViewRegionEditor).GetField("ImageWidth", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(region, 600);
            typeof(ViewRegionEditor).GetField("ImageHeight", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(region, 800);
            region.Layout(0, 0, 600, 800);
            var tl = region.GetChildAt(0);
            // Down adds the loupe as child 4, which is then drawn before any move has given it an
            // image; Cancel must remove it like Up does, and a new Down adds it again.
            tl.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 100, 100, 0));
            // The loupe is drawn before any move gave it an image.
            region.GetChildAt(4).Draw(new Canvas(Bitmap.CreateBitmap(600, 800, Bitmap.Config.Argb8888)));
            tl.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Cancel, 100, 100, 0));
            Assert.Equal(4, region.ChildCount);
            tl.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 100, 100, 0));
            Assert.Equal(5, region.ChildCount);
        }
    }
}
