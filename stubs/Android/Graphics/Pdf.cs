// Stands in for Android.Graphics.Pdf: PdfDocument pages are drawn by Skia (as on Android) and the file is written
// by PDFsharp; PdfRenderer reads page count and sizes with PDFsharp and renders no content (pages stay blank).
using System.IO;
using PdfSharp.Pdf.IO;
using SkiaSharp;

namespace Android.Graphics.Pdf
{
    public class PdfDocument : Java.Lang.Object
    {
        // Pages are recorded and only written on WriteTo: a document left unclosed (an error) leaves no Skia writer behind.
        readonly System.Collections.Generic.List<(SKPicture Picture, PageInfo Info)> pages = new System.Collections.Generic.List<(SKPicture, PageInfo)>();
        SKPictureRecorder recorder;
        PageInfo current;

        public Page StartPage(PageInfo pageInfo)
        {
            // A page that is still open is not checked for, and its recorder is simply replaced,
            // whereas Android throws IllegalStateException when the current page is not finished.
            recorder = new SKPictureRecorder();
            current = pageInfo;
            return new Page(new Canvas(recorder.BeginRecording(new SKRect(0, 0, pageInfo.Width, pageInfo.Height))));
        }

        public void FinishPage(Page page) { pages.Add((recorder.EndRecording(), current)); recorder.Dispose(); }

        public void WriteTo(Stream output)
        {
            var drawn = new MemoryStream();
            using (var doc = SKDocument.CreatePdf(drawn))
            {
                foreach (var p in pages) { doc.BeginPage(p.Info.Width, p.Info.Height).DrawPicture(p.Picture); doc.EndPage(); }
                doc.Close();
            }
            drawn.Position = 0;
            var read = PdfReader.Open(drawn, PdfDocumentOpenMode.Import);
            var pdf = new PdfSharp.Pdf.PdfDocument();
            foreach (var p in read.Pages) pdf.AddPage(p);
            pdf.Save(output, false);
        }

        public void Close() { pages.ForEach(p => p.Picture.Dispose()); pages.Clear(); }

        public class Page : Java.Lang.Object
        {
            internal Page(Canvas canvas) { Canvas = canvas; }
            public Canvas Canvas { get; }
        }

        public class PageInfo : Java.Lang.Object
        {
            internal int Width, Height;

            public class Builder : Java.Lang.Object
            {
                readonly PageInfo info = new PageInfo();
                /// <summary>
                /// pageNumber is dropped here, while Android keeps it in the page info.
                /// </summary>
                public Builder(int pageWidth, int pageHeight, int pageNumber) { info.Width = pageWidth; info.Height = pageHeight; }
                public PageInfo Create() { return info; }
            }
        }
    }

    public enum PdfRenderMode { ForDisplay = 1, ForPrint = 2 }

    public class PdfRenderer : Java.Lang.Object
    {
        readonly PdfSharp.Pdf.PdfDocument pdf;
        public PdfRenderer(OS.ParcelFileDescriptor input) { pdf = PdfReader.Open(input.Stream, PdfDocumentOpenMode.Import); }

        public int PageCount { get { return pdf.PageCount; } }
        public Page OpenPage(int index) { var p = pdf.Pages[index]; return new Page((int)p.Width.Point, (int)p.Height.Point); }
        public void Close() { pdf.Close(); }

        public class Page : Java.Lang.Object
        {
            internal Page(int width, int height) { Width = width; Height = height; }
            public int Width { get; }
            public int Height { get; }
            public void Render(Bitmap destination, Rect destClip, Matrix transform, PdfRenderMode renderMode) { }
            public void Close() { }
        }
    }
}
