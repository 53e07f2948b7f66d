// Stands in for Android.Hardware.Camera, the device's camera: what it sees is the picture a run or test hands it
// (Camera.Scene, upright as the user holds the phone). Preview frames of it reach the preview TextureView while
// previewing, and TakePicture delivers it as a JPEG in sensor orientation at the picture size.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using SkiaSharp;

namespace Android.Hardware
{
    public enum CameraFacing { Back = 0, Front = 1 }

    public class Camera : Java.Lang.Object
    {
        public static Bitmap Scene { get; set; }
        public static int NumberOfCameras { get; set; } = 2;

        Parameters parameters;
        SurfaceTexture texture;
        Timer previewTimer;
        int pendingFrame;
        readonly int orientation;

        Camera(int id)
        {
            var info = new CameraInfo();
            GetCameraInfo(id, info);
            orientation = info.Orientation;
            parameters = new Parameters(this);
        }

        public static void GetCameraInfo(int cameraId, CameraInfo info)
        {
            info.Facing = cameraId == 0 ? CameraFacing.Back : CameraFacing.Front;
            info.Orientation = cameraId == 0 ? 90 : 270;
        }

        public static Camera Open(int cameraId)
        {
            if (cameraId < 0 || cameraId >= NumberOfCameras) throw new InvalidOperationException("Fail to connect to camera service");
            // Nothing stops the same camera from being opened twice here, whereas Android throws
            // when the camera is already in use.
            return new Camera(cameraId);
        }

        public Parameters GetParameters() { return parameters.Copy(); }
        /// <summary>
        /// Any sizes or modes are accepted and copied as given, whereas Android throws when a
        /// parameter is not supported.
        /// </summary>
        public void SetParameters(Parameters p) { parameters = p.Copy(); }
        public void SetPreviewTexture(SurfaceTexture surface) { texture = surface; if (surface != null) surface.Producer = this; }
        public void SetPreviewDisplay(Views.ISurfaceHolder holder) { }
        /// <summary>
        /// Display orientation is ignored here, and preview frames are always drawn upright, while
        /// Android rotates the preview by these degrees.
        /// </summary>
        public void SetDisplayOrientation(int degrees) { }
        /// <summary>
        /// This callback and the face detection listener are never called, whereas Android passes
        /// them each preview frame and the detected faces.
        /// </summary>
        public void SetPreviewCallback(IPreviewCallback cb) { }
        public void SetFaceDetectionListener(IFaceDetectionListener listener) { }
        public void StartFaceDetection() { }
        public void StopFaceDetection() { }
        public void Unlock() { }
        public void Reconnect() { }

