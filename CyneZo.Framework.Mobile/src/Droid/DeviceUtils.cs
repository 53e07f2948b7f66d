/*
 * Provides the Android side of the device utility service. It sets up Docs, Data and Temp folders
 * beside the app's personal folder, collects hardware facts from Build, and offers temp-file
 * naming, AES file encryption, zip packing, HUD indicator calls and long-click wiring. The
 * constructor must run first, since every path-based method reads the folder properties it sets,
 * and it wipes the Temp folder each time it runs. Paths from GetTempfilePath feed CreateZipAsFile,
 * and ClearTemp empties that same folder. Indicator calls are passed to the main thread, so they
 * can be made from any thread.
 */
using Android.OS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using System.IO;
using CyneZo.Framework.Mobile.Services.Net;
using CyneZo.Framework.Encryption;
using CyneZo.Framework.Mobile.Service;
using CyneZo.Framework.Logging;
using SharpCompress.Common;
using SharpCompress.Writers;
using Environment = System.Environment;
using CyneZo.Framework.Mobile.Droid.UI;
using CyneZo.Framework.Mobile.Devices;

namespace CyneZo.Framework.Mobile.Droid
{
    class DeviceUtils : IDeviceUtils
    {
        /// <summary>
        /// Generated once per process, so files encrypted without a caller key can be read back
        /// only in the same run. After a restart the key differs, and DecryptFile cannot recover
        /// them with the default key.
        /// </summary>
        private static readonly string _key = Guid.NewGuid().ToString();

        private LoggingService logger = LoggingService.Instance;
        private DeviceUtils()
        {
            // The parent of the personal folder plus Library. The three folders below all end with
            // a slash, which GetTempfilePath relies on so it does not add a second one.
            string libPath = Path.GetFullPath(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "..", "Library"));

            this.DocPath = $"{libPath}/Docs/";
            this.TempPath = $"{libPath}/Temp/";
            this.DataPath = $"{libPath}/Data/";
            VerifyDirectory(DocPath);
            VerifyDirectory(DataPath);
            // Temp is deleted and recreated on every construction, so any temp file from an
            // earlier instance is gone once a new one is built.
            VerifyDirectory(TempPath, true);

            #region Hardware
            Dictionary<string, string> InternalDictionary = new Dictionary<string, string>();
            HardwareName = Build.Model;
            // The SDK level becomes the major part of the version, and the minor part is always 0.
            var version = new Tuple<int, int>((int)Build.VERSION.SdkInt, 0);
            // Only public static string and bool properties of Build are collected. Null values
            // are skipped, and the property name becomes the dictionary key.
            var properties = typeof(Build).GetProperties(BindingFlags.Static | BindingFlags.Public).Where(x => x.PropertyType == typeof(string) || x.PropertyType == typeof(bool));
            foreach (PropertyInfo f in properties)
            {
                var val = f.GetValue(null);
                if (val != null)
                    InternalDictionary.Add(f.Name, val.ToString());
            }
            this.Hardware = CyneZo.Framework.Mobile.Devices.DeviceHardware.CreateDevice(HardwareName, version, InternalDictionary);
            #endregion
        }

        public string TempPath { get; set; }
        public string DocPath { get; set; }

        public string DataPath { get; set; }

        public DeviceHardware Hardware { get; private set; }
        public string HardwareName { get; private set; }

        public string GetTempfilePath(string ext = ".tmp")
        {
            // Example: with TempPath ending in "/" and ext ".zip", the result is TempPath + a new
            // GUID + ".zip". A slash is added only if TempPath was later set to a value without
            // one.
            var tmpSeperator = TempPath.EndsWith("/") ? string.Empty : "/";
            return this.TempPath + tmpSeperator + Guid.NewGuid().ToString() + ext;
        }

