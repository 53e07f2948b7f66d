using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyneZo.Framework.Mobile.UI.ImageProcessing
{
    /// <summary>
    /// The native corner editor behind an ImageDocumentEditView.
    /// </summary>
    public interface INativDocumentEditor
    {
        Task OnEdit();
        Task OnApply(Action action);
    }

    public class EditFailedEventArgs : EventArgs
    {
        public EditFailedEventArgs(Exception data)
        {
            Data = data;
        }

        public Exception Data { get; private set; }
    }

    /// <summary>
    /// Shared side of the corner editor; editing and cropping are handed on to the native editor
    /// (nativObj), and their failures come back as EditFaild.
    /// </summary>
    public class ImageDocumentEditView : View
    {
        public static readonly BindableProperty DocumentProperty =
            BindableProperty.Create(nameof(Document), typeof(ImageSheet), typeof(ImageDocumentEditView), null);

        public event EventHandler<EditFailedEventArgs> EditFaild;

        /// <summary>
        /// Set by the renderer through reflection.
        /// </summary>
        private INativDocumentEditor nativObj { get; set; }

        public ImageSheet Document
        {
            get { return (ImageSheet)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        public bool IsEditMode { get; set; }
        public string ProcessingMessage { get; set; }
        public Color TouchPointStrokeColor { get; set; } = Color.White;
        public Color TouchPointBackColor { get; set; } = Color.Green;
        public float TouchPointAlpha { get; set; } = 1f;
        public float TouchPointStrokeWidth { get; set; } = 3f;
        public int LoupeRadius { get; set; } = 60;

        public Task BeginEdit()
        {
            return Run(() => nativObj.OnEdit());
        }

        public Task Apply(Action onApplied)
        {
            return Run(() => nativObj.OnApply(onApplied));
        }

        private async Task Run(Func<Task> act)
        {
            try
            {
                await act();
            }
            catch (Exception ex)
            {
                EditFaild?.Invoke(this, new EditFailedEventArgs(ex));
            }
        }
    }
}
