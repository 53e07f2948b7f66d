/*
 * Binds an ImageDocumentCameraView to a native UIImageDocumentCamera on Android. When the element
 * first arrives, the renderer builds the native camera and writes it into the view's Camera
 * property through reflection, then makes it the native control. A StatusService subscription
 * stops or starts the preview as screens disappear and appear, and Dispose drops it. When the
 * element is detached, the camera is cancelled and disposed on the main thread.
 */
using System;
using System.Reflection;
using Android.Content;
using CyneZo.Framework.Mobile.Services;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CyneZo.Framework.Mobile.UI.ImageProcessing.ImageDocumentCameraView), typeof(CyneZo.Framework.Mobile.Droid.UI.Renderers.Capture.ImageDocumentCameraRenderer))]
namespace CyneZo.Framework.Mobile.Droid.UI.Renderers.Capture
{
    public class ImageDocumentCameraRenderer : ViewRenderer<ImageDocumentCameraView, UIImageDocumentCamera>
    {
        /// <summary>
        /// The element the native camera was built for; it is set when the control is created.
        /// </summary>
        ImageDocumentCameraView cView;
        /// <summary>
        /// The cache is static: only the first renderer does the reflection lookup, and every later
        /// renderer reuses it.
        /// </summary>
        static PropertyInfo cameraProp = null;
        protected override void OnElementChanged(ElementChangedEventArgs<ImageDocumentCameraView> e)
        {
            base.OnElementChanged(e);
            // The control is built only when none exists or the previous one was disposed, so a
            // repeated element change keeps the running camera.
            if (Control.IsDisposedOrNull())
            {
                try
                {
                    cView = e.NewElement;
                    UIImageDocumentCamera control = null;
                    control = new UIImageDocumentCamera(Context, cView);
                    UpdateViewProperty(control, cView);
                    SetNativeControl(control);

                    // Dispose removes the handler again.
                    StatusService.StatusChanged += StatusService_StatusChanged;
                }
                catch (Exception ex) { throw ex; }
            }

            // A null NewElement means the element is being detached; the cancel and dispose are
            // posted to the main thread.
            if (e.NewElement == null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!Control.IsDisposedOrNull())
                        Control.Cancel(null);
                    Control.DisposeEx();
                });
            }
        }

        protected override void Dispose(bool disposing)
        {
            StatusService.StatusChanged -= StatusService_StatusChanged;
            base.Dispose(disposing);
        }

        void UpdateViewProperty(UIImageDocumentCamera device, ImageDocumentCameraView dcView)
        {
            if (cameraProp == null)
            {
                // Throws if the view type has no public instance Camera property, so a missing
                // property fails at the first render instead of leaving Camera unset.
                cameraProp = typeof(ImageDocumentCameraView).GetProperty("Camera", BindingFlags.Public | BindingFlags.Instance);
                if (cameraProp == null)
                    throw new InvalidOperationException("Failed to retrive property [Camera] from DocumentCameraView.");
            }
            cameraProp.SetValue(dcView, device);
        }

        /// <summary>
        /// Exceptions from Stop and Start are swallowed here, states other than these two are
        /// ignored, and nothing runs once the renderer is disposed.
        /// </summary>
        void StatusService_StatusChanged(object sender, StatusService.StatusEventArgs e)
        {
            if (!this.IsDisposedOrNull())
            {
                if (e.State == SystemState.ViewDisappearing)
                {
                    try
                    {
                        Control.Stop();
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (e.State == SystemState.ViewAppearing)
                {
                    try
                    {
                        Control.Start();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
