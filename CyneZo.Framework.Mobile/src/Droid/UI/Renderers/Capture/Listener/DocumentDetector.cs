/*
 * Runs document detection on camera frames on a thread-pool task. Each Detect call broadcasts
 * Detecting and sizes the working images once on first use. It then measures sharpness and
 * luminosity, and runs document detection only when the view reports the brightness as Fit. It
 * broadcasts the resulting state, disposes the frame and hands the detected corners, or null, to
 * OnDetected.
 */
using System;
using System.Collections.Generic;
using Android.Content.Res;
using Android.Graphics;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using CyneZo.Framework.Mobile.Services.Message;
using System.Threading.Tasks;
using System.Threading;
using CyneZo.Framework.Mobile;

namespace CyneZo.Framework.Mobile.Droid.UI.Renderers.Capture.Listener
{
    public class DocumentDetector : IDisposable
    {
        private ImageDocumentCameraView dcView;
        private GLCameraPreviewer preview;

        string LogCate = typeof(DocumentDetector).Name;
        float convRX = 1;
        float convRY = 1;
        /// <summary>
        /// While the current time is before this value, DetectImage is called with true. A score
        /// above 0.05 pushes it forward by DetectionDelay.
        /// </summary>
        DateTime detectExp = DateTime.Today;
        /// <summary>
        /// -1 means the working size has not been set yet. Detect calls SetupWorkSize while it is
        /// negative.
        /// </summary>
        float ResizeFactor = -1;
        LoggingService logger = LoggingService.Instance;
        bool isenabled = true;
        internal bool Enable
        {
            get
            {
                return isenabled;
            }
            set
            {
                // The token is cancelled only when detection was enabled and the tracked task is
                // running. The new value is stored either way.
                if (isenabled && DetectTask != null && DetectTask.Status == TaskStatus.Running)
                {
                    tokenSource.Cancel();
                    logger.D(this.GetType().Name, "Task is Canceled.");
                }
                isenabled = value;
            }
        }
        public DocumentDetector(GLCameraPreviewer gLCameraPreviewer, ImageDocumentCameraView dcView)
        {
            this.preview = gLCameraPreviewer;
            this.dcView = dcView;
        }
        public void Dispose()
        {
            // Disposing only disables detection, which may cancel the token as described in the
            // setter.
            Enable = false;
        }
        /// <summary>
        /// Picks the detection width from the screen width and density, then derives the other
        /// sizes from it. For a 1080x1920 screen at density 3, the width is 720 and the factor is
        /// 720/1080 ≈ 0.667. That gives an edit image of 720x960, a detection height of 1280,
        /// convRX = 1 and convRY = 960/1280 = 0.75.
        /// </summary>
        private void SetupWorkSize()
        {
            var ow = UIUtils.ScreenWidthPX;
            var oh = UIUtils.ScreenHeightPX;
            if (UIUtils.Metrics.Density < 2)
            {
                preview.decImageWidth = ow;
            }
            else if (ow <= 512)
            {
                preview.decImageWidth = ow;
            }
            else if (ow <= 1024)
            {
                preview.decImageWidth = 512;
            }
            else if (ow <= 1440)
            {
                preview.decImageWidth = 720;
            }
            else
            {
                preview.decImageWidth = ow * 2;
                ResizeFactor = 2f;
            }
            // Recomputes the factor for every branch, overriding the value set in the
            // widest-screen branch. That branch still yields 2.
            ResizeFactor = preview.decImageWidth / (float)ow;

            Services.Image.ImageProcessingService.EditImageWidth = preview.decImageWidth;
            Services.Image.ImageProcessingService.EditImageHeight = Services.Image.ImageProcessingService.EditImageWidth * 4 / 3;

            preview.decImageHeight = (int)(oh * ResizeFactor);
            convRX = Services.Image.ImageProcessingService.EditImageWidth / (float)preview.decImageWidth;
            convRY = Services.Image.ImageProcessingService.EditImageHeight / (float)preview.decImageHeight;
        }

        Task DetectTask;
        internal Action<List<PointF>> OnDetected;
        /// <summary>
        /// Passed to Task.Run in Detect. Once it is cancelled, tasks that have not started yet do
        /// not run.
        /// </summary>
        CancellationTokenSource tokenSource = new CancellationTokenSource();

        public Task Detect(Bitmap scr)
        {
            return Task.Run(async () =>
            {
                try
                {
                    MessageCenter.Broadcast(LogCate, DocumentDetectState.Detecting);

                    if (ResizeFactor < 0)
                        SetupWorkSize();

                    var res = await Services.Image.ImageProcessingService.CalcSharpnessdAndLuminosity(scr);
                    dcView.Sharpness = res.Item1;
                    dcView.Luminosity = res.Item2;
                    List<Android.Graphics.PointF> detected = null;
                    if (dcView.CheckBrightness() == BrightnessState.Fit)
                    {
                        var ddres = await Services.Image.ImageProcessingService.DetectImage(scr
                        , DateTime.Now < detectExp);
                        dcView.DocumentDetectedScore = ddres.Item1;
                        detected = ddres.Item2;
                        if (dcView.DocumentDetectedScore > 0.05000000074505806)
                            detectExp = DateTime.Now.Add(dcView.DetectionDelay);
                        MessageCenter.Broadcast(LogCate,
                            detected == null || detected.Count == 0 ? DocumentDetectState.NotDetected : DocumentDetectState.Detected);
                    }
                    else
                    {
                        logger.I(this.GetType().Name, "Ignore detection cause the brightness is out of range.");
                        MessageCenter.Broadcast(LogCate, DocumentDetectState.LightRange);
                    }
                    // The detector owns the frame and disposes it on both the success and error
                    // paths.
                    Services.Image.ImageProcessingService.DisposeImage(scr);
                    // Receives null when brightness was out of range and detection was skipped.
                    if (OnDetected != null) OnDetected(detected);
                    GC.Collect();
                }
                catch (Exception e)
                {
                    logger.E(this.GetType().Name, e);
                    Services.Image.ImageProcessingService.DisposeImage(scr);
                    MessageCenter.Broadcast(LogCate, DocumentDetectState.Error);
                }
            }, tokenSource.Token);

        }
    }
}
