/*
 * Runs the crop-editing and result-preview steps of document capture as two views that pass the
 * same image sheet back and forth. The edit view rebuilds its editor for the sheet given to
 * UpdateUI and turns editing on after two seconds. On apply it copies the detected points, lets
 * the editor apply, and then shows the result view. The result view previews the cropped image, or
 * else the result image, in a zoomable control. Its apply stores the bytes and a thumbnail on the
 * capture process document, and its back action reopens the edit view with the same sheet.
 */
using CyneZo.Framework;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using CyneZo.Framework.Mobile.Devices;
using EvneTra.Capture;
using EvneTra.SystemBase;
using EvneTra.UI.Controls;
using EvneTra.UI.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EvneTra.UI.Views.Capture
{
    internal class ImageEditView : SAContentViewBase
    {
        private ImageDocumentEditView docEdit;
        private CaptureProcess process;
        private ISBKSystemService sys;
        public Guid ImageId { get; set; }

        private string LogCate = typeof(ImageEditView).Name;

        private CyneZo.Framework.Logging.LoggingService logger = CyneZo.Framework.Logging.LoggingService.Instance;

        private ImageBaseView baseView = null;

        public ImageEditView()
        {
            HasExitIcon = false;
            IndicatorRequired = true;
            StatusBarStyle = StatusBarStyle.Default;

            sys = ServiceRepository.GetService<ISBKSystemService>();
            process = CaptureProcess.Instance;
        }

        private void InitContent(CyneZo.Framework.Mobile.UI.ImageProcessing.ImageSheet doc)
        {
            // Every call replaces the whole content tree, so the old base view is dropped and a
            // collection is forced before the next one is built.
            if(baseView != null)
            {
                baseView = null;
                GC.Collect();
            }

            baseView = new ImageBaseView(true);

            docEdit = new ImageDocumentEditView()
            {
                TouchPointStrokeColor = Colors.Light,
                TouchPointBackColor = Colors.Green,
                TouchPointAlpha = 0.5f,
                Document = doc,
            };

            baseView.Setcontent(docEdit);

            baseView.Apply = OnApply;
            baseView.Cancel = Back;

            Content = baseView;

            // The title view's content must be an XImage; its tap handlers are replaced so that
            // tapping it runs Back, which cancels editing in the capture process.
            var icon = (TitleView as ContentView).Content as XImage;
            icon.GestureRecognizers.Clear();
            icon.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(Back) }); 

            // Edit failures are only logged with the event's Data and leave the view as it is.
            docEdit.EditFaild += (sender, e) =>
            {
                logger.E(LogCate, e.Data);
            };
        }

        public override void Back()
        {
            process.OnEditCancel();
        }

        public override View TitleView
        {
            get
            {
                var title = TitleViews.Progress3;
                var image = (title as ContentView).Content as XImage;
                // cropped turns true only inside the apply callback, so the icon shows the last
                // progress step once an apply has completed.
                image.Source = !cropped ? Styles.Icon_Progress_4_3 : Styles.Icon_Progress_4_4;
                return title;
            }
        }

        public override void UpdateUI(object state)
        {
            // objState is static, so a null state reuses the arguments of the last call on any
            // instance of this class. A state that is not an object array yields null args and
            // throws on the next line, outside the try.
            var args = state == null ? objState : (state as object[]);
            var doc = args[0] as CyneZo.Framework.Mobile.UI.ImageProcessing.ImageSheet;

            objState = args;

            try
            {
                InitContent(doc);

                GC.Collect();

                docEdit.Document = doc;

                // The timer callback returns false, so it runs once: two seconds after the editor
                // is built it enables edit mode, starts editing and closes the busy indicator.
                Device.StartTimer(TimeSpan.FromSeconds(2), () =>
                {
                    docEdit.IsEditMode = true;
                    docEdit.BeginEdit();

                    deviceUtils.CloseIndicator();

                    return false;
                });

            }
            catch (Exception ex)
            {
                CyneZo.Framework.Logging.LoggingService.Instance.E(GetType().Name, ex);
            }
        }

        private void OnApply()
        {
            if (docEdit.Document != null && docEdit.Document.DetectedPoints != null)
            {
                // Select builds a new array of Point values, so the document holds a fresh array
                // in place of the one the editor produced.
                docEdit.Document.DetectedPoints = docEdit.Document.DetectedPoints.Select(x => new Point(x.X, x.Y)).ToArray();
            }
            // The callback runs after the editor finishes applying. It marks this view as cropped
            // and hands the edited document to the result view.
            docEdit.Apply(() =>
           {
               cropped = true;
               SAContentPage.Instance.ShowView<ImageCaptureResultView>(new object[] { docEdit.Document });
           });
        }
        private static object[] objState;

        private bool cropped = false;

    }

