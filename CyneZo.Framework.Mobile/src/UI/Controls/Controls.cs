using Xamarin.Forms;

namespace CyneZo.Framework.Mobile.UI.Controls
{
    /// <summary>
    /// Shows its Text as HTML.
    /// </summary>
    public class HtmlTextView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(HtmlTextView), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }

    /// <summary>
    /// Shows the pages of the PDF file at PDFFile.
    /// </summary>
    public class PDFView : View
    {
        public static readonly BindableProperty PDFFileProperty = BindableProperty.Create(nameof(PDFFile), typeof(string), typeof(PDFView), null);

        public string PDFFile
        {
            get { return (string)GetValue(PDFFileProperty); }
            set { SetValue(PDFFileProperty, value); }
        }
    }

    /// <summary>
    /// A frame drawn with a border of BorderWidth in BorderColor.
    /// </summary>
    public class BorderContainer : Frame
    {
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(BorderContainer), 1);

        public int BorderWidth
        {
            get { return (int)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }
    }
}
