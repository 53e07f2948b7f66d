/*
 * Shares an image or a document file through the Android share chooser. Each method builds an
 * ActionSend intent with a MIME type and attaches a file URI as ExtraStream. It then assigns a
 * result handler to the context's StartActivityAction and starts the chooser on
 * UIUtils.MainActivity with RequestCodes.SHARE. The handler reacts only to that code and then
 * clears StartActivityAction; for an image it also deletes the temporary file it wrote.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using CyneZo.Framework.Mobile.Documents;
using CyneZo.Framework.Mobile.Droid.UI;
using CyneZo.Framework.Mobile.Services.Net;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using Java.IO;
using System;
using Xamarin.Forms;

namespace CyneZo.Framework.Mobile.Droid.Services.Device
{
    /// <summary>
    /// Request codes passed to StartActivityForResult, so a StartActivityAction handler can tell
    /// which pending request returned.
    /// </summary>
    public class RequestCodes
    {
        public const int PHOTO = 1;
        public const int SHARE = 4;
    }

    class SharingService : ISharingService
    {
        Image.IMainActivity ctx;

        SharingService()
        {
        }

        /// <summary>
        /// The setter accepts only an Image.IMainActivity and throws NotSupportedException for
        /// anything else, null included, because both methods need its StartActivityAction slot.
        /// </summary>
        public object Context
        {
            get => ctx;
            set
            {
                if (value is Image.IMainActivity)
                {
                    ctx = value as Image.IMainActivity;
                }
                else throw new NotSupportedException("Context must implements the interface IMainActivity!");
            }
        }

        public void SharingImage(Object image, ImageSheetType type, PictureFormat format, View view, string title = "Share via")
        {
            // The fallback goes through the setter, so UIUtils.MainActivity has to implement
            // Image.IMainActivity or this line throws.
            if (Context == null) Context = UIUtils.MainActivity;
            Intent shareIntent = new Intent(Intent.ActionSend);
            if (format == PictureFormat.Jpeg)
                shareIntent.SetType("image/jpg");
            else
                shareIntent.SetType("image/png");

            var bitmap = Image.ImageProcessingService.ObjectToBitmap(image, type, format);
            // Builds a relative name such as Download/<guid>.png that is resolved under the public
            // external storage directory, so each share writes a new file.
            var sdFile = global::Android.OS.Environment.DirectoryDownloads +
                System.IO.Path.DirectorySeparatorChar + System.Guid.NewGuid().ToString() + (format == PictureFormat.Png ? ".png" : ".jpeg");
            File file = global::Android.OS.Environment.GetExternalStoragePublicDirectory(sdFile);
            Image.ImageProcessingService.SaveBitmapToFile(file.AbsolutePath, bitmap,
                            format == PictureFormat.Jpeg ? Bitmap.CompressFormat.Jpeg : Bitmap.CompressFormat.Png, 100, false);
            shareIntent.PutExtra(Intent.ExtraStream, global::Android.Net.Uri.FromFile(file));
            Intent chooser = Intent.CreateChooser(shareIntent, title);
            // The file is deleted in the handler, after the chooser returns, rather than right
            // after starting it. A failed delete is ignored so the handler still unregisters
            // itself.
            ctx.StartActivityAction = (requestCode, resultCode, data) =>
            {
                if(requestCode == RequestCodes.SHARE)
                {
                    try
                    {
                        file.Delete();
                    }catch { }
                    ctx.StartActivityAction = null;                    
                }
            };

            UIUtils.MainActivity.StartActivityForResult(chooser, RequestCodes.SHARE);
        }

        public void SharingFile(DocumentType docType, string pdfFile, View view, string title = "Share via")
        {
            if (Context == null) Context = UIUtils.MainActivity;
            string mimType = "application/pdf";
            // Only PDF and Binary change the MIME type; any other DocumentType keeps
            // application/pdf.
            switch (docType)
            {
                case DocumentType.PDF:
                    mimType = "application/pdf";
                    break;
                case DocumentType.Binary:
                    mimType = "application/zip";
                    break;
            }
            Intent shareIntent = new Intent(Intent.ActionSend);
            shareIntent.SetType(mimType);
            File file = new File(pdfFile);
            shareIntent.PutExtra(Intent.ExtraStream, global::Android.Net.Uri.FromFile(file));
            shareIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearWhenTaskReset);
            Intent chooser = Intent.CreateChooser(shareIntent, title);
            // The file belongs to the caller, so this handler only unregisters itself and deletes
            // nothing.
            ctx.StartActivityAction = (requestCode, resultCode, data) =>
            {
                if (requestCode == RequestCodes.SHARE)
                {
                    ctx.StartActivityAction = null;
                }
            };

            UIUtils.MainActivity.StartActivityForResult(chooser, RequestCodes.SHARE);
        }
    }
}
