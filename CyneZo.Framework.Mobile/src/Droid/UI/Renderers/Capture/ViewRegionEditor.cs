/*
 * Provides an overlay for adjusting a document's four corners by hand. Four round handle views,
 * tagged 0 to 3 as top-left, top-right, bottom-right and bottom-left, are dragged within the image
 * bounds and joined by lines that stop at the handles' edges. Corner positions are kept in Points
 * in image coordinates and are mapped to and from screen coordinates through imageratio and
 * imageOffset. A touch down adds a Loupe that shows a magnified crop of the image under the
 * dragged handle. Lifting or cancelling removes the loupe and writes the corners, scaled by the
 * resize factors, to the edit view's document.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Droid.Services.Image;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using Color = Android.Graphics.Color;
using View = Android.Views.View;

namespace CyneZo.Framework.Mobile.Droid.UI.Renderers.Capture
{
    public class ViewRegionEditor
        : FrameLayout
    {
        private static LoggingService logger = LoggingService.Instance;

        /// <summary>
        /// Multipliers applied to the image coordinates of each corner when TouchCancel writes them
        /// to the document.
        /// </summary>
        internal float ResizeFactor_x;
        internal float ResizeFactor_y;
        private Color lineColor;
        private int radius;
        /// <summary>
        /// Side length of each square handle view, 50 dp converted to pixels. radius is half of it,
        /// the distance from a handle's top-left to its centre.
        /// </summary>
        private int viewWidth = UIUtils.ConvertDpToPixel(50);

        internal int ImageHeight;
        internal int ImageWidth;

        /// <summary>
        /// Screen position of the image's top-left corner. ToScreenLocation adds it and
        /// ToImageLocation subtracts it.
        /// </summary>
        internal PointF imageOffset = new PointF(0, 0);

        /// <summary>
        /// Image pixels per screen pixel, the same on both axes.
        /// </summary>
        internal float imageratio = 1f;

        private Paint linePaint;

        private Drawable sp;
        private bool activated;
        private View bl;
        private View br;
        private Loupe loupe;
        private bool loupeEnable;

        /// <summary>
        /// Screen Y of this view's top. Touch RawY values are reduced by it to get a Y inside the
        /// view.
        /// </summary>
        private float offsetY;
        private UIImageDocumentEditor parentView;

        /// <summary>
        /// Corner positions in image coordinates, indexed by handle tag. OnLayout fills in defaults
        /// when the list is empty, and TouchMove updates the entry of the handle that moved.
        /// </summary>
        internal List<PointF> Points = new List<PointF>();

        private View tl;

        /// <summary>
        /// Clamping bounds for handle positions, in screen coordinates. TouchMove computes them on
        /// its first call and again while BottomRight.X is 0.
        /// </summary>
        private PointF TopLeft;
        private PointF BottomRight;

        private View tr;

        private View[] views;
        private ImageDocumentEditView dev;

        public ViewRegionEditor(Context context, UIImageDocumentEditor parentView, ImageDocumentEditView dev)
            : base(context)
        {
            this.parentView = parentView;
            this.dev = dev;
            this.lineColor = dev.TouchPointStrokeColor.ToAndroid();
            this.radius = viewWidth >> 1;

            linePaint = new Paint { StrokeCap = Paint.Cap.Round, StrokeWidth = dev.TouchPointStrokeWidth, AntiAlias = true, Color = lineColor };

            sp = UIUtils.CreateRoundBack(dev.TouchPointBackColor.ToAndroid(), lineColor, radius, 2);

            // Raises the loupe radius in steps of the handle radius until it is at least the
            // handle radius. For example, with a handle radius of 25 px, a loupe radius of 10
            // becomes 35. The new value is written back to the edit view.
            while (dev.LoupeRadius < radius)
                dev.LoupeRadius = dev.LoupeRadius + radius;

            // Each tag is the handle's index into both views and Points; TouchMove casts the tag
            // to int to find its entry.
            tl = new View(context) { Tag = 0 };
            tr = new View(context) { Tag = 1 };
            br = new View(context) { Tag = 2 };
            bl = new View(context) { Tag = 3 };
            views = new[] { tl, tr, br, bl };

            foreach (var v in views)
            {
                // All four handles share one round background drawable.
                v.SetBackgroundDrawable(sp);
                v.Touch += OnTouch;
                this.AddView(v);
            }
            // FrameLayout skips OnDraw by default, so this is needed for the connecting lines to
            // be drawn.
            this.SetWillNotDraw(false);

            // The Loupe constructor sets the static Size and WindowOffset that OnLayout and
            // UpdateLoupe later read.
            loupe = new Loupe(context, dev);
        }

        public bool Activated
        {
            get { return activated; }
            set
            {
                activated = value;
                var state = value ? ViewStates.Visible : ViewStates.Invisible;
                // No redraw is requested when this is set to false, so the lines disappear at the
                // next draw, when OnDraw sees activated is false.
                views.ForEach(x => x.Visibility = state);
                if (value)
                    Invalidate();
            }
        }

        internal PointF[] GetCurrentImageEdge()
        {
            // A handle's centre is its top-left plus radius, converted to image coordinates. The
            // corners come back in tag order: tl, tr, br, bl.
            return views.Select(x => ToImageLocation(x.GetX() + radius, x.GetY() + radius)).ToArray();
        }

        protected override void Dispose(bool disposing)
        {
            loupe.Dispose();
            if (views != null)
            {
                foreach (var view in views)
                {
                    if (view != null)
                        view.Dispose();
                }
            }
            if (this.Points != null)
            {
                // The PointF entries wrap Java objects, so each one is disposed before the list is
                // emptied.
                Points.ForEach(x =>
                {
                    if (x != null)
                        x.Dispose();
                });
                this.Points.Clear();
            }

            base.Dispose(disposing);
        }

        protected override void OnDraw(Canvas canvas)
        {
            if (activated)
            {
                base.OnDraw(canvas);

                int next = 0;
                // Draws the sides tl–tr, tr–br, br–bl and bl–tl. Each side is shortened by radius
                // at both ends, so the line stops at the handle circles instead of crossing them.
                for (int i = 0; i < 4; i++)
                {
                    next = i == 3 ? 0 : i + 1;

                    View left = null, right = null;

                    // The endpoints are ordered by X so the trim offsets point inward. A vertical
                    // closing side is swapped again, because the vertical trim expects the upper
                    // end first.
                    if (ViewExtensions.Center_X(views[i]) <= ViewExtensions.Center_X(views[next]))
                    {
                        left = views[i];
                        right = views[next];
                    }
                    else
                    {
                        left = views[next];
                        right = views[i];
                    }

                    if (i == 3 && ViewExtensions.Center_X(left) == ViewExtensions.Center_X(right))
                    {
                        var tmp = left;
                        left = right;
                        right = tmp;
                    }

                    PointF p1, p2;

                    float p1x = ViewExtensions.Center_X(left);
                    float p1y = ViewExtensions.Center_Y(left);
                    float p2x = ViewExtensions.Center_X(right);
                    float p2y = ViewExtensions.Center_Y(right);
                    // A vertical side is trimmed along Y, and a horizontal side along X.
                    if (p1x == p2x)
                    {
                        p1 = new PointF(p1x, p1y + radius);
                        p2 = new PointF(p2x, p2y - radius);
                    }
                    else if (p1y == p2y)
                    {
                        p1 = new PointF(p1x + radius, p1y);
                        p2 = new PointF(p2x - radius, p2y);
                    }
                    else
                    {
                        // For a slanted side the trim is radius along the line. The cosine and
                        // sine of its angle give the X and Y parts, and side makes the Y part
                        // follow the line up or down. Example: radius 25 on a 45° side trims about
                        // 17.7 px on each axis.
                        float side = p2y > p1y ? 1 : -1;
                        var angle = (float)Math.Atan(Math.Abs((p2y - p1y) / (p2x - p1x)));
                        var y = side * radius * (float)Math.Sin(angle);
                        var x = radius * (float)Math.Cos(angle);

                        p1 = new PointF(x + p1x, y + p1y);
                        p2 = new PointF(p2x - x, p2y - y);
                    }

                    canvas.DrawLine(p1.X, p1.Y, p2.X, p2.Y, linePaint);
                }
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            try
            {
                var width = r - l;
                var height = b - t;

                // With no points set, the handles start 100 px in from each corner of the view, in
                // the order of the handle tags: tl, tr, br, bl.
                if (this.Points.Count == 0)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        // These values go through ToScreenLocation below, so they are image
                        // coordinates. Example: a 1000x1600 view gives (100,100), (900,100),
                        // (900,1500) and (100,1500).
                        this.Points.Add(new PointF(i == 0 || i == 3 ? 100 : width - 100, (i < 2 ? 100 : height - 100)));
                    }
                }

                var array = new int[2];
                
                // array[1] is this view's Y on screen, which OnTouch uses to make raw touch Y
                // values relative to this view.
                this.GetLocationOnScreen(array);
                offsetY = array[1];

                for (int i = 0; i < views.Length; i++)
                {
                    var v = views[i];
                    // Each handle is laid out at the origin at full handle size. TouchMove then
                    // places it with SetX/SetY, which also clamps it to the image bounds.
                    v.Layout(0, 0, viewWidth, viewWidth);
                    var p = ToScreenLocation(Points[i]);


                    TouchMove(v, p.X, p.Y);
                }

                // The extra 2 px fit the loupe's drawing rect, which starts at 1 and ends at Size.
                loupe.Layout(0, 0, Loupe.Size + 2, Loupe.Size + 2);
            }
            catch (Exception ex)
            {
                logger.D("ViewRedionEditor=>OnLayout", ex.ToString());
            }
        }

        private void OnTouch(object sender, View.TouchEventArgs e)
        {
                if (e.Event.Action == MotionEventActions.Down)
                {
                    // Raw coordinates are relative to the screen. Only Y is shifted, by the top of
                    // this view.
                    TouchBegin(sender as View, e.Event.RawX, e.Event.RawY - offsetY);
                    return;
                }
                // A touch a parent cancels ends like one the finger lifts.
                if (e.Event.Action == MotionEventActions.Up || e.Event.Action == MotionEventActions.Cancel)
                {
                    TouchCancel(sender as View);
                    return;
                }
                if (e.Event.Action == MotionEventActions.Move)
                {
                    TouchMove(sender as View, e.Event.RawX, e.Event.RawY - offsetY);
                }
        }

        private PointF ToImageLocation(float sx, float sy)
        {
            // Example: with imageratio 2 and offset (40,100), screen point (240,300) maps to image
            // point (400,400), and ToScreenLocation maps it back.
            var x = imageratio * (sx - imageOffset.X);
            var y = imageratio * (sy - imageOffset.Y);
            return new PointF(x, y);
        }

        private PointF ToScreenLocation(PointF p)
        {
            var sx = p.X / imageratio + imageOffset.X;
            var sy = p.Y / imageratio + imageOffset.Y;
            return new PointF(sx, sy);
        }

        private void TouchBegin(View view, float x, float y)
        {
            loupeEnable = true;
            // The loupe is added on each touch down and removed in TouchCancel, so every down must
            // be followed by an up or a cancel.
            this.AddView(loupe);

            // For the top-left handle, the loupe's left edge is placed one loupe radius right of
            // this view's centre and its bottom at the centre. For any other handle, the loupe is
            // centred on this view's centre.
            loupe.SetCenter(this.GetX(), this.GetY(), Width, Height, view == views[0]);
        }

        private void TouchCancel(View view)
        {
            loupeEnable = false;
            loupe.RemoveFromParent();
            // Writes the corners in tl, tr, br, bl order.
            dev.Document.DetectedPoints = this.GetCurrentImageEdge().Select(x => new Xamarin.Forms.Point(x.X * ResizeFactor_x, x.Y * ResizeFactor_y)).ToArray();
        }

        private void TouchMove(View view, float x, float y)
        {
            // The bounds are computed here, not in the constructor, because the image offset,
            // ratio and size are set on this view after it is built. TopLeft is moved up and left
            // by radius so that a handle's centre can reach the image edge.
            if (BottomRight == null || BottomRight.X == 0)
            {
                TopLeft = ToScreenLocation(new PointF(0, 0));
                BottomRight = ToScreenLocation(new PointF(ImageWidth, ImageHeight));
                TopLeft.X -= radius;
                TopLeft.Y -= radius;
            }

            // x and y are the wanted centre. Subtracting radius gives the handle's top-left, which
            // is clamped so the centre stays inside the image. Example: with the image spanning
            // (40,100) to (540,900) on screen and radius 25, a touch at (10,950) gives left 15 and
            // top 875, so the centre is at (40,900).
            var left = Math.Max(TopLeft.X, x - radius);
            var top = Math.Max(TopLeft.Y, y - radius);

            left = Math.Min(BottomRight.X - radius, left);
            top = Math.Min(BottomRight.Y - radius, top);

            view.SetX(left);
            view.SetY(top);

            if (view.Tag != null)
            {
                var index = (int)view.Tag;
                // Stores the clamped centre rather than the raw touch point.
                Points[index] = ToImageLocation(view.GetX() + radius, view.GetY() + radius);
            }

            Invalidate();
            if (loupeEnable)
            {
                UpdateLoupe(view);
            }
        }


        private void UpdateLoupe(View x)
        {
            try
            {
                var center = ToImageLocation(x.GetX() + radius, x.GetY() + radius);

                // Takes a square of WindowWidth image pixels centred on the handle. The loupe
                // scales it up to Size.
                var rect = new RectF(center.X - Loupe.WindowOffset, center.Y - Loupe.WindowOffset, center.X + Loupe.WindowOffset, center.Y + Loupe.WindowOffset);
                if (rect.Width() == 0 || rect.Height() == 0) return;
                // The loupe scales the crop and then disposes it, so it is not used again here.
                loupe.SetImage(ImageProcessingService.Crop(parentView.editImage, new PointF[] { new PointF(rect.Left, rect.Top), new PointF(rect.Right, rect.Top), new PointF(rect.Right, rect.Bottom), new PointF(rect.Left, rect.Bottom) }, -1));
            }
            catch (Exception ex)
            {
                logger.E("UpdateLoupe", ex);
            }
        }
    }

    public class Loupe : View
    {
        /// <summary>
        /// WindowWidth image pixels are stretched over Size view pixels, so the loupe magnifies by
        /// this factor.
        /// </summary>
        private static float Scalefactor = 2f;
        /// <summary>
        /// These are static so ViewRegionEditor can read them, and each new Loupe overwrites them.
        /// Example: a loupe radius of 60 gives Size 120, WindowWidth 60 and WindowOffset 30.
        /// </summary>
        internal static int Size;
        internal static float WindowOffset;
        internal static float WindowWidth;
        private Bitmap bitmap;
        private ImageDocumentEditView dev;
        private int line_S;
        private int line_E;
        private int lineradius;
        private Paint paint = new Paint { AntiAlias = true };
        private Paint paint_line;
        private RectF rect;
        private BitmapShader shader;
        private Drawable sp;

        public Loupe(Context ctx, ImageDocumentEditView dev) : base(ctx)
        {
            this.dev = dev;
            Size = dev.LoupeRadius << 1;
            WindowWidth = Size / Scalefactor;
            WindowOffset = WindowWidth / 2.0f;
            // The crosshair arms run from half the loupe radius to one and a half radii, centred
            // on the loupe. For a radius of 60 they run from 30 to 90.
            line_S = dev.LoupeRadius >> 1;
            line_E = line_S + dev.LoupeRadius;
            lineradius = dev.LoupeRadius / 5;
            rect = new RectF(1, 1, Size, Size);
            sp = UIUtils.CreateRoundBack(Color.Transparent, Color.White, dev.LoupeRadius + 4, 2);
            paint_line = new Paint
            {
                AntiAlias = true,
                Color = Color.White,
                StrokeWidth = dev.TouchPointStrokeWidth,
            };
            SetBackgroundDrawable(sp);
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            // Until SetImage gives the loupe an image (a tap without a move), only its background
            // is drawn.
            if (bitmap == null)
                return;
            if (shader != null)
                shader.Dispose();
            // A new shader is built on every draw because SetImage may have replaced the bitmap,
            // and the previous shader is disposed first.
            shader = new BitmapShader(bitmap, Shader.TileMode.Clamp, Shader.TileMode.Clamp);
            paint.SetShader(shader);
            // A rounded square whose corner radius is half its side, so the image is drawn as a
            // circle.
            canvas.DrawRoundRect(rect, dev.LoupeRadius, dev.LoupeRadius, paint);
            canvas.DrawLine(dev.LoupeRadius, line_S, dev.LoupeRadius, line_E, paint_line);
            canvas.DrawLine(line_S, dev.LoupeRadius, line_E, dev.LoupeRadius, paint_line);
        }

        public void SetImage(Bitmap src)
        {
            ImageProcessingService.DisposeImage(bitmap);
            // The previous bitmap is released first. The source is disposed after scaling, so
            // callers must not use it afterwards.
            bitmap = Bitmap.CreateScaledBitmap(src, Size, Size, true);
            Invalidate();
            ImageProcessingService.DisposeImage(src);
        }

        internal void SetCenter(float x, float y, float width, float height, bool isTopLeft)
        {
            if (isTopLeft)
            {
                SetX(x + width / 2f + dev.LoupeRadius);
                SetY(y + height / 2f - Size);
                return;
            }
            SetX(x + width / 2f - dev.LoupeRadius);
            SetY(y + height / 2f - dev.LoupeRadius);
        }

        protected override void Dispose(bool disposing)
        {
            ImageProcessingService.DisposeImage(bitmap);
            if (shader != null)
                shader.Dispose();
            base.Dispose(disposing);
        }
    }
}
