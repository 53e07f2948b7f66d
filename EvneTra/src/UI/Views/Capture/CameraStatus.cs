/*
 * Shows a small half-transparent gray panel with a caption label and a second label that reports
 * whether capture is triggered automatically or manually. The second label stays empty until the
 * first autotake message arrives from the message center, and each later message rewrites it.
 */
using CyneZo.Framework;
using CyneZo.Framework.Mobile.Devices;
using CyneZo.Framework.Mobile.Extensions;
using CyneZo.Framework.Mobile.Services.Message;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using EvneTra.UI.Services;
using System;
using Xamarin.Forms;

namespace EvneTra.UI.Views.Capture
{
    public class CameraStatus : StackLayout
    {
        Label autoTakeStatus;
        const string ok = "✓";
        const string nok = "✗";
        ImageDocumentCameraView camera;
        IDeviceUtils deviceUtils;

        public CameraStatus(ImageDocumentCameraView camera)
        {
            deviceUtils = ServiceRepository.GetService<IDeviceUtils>();

            this.camera = camera;

            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Start;
            
            BackgroundColor = Color.Gray.MultiplyAlpha(0.5);

            Children.Add(new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition() {Width = (GridLength)80},
                    new ColumnDefinition() {Width = (GridLength)80},
                },
                RowDefinitions =
                {
                    new RowDefinition(),
                },
                Margin = 10,
            }.
            AddControl(new Label()
            {
                Text = "Auslösung",
                FontSize = LayoutService.FONT_SIZE_10,
                TextColor = Colors.Gray,
            }, 0, 0).
             AddControl(autoTakeStatus = new Label()
            {
                FontSize = LayoutService.FONT_SIZE_10,
                TextColor = Colors.Gray,
                FontAttributes = FontAttributes.Bold,
            }, 0, 1));

            // The panel learns the trigger mode only through messages published under the capture
            // view's autotake key, and each one must carry a boxed bool.
            MessageCenter.Subscribe(CaptureView.AutotakeKey, OnAutotakeChanged);
        }

        private void OnAutotakeChanged(object state)
        {
            // A null or non-bool state throws here, before any UI work is queued.
            var at = (bool)state;

            // The label change is marshalled to the main thread, so a message published from a
            // background thread can still update the label.
            Device.BeginInvokeOnMainThread(() =>
            {
                autoTakeStatus.Text = at ? "Auto" : "Manuell";
            });
        }
    }
}