        #region ImageUtils.VerifyDirectory
        public void VerifyDirectory(string dir, bool withClean = false)
        {
            // With withClean, the folder and everything in it are deleted before it is created
            // again; without it, an existing folder is left untouched.
            if (withClean)
            {
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
        }
        #endregion 

        #region ImageUtils.EncryptFile
        /// <summary>
        /// The run's own key (no key given) takes a random IV; a caller's key keeps the zero IV
        /// its stored files were written with.
        /// </summary>
        public void EncryptFile(string file, byte[] buffer, string key = "")
        {
            File.WriteAllBytes(file, Cryptor.AES.Encrypt(buffer, string.IsNullOrWhiteSpace(key) ? _key : key, string.IsNullOrWhiteSpace(key) ? IVMode.Begin : IVMode.Zero));
        }

        public byte[] DecryptFile(string path, string key = "")
        {
            var encryptedbuffer = File.ReadAllBytes(path);
            var buffer = Cryptor.AES.Decrypt(encryptedbuffer, string.IsNullOrWhiteSpace(key) ? _key : key, string.IsNullOrWhiteSpace(key) ? IVMode.Begin : IVMode.Zero);
            // Drops the reference to the encrypted copy before forcing a collection, so only the
            // decrypted buffer stays reachable.
            encryptedbuffer = null;
            GC.Collect();
            return buffer;
        }
        #endregion 

        #region ImageUtils.ClearTemp
        public void ClearTemp()
        {
            // Each file is deleted on its own, so a failure is logged and does not stop the rest.
            // The folder is then wiped and recreated as a second, separately guarded step.
            foreach (var tempfiles in System.IO.Directory.GetFiles(TempPath))
            {
                try
                {
                    System.IO.File.Delete(tempfiles);
                }
                catch (Exception ex)
                {
                    LoggingService.Instance.Error("DeviceUtils", ex);
                }
            }
            try
            {
                VerifyDirectory(TempPath, true);
            }
            catch (Exception ex)
            {
                LoggingService.Instance.Error("DeviceUtils", ex);
            }
        }
        #endregion

        public void DeleteFile(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        #region IDeviceUtils.Indicator
        public void ShowIndicator(string msg = "", float progress = -1, string cancelButton = "", Action cancelAction = null)
        {
            Device.BeginInvokeOnMainThread(() => {
                // Progress is truncated to an int, so the default -1 stays -1 and 0.9 becomes 0.
                Indicator.AndHUD.Shared.Show(UIUtils.MainActivity, msg, (int)progress, Indicator.MaskType.Black, null, null, true, cancelAction);
            });
        }
        public void ShowError(string msg)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Indicator.AndHUD.Shared.ShowError(UIUtils.MainActivity, msg, Indicator.MaskType.Black);
            });
        }

        /// <summary>
        /// The completed callback runs on the main thread right after the dismiss call, not at the
        /// moment CloseIndicator is called.
        /// </summary>
        public void CloseIndicator(Action completed = null)
        {
            Device.BeginInvokeOnMainThread(() => {
                Indicator.AndHUD.Shared.Dismiss();
                completed?.Invoke();
            });
        }
        #endregion

        /// <summary>
        /// Returns true only when the view has a renderer with a native ViewGroup that is already
        /// long-clickable. Each successful call adds another handler, so calling it twice for one
        /// view runs the action twice.
        /// </summary>
        public bool SetLongClick(View view, Action action)
        {
            bool set = false;
            var render = Platform.GetRenderer(view);

            if (render != null)
            {
                var droidView = render.ViewGroup;
                if (droidView != null)
                {
                    if (droidView.LongClickable == true)
                    {

                        droidView.LongClick += (sender, e) =>
                        {
                            action.Invoke();
                        };
                        set = true;
                    }
                }


            }
            return set;
        }

        #region Zip Utils

        public void ZipImages(Stream stream, Tuple<string, byte[]>[] batchfilelist)
        {
            try
            {
                // Entries are stored without compression, each named by Item1 with Item2 as its
                // bytes. Any failure is logged and not rethrown, so callers get no exception.
                using (var writer = WriterFactory.Open(stream, ArchiveType.Zip, CompressionType.None))
                {
                    foreach (var file in batchfilelist)
                    {
                        var memStream = new System.IO.MemoryStream(file.Item2);

                        writer.Write(file.Item1, memStream);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(this.GetType().Name, ex);
            }
        }

        public string CreateZipAsFile(Tuple<string, byte[]>[] batchfilelist)
        {
            // The archive is written to a fresh temp file, which stays until ClearTemp or a new
            // instance wipes the Temp folder. The caller gets its path.
            var temp_path = this.GetTempfilePath(".zip");
            Stream outputFileStream = System.IO.File.Create(temp_path);
            this.ZipImages(outputFileStream, batchfilelist);
            outputFileStream.Close();
            return temp_path;

        }
        public byte[] CreateZipAsBuffer(Tuple<string, byte[]>[] batchfilelist)
        {
            var memStream = new System.IO.MemoryStream();
            this.ZipImages(memStream, batchfilelist);
            // ToArray still works on a closed MemoryStream, so the bytes are read after closing.
            memStream.Close();
            return memStream.ToArray();
        }
        #endregion
    }


}
