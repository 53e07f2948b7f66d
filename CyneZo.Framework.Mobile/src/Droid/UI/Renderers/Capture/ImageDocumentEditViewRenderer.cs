/*
 * Connects the shared ImageDocumentEditView to a native UIImageDocumentEditor on Android. When an
 * element is attached and no live control exists, the renderer builds the editor, stores it in the
 * element's non-public "nativObj" property through reflection and sets it as the native control.
 * When the element is removed, the control is disposed on the main thread.
 */
using System;
using System.Reflection;

using Xamarin.Forms.Platform.Android;

using CyneZo.Framework.Mobile.Droid.UI.Renderers.Capture;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using Xamarin.Forms;

using UIUtils = CyneZo.Framework.Mobile.Droid.UI.UIUtils;

[assembly: ExportRenderer( typeof(ImageDocumentEditView), typeof( ImageDocumentEditViewRenderer))]
namespace CyneZo.Framework.Mobile.Droid.UI.Renderers.Capture
{
    public class ImageDocumentEditViewRenderer : ViewRenderer<ImageDocumentEditView, UIImageDocumentEditor>
    {
        /// <summary>
        /// The reflected property is cached in a static field, so the lookup happens once for all
        /// renderers.
        /// </summary>
        private static PropertyInfo nativProp = null;
        protected override void OnElementChanged(ElementChangedEventArgs<ImageDocumentEditView> e)
        {
            base.OnElementChanged(e);

            if ( e.NewElement == null )
            {
                Device.BeginInvokeOnMainThread( () =>
                {
                    if ( !Control.IsDisposedOrNull() )
                        Control.DisposeEx();
                } );
            }

            if ( e.NewElement != null && Control.IsDisposedOrNull())
            {
                UIImageDocumentEditor device        = null;

                {
                    device      = new UIImageDocumentEditor(this.Context, e.NewElement);
                }

                UpdateViewProperty( device, e.NewElement );

                SetNativeControl( device);
            }
        }

        private void UpdateViewProperty( UIImageDocumentEditor device, ImageDocumentEditView dcView )
        {
            if ( nativProp == null )
            {
                nativProp       = typeof(ImageDocumentEditView).GetProperty( "nativObj", BindingFlags.Instance | BindingFlags.NonPublic );
                if ( nativProp == null )
                {
                    // The element type must declare a non-public instance property named
                    // "nativObj"; without one, rendering fails with this exception.
                    throw new InvalidOperationException("Failed to retrive property [nativObj] from ImageDocumentEditView.");
                }
            }

            nativProp.SetValue(dcView, device);
        }
    }
}
