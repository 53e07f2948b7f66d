/*
 * Draws a detected document outline over a camera preview as a closed polygon, optionally filled.
 * UpdatePoint receives corner points in image pixels, scales them into view coordinates with
 * ratios fixed on the first call after layout, stores the result and posts a redraw to the UI
 * thread. Clear drops the points and also posts a redraw. Draw takes one snapshot of the stored
 * array and strokes each edge, joining the last point back to the first. Stroke and fill colours
 * and the stroke width come from the ImageDocumentCameraView passed to the constructor.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using CyneZo.Framework.Logging;
using Point = Android.Graphics.PointF;

namespace CyneZo.Framework.Mobile.Droid.UI.Renderers.Capture
{
    using System.Collections.Generic;
    using System.Linq;
    using CyneZo.Framework.Mobile.UI.ImageProcessing;

    using Xamarin.Forms.Platform.Android;

    internal class EdgeView
        : View
    {
        /// <summary>
        /// Image pixels per view pixel on each axis. They stay 1 until UpdatePoint computes them,
        /// so points pass through unscaled until the view has a size.
        /// </summary>
        private float imageratio_x = 1f;
        private float imageratio_y = 1f;
        private ImageDocumentCameraView dcView;
        private bool inited;
        private bool isUpdating;
        private Paint paint;
        /// <summary>
        /// Outline in view coordinates. UpdatePoint replaces it as a whole and Clear sets it to
        /// null. Draw skips drawing while it is null or empty.
        /// </summary>
        private Point[] points;
        /// <summary>
        /// Created only when the camera view asks for a filled outline, and null otherwise. Draw
        /// checks the same flag before using it.
        /// </summary>
        private Paint paintFill;
        private LoggingService logger = LoggingService.Instance;

        /// <summary>
        /// Runtime constructor for wrapping an existing Java object. It sets none of the fields
        /// that the other constructor sets.
        /// </summary>
        public EdgeView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public EdgeView(Context ctx, ImageDocumentCameraView dcView)
            : base(ctx)
        {
            this.dcView = dcView;
            paint = new Paint { StrokeCap = Paint.Cap.Round, StrokeWidth = dcView.EdgeStrokeWidth, AntiAlias = true, Color = dcView.DetectedDocumentStrokeColor.ToAndroid() };
            if (dcView.DetectedDocumentShouldFillRect) {
                paintFill = new Paint { Color = dcView.DetectedDocumentFillColor.ToAndroid() };
                paintFill.SetStyle(Paint.Style.FillAndStroke);
            }
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            // The camera thread may replace or clear the field while this draws, so one copy is
            // used.
            var points = this.points;
            if (points != null && points.Length > 0)
            {
                Path path = new Path();
                path.MoveTo(points[0].X, points[0].Y);
                int next = 0;
                // Each point i joins point i+1, and the last point joins point 0. Four points
                // therefore give four edges and a closed path, and a single point draws a
                // zero-length line.
                for (var i = 0; i < points.Length; i++)
                {
                    next = i + 1;
                    if (next == points.Length)
                        next = 0;
                    canvas.DrawLine(points[i].X, points[i].Y, points[next].X, points[next].Y, this.paint);
                    path.LineTo(points[next].X, points[next].Y);
                }
                // The fill is painted after the edge lines, so it lies on top of them.
                if (dcView.DetectedDocumentShouldFillRect) {
                    canvas.DrawPath(path, paintFill);
                }
            }
        }

        internal void Clear()
        {
            // Cleared at once, so any Draw from here on draws nothing, even before the posted
            // invalidate runs.
            points = null;
            try
            {
                // Invalidate is posted to the UI thread. The disposed check is repeated inside the
                // callback because the view may be disposed before the callback runs. Any
                // exception from posting is swallowed.
                if (!this.IsDisposedOrNull())
                    UIUtils.MainActivity.RunOnUiThread(
                        () =>
                        {
                            if (!this.IsDisposedOrNull())
                                Invalidate();
                        });
            }

            catch (Exception)
            {
            }
        }

        internal void UpdatePoint(int imgWidth, int imgHeight, System.Collections.Generic.IList<Point> pts)
        {
            // A call that arrives while another is in progress, or that has no points, is dropped,
            // and the previous outline stays on screen.
            if (isUpdating || pts.Count <= 0)
                return;
            isUpdating = true;

            if (this.IsDisposedOrNull())
            {
                this.logger.D("EdgeView=>UpdatePoint", "this is disposed");
                isUpdating = false;
                return;
            }

            // The image-to-view ratio is worked out once from the first frame after layout. If the
            // view's size or the image size changes later, the outline is drawn out of scale.
            if (!inited && this.Width > 0 && this.Height > 0)
            {
                try
                {
                    // Example: a 1920x1080 image in a 960x540 view gives ratios of 2 and 2, so
                    // image point (400, 300) maps to (200, 150).
                    imageratio_x = imgWidth / (float)this.Width;
                    imageratio_y = imgHeight / (float)this.Height;
                }
                catch (Exception)
                { }
                // From here on the ratios stay fixed for the life of the view.
                inited = true;
            }
           
            // Built as a new array, so the snapshot an in-progress Draw holds is never changed
            // under it.
            points = pts.Select(x => this.ToScreenLocation(x)).ToArray();

            UIUtils.MainActivity.RunOnUiThread(
                () =>
                {
                    if(!this.IsDisposedOrNull())
                     Invalidate();
                });
            // Reset right after posting rather than after the redraw, so the next frame can
            // replace the points while a redraw is still pending.
            isUpdating = false;
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the stroke paint and each stored point before the base view is disposed.
            paint.Dispose();
            if (points != null)
                this.points.ForEach(x =>
                {
                    if (x != null)
                        x.Dispose();
                });

            base.Dispose(disposing);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);
        }

        private Point ToScreenLocation(Point p)
        {
            // Dividing by the image-per-view ratio turns image pixels into view pixels.
            var sx = p.X / imageratio_x;
            var sy = p.Y / imageratio_y;
            return new Point(sx, sy);
        }
    }
}
