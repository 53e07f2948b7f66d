/*
 * Edits photo bytes and captures or picks new photos through Android intents. EditPhoto decodes a
 * byte buffer, rotates or scales it on a background task and returns it re-encoded as JPEG.
 * TakePhoto chooses the target path and, on Android 6 and later, waits for camera and storage
 * permissions. It then assigns a result handler to the context's StartActivityAction and starts
 * the camera or an image picker with RequestCodes.PHOTO. The handler turns the returned bitmap
 * into JPEG bytes, passes them to deviceUtils.EncryptFile for that path, resets the shared
 * activity state and reports the path to the callback.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Devices;
using CyneZo.Framework.Mobile.Droid.Services.Device;
using CyneZo.Framework.Mobile.Droid.UI;
using CyneZo.Framework.Mobile.Services;
using Java.IO;
using System;
using System.Threading.Tasks;

namespace CyneZo.Framework.Mobile.Droid.Services.Image
{
    public partial class PhotoService: IPhotoService
    {
        LoggingService logger = LoggingService.Instance;
        IMainActivity ctx;
        IDeviceUtils deviceUtils;

        PhotoService()
        {
            deviceUtils = ServiceRepository.GetService<IDeviceUtils>();
        }

        public object Context
        {
            get => ctx;
            set
            {
                if(value is IMainActivity)
                {
                    ctx = value as IMainActivity;
                }
                else throw new NotSupportedException("Context must implements the interface IMainActivity!");
            }
        }

        /// <summary>
        /// Both the decoded source and the result bitmap are disposed once the JPEG buffer at
        /// quality 90 exists, so callers get only bytes back.
        /// </summary>
        public Task<byte[]> EditPhoto(PhotoEditAction edit, byte[] source, double param, bool makecopy = false)
        {
            return Task<byte[]>.Factory.StartNew(()=>
            {
                var sourceBit = ImageProcessingService.BufferToBitmap(source);
                Bitmap bitmap = null;
                switch(edit)
                {
                    case PhotoEditAction.RotateLeft:
                        bitmap = ImageProcessingService.Rotate(sourceBit, -90);
                        break;
                    case PhotoEditAction.RotateRight:
                        bitmap = ImageProcessingService.Rotate(sourceBit, 90);
                        break;
                    case PhotoEditAction.Scale:
                        // param is a factor on the width: a photo 2000 px wide with param 0.5 is
                        // scaled to 1000 px.
                        bitmap = ImageProcessingService.Scale(sourceBit, (int)(sourceBit.Width * param));
                        break;
                }
                var bf = ImageProcessingService.BitmapToBuffer(bitmap, Bitmap.CompressFormat.Jpeg, 90);
                ImageProcessingService.DisposeImage(bitmap);
                ImageProcessingService.DisposeImage(sourceBit);
                return bf;
            });
        }

        /// <summary>
        /// Called when the permission request of TakePhoto returns; clearing the flag ends the
        /// polling loop there.
        /// </summary>
        public void AfterAndroidPremission()
        {
            waitForPermission = false;
        }
        /// <summary>
        /// Shared between TakePhoto and AfterAndroidPremission; set before the permission request
        /// and polled every 100 ms.
        /// </summary>
        bool waitForPermission;
        /// <summary>
        /// This method is async void, so callers cannot await it. The saved path reaches them only
        /// through callback, which runs even when no image came back.
        /// </summary>
        public async void TakePhoto(string fn, System.Action<string> callback, bool capture = true, bool useFront = false, float width = 1024, float quality = 0.7f)
        {
            // Only a negative width is replaced: -1 becomes 1024, while 0 stays 0 and is passed on
            // as the load width.
            width = width < 0 ? 1024: width;
            var filename = fn;
            // A path starting with / is used as given; any other fn is ignored and a new temporary
            // .jpeg path is used instead.
            if (!fn.StartsWith("/")) {
                filename = deviceUtils.GetTempfilePath(".jpeg");
                }
                if (Context == null) Context = UIUtils.MainActivity;
            Intent intent;
            //check if is newer than android6 (which means we need to do a permission check)
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                //check if we have permission to use the camera and to read and write the external storage
                Android.Content.PM.Permission cameraPermissionCheck = UIUtils.MainActivity.CheckSelfPermission(global::Android.Manifest.Permission.Camera);
                Android.Content.PM.Permission readPermissionCheck = UIUtils.MainActivity.CheckSelfPermission(global::Android.Manifest.Permission.ReadExternalStorage);
                Android.Content.PM.Permission writePermissionCheck = UIUtils.MainActivity.CheckSelfPermission(global::Android.Manifest.Permission.WriteExternalStorage);
                /*to do the check if we have the permission we need to use the native check method from the main activity
                 * beause it needs a context to check the permission and the callback has to be in the main activity aswell*/
                if (cameraPermissionCheck == Permission.Denied || readPermissionCheck == Permission.Denied || writePermissionCheck == Permission.Denied)
                {
                    waitForPermission = true;
                    //the request code is used to identify the request when it returns in the callback
                    //with the result value
                   UIUtils.MainActivity.RequestPermissions(new string[] { global::Android.Manifest.Permission.Camera,
                    global::Android.Manifest.Permission.WriteExternalStorage, global::Android.Manifest.Permission.ReadExternalStorage }, 2);
                    // Resumes only once AfterAndroidPremission clears the flag, whether or not the
                    // permissions were granted.
                    while (waitForPermission)
                        await Task.Delay(100);

                }
            }
            // PhotoTaking stays true until the result handler runs. The handler is assigned before
            // the intent starts, so the result always finds one.
            ctx.PhotoTaking = true;
            ctx.StartActivityAction = (requestCode, resultCode, data) =>
            {                
                if (data != null)
                {
                    Bitmap photo = null;
                    // A picker result carries a content URI, loaded with (int)width passed on. A
                    // load error is swallowed and leaves photo null.
                    if (data.Data != null)
                    {
                        try
                        {
                            photo = ImageProcessingService.LoadBitmapFromUri(UIUtils.MainActivity, data.Data, (int)width);
                        }
                        catch (System.Exception) { }
                    }
                    else if (data.Extras != null)
                    {
                        // A capture without an output file returns the bitmap under the data
                        // extra.
                        photo = (Bitmap)data.Extras.Get("data");
                    }
                    // With no image, the error is shown and whether the target file exists is
                    // logged; the callback below still gets filename.
                    if (photo == null)
                    {
                        deviceUtils.ShowError("Camera returns no image.");
                        var fi = new System.IO.FileInfo(filename);
                        logger.D(this.GetType().Name, "Exists: {0} :{1}", fi.Exists, filename);
                    }
                    else
                    {
                        try
                        {
                            // quality is a fraction: 0.7 gives JPEG quality 70.
                            var bf = ImageProcessingService.BitmapToBuffer(photo, Bitmap.CompressFormat.Jpeg, (int)(100 * quality));
                            ImageProcessingService.DisposeImage(photo);
                            deviceUtils.EncryptFile(filename, bf, "");
                            
                        }
                        catch (IOException e)
                        {
                            // Only Java.IO.IOException is caught here, since Java.IO is the
                            // imported IO namespace.
                            logger.E(this.GetType().Name, e);
                        }
                    }
                }
                // Cleared for every result, including a null data intent, so later requests are
                // not routed to this handler.
                ctx.StartActivityAction = null;
                ctx.PhotoTaking = false;
                if(callback!= null)
                {
                    callback(filename);
                }
            };

            intent = null;
            if (capture)
            {
                intent = new Intent(MediaStore.ActionImageCapture);
                // The camera facing extra is added only when useFront is set; the camera app
                // decides whether to honor it.
                if (useFront) intent.PutExtra("android.intent.extras.CAMERA_FACING", 1);
            }
            else
            {
                intent = new Intent();
                intent.SetType("image/*");
                intent.SetAction(Intent.ActionGetContent);
            }
            UIUtils.MainActivity.StartActivityForResult(intent, RequestCodes.PHOTO);

        }
    }
}
