// Stands in for Android.Net (Uri, ConnectivityManager with the device's network as a plain settable value) and
// Android.Media (AudioManager, MediaPlayer).
namespace Android.Net
{
    public class Uri : Java.Lang.Object, OS.IParcelable
    {
        readonly System.Uri uri;
        Uri(System.Uri uri) { this.uri = uri; }
        public static Uri Parse(string s) { return new Uri(new System.Uri(s, System.UriKind.RelativeOrAbsolute)); }
        public static Uri FromFile(Java.IO.File file) { return new Uri(new System.Uri(file.AbsolutePath)); }
        public string Scheme { get { return uri.IsAbsoluteUri ? uri.Scheme : null; } }
        public string Path { get { return uri.IsAbsoluteUri ? uri.LocalPath : uri.OriginalString; } }
        public override string ToString() { return uri.IsAbsoluteUri ? uri.AbsoluteUri : uri.OriginalString; }
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1, Ethernet = 9 }

    public class NetworkInfo : Java.Lang.Object
    {
        public enum State { Connected, Disconnected }
        readonly bool connected;
        internal NetworkInfo(bool connected) { this.connected = connected; }
        public bool IsConnected { get { return connected; } }
        public State GetState() { return connected ? State.Connected : State.Disconnected; }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        // The network the device is on; null means offline.
        public static ConnectivityType? ActiveType { get; set; } = ConnectivityType.Wifi;

        public NetworkInfo ActiveNetworkInfo { get { return ActiveType == null ? null : new NetworkInfo(true); } }
        public NetworkInfo GetNetworkInfo(ConnectivityType type) { return new NetworkInfo(ActiveType == type); }
    }
}

namespace Android.Media
{
    public enum Stream { Notification = 5 }

    public class AudioManager : Java.Lang.Object
    {
        public static int Volume { get; set; } = 5;
        public int GetStreamVolume(Stream stream) { return Volume; }
    }

    public class MediaPlayer : Java.Lang.Object
    {
        // Like Android, gives null when the sound can't be loaded.
        public static MediaPlayer Create(Content.Context context, Net.Uri uri)
        {
            return System.IO.File.Exists(uri.Path) ? new MediaPlayer() : null;
        }
        public void Start() { }
        // Nothing is played, so playback never completes here.
        public event System.EventHandler Completion { add { } remove { } }
        public void Release() { }
    }
}
