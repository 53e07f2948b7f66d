using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;

using CyneZo.Framework;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Devices;
using CyneZo.Framework.Mobile.Droid.Services.Image;
using CyneZo.Framework.Mobile.Droid.UI;

using DRAVATROApp.AndroidDevice.UI;

using EvneTra.SystemBase;
using EvneTra.UI.Services;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using ABuild = Android.OS.Build;
using Enum = System.Enum;
using ABitmap = Android.Graphics.Bitmap;
using Rect = Android.Graphics.Rect;

namespace EvneTra.AndroidDevice.Services
{
    public class SystemService : SystemServiceBase
    {
        [DllImport("__Internal", EntryPoint = "exit")]
        public static extern void exit(int status);
        IDeviceUtils deviceUtils;
        private SystemService()
        {
            deviceUtils = ServiceRepository.GetService<IDeviceUtils>();
            AppId = DRAVATRODroidUIUtils.AppId;
            var path = System.IO.Path.GetFullPath(
                System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "..", "Library"));
            DocumentPath = path+"/Document/";
            DataPath = path+"/Data/";
            TempPath = path+"/Temp/";
            VerifyDirectory(DocumentPath);
            VerifyDirectory(DataPath);
            VerifyDirectory(TempPath, true);
        }
        public override byte[] CreateThumbnail(byte[] cropedImage)
        {
            var src = BufferToBitmap(cropedImage);
            var thumb = Android.Graphics.Bitmap.CreateScaledBitmap(
                src,
                LayoutService.ThumbnailWidth, 
                LayoutService.ThumbnailHeight, 
                true);
            var img = BitmapToBuffer(thumb);
            DisposeImage(thumb);
            DisposeImage(src);
            return img;
        }
        internal static void DisposeImage(Android.Graphics.Bitmap bmp) {
            if (bmp != null) {
                if (bmp.Handle!=IntPtr.Zero)
                    if (!bmp.IsRecycled)
                        bmp.Recycle();
                bmp.Dispose();
                bmp = null;
            }
        }
        public static Android.Graphics.Bitmap BufferToBitmap(Byte[] buffer) {
            var options = new BitmapFactory.Options();
            options.InPurgeable = true;
            options.InMutable = true;
            return BitmapFactory.DecodeByteArray(buffer, 0, buffer.Length, options);

        }
        static byte[] BitmapToBuffer(Android.Graphics.Bitmap src, int quality = 100) {
            using (var stream = new MemoryStream()) {
                src.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, quality, stream);
                var img = stream.ToArray();
                stream.Dispose();
                return img;
            }
        }
        public override bool IsDev {
            get {
#if DEBUG
                return true;
#else
				return false;
#endif
            }
        }
        public override Task<byte[]> CreateOutboxIcon(int count) {
            return Task.Run(() => {
                var icon = BitmapFactory.DecodeResource(UIUtils.MainActivity.Resources, Resource.Drawable.iconToolInbox);
                var outboxIcon = ABitmap.CreateBitmap(icon.Width, icon.Height, icon.GetConfig());
                var can = new Canvas(outboxIcon);
                can.DrawColor(EvneTra.UI.Colors.Blue.ToAndroid());
                can.DrawBitmap(icon, 0, 0, null);

                var paint = new Paint();
                paint.AntiAlias = true;
                paint.Color = EvneTra.UI.Colors.Red.ToAndroid();
                paint.SetStyle(Paint.Style.FillAndStroke);
                can.DrawCircle(
                    LayoutService.OutBoxIcon_C_X,
                    LayoutService.OutBoxIcon_C_Y,
                    LayoutService.OutBoxIcon_R,
                    paint);

                paint.Color = EvneTra.UI.Colors.Light.ToAndroid();
                paint.TextSize = DeviceLayout.ConvertDpToPixel(count >= 10 ? LayoutService.OUTBOXICON_FONTSIZE_99 : LayoutService.OUTBOXICON_FONTSIZE_9);
                var txt = count.ToString();
                Rect rect = new Rect();
                paint.GetTextBounds(txt, 0, txt.Length, rect);
                var x = LayoutService.OutBoxIcon_C_X - rect.Width() / 2.0f - DeviceLayout.ConvertDpToPixel(3);
                var y = LayoutService.OutBoxIcon_C_Y + rect.Height() / 2.0f;
                can.DrawText(txt, x, y, paint);
                var result = ImageProcessingService.BitmapToBuffer(outboxIcon, ABitmap.CompressFormat.Jpeg, 100);
                ImageProcessingService.DisposeImage(outboxIcon);
                ImageProcessingService.DisposeImage(icon);
                return result;
            });
        }
        void VerifyDirectory(string dir, bool withClean = false) {
            if (withClean)
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
        }
        public override bool IsUnsupportedDevice {
            get {
                return Device.Idiom != TargetIdiom.Phone;
            }
        }
        public override void OpenUrl(string url) {
            var uri = Android.Net.Uri.Parse(url);
            Android.Content.Intent intent=null;
            if (url.StartsWith("tel", StringComparison.CurrentCultureIgnoreCase))
            {
                intent= new Intent(Intent.ActionDial, uri);
            }else
            {
                intent = new Intent(Intent.ActionView, uri);
            }
            if (intent!=null)UIUtils.MainActivity.StartActivity(intent);
		}
        public override void Exit() {
            var main = (MainActivity)UIUtils.MainActivity;
            try
            {
                if (main != null)
                    main.Exit();
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            }
            catch { }
        }
        public override void SetStatusBar(StatusBarStyle style) {
        }

        public override Stream LoadEmbeddedResource(string resName, Type type)
        {
            return Assembly.GetAssembly(type).GetManifestResourceStream(resName);
        }

        string GetKey(string oid) {
            int i = 0;
            return new string((AppId +oid).Reverse()
                .Select(x => {
                    return (i++ % 2 == 0) ? Char.ToUpper(x) : Char.ToLower(x);
                })
                .ToArray());
        }

        public override void Copy(object src, object trg) {
            foreach (var p in src.GetType().GetProperties(BindingFlags.Instance|BindingFlags.Public)) {
                p.SetValue(trg, p.GetValue(src));
            }
        }

        public override void GetScreenSize(ref double width, ref double height) {
        }

        public override string AndroidSDK
        {
            get
            {
                return ABuild.VERSION.Sdk;
            }
        }

        void TrySend(string msg) {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("AppVersion: {0}", AppVersion).AppendLine();
            sb.AppendFormat("AndroidVersion: {0}", ABuild.VERSION.Release).AppendLine();
            sb.AppendFormat("AndroidAPI: {0}", ABuild.VERSION.Sdk).AppendLine();
            sb.AppendFormat("ManuFacturer: {0}", ABuild.Manufacturer).AppendLine();
            sb.AppendFormat("Board: {0}", ABuild.Board).AppendLine();
            sb.AppendFormat("Display: {0}", ABuild.Display).AppendLine();
            sb.AppendFormat("LogTime: {0}", DateTime.Now).AppendLine();
            sb.AppendFormat("Error: \r\n{0}", msg).AppendLine();
        }
    }
}
