// Stands in for Xamarin.Forms' Android platform start (Xamarin.Forms.Forms.Init): puts the platform services into
// Device.PlatformServices (main-thread queue = Android.OS.Looper, timers, an animation ticker, RuntimePlatform
// "Android", sizes from the renderers), registers ISystemResourcesProvider and scans the loaded assemblies (and
// those they reference) for [assembly: ExportRenderer].
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Looper.PrepareMainLooper();
            var m = Android.Content.Res.Resources.System.DisplayMetrics;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new DisplayInfo();
            Device.SetIdiom(Math.Min(m.WidthPixels, m.HeightPixels) / m.Density >= 600 ? TargetIdiom.Tablet : TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() { return new ResourceDictionary(); }
        }

        class DisplayInfo : DeviceInfo
        {
            static Android.Util.DisplayMetrics M { get { return Android.Content.Res.Resources.System.DisplayMetrics; } }
            public override Size PixelScreenSize { get { return new Size(M.WidthPixels, M.HeightPixels); } }
            public override Size ScaledScreenSize { get { return new Size(M.WidthPixels / M.Density, M.HeightPixels / M.Density); } }
            public override double ScalingFactor { get { return M.Density; } }
        }

        class MainTicker : Ticker
        {
            Timer timer;
            int pending;

            protected override void EnableTimer()
            {
                timer = new Timer(_ =>
                {
                    if (Interlocked.Exchange(ref pending, 1) == 1) return;
                    Looper.Post(() => { pending = 0; SendSignals(-1); });
                }, null, 0, 16);
            }

            protected override void DisableTimer() { timer?.Dispose(); timer = null; }
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired { get { return !Looper.OnMainThread; } }
            public string RuntimePlatform { get { return Device.Android; } }
            /// <summary>
            /// Always Light in this stub, whereas Xamarin.Forms on Android reports Dark when the
            /// device's night mode is on.
            /// </summary>
            public OSAppTheme RequestedTheme { get { return OSAppTheme.Light; } }

            public void BeginInvokeOnMainThread(Action action) { Looper.Post(action); }
            public Ticker CreateTicker() { return new MainTicker(); }

            static readonly HashSet<Timer> timers = new HashSet<Timer>();

            // The callback runs on the main thread after each interval while it returns true.
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.Post(() =>
                {
                    if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else lock (timers) { timers.Remove(timer); timer.Dispose(); }
                }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                lock (timers) timers.Add(timer);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }

            // The loaded assemblies and, transitively, the non-framework ones they reference.
            public Assembly[] GetAssemblies()
            {
                var seen = new Dictionary<string, Assembly>();
                var todo = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
                while (todo.Count > 0)
                {
                    var a = todo.Dequeue();
                    if (a.IsDynamic || seen.ContainsKey(a.FullName)) continue;
                    seen[a.FullName] = a;
                    foreach (var r in a.GetReferencedAssemblies().Where(r => !r.Name.StartsWith("System") && !r.Name.StartsWith("Microsoft") && r.Name != "netstandard" && r.Name != "mscorlib"))
                        try { todo.Enqueue(Assembly.Load(r)); } catch (IOException) { }
                }
                return seen.Values.ToArray();
            }

            public string GetHash(string input) { return GetMD5Hash(input); }
            public string GetMD5Hash(string input) { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant(); }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) { return Color.Default; }
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) { return new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken); }
            /// <summary>
            /// Throws in this stub, whereas Xamarin.Forms on Android returns the application's
            /// isolated storage, so any code that uses it fails here.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() { throw new NotSupportedException(); }

            public void OpenUriAction(Uri uri)
            {
                (Context as Android.App.Activity)?.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.ToString())));
            }

            public void QuitApplication() { (Context as Android.App.Activity)?.Finish(); }

            // An element's size as its renderer's native view measures it (nothing without a renderer).
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                var r = Platform.Android.Platform.GetRenderer(view);
                if (r == null) return new SizeRequest(Size.Zero);
                var d = Android.Content.Res.Resources.System.DisplayMetrics.Density;
                var req = r.GetDesiredSize(Spec(widthConstraint, d), Spec(heightConstraint, d)).Request;
                return new SizeRequest(new Size(req.Width / d, req.Height / d));
            }

            static int Spec(double constraint, double density)
            {
                return double.IsInfinity(constraint)
                    ? AView.MeasureSpec.MakeMeasureSpec(0, Android.Views.MeasureSpecMode.Unspecified)
                    : AView.MeasureSpec.MakeMeasureSpec((int)(constraint * density), Android.Views.MeasureSpecMode.AtMost);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}