public class ImageCaptureResultView : SAContentViewBase
    {
        private CaptureProcess process;
        private ISBKSystemService sys;

        public ImageCaptureResultView()
        {
            HasExitIcon = false;
            IndicatorRequired = true;
            StatusBarStyle = StatusBarStyle.Default;
            sys = ServiceRepository.GetService<ISBKSystemService>();
            process = CaptureProcess.Instance;
        }

        private ImageBaseView baseView = null;
        private CyneZo.Framework.Mobile.UI.ImageProcessing.ImageSheet doc = null;
        Xamarin.Forms.Image previewImage;
        View preview;

        private void InitContent()
        {
            // ch is the height left after the edit bar and header, and imh is 1.4 times the screen
            // width. On iOS the container scale is ch / imh capped at 1: ch 500 and width 400 give
            // imh 560 and a scale of about 0.89, while ch 700 gives 1.25, which is capped to 1.
            int ch = LayoutService.ContentHeight - LayoutService.IMAGEEDITVIEW_HEIGHT - LayoutService.HeaderHeight;
            double imh = LayoutService.ScreenWidth * 1.4;

            // The first action builds the iOS zoom container inside a ScrollView; the second uses
            // ZoomImage. Both assign previewImage, which UpdateUI later fills.
            DeviceHardware.OnPlatform(() =>
            {
                preview = new ScrollView()
                {
                    Content = new CyneZo.Framework.Mobile.iOS.UI.Controls.ZoomContainer()
                    {
                        Content = previewImage = new Image()
                        {
                            BackgroundColor = Color.Gray.MultiplyAlpha(0.3),
                        },
                        Scale = Math.Min(ch / imh, 1),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                    }
                };
            }, () =>
            {
                // On this branch preview and previewImage are the same ZoomImage, with scrolling,
                // double-tap zoom and a zoom limit of 5.
                preview = previewImage = new XFExtensions.Controls.Abstractions.ZoomImage()
                {
                    ZoomEnabled = true,
                    ScrollEnabled = true,
                    DoubleTapToZoomEnabled = true,
                    MaxZoom = 5,
                };
            });

            baseView = new ImageBaseView(true);
            baseView.SetText(false);

            baseView.Setcontent(preview);

            baseView.Apply = OnApply;
            baseView.Cancel = Back;

            Content = baseView;

            // Tapping the title icon runs Back, which returns to the edit view; any earlier tap
            // handlers are cleared first.
            var icon = (TitleView as ContentView).Content as XImage;
            icon.GestureRecognizers.Clear();
            icon.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(Back) });

        }

        public override void Back()
        {
            // The same sheet goes back to the edit view, whose UpdateUI rebuilds its editor around
            // it.
            SAContentPage.Instance.ShowView<ImageEditView>(new object[] { doc });
        }

        public override View TitleView
        {
            get
            {
                var title = TitleViews.Progress3;
                var image = (title as ContentView).Content as XImage;
                image.Source = Styles.Icon_Progress_4_4;
                return title;
            }
        }

        private Action<byte[]> completeAction;
        byte[] data;

        public override void UpdateUI(object state)
        {
            // A null state falls back to the arguments last stored by this class, which are kept
            // apart from the edit view's.
            var args = state == null ? objState : (state as object[]);
            doc = args[0] as CyneZo.Framework.Mobile.UI.ImageProcessing.ImageSheet;
            objState = args;

            try
            {
                InitContent();

                GC.Collect();

                // The cropped image takes precedence over the result image, and if both are null
                // the preview stays empty.
                if (doc.CroptedImage != null)
                {
                    // Task.Run only posts back to the main thread, where the source is set. The
                    // stream factory wraps the bytes in a new MemoryStream whenever the image is
                    // loaded.
                    Task.Run(() =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            previewImage.Source = ImageSource.FromStream(() => new global::System.IO.MemoryStream((byte[])doc.CroptedImage));

                            // Only on iOS is preview a ScrollView, so the cast holds on that platform
                            // alone.
                            if (Device.RuntimePlatform == "iOS")
                                (preview as ScrollView).ScrollToAsync(0, 50, true);
                        });
                    });
                }
                else if (doc.ResultImage != null)
                {
                    Task.Run(() =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            previewImage.Source = ImageSource.FromStream(() => new global::System.IO.MemoryStream((byte[])doc.ResultImage));
                        });
                    });
                }
            }
            catch (Exception ex)
            {
                CyneZo.Framework.Logging.LoggingService.Instance.E(GetType().Name, ex);
            }

            // base.UpdateUI still runs when building the view failed, because the catch only logs.
            base.UpdateUI(state);
        }

        private void OnApply()
        {
            // data is null when neither image is present or the chosen one is not a byte array,
            // and it is passed on as it is.
            data = (doc.CroptedImage ?? doc.ResultImage) as byte[];
            // Completing stores the bytes and a thumbnail made from them on the capture process
            // document, then tells the process that editing has finished.
            completeAction = (obj) => { process.Document.SetImage(obj); process.Document.Thumbnail = sys.CreateThumbnail(obj); process.OnEditFinished(); };
            completeAction(data);
        }
        private static object[] objState; //防止函数曾被GC后，重做UI时没有状态值
    }
}