        // While previewing, a frame is signalled to the preview surface ten times a second, on the main thread.
        public void StartPreview()
        {
            StopPreview();
            previewTimer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref pendingFrame, 1) == 1) return;
                Looper.Post(() =>
                {
                    pendingFrame = 0;
                    if (previewTimer != null) texture?.FrameAvailable();
                });
            }, null, 100, 100);
        }

        public void StopPreview()
        {
            previewTimer?.Dispose();
            previewTimer = null;
        }

        public void Release()
        {
            StopPreview();
            if (texture != null) texture.Producer = null;
            texture = null;
        }

        // The picture arrives on the main thread, and the preview stops, as on a device.
        public void TakePicture(IShutterCallback shutter, IPictureCallback raw, IPictureCallback postview, IPictureCallback jpeg)
        {
            StopPreview();
            var size = parameters.PictureSize;
            byte[] data;
            using (var frame = Frame(size.Height, size.Width, -orientation, size.Height / (float)size.Width))
            using (var enc = frame.Encode(SKEncodedImageFormat.Jpeg, parameters.JpegQuality))
                data = enc.ToArray();
            // Only the JPEG callback is called here, whereas Android also calls the shutter, raw
            // and postview callbacks when they are given.
            Looper.Post(() => jpeg?.OnPictureTaken(data, this));
        }

        // What the preview shows in a view of viewWidth x viewHeight, stretched to width x height as TextureView does.
        internal Bitmap PreviewFrame(int width, int height, int viewWidth, int viewHeight)
        {
            return new Bitmap(Frame(width, height, 0, viewWidth > 0 && viewHeight > 0 ? viewWidth / (float)viewHeight : width / (float)height));
        }

        // The middle of the scene at the given aspect (width/height, upright), scaled to width x height, then turned by
        // degrees (a multiple of 90); black when no scene is set.
        static SKBitmap Frame(int width, int height, int degrees, float aspect)
        {
            bool swap = degrees % 180 != 0;
            var ret = new SKBitmap(swap ? height : width, swap ? width : height, SKColorType.Rgba8888, SKAlphaType.Premul);
            using (var c = new SKCanvas(ret))
            {
                c.Clear(SKColors.Black);
                var scene = Scene?.SKBitmap;
                if (scene == null) return ret;
                float sw = scene.Width, sh = scene.Height;
                if (sw / sh > aspect) sw = sh * aspect; else sh = sw / aspect;
                c.Translate(ret.Width / 2f, ret.Height / 2f);
                c.RotateDegrees(degrees);
                c.DrawBitmap(scene, SKRect.Create((scene.Width - sw) / 2, (scene.Height - sh) / 2, sw, sh), new SKRect(-width / 2f, -height / 2f, width / 2f, height / 2f), Paint.Linear, null);
            }
            return ret;
        }

        public class CameraInfo : Java.Lang.Object
        {
            public CameraFacing Facing;
            public int Orientation;
        }

        public class Size : Java.Lang.Object
        {
            public int Width;
            public int Height;
            public Size(Camera camera, int width, int height) { Width = width; Height = height; }
        }

        public class Face : Java.Lang.Object
        {
            public int Score;
            public Rect Rect;
        }

        public class Parameters : Java.Lang.Object
        {
            public const string FlashModeOff = "off";
            readonly Camera camera;
            int pictureWidth = 1600, pictureHeight = 1200, previewWidth = 960, previewHeight = 720;

            internal Parameters(Camera camera) { this.camera = camera; }
            internal Parameters Copy() { return (Parameters)MemberwiseClone(); }

            public ImageFormatType PictureFormat { get; set; } = ImageFormatType.Jpeg;
            public int JpegQuality { get; set; } = 90;
            public string FlashMode { get; set; } = FlashModeOff;
            /// <summary>
            /// The flash, colour effect and focus mode are only stored, so the frames drawn never
            /// show them, whereas Android applies a chosen effect such as mono.
            /// </summary>
            public string ColorEffect { get; set; } = "none";
            public string FocusMode { get; set; } = "auto";
            public IList<string> SupportedFlashModes { get { return new List<string> { "off", "auto", "on", "torch" }; } }
            public IList<string> SupportedColorEffects { get { return new List<string> { "none", "mono", "negative" }; } }
            public IList<string> SupportedFocusModes { get { return new List<string> { "auto", "continuous-picture" }; } }
            public IList<Size> SupportedPreviewSizes { get { return Sizes(640, 480, 960, 720, 1280, 960, 1440, 1080, 1280, 720, 1920, 1080); } }
            public IList<Size> SupportedPictureSizes { get { return Sizes(640, 480, 1280, 960, 1600, 1200, 2048, 1536, 2592, 1944, 1280, 720, 1920, 1080); } }
            public Size PictureSize { get { return new Size(camera, pictureWidth, pictureHeight); } }
            public Size PreviewSize { get { return new Size(camera, previewWidth, previewHeight); } }
            public void SetPictureSize(int width, int height) { pictureWidth = width; pictureHeight = height; }
            public void SetPreviewSize(int width, int height) { previewWidth = width; previewHeight = height; }

            IList<Size> Sizes(params int[] wh) { return Enumerable.Range(0, wh.Length / 2).Select(i => new Size(camera, wh[2 * i], wh[2 * i + 1])).ToList(); }
        }

        public interface IPictureCallback : IJavaObject { void OnPictureTaken(byte[] data, Camera camera); }
        public interface IFaceDetectionListener : IJavaObject { void OnFaceDetection(Face[] faces, Camera camera); }
        public interface IPreviewCallback : IJavaObject { }
        public interface IShutterCallback : IJavaObject { }
    }
}
