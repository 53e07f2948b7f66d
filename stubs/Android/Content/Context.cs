// Stands in for Android.Content: Context (system services, resources, assets, permissions, the package's manifest),
// Intent, ContentResolver, and Android.Content.PM's package information.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string SensorService = "sensor";
        public const string InputMethodService = "input_method";
        public const string AudioService = "audio";
        public const string ConnectivityService = "connectivity";

        // Permissions the device's user has granted; RequestPermissions grants what it asks for.
        public static readonly HashSet<string> GrantedPermissions = new HashSet<string>();

        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

        public Resources Resources { get; } = new Resources();
        public AssetManager Assets { get { return new AssetManager(GetType().Assembly); } }
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        // The app's AndroidManifest.xml, which its part embeds under that name.
        internal XElement Manifest { get { using (var s = GetType().Assembly.GetManifestResourceStream("AndroidManifest.xml")) return XDocument.Load(s).Root; } }
        public string PackageName { get { return (string)Manifest.Attribute("package"); } }
        public PackageManager PackageManager { get { return new PackageManager(this); } }
        public ApplicationInfo ApplicationInfo { get { return new ApplicationInfo((string)Manifest.Element("application").Attribute(PackageManager.Android + "label")); } }

        public Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                Java.Lang.Object s;
                if (!services.TryGetValue(name, out s))
                {
                    switch (name)
                    {
                        case SensorService: s = new Hardware.SensorManager(); break;
                        case InputMethodService: s = new Views.InputMethods.InputMethodManager(); break;
                        case AudioService: s = new Media.AudioManager(); break;
                        case ConnectivityService: s = new Net.ConnectivityManager(); break;
                    }
                    services[name] = s;
                }
                return s;
            }
        }

        public Permission CheckSelfPermission(string permission)
        {
            lock (GrantedPermissions) return GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; private set; }
        public Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public OS.Bundle Extras { get; private set; }

        public Intent SetAction(string action) { Action = action; return this; }
        /// <summary>
        /// Android's setData also clears any type set earlier, and setType clears the data. This
        /// stub keeps both, so SetType after SetData leaves Data in place.
        /// </summary>
        public Intent SetData(Net.Uri uri) { Data = uri; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent PutExtra(string name, int value) { return Put(name, value); }
        public Intent PutExtra(string name, string value) { return Put(name, value); }
        public Intent PutExtra(string name, OS.IParcelable value) { return Put(name, (Java.Lang.Object)value); }

        Intent Put(string name, Java.Lang.Object value)
        {
            Extras = Extras ?? new OS.Bundle();
            Extras.Values[name] = value;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser).PutExtra(ExtraTitle, title);
            chooser.Extras.Values[ExtraIntent] = target;
            return chooser;
        }
    }

    [Flags]
    public enum ActivityFlags { ClearWhenTaskReset = 0x80000, NewTask = 0x10000000 }

    public class ContentResolver : Java.Lang.Object
    {
        // Opens file: URIs, the kind the stand-in's pickers hand back.
        public Stream OpenInputStream(Net.Uri uri)
        {
            // Android's resolver also opens content: and android.resource: URIs through their
            // providers. Here anything other than file: throws FileNotFoundException.
            if (uri.Scheme != "file") throw new FileNotFoundException(uri.ToString());
            return File.OpenRead(uri.Path);
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum PackageInfoFlags { }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        readonly string label;
        internal ApplicationInfo(string label) { this.label = label; }
        /// <summary>
        /// pm is ignored and the manifest's label attribute comes back as written. Android resolves
        /// a resource reference in the label to its text.
        /// </summary>
        public string LoadLabel(PackageManager pm) { return label; }
    }

    // Answers from the manifest of the app whose context made it.
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";
        readonly Context context;
        internal PackageManager(Context context) { this.context = context; }

        /// <summary>
        /// packageName and flags are ignored, and this stub always answers from the context's own
        /// manifest. Android looks up the named package and throws NameNotFoundException for one
        /// that isn't installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return new PackageInfo { VersionName = (string)context.Manifest.Attribute(Android + "versionName") };
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    // Android's own resource ids (aliased by 003's EditEntryRenderer).
    public static class Resource { }
}
