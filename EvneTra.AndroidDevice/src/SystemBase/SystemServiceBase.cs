/*
 * A base for the platform system service. Subclasses supply the platform-specific members, and the
 * base keeps the shared state that needs no platform code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EvneTra.SystemBase
{
    /// <summary>
    /// What the platform's system service shares: the app's title and version, the system info sent with each
    /// upload, and objects kept by id. The platform sets AppId and the paths.
    /// </summary>
    public abstract class SystemServiceBase : ISBKSystemService
    {
        readonly Dictionary<Guid, object> objects = new Dictionary<Guid, object>();

        public abstract string AndroidSDK { get; }
        /// <summary>
        /// Only subclasses set these. AppTitle and AppVersion are public because the activity fills
        /// them in at start-up.
        /// </summary>
        public string AppId { get; protected set; }
        public string AppTitle { get; set; }
        public string AppVersion { get; set; }
        public string DataPath { get; protected set; }
        public string DocumentPath { get; protected set; }
        public string TempPath { get; protected set; }
        public abstract bool IsDev { get; }
        public abstract bool IsUnsupportedDevice { get; }

        public string SystemInfo
        {
            // For example, title EvneTra, version 1.2, platform Android and SDK 30 give "EvneTra
            // 1.2; Android 30".
            get { return string.Format("{0} {1}; {2} {3}", AppTitle, AppVersion, Device.RuntimePlatform, AndroidSDK); }
        }

        public abstract void Copy(object src, object trg);
        public abstract byte[] CreateThumbnail(byte[] cropedImage);
        public abstract Task<byte[]> CreateOutboxIcon(int count);
        public abstract void Exit();
        public abstract void GetScreenSize(ref double width, ref double height);
        public abstract Stream LoadEmbeddedResource(string resName, Type type);
        public abstract void OpenUrl(string url);
        public abstract void SetStatusBar(StatusBarStyle style);

        public object GetObject(Guid id)
        {
            object obj;
            // All access goes through the lock, so any thread may push and read objects. An
            // unknown id gives null.
            lock (objects)
                return objects.TryGetValue(id, out obj) ? obj : null;
        }

        public void PushObject(Guid id, object obj)
        {
            lock (objects)
                objects[id] = obj;
        }
    }
}
