/*
 * Shows a PDF file as a vertical strip of page images inside a ScrollView. The native control is a
 * ScrollView holding a vertical LinearLayout. Whenever the element's file path is set or changes,
 * the file is opened read-only with Android's PdfRenderer. Each page is drawn into its own bitmap
 * and ImageView and appended to the layout, and then the renderer and descriptor are closed again.
 * The pinch and tap listener classes turn touch input into a clamped zoom animation on the scroll
 * view.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics.Pdf;
using Android.OS;
using Java.IO;
using Android.Graphics;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CyneZo.Framework.Mobile.UI.Controls.PDFView), typeof(CyneZo.Framework.Mobile.Droid.UI.Renderers.Controls.PDFViewRenderer))]
namespace CyneZo.Framework.Mobile.Droid.UI.Renderers.Controls
{
    using CyneZo.Framework.Mobile.UI.Controls;
	
    public class PDFViewRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<PDFView, ScrollView>
    {
        private ScaleGestureDetector mScaleDetector;
        private float mScale = 1f;

        private GestureDetector gestureDetector;
		

        PdfRenderer mPdfRenderer;
        ParcelFileDescriptor mFileDescriptor;

        LinearLayout layout;
		ImageView mImageView;
        ScrollView mScrollView;

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<PDFView> e)
        {
            base.OnElementChanged(e);
			if (e.NewElement != null)
            {
                if (Control == null)
                {
                    mScrollView = new ScrollView(Context);
                    mScrollView.SetBackgroundColor(Android.Graphics.Color.AliceBlue);

                    layout = new LinearLayout(Context);
                    layout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                    layout.Orientation = Orientation.Vertical;

                    mScrollView.AddView(layout);

                    SetNativeControl(mScrollView);
                }
                // Pages are rendered once the native control exists, so the layout they are
                // added to is already in place; a reused renderer shows the new element's file.
                UpdatePath();
            }
        }
		
        /// <summary>
        /// Each touch event goes to the base view first and then to the scale and gesture
        /// detectors, in that order.
        /// </summary>
        private void MScrollView_Touch(object sender, TouchEventArgs e)
        {
            base.OnTouchEvent(e.Event);
            mScaleDetector.OnTouchEvent(e.Event);
            gestureDetector.OnTouchEvent(e.Event);
        }
		
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName.Equals(PDFView.PDFFileProperty.PropertyName)) { 
                UpdatePath();
            }   
        }

        /// <summary>
        /// A null, empty or whitespace path does nothing, so the pages already shown stay. The
        /// finally block releases the renderer and descriptor even when drawing a page throws; the
        /// finished bitmaps no longer need them.
        /// </summary>
        private void UpdatePath()
        {
            if (!string.IsNullOrWhiteSpace(Element.PDFFile))
            {
                // The earlier file's pages are removed first, so only the new file's pages show.
                layout.RemoveAllViews();
                openRenderer();
                try
                {
                    showPage();
                }
                finally
                {
                    closeRenderer();
                }
            }
        }

        /// <summary>
        /// ParcelFileDescriptor.Open throws when the file can't be opened, so a bad path fails
        /// here, before UpdatePath enters its try block.
        /// </summary>
        void openRenderer()
        {
            File file = new File(Element.PDFFile);
            if (file != null)
            {
                mFileDescriptor = ParcelFileDescriptor.Open(file, ParcelFileMode.ReadOnly);
                if (mFileDescriptor != null)
                {
                    mPdfRenderer = new PdfRenderer(mFileDescriptor);
                }
            }
        }

        /// <summary>
        /// The renderer is closed before the descriptor it reads from, and both fields keep
        /// pointing at the closed objects until the next open.
        /// </summary>
        void closeRenderer()
        {
            mPdfRenderer.Close();
            mFileDescriptor.Close();
        }

        /// <summary>
        /// Each bitmap takes the page's size in points as pixels. For example, a 612 × 792 page
        /// gives a 612 × 792 ARGB bitmap of about 1.9 MB at 4 bytes per pixel, and every page's
        /// bitmap stays held by the layout.
        /// </summary>
        void showPage()
        {
            int pageCount = getPageCount();
            for (int i = 0; i < pageCount; i++)
            {
                var page = mPdfRenderer.OpenPage(i);
                var bitmap = Bitmap.CreateBitmap(page.Width, page.Height, Bitmap.Config.Argb8888);
                // With no clip and no transform, the whole page is drawn scaled to fill the
                // bitmap.
                page.Render(bitmap, null, null, PdfRenderMode.ForDisplay);
                mImageView = new ImageView(base.Context);
                mImageView.SetScaleType(ImageView.ScaleType.FitCenter);
                mImageView.SetImageBitmap(bitmap);
                // With FitCenter and adjusted bounds, the view's height follows the bitmap's
                // aspect ratio at the layout's width.
                mImageView.SetAdjustViewBounds(true);
                mImageView.CropToPadding = false;
                layout.AddView(mImageView);
                // A PdfRenderer allows only one open page at a time, so each page is closed before
                // the next OpenPage.
                page.Close();
                page.Dispose();
            }
        }

        public int getPageCount()
        {
            return mPdfRenderer.PageCount;
        }

        /// <summary>
        /// Returning true from OnDown keeps the detector receiving the rest of the gesture, and
        /// double taps are consumed with no other effect.
        /// </summary>
        private class GestureListener : GestureDetector.SimpleOnGestureListener
        {
            public override bool OnDown(MotionEvent e)
            {
                return true;
            }

            public override bool OnDoubleTap(MotionEvent e)
            {
                return true;
            }
        }

        /// <summary>
        /// Keeps its own running scale, clamped to 0.5–3.0, and applies each pinch step to the
        /// scroll view as an instant animation.
        /// </summary>
        private class PScaleGestureListener : ScaleGestureDetector.SimpleOnScaleGestureListener
        {
            private ScrollView layout;

            internal float MinScale = 0.5f;
            internal float MaxScale = 3.0f;
            private float mScale = 1f;

            public PScaleGestureListener(ScrollView layout)
            {
                this.layout = layout;
            }
            public override bool OnScale(ScaleGestureDetector detector)
            {

                // The step is 1 minus the detector's factor, and the view is drawn at 1/mScale.
                // For example, from 1.0 a spread giving a factor of 1.2 yields mScale 0.8 and a
                // drawn scale of 1.25.
                float diff = 1.0f - detector.ScaleFactor;
                float prevScale = mScale;
                mScale += diff;
                mScale = Math.Max(mScale, MinScale);
                mScale = Math.Min(mScale, MaxScale);

                // A zero-length animation with FillAfter jumps from the previous to the new scale
                // around the pinch focus point and keeps that scale applied.
                var scale = new Android.Views.Animations.ScaleAnimation(1f / prevScale, 1f / mScale, 1f / prevScale, 1f / mScale, detector.FocusX, detector.FocusY);
                scale.Duration = 0;
                scale.FillAfter = true;
                layout.StartAnimation(scale);

                return true;
            }
        }


    }
}
