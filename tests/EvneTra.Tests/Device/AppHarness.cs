using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.OS;
using CyneZo.Framework;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Services;
using EvneTra.AndroidDevice;
using EvneTra.AndroidDevice.Services;
using EvneTra.UI;
using EvneTra.User;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace EvneTra.Tests.Device
{
    /// <summary>
    /// Test-only: starts the app once per process behind the licence check (MainActivity.StartApp) with a fresh
    /// data folder (HOME in a temp folder) and the server address setting at 127.0.0.1; Pump runs the main looper.
    /// </summary>
    public static class AppHarness
    {
        static MainActivity activity;
        // Every log line of the app ("category: message").
        public static readonly List<string> Log = new List<string>();

        public static MainActivity Start()
        {
            if (activity != null) return activity;
            var home = Path.Combine(Path.GetTempPath(), "evnetra-" + Guid.NewGuid().ToString("N"), "home");
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            System.Environment.SetEnvironmentVariable("HOME", home);
            BehindLicence.Enter();
            ServiceRepository.Register(new Recorder());
            // The web service client reads the server address setting when the start creates it.
            CyneZo.Framework.Mobile.Droid.ServiceMonitor.Init();
            ServiceRepository.GetService<IDataService>().DataFilePath = MainActivity.DataFile;
            ServiceRepository.GetService<ISettingService>().SaveSetting(NetWorkClient.HOST_SETTING, "127.0.0.1");
            activity = new MainActivity();
            activity.StartApp(null);
            return activity;
        }

        // Runs the main thread's work until done() holds; false when the time is up.
        public static bool Pump(Func<bool> done, int timeoutMs = 10000)
        {
            return Looper.MainLooper.RunUntil(done, timeoutMs);
        }

        // The app as it starts for a new user: the welcome in the login overlay over the menu.
        public static void ToNewUser()
        {
            const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var us = ServiceRepository.GetService<IUserService>();
            var t = us.GetType();
            t.GetField("userState", f).SetValue(us, UserLoginState.None);
            t.GetField("tryCount", f).SetValue(us, 0);
            t.GetField("user", f).SetValue(us, new User.User { Id = Guid.NewGuid() });
            var page = SAContentPage.Instance;
            Func<string, object> field = n => typeof(SAContentPage).GetField(n, f).GetValue(page);
            typeof(SAContentPage).GetMethod("Login", f).Invoke(page, null);
            Xunit.Assert.True(Pump(() => field("CurrentView")?.GetType().Name == "ViewWelcome" && ((VisualElement)field("login")).IsVisible));
        }

        // The first element of that type's name on the view (e.g. an internal view such as "ViewMenu").
        public static Element Find(Element root, string typeName)
        {
            return ((IElementController)root).Descendants().FirstOrDefault(x => x.GetType().Name == typeName);
        }

        class Recorder : ILogger
        {
            public LogLevel AcceptLevels { get; set; } = LogLevel.Verbose | LogLevel.Debug;

            public void WriteLog(string category, LogLevel level, string formatmessage, object[] args)
            {
                lock (Log) Log.Add(category + ": " + (args.Length == 0 ? formatmessage : string.Format(formatmessage, args)));
            }
        }
    }
}
