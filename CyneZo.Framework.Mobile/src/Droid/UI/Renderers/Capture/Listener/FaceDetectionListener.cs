/*
 * Handles camera face-detection callbacks and turns the best face into normalized points for the
 * document view. While one callback is being handled, and for 500 ms after it, new callbacks are
 * dropped. The view's reply to OnFaceDetected decides whether TakeFacePicture captures and hands
 * over cached frames from facePool or discards them.
 */
using Android.Graphics;
using Android.Hardware;
using Android.Media;
using CyneZo.Framework.Mobile.Devices;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

using CyneZo.Framework;
using CyneZo.Framework.Mobile;

namespace CyneZo.Framework.Mobile.Droid.UI.Renderers.Capture.Listener
{
    public class FaceDetectionListener : Java.Lang.Object, Android.Hardware.Camera.IFaceDetectionListener
    {
        private ImageDocumentCameraView dcView;

        private Matrix faceMatrix;
        private IDeviceUtils device;
        private bool isFrontCamera;
        public FaceDetectionListener(ImageDocumentCameraView dcView, GLCameraPreviewer preview)
        {
            this.dcView = dcView;
            this.device = ServiceRepository.GetService<IDeviceUtils>();
            this.preview = preview;
        }

        List<Bitmap> facePool = new List<Bitmap>();

        /// <summary>
        /// Camera face coordinates span -1000 to 1000. The matrix mirrors for a front camera,
        /// rotates, then scales the 2000-unit span to the view size and moves the origin to the
        /// view's center.
        /// </summary>
        internal void InitMatrix(float degrees, Android.Graphics.Point size)
        {
            faceMatrix = new Matrix();

            faceMatrix.SetScale(isFrontCamera ? -1 : 1, 1);
            faceMatrix.PostRotate(degrees);
            faceMatrix.PostScale(size.X / 2000f, size.Y / 2000f);
            faceMatrix.PostTranslate(size.X / 2f, size.Y / 2f);
        }

        private bool handlingFaces = false;

        private GLCameraPreviewer preview;

        public void OnFaceDetection(Android.Hardware.Camera.Face[] faces, Android.Hardware.Camera camera)
        {
            if (handlingFaces) return;
            handlingFaces = true;
            Task.Run(() =>
            {
                if (faces.Length > 0)
                {
                    // Sorting ascending and taking the last element picks the face with the
                    // highest score.
                    var sface = faces.OrderBy(x => x.Score).Last();
                    if (sface.Score >= dcView.MinScore && faceMatrix != null)
                    {
                        var rect = new RectF(sface.Rect);
                        // LeftEye carries the face rectangle's width and height as fractions of
                        // the 2000-unit span. Mouth holds the mapped center of the rectangle.
                        var face = new Face()
                        {
                            LeftEye = new Xamarin.Forms.Point(rect.Width() / 2000.0, rect.Height() / 2000.0),
                            Mouth = ConvertToPoint(rect.CenterX(), rect.CenterY()),
                        };

                        if (isFrontCamera)
                        {
                            if (device.Hardware.FaceDetectionNeedMirror)
                                face.RightEye = ConvertToPoint(rect.Right, rect.Top);
                            else
                                face.RightEye = ConvertToPoint(rect.Left, rect.Bottom);
                        }
                        else
                            face.RightEye = ConvertToPoint(rect.Left, rect.Top);

                        var resp = dcView.OnFaceDetected(face);
                        TakeFacePicture(resp);
                    }
                }
                // Holds the flag for half a second, so at most about two callbacks per second are
                // handled.
                Task.Delay(500).Wait();
                handlingFaces = false;
            });
        }

        /// <summary>
        /// Item2 true captures: if the pool is empty, one frame is cached first. Item1 false with
        /// Item2 false discards the pool. Item1 true with Item2 false keeps the pool. Because the
        /// method is async void, callers cannot await it or observe its exceptions.
        /// </summary>
        internal async void TakeFacePicture(Tuple<bool, bool> item)
        {
            if (item.Item2)
            {
                if (facePool.Count == 0)
                {
                    await CacheFace();
                }

                // Keeps the newest FaceCadidateCount frames. With 5 cached and a count of 3, it
                // skips 2 and takes 3. With 1 cached, it skips 0 and takes 1.
                var skip = Math.Max(facePool.Count - dcView.FaceCadidateCount, 0);
                var take = Math.Min(facePool.Count - skip, dcView.FaceCadidateCount);

                var audioManager = (AudioManager)preview.Context.GetSystemService(global::Android.Content.Context.AudioService);
                // The shutter sound plays only when the notification volume is not zero. The
                // player releases itself when playback completes.
                if (audioManager.GetStreamVolume(Android.Media.Stream.Notification) != 0)
                {
                    var mMediaPlayer = MediaPlayer.Create(preview.Context, global::Android.Net.Uri.Parse("file:///system/media/audio/ui/camera_click.ogg"));
                    if (mMediaPlayer != null)
                        mMediaPlayer.Completion += (s, e) => mMediaPlayer.Release();
                    mMediaPlayer?.Start();
                }

                // Skip and Take are lazy over facePool, which is disposed and cleared right after
                // this call.
                dcView.FacePhototaked(facePool.Skip(skip).Take(take));
                facePool.ForEach(x =>
                {
                    Services.Image.ImageProcessingService.DisposeImage(x);
                });
                facePool.Clear();

            }
            else if (item.Item1 == false)
            {
                facePool.ForEach(x =>
                {
                    Services.Image.ImageProcessingService.DisposeImage(x);
                });
                facePool.Clear();
            }

        }

        /// <summary>
        /// Stores the result of rotating the grabbed preview bitmap by 0 degrees, then disposes the
        /// grabbed bitmap.
        /// </summary>
        private async Task CacheFace()
        {
            var b = await preview.GetBitmap();
            facePool.Add(Services.Image.ImageProcessingService.Rotate(b, 0));
            Services.Image.ImageProcessingService.DisposeImage(b);
        }

        /// <summary>
        /// Maps camera coordinates in -1000..1000 to 0..1 with the axes swapped. For the back
        /// camera, x = 0 and y = 0 give (0.5, 0.5), and x = 1000 and y = -1000 give (1.0, 0.0). The
        /// front-camera branches flip the signs as the device's mirroring setting requires.
        /// </summary>
        private Xamarin.Forms.Point ConvertToPoint(float x, float y)
        {
            if (isFrontCamera)
            {
                if (device.Hardware.FaceDetectionNeedMirror)
                {
                    var xc = 1000.0f - y;
                    var yc = 1000.0f + x;
                    return new Xamarin.Forms.Point(xc / 2000d, yc / 2000d);
                }

                var xt = 1000.0f + y;
                var yt = 1000.0f - x;
                return new Xamarin.Forms.Point(xt / 2000d, yt / 2000d);
            }
            return new Xamarin.Forms.Point((-y + 1000.0f) / 2000d, (-x + 1000.0f) / 2000d);
        }

        protected override void Dispose(bool disposing)
        {
            if (faceMatrix != null)
                faceMatrix.Dispose();
            base.Dispose(disposing);

        }

    }
}
