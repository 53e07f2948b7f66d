/*
 * Reads basic metadata from a PDF file and builds PDFs from images with Android's PdfDocument.
 * GetMetadata takes the version and page count from the first 256 characters. It then streams the
 * rest of the file through two sliding windows to capture the XMP packet between the opening and
 * closing xmpmeta markers, and pulls xap tags out of it with FindMeta. CreatePDFFromObjects draws
 * each image stretched over a page of the given size, writes the document and reports success as a
 * bool.
 */
using Android.Graphics;
using Android.Graphics.Pdf;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Services;
using CyneZo.Framework.Mobile.Services.PDF;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CyneZo.Framework.Mobile.Droid.Services.PDF
{
    partial class PDFService : IPDFService
    {
        LoggingService logger;
        /// <summary>
        /// Opening and closing markers of the XMP packet, matched character by character by
        /// VerifyQueue.
        /// </summary>
        char[] PRE;
        char[] POST;
        PDFService()
        {
            logger = LoggingService.Instance;
            PRE = "<x:xmpmeta ".ToCharArray();
            POST = "</x:xmpmeta>".ToCharArray();
        }

        public PDFMetaData GetMetadata(string pdffile)
        {
            PDFMetaData data = new PDFMetaData();
            int i = 0;
            var preque = new Queue<char>(PRE.Length);
            var postque = new Queue<char>(POST.Length);
            var findPre = false;
            var sb = new StringBuilder();
            using (var sr = new StreamReader(pdffile))
            {
                var head = new char[256];
                sr.ReadBlock(head, 0, head.Length);
                // A header such as %PDF-1.7 holds the version at characters 5 to 7, giving 1.7.
                data.PDFVersion = new string(head, 5, 3);
                var header = new string(head);

                // Takes the text after /Count up to the next >>, so /Count 3>> gives 3. If that is
                // not a number it retries up to the next space, and falls back to 1 when that
                // fails too. If no >> follows, Pagecount keeps its default.
                var sp = header.IndexOf("/Count") + 6;
                var ep = header.IndexOf(">>", sp);
                if (ep > sp)
                {
                    try
                    {
                        data.Pagecount = Convert.ToUInt32(header.Substring(sp, ep - sp).Trim());
                    }
                    catch (System.Exception)
                    {
                        try
                        {
                            ep = header.IndexOf(" ", sp);
                            data.Pagecount = Convert.ToUInt32(header.Substring(sp, ep - sp).Trim());
                        }
                        catch
                        {
                            data.Pagecount = 1;
                        }
                    }
                }                

                i = head.Length;
                int val;
                // Before the opening marker is found, each character only feeds the sliding
                // window. Afterwards every character, the closing marker included, goes into sb,
                // and reading stops once that marker is complete.
                while ((val = sr.Read()) >= 0)
                {
                    i++;
                    if (!findPre)
                    {
                        preque.Enqueue((char)val);
                        findPre = VerifyQueue(preque, PRE);
                    }
                    else
                    {
                        sb.Append((char)val);
                        postque.Enqueue((char)val);
                        if (VerifyQueue(postque, POST))
                            break;
                    }
                }
            }

            var meta = sb.ToString();
            data.FileSize = new FileInfo(pdffile).Length;
            if (!string.IsNullOrWhiteSpace(meta))
            {
                data.Author = FindMeta(meta, "Author");
                data.Creator = FindMeta(meta, "CreatorTool");
                data.Subject = FindMeta(meta, "Subject");
                data.Title = FindMeta(meta, "Title");
                var date = FindMeta(meta, "CreateDate");
                // An unparsable CreateDate makes DateTime.Parse throw out of GetMetadata.
                if (!string.IsNullOrWhiteSpace(date))
                {
                    data.CreationDate = DateTime.Parse(date);
                }
            }
            return data;
        }

        /// <summary>
        /// Returns the text from the end of &lt;xap:Tag&gt; up to the next &lt;, so
        /// &lt;xap:Title&gt;Report&lt;/xap:Title&gt; gives Report. A missing tag or empty content
        /// gives an empty string.
        /// </summary>
        private string FindMeta(string meta, string tag)
        {
            string tagb = "<xap:" + tag + ">";
            int s = meta.IndexOf(tagb);
            if (s < 0) return string.Empty;

            s += tagb.Length;
            int e = meta.IndexOf("<", s);
            if (e > s)
            {
                return meta.Substring(s, e - s);
            }
            return string.Empty;
        }

        /// <summary>
        /// Keeps only the newest staticChars.Length characters, so the queue acts as a window over
        /// the stream; it matches only when full and equal in order. After reading ab&lt;x:xmpmeta
        /// followed by a space, the window holds the last 11 characters, which equal PRE.
        /// </summary>
        private bool VerifyQueue(Queue<char> que, char[] staticChars)
        {
            while (que.Count > staticChars.Length) que.Dequeue();
            if (que.Count != staticChars.Length) return false;
            var a = que.ToArray();
            for (int i = 0; i < staticChars.Length; i++)
            {
                if (a[i] != staticChars[i]) return false;
            }
            return true;
        }

        private string ParseMeta(StreamReader reader, ref int index)
        {
            var sb = new StringBuilder();
            sb.Append('<');
            int val;
            int c = 1;
            int l = 60;
            while ((val = reader.Read()) >= 0 && c > 0)
            {
                sb.Append((char)val);
                if (val == 62 && l == 62) break;
                l = val;
                index++;
            }
            return sb.ToString();
        }

        public bool CreatePDFFromObjects(float width, float height, Tuple<object, ImageSheetType>[] images, PictureFormat format, string pdfFileName, string title, string author, string subject)
        {
            // An existing file is deleted first so the File.Exists check at the end reflects only
            // this call's output.
            if (File.Exists(pdfFileName))
            {
                File.Delete(pdfFileName);
            }
            PdfDocument pdf = new PdfDocument();
            byte[] data = null;
            try
            {
                for (int i = 0; i < images.Length; i++)
                {
                    // Page numbers start at 1; width and height are truncated to whole points.
                    PdfDocument.PageInfo pageInfo = new PdfDocument.PageInfo.Builder((int)width, (int)height, i + 1).Create();

                    PdfDocument.Page page = pdf.StartPage(pageInfo);
                    if (images[i].Item2 == ImageSheetType.Buffer)
                    {
                        data = (byte[])images[i].Item1;
                    }
                    var opt = new BitmapFactory.Options()
                    {
                        InMutable = true,
                        InPurgeable = true,
                    };
                    // Other sheet types (a bitmap, an encrypted file) are read by their own type.
                    var img = images[i].Item2 == ImageSheetType.Buffer ? BitmapFactory.DecodeByteArray(data, 0, data.Length, opt)
                        : Image.ImageProcessingService.ObjectToBitmap(images[i].Item1, images[i].Item2, format);
                    // A null source rect draws the whole bitmap, scaled into the full page
                    // rectangle regardless of its aspect ratio.
                    page.Canvas.DrawBitmap(img,null, new Rect(0, 0, (int)width, (int)height), null);
                    pdf.FinishPage(page);
                }
                FileStream stream = new FileStream(pdfFileName, FileMode.Create);
                pdf.WriteTo(stream);
                stream.Flush();
                pdf.Close();
                stream.Close();
            }
            catch (Exception ex)
            {
                // Any failure is logged and returns false; on success the result is whether the
                // file now exists.
                logger.E(this.GetType().ToString(), ex);
                return false;
            }
            return File.Exists(pdfFileName);
        }
    }
}
