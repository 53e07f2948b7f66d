/*
 * Hosts the GL camera preview inside an Android view group and turns a shot into the document held
 * by an ImageDocumentCameraView. Start builds the GLCameraPreviewer on first use and adds it to a
 * FrameLayout, and OnLayout sizes and enables it. Stop turns it off, and OnCancel also releases
 * it. TakePicture either hands this object to the previewer as the picture callback, which leads
 * to OnPictureTaken, or passes ProcessTakedPicture to the photo service to receive an album file
 * name. ProcessTakedPicture fills the document, runs the caller's action and closes the progress
 * indicator that TakePicture opened.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Devices;
using CyneZo.Framework.Mobile.Droid.UI.Extensions;
using CyneZo.Framework.Mobile.Droid.Services.Image;
using CyneZo.Framework.Mobile.Services;
using CyneZo.Framework.Mobile.UI.ImageProcessing;

namespace CyneZo.Framework.Mobile.Droid.UI.Renderers.Capture
{
    [Service("970956ce-f497-43ee-9531-147cfcc88289", true)]
    public class UIImageDocumentCamera : ViewGroup, Android.Hardware.Camera.IPictureCallback, IJavaObject, IDisposable, ICameraDevice
    {
        string LogCate = typeof(UIImageDocumentCamera).Name;
        /// <summary>
        /// The rotated full-size shot, shared between OnPictureTaken and ProcessTakedPicture; the
        /// latter releases it unless the sheet is Completed, and OnPictureTaken disposes any
        /// leftover before storing a new one.
        /// </summary>
        private Bitmap capturedImage = null;
        private ImageDocumentCameraView dcView;
        private IDeviceUtils deviceUtils;
        /// <summary>
        /// Null until Start and again after OnCancel; Start builds a new one whenever it is null.
        /// </summary>
        private GLCameraPreviewer glCamera;
        private LoggingService logger = LoggingService.Instance;
        private FrameLayout pLayout;
        private IPhotoService photoSevice = ServiceRepository.GetService<IPhotoService>();
        /// <summary>
        /// The action from the last TakePicture call; ProcessTakedPicture runs it on the thread
        /// pool.
        /// </summary>
        private Action capturedAction;

        private bool isGone = false;            //如果容器不可见了，则恢复时需要重新start camera
        public UIImageDocumentCamera(Context context, ImageDocumentCameraView dcView) : base(context)
        {
            CyneZo.Framework.Initer.CheckService(new Guid("970956ce-f497-43ee-9531-147cfcc88289"));
            pLayout = new FrameLayout(context);

            deviceUtils = ServiceRepository.GetService<IDeviceUtils>();

            this.dcView = dcView;

            AddView(pLayout);
        }

        /// <summary>
        /// Returns at once: the teardown and then the callback run on the thread pool, and the
        /// returned task does not wait for the callback.
        /// </summary>
        public Task Cancel(Action onCanceld)
        {
            return Task.Run(() =>
            {
                OnCancel();
                if (onCanceld != null) Task.Run(onCanceld);
            });
        }

        public event EventHandler<ImageEventArgs> ImageCaptured;
        public void OnCancel()
        {
            logger.D("CameraPreview=>OnCancel", "");

            try
            {
                // Setting the field to null is what makes the next Start create a fresh previewer.
                if (glCamera != null)
                {
                    glCamera.DisableView();
                    glCamera.Dispose();
                    glCamera = null;
                }
            }
            catch (System.Exception e)
            {
                logger.D("CameraPreview=>OnCancel", "{0}", e.ToString());
            }
            logger.D("CameraPreview=>OnCancel", "Cancelled");
        }

        /// <summary>
        /// Sizes the layout and the previewer to the whole view and enables the preview on every
        /// layout pass; before Start the previewer is null, and the resulting exception is only
        /// logged.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            try
            {
                var width = r - l;
                var height = b - t;
                var msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
                var msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);
                pLayout.Measure(msw, msh);
                pLayout.Layout(0, 0, width, height);
                glCamera.Layout(0, 0, width, height);
                glCamera.EnableView();
            }
            catch (System.Exception e)
            {
                logger.D("ViewCameraPreview", "OnLayout", e.ToString());
            }
        }

        public Task TakeFacePicture(bool manual)
        {
            return Task.Run(() => { glCamera.TakeFacePicture(new Tuple<bool, bool>(true, true)); });
        }

        public async Task TakePicture(bool useAlbum, Action onCaptured)
        {
            // The action is stored before any await, so ProcessTakedPicture finds it on either
            // capture path.
            capturedAction = onCaptured;
            if (!this.IsDisposedOrNull() && dcView != null)
                deviceUtils.ShowIndicator(dcView.ProcessingMessage);
            await Task.Delay(100);
            if (useAlbum)
            {
                // The album file gets a fresh GUID as its name and the format's enum name as its
                // extension, so Jpeg gives a name ending in .Jpeg.
                string fn = Guid.NewGuid() + "." + dcView.Document.Format.ToString();
                photoSevice.TakePhoto(fn, ProcessTakedPicture, false, false, -1f, (float)dcView.Document.JpegQuality);
            }
            else if (!glCamera.IsDisposedOrNull())
            {
                // Passing this as the picture callback makes the previewer's result arrive in
                // OnPictureTaken.
                glCamera.TakePicture(this);
            }
        }

        protected override void OnVisibilityChanged(View changedView, [GeneratedEnum] ViewStates visibility)
        {
            base.OnVisibilityChanged(changedView, visibility);
            // Only Gone arms the restart, so a view that goes Invisible and then Visible again
            // does not restart the camera.
            if (visibility == ViewStates.Gone)
            {
                isGone = true;
            }
            else if (isGone && visibility == ViewStates.Visible)
            {
                isGone = false;
                Start();
            }
        }

        void OnDeviceFaild(Exception ex)
        {
            dcView.FireFailed(FailType.CaptureFail, ex);
        }

        public void OnPictureTaken(byte[] buffer, Android.Hardware.Camera camera)
        {
            // resize_x and resize_y stay 1 unless detection ran, since the default frame below is
            // already in picture coordinates.
            float resize_x = 1, resize_y = 1, dw = 1, dh = 1;
            if (glCamera.LastDetected == null || glCamera.LastDetected.Count == 0)
            {
                // Without a detected quadrilateral, the frame is inset by 10 pixels at the top and
                // left, 50 at the right and 20 at the bottom. Its x extent is taken from
                // PictureSize's height and its y extent from the width, matching the 90-degree
                // rotation below.
                points = new[] { new PointF(10, 10), new PointF(glCamera.PictureSize.Height - 50, 10),
            new PointF(glCamera.PictureSize.Height - 50,glCamera.PictureSize.Width - 20),
            new PointF(10, glCamera.PictureSize.Width - 20)
          };
            }
            else
            {
                // Detected points are in detection-image coordinates; taking the smaller side as
                // width and the larger as height treats that image as portrait, like the rotated
                // shot.
                dw = Math.Min(glCamera.DetectingImage_Width, glCamera.DetectingImage_Height);
                dh = Math.Max(glCamera.DetectingImage_Width, glCamera.DetectingImage_Height);
                points = glCamera.LastDetected.ToArray();
            }
            // The preview is torn down before the bitmap work starts, so the next shot needs a new
            // Start.
            OnCancel();

            Task.Run(() =>
            {
                logger.D("OnPictureTaken", "CameraPreview=>OnPictureTaken");

                ////将拍图转换成Bitmap
                var oriBitmap = ImageProcessingService.BufferToBitmap(buffer);   //原始图
                ImageProcessingService.DisposeImage(capturedImage);             //释放内存，否则会out of memory

                capturedImage = ImageProcessingService.Rotate(oriBitmap, 90);   //图像90度翻转
                // Example: a 640 x 480 detection image gives dw 480 and dh 640, and a rotated 3000
                // x 4000 shot then scales every point by 6.25 on both axes.
                if (dw > 1)
                {
                    resize_x = capturedImage.Width / dw;
                    resize_y = capturedImage.Height / dh;
                }
                points = points.Select(x => new PointF(x.X * resize_x, x.Y * resize_y)).ToArray();
                logger.D("CameraPreview=>OnPictureTaken", "picture size {0} X {1}", capturedImage.Width, capturedImage.Height);
                ImageProcessingService.DisposeImage(oriBitmap);
                buffer = null;
                logger.D("OnGetImage", "CameraPreview=>OnGetImage");

                logger.D("CameraPreview=>OnGetImage", " fire event OnCaptured");
                // The original is stored by sheet type: a Completed sheet holds the bitmap itself,
                // an Edittable sheet a temp file path, and any other sheet a JPEG byte buffer at
                // quality 100.
                if (dcView.Document.SheetType == ImageSheetType.Completed)
                    dcView.Document.OriginalImage = capturedImage;
                else if (dcView.Document.SheetType == ImageSheetType.Edittable)
                {
                    var fn = deviceUtils.GetTempfilePath(dcView.Document.Format == PictureFormat.Jpeg ? ".t" : ".n");
                    ImageProcessingService.SaveBitmapToFile(fn, capturedImage,
                        dcView.Document.Format == PictureFormat.Jpeg ? Bitmap.CompressFormat.Jpeg : Bitmap.CompressFormat.Png,
                        (int)(dcView.Document.JpegQuality * 100), true);
                    dcView.Document.OriginalImage = fn;
                }
                else
                    dcView.Document.OriginalImage = ImageProcessingService.BitmapToBuffer(capturedImage, Bitmap.CompressFormat.Jpeg, 100);
                // Called without a file name, so ProcessTakedPicture takes the crop path.
                ProcessTakedPicture();
            });
        }

        public void Start(Action callback = null)
        {
            logger.D(LogCate, "Start Camera");
            // The failure callback routes previewer errors to the view's FireFailed as
            // CaptureFail.
            if (glCamera == null)
            {
                glCamera = new GLCameraPreviewer(Context, dcView, this);
                glCamera.OnDeviceFaild = OnDeviceFaild;
            }

            // The child check stops repeated Start calls from adding the previewer to the layout
            // twice.
            if (pLayout.IndexOfChild(glCamera) < 0)
                pLayout.AddView(glCamera);
            if (glCamera.Width == 0)
            {
                Invalidate();
            }

            glCamera.EnableView();

            callback?.Invoke();
        }

        /// <summary>
        /// Unlike OnCancel, this keeps the previewer, so Start can enable it again without
        /// rebuilding it.
        /// </summary>
        public void Stop(Action callback = null)
        {
            if (glCamera != null)
                glCamera.DisableView();
            callback?.Invoke();
        }

        private PointF[] points;
        /// <summary>
        /// Being async void, this method cannot be awaited by TakePicture or the photo service, and
        /// its exceptions do not reach them.
        /// </summary>
        private async void ProcessTakedPicture(string fn = "")
        {
            if (string.IsNullOrEmpty(fn))
            {
                // Points stay null until the first camera shot; without them no crop is made, but
                // the action still runs and the indicator still closes.
                if (points != null)
                {
                    logger.I("Take Picture:", "original: {0} X {1}", capturedImage.Width, capturedImage.Height);
                    // The crop is cut from the rotated full-size shot, so the points must already
                    // be scaled to it, as OnPictureTaken does.
                    var cropted = ImageProcessingService.Crop(capturedImage, points, dcView.Document.CustomResultWidth);
                    logger.I("Take Picture:", "cropted {0} X {1}, customResultWidth: {2}", cropted.Width, cropted.Height, dcView.Document.CustomResultWidth);
                    // A Completed sheet keeps the captured bitmap as its original image, so the
                    // next capture must not release it either.
                    if (dcView.Document.SheetType != ImageSheetType.Completed)
                        ImageProcessingService.DisposeImage(capturedImage);
                    capturedImage = null;
                    dcView.Document.DetectedPoints = points.Select(x => x.ToPoint()).ToArray();
                    // Accepts quality as either a fraction or a percentage; 0.85 becomes 85, 1
                    // becomes 100 and 90 stays 90.
                    var quality = (int)(dcView.Document.JpegQuality <= 1 ? dcView.Document.JpegQuality * 100 : dcView.Document.JpegQuality);
                    logger.I("Take Picture:", "create object as {0} for {1} with quality {2}", dcView.Document.SheetType, dcView.Document.Format, quality);
                    dcView.Document.CroptedImage = ImageProcessingService.BitmapToObject(cropted, dcView.Document.SheetType, dcView.Document.Format, quality);
                    if (dcView.Document.SheetType == ImageSheetType.Raw)
                        logger.I("Take Picture:", "cropted object size: {0}", ((byte[])dcView.Document.CroptedImage).Length);
                    // A Completed sheet holds the cropped bitmap itself.
                    if (dcView.Document.SheetType != ImageSheetType.Completed)
                        ImageProcessingService.DisposeImage(cropted);
                }
            }
            else
            {
                // Album path: the picked file name becomes the original, and the sheet switches to
                // Edittable so the editor reads it as a file; no crop is made here.
                dcView.Document.OriginalImage = fn;
                dcView.Document.SheetType = ImageSheetType.Edittable;
            }
            try
            {
                GC.Collect();
                logger.D("CameraPreview=>OnCancel", "Cleared");
            }
            catch (System.Exception) { }
            // The caller's action starts on the thread pool, and the indicator closes 100 ms
            // later.
            if (capturedAction != null) Task.Run(capturedAction);
            await Task.Delay(100);
            deviceUtils.CloseIndicator();
        }
    }
}
