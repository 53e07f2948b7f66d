// Stands in for Android.OS: Build (plain settable device values), Bundle, IParcelable, IBinder, Environment,
// Process and ParcelFileDescriptor.
using System.Collections.Generic;

namespace Android.OS
{
    public enum BuildVersionCodes { }

    public static class Build
    {
        public static string Model { get; set; } = "Stand-in";
        public static string Manufacturer { get; set; } = "Stand-in";
        public static string Board { get; set; } = "stand-in";
        public static string Display { get; set; } = "stand-in";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = (BuildVersionCodes)28;
            public static string Release { get; set; } = "9";
            public static string Sdk { get { return ((int)SdkInt).ToString(); } }
        }
    }

    public interface IParcelable : Runtime.IJavaObject { }
    public interface IBinder : Runtime.IJavaObject { }

    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, Java.Lang.Object> Values = new Dictionary<string, Java.Lang.Object>();
        public Java.Lang.Object Get(string key) { Java.Lang.Object v; return Values.TryGetValue(key, out v) ? v : null; }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        // The device's shared storage; a run or test may point it elsewhere.
        public static string ExternalStoragePath { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sdcard");

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var f = new Java.IO.File(System.IO.Path.Combine(ExternalStoragePath, type));
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(f.AbsolutePath));
            return f;
        }
    }

    public static class Process
    {
        public static int MyPid() { return System.Environment.ProcessId; }
        // The process ends: its main loop stops.
        public static void KillProcess(int pid) { Looper.MainLooper.Quit(); }
    }

    public enum ParcelFileMode { ReadOnly = 0x10000000 }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal System.IO.FileStream Stream;
        public static ParcelFileDescriptor Open(Java.IO.File file, ParcelFileMode mode)
        {
            return new ParcelFileDescriptor { Stream = System.IO.File.OpenRead(file.AbsolutePath) };
        }
        public void Close() { Stream.Dispose(); }
    }
}
