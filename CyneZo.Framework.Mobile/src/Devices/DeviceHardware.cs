using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CyneZo.Framework.Mobile.Devices
{
    /// <summary>
    /// What the framework knows of the device it runs on, with plain camera tunables.
    /// </summary>
    public class DeviceHardware
    {
        public string Model { get; private set; }
        public Tuple<int, int> Version { get; private set; }
        public Dictionary<string, string> Properties { get; private set; }

        /// <summary>
        /// Height to width of the camera's pictures (4:3 unless the device says otherwise).
        /// </summary>
        public double CameraAspectRatio { get; set; } = 4.0 / 3.0;
        public int Camera_MaxValidImagesSuggestion { get; set; } = 3;
        public double CameraDocumentSharpnessSuggestion { get; set; } = 100;
        public int FrontCameraRotateDegree { get; set; }
        public bool FaceDetectionNeedMirror { get; set; }

        public static DeviceHardware CreateDevice(string model, Tuple<int, int> version, Dictionary<string, string> props)
        {
            return new DeviceHardware { Model = model, Version = version, Properties = props };
        }

        /// <summary>
        /// Runs the action given for the platform the app runs on, if any.
        /// </summary>
        public static void OnPlatform(Action iOS = null, Action android = null, Action winPhone = null, Action others = null)
        {
            Action a;
            switch (Device.RuntimePlatform)
            {
                case Device.iOS: a = iOS; break;
                case Device.Android: a = android; break;
                case Device.UWP: a = winPhone; break;
                default: a = others; break;
            }
            a?.Invoke();
        }
    }

    public interface IDeviceUtils
    {
        string TempPath { get; set; }
        string DocPath { get; set; }
        string DataPath { get; set; }
        DeviceHardware Hardware { get; }
        string HardwareName { get; }
        string GetTempfilePath(string ext = ".tmp");
        void EncryptFile(string file, byte[] buffer, string key = "");
        byte[] DecryptFile(string path, string key = "");
        void ShowIndicator(string msg = "", float progress = -1, string cancelButton = "", Action cancelAction = null);
        void CloseIndicator(Action completed = null);
        void ShowError(string msg);
    }
}
