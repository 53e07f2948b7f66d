/*
 * Lets the user adjust and crop a captured document image on Android. The original is loaded from
 * the view's document according to its sheet type and scaled into a fixed-width edit copy. That
 * copy is shown in an ImageView under a ViewRegionEditor, whose corner points are the document's
 * detected points divided by the scale factors. OnCrop cuts the full-size original with the
 * document's points and swaps the overlay for the result, and OnEdit brings the overlay back.
 * OnApply stores the crop in the form the sheet type requires, and a Document property change
 * reloads everything until OnCancel unsubscribes and disposes the view.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Devices;
using CyneZo.Framework.Mobile.Droid.Services.Image;
using CyneZo.Framework.Mobile.Droid.UI.Extensions;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using Xamarin.Forms;
using Point = Xamarin.Forms.Point;

namespace CyneZo.Framework.Mobile.Droid.UI.Renderers.Capture
{
    public class UIImageDocumentEditor : ViewGroup, INativDocumentEditor
    {
        static string LogCate = typeof(UIImageDocumentEditor).Name;
        /// <summary>
        /// The full-size image that OnCrop cuts from; editImage is only its display copy.
        /// </summary>
        public Bitmap OriginalImage;
        internal Bitmap editImage;
        internal ImageView imgView;
        /// <summary>
        /// The latest crop; each OnCrop releases the previous one before replacing it.
        /// </summary>
        public Bitmap CroptedImage;
        ImageDocumentEditView editor;
        ViewRegionEditor editView;
        FrameLayout pLayout;
        private LoggingService logger = LoggingService.Instance;
        IDeviceUtils deviceUtils;
        public UIImageDocumentEditor(Context context, ImageDocumentEditView editor) : base(context)
        {
            deviceUtils = ServiceRepository.GetService<IDeviceUtils>();
            pLayout = new FrameLayout(context);
            SetBackgroundColor(Android.Graphics.Color.Transparent);
            this.editor = editor;

            imgView = new ImageView(context);
            pLayout.AddView(imgView);
            editView = new ViewRegionEditor(context, this, editor);
            pLayout.AddView(editView);
            AddView(pLayout);

            // Subscribed here and removed only in OnCancel.
            editor.PropertyChanged += OnImageSourceChanged;
            if (editor.Document != null)
                UpdateBitmap(true);
            logger.I(LogCate, "{0} is created.", LogCate);
        }

        private void OnImageSourceChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ImageDocumentEditView.DocumentProperty.PropertyName)
                UpdateBitmap(true);
        }

        /// <summary>
        /// Rebuilds OriginalImage, editImage, the scale factors and the overlay points from the
        /// current document, then enters edit mode unless continueEdit is false, which OnEdit
        /// passes to avoid calling itself again.
        /// </summary>
        void UpdateBitmap(bool continueEdit = true)
        {
            try
            {
                OriginalImage = null;
                if (editor.Document != null)
                {
                    switch (editor.Document.SheetType)
                    {
                        // An Edittable sheet holds a file path, the form the camera's album and
                        // Edittable paths store, and it is read back through ReadEncryptedBitmap.
                        case ImageSheetType.Edittable:
                            OriginalImage = ImageProcessingService.ReadEncryptedBitmap(editor.Document.OriginalImage.ToString());
                            break;
                        case ImageSheetType.Completed:
                            OriginalImage = editor.Document.OriginalImage as Bitmap;
                            break;
                        default:
                            OriginalImage = ImageProcessingService.BufferToBitmap((byte[])editor.Document.OriginalImage);
                            break;
                    }
                }
                logger.I(LogCate, "Create original image.");
            }
            catch (System.Exception ex)
            {
                logger.E(LogCate, ex);
                throw new ArgumentException("Original image must be defined at first.", ex);
            }
            if (OriginalImage == null)
                throw new System.IO.InvalidDataException("Original Image can not be null.");
            // The edit copy has a fixed width and keeps the aspect ratio; e.g. if the edit width
            // were 800, a 4000 x 3000 original would become 800 x 600.
            // Without a detected preview frame (album path) the edit width is still -1: use the screen's.
            var editWidth = ImageProcessingService.EditImageWidth > 0 ? ImageProcessingService.EditImageWidth : UIUtils.ScreenWidthPX;
            editImage = Bitmap.CreateScaledBitmap(OriginalImage, editWidth, (int)(OriginalImage.Height * (float)editWidth / OriginalImage.Width), true);
            logger.I(LogCate, "Create edit image {0} X {1}.", editImage.Width, editImage.Height);
            // The factors map edit-copy pixels back to the original; in the 4000 x 3000 example
            // both are 5, so a detected point at (2000, 1500) is drawn at (400, 300).
            editView.ResizeFactor_x = (float)OriginalImage.Width / editImage.Width;
            editView.ResizeFactor_y = (float)OriginalImage.Height / editImage.Height;
            // When the document has no points, detection runs on the full original; if that also
            // finds nothing, a frame inset 10 pixels at the top and left and 20 at the right and
            // bottom is used.
            if (editor.Document.DetectedPoints == null || editor.Document.DetectedPoints.Count() == 0)
            {
                logger.I(LogCate, "no detected points in the image, re-detect.");
                editor.Document.DetectedPoints = Detection.Detect(OriginalImage)
                    .Select(x => x.ToPoint()).ToArray();
            }
            if (editor.Document.DetectedPoints == null || editor.Document.DetectedPoints.Count() == 0)
                editor.Document.DetectedPoints = new[] { new Point(10, 10), new Point(OriginalImage.Width - 20, 10), new Point(OriginalImage.Width - 20, OriginalImage.Height - 20), new Point(10, OriginalImage.Height - 20) };
            // Overlay points are in edit-copy coordinates, while the document's stay in original
            // coordinates.
            editView.Points = editor.Document.DetectedPoints
          .Select(x => new PointF((float)x.X / editView.ResizeFactor_x,
                                 (float)x.Y / editView.ResizeFactor_y))
          .ToList();

            if (continueEdit)
                OnEdit();
        }


        /// <summary>
        /// Releases every bitmap this view owns (a Completed sheet holds the original and cropped
        /// bitmaps itself); the image view cleanup may throw once its drawable is gone, so those
        /// errors are ignored.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ImageProcessingService.DisposeImage(editImage);
            if (!ReferenceEquals(editor.Document?.OriginalImage, OriginalImage))
                ImageProcessingService.DisposeImage(OriginalImage);
            if (!ReferenceEquals(editor.Document?.CroptedImage, CroptedImage))
                ImageProcessingService.DisposeImage(CroptedImage);
            try
            {
                imgView.SetImageBitmap(null);
                imgView.Drawable.Dispose();
                imgView.ImageMatrix.Dispose();
            }
            catch { }
            imgView.Dispose();
            editView.Dispose();
            base.Dispose(disposing);
            GC.Collect();
        }

        /// <summary>
        /// Crops again only when the document is dirty, has no points, or the current crop is
        /// missing or its native bitmap is released (a zero Handle); otherwise the existing crop
        /// and the document are left unchanged.
        /// </summary>
        public async Task OnApply(Action action)
        {
            logger.I(LogCate, "Apply");
            if (editor.Document.IsDirty ||
                editor.Document.DetectedPoints.Count() == 0 ||
                CroptedImage == null || CroptedImage.Handle == IntPtr.Zero)
            {
                // OnCrop does nothing while the overlay is inactive, so CroptedImage may stay as
                // it was.
                await OnCrop(null, null);

                if (editor.Document.SheetType == ImageSheetType.Completed)
                    editor.Document.CroptedImage = CroptedImage;
                else
                {
                    // JpegQuality is read as a fraction here, so 0.85 becomes 85.
                    var buffer = ImageProcessingService.BitmapToBuffer(CroptedImage,
                        editor.Document.Format == PictureFormat.Jpeg ? Bitmap.CompressFormat.Jpeg : Bitmap.CompressFormat.Png,
                        (int)(editor.Document.JpegQuality * 100));

                    if (editor.Document.SheetType == ImageSheetType.Raw)
                        editor.Document.CroptedImage = buffer;
                    else
                    {
                        // Sheets that are neither Completed nor Raw get the buffer encrypted into
                        // a temp file, and the document keeps the path.
                        var tempFilePath = deviceUtils.GetTempfilePath(".tmp");
                        deviceUtils.EncryptFile(tempFilePath, buffer);
                        editor.Document.CroptedImage = tempFilePath;
                    }
                    // The bitmap stays, as the image view shows it; the next crop or Dispose
                    // releases it.
                }
            }
            action?.Invoke();
        }

        /// <summary>
        /// Unsubscribing first stops a later Document change from reloading bitmaps into the
        /// disposed view.
        /// </summary>
        public async Task OnCancel()
        {
            await Task.Delay(10);
            editor.PropertyChanged -= OnImageSourceChanged;
            Dispose();
        }

        /// <summary>
        /// Works only while the overlay is active; otherwise neither callback runs.
        /// </summary>
        public async Task OnCrop(Action succsess, Action faild)
        {
            if (editView.Activated)
            {
                deviceUtils.ShowIndicator(editor.ProcessingMessage);
                await Task.Run(() =>
                {
                    // The previous crop is released first, and the new one is cut from the
                    // full-size original with the document's points, not the overlay's.
                    ImageProcessingService.DisposeImage(CroptedImage);
                    logger.I(LogCate, "create croptedimage.");
                    CroptedImage = ImageProcessingService.Crop(OriginalImage,
                        editor.Document.DetectedPoints.Select(x => x.ToPointF()).ToArray(), editor.Document.CustomResultWidth);
                });
                // A failed crop keeps edit mode and runs faild on the thread pool. On success, the
                // UI thread shows the crop, leaves edit mode and removes the overlay before
                // succsess runs.
                if (CroptedImage == null)
                    Task.Run(() => faild?.Invoke());
                else
                    UIUtils.MainActivity.RunOnUiThread(() =>
                    { try
                        {
                            logger.I(LogCate, "update view");
                            imgView.SetImageBitmap(CroptedImage);
                            editView.Activated = false;
                            editor.IsEditMode = false;
                            pLayout.RemoveView(editView);
                            if (succsess != null)
                                Task.Run(succsess);
                        }
                        catch (System.Exception ex) { }
                    });
                // Runs right after the UI work is posted, so the indicator may close before the
                // crop is shown.
                deviceUtils.CloseIndicator();
            }
        }

        public async Task OnEdit()
        {
            await Task.Delay(10);
            logger.I(LogCate, "OnEdit");
            UIUtils.MainActivity.RunOnUiThread(() =>
            {
                // The edit copy is rebuilt with continueEdit false, since true would call OnEdit
                // again.
                if (editImage == null)
                    UpdateBitmap(false);
                if (imgView.IsDisposedOrNull())
                {
                    logger.I(LogCate, "imgView is null");
                }
                else
                {
                    logger.I(LogCate, "set editImage");
                    imgView.SetImageBitmap(editImage);
                }
                if (editView.IsDisposedOrNull())
                {
                    logger.I(LogCate, "editView is null");
                    return;
                }
                editView.Activated = true;
                editor.IsEditMode = true;
                // OnCrop removes the overlay, so it is added back here.
                if (editView.Parent == null)
                {
                    pLayout.AddView(editView);
                    logger.I(LogCate, "editview is added.");
                }
            });
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            try
            {
                var width = r - l;
                var height = b - t;
                imgView.Layout(0, 0, width, height);

                // Fits the edit copy into the image view, taking the ratio from whichever side is
                // the tighter fit, and centers it with the offsets.
                float scale = (float)imgView.Height / (float)imgView.Width;
                if ((float)editImage.Height / (float)editImage.Width > scale)
                {
                    editView.imageratio = editImage.Height / (float)imgView.Height;
                }
                else
                    editView.imageratio = (float)editImage.Width / (float)imgView.Width;

                editView.ImageWidth = editImage.Width;
                editView.ImageHeight = editImage.Height;
                // Example: a 1080 x 1920 image view and an 800 x 600 edit copy give a ratio of 800
                // / 1080, about 0.74, a shown size of 1080 x 810, and offsets of 0 and 555.
                editView.imageOffset.X = Math.Max(0, (imgView.Width - editImage.Width / editView.imageratio) / 2);
                editView.imageOffset.Y = Math.Max(0, (imgView.Height - editImage.Height / editView.imageratio) / 2);
                var msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
                var msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);
                pLayout.Measure(msw, msh);
                pLayout.Layout(0, 0, width, height);
            }
            catch (System.Exception ex) { logger.D(LogCate, ex.ToString()); }
        }
    }
}
