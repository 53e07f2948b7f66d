/*
 * Declares the platform services the shared code relies on: paths, device and app info,
 * thumbnails, an outbox icon, screen size, embedded resources, URLs, a Guid-keyed object store and
 * the status bar style. NovoService reads SystemInfo into each upload.
 */
using EvneTra.UI;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EvneTra.SystemBase
{
    public interface ISBKSystemService
    {
        string AndroidSDK { get; }

        string AppId { get; }

        string AppTitle { get; set; }

        string AppVersion { get; set; }

        string DataPath { get; }

        string DocumentPath { get; }

        bool IsDev { get; }
        bool IsUnsupportedDevice { get; }

        string SystemInfo { get; }

        string TempPath { get; }

        void Copy(object src, object trg);

        byte[] CreateThumbnail(byte[] cropedImage);

        Task<byte[]> CreateOutboxIcon(int count);

        void Exit();

        object GetObject(Guid id);

        void GetScreenSize(ref double width, ref double height);

        Stream LoadEmbeddedResource(string resName, Type type);

        void OpenUrl(string url);

        void PushObject(Guid id, object obj);

        void SetStatusBar(StatusBarStyle style);
    }

    public enum StatusBarStyle
    {
        Default,
        BlackOpaque = 2,
        BlackTranslucent = 1,
        /// <summary>
        /// LightContent is an alias of BlackTranslucent; both are 1, so they are one value at
        /// runtime and compare equal.
        /// </summary>
        LightContent = BlackTranslucent
    }
}
