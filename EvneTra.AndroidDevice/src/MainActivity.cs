/*
 * The app's Android entry activity. It reads its licence assets, registers framework and app
 * services, starts the Forms application, and then reports lifecycle changes to two status
 * services, one belonging to the app and one to the framework. It also forwards what Android
 * delivers to it: the back button goes to the main page, activity results go to
 * StartActivityAction, and permission results go to the photo service.
 */
using System;
using System.IO;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;

using CyneZo.Framework;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Droid.Services.Image;
using CyneZo.Framework.Mobile.Droid.UI;
using CyneZo.Framework.Mobile.Services;
using CyneZo.Framework.Shared;

using EvneTra.AndroidDevice.Services;
using EvneTra.NOVOService;
using EvneTra.SystemBase;
using EvneTra.UI;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using MobileStatus = CyneZo.Framework.Mobile.Services.StatusService;
using MobileState = CyneZo.Framework.Mobile.Services.SystemState;

namespace EvneTra.AndroidDevice
{
    /// <summary>
    /// The launcher activity. OnCreate hands the framework the key and licence file a licensee ships in the
    /// app's assets, then StartApp starts the app.
    /// </summary>
    public class MainActivity : FormsAppCompatActivity, IMainActivity, ICompletedCallback
    {
        const string LOG_CATEGORY = "MainActivity";

        public static string DataFile
        {
            // The database lives in the app's Personal folder, and StartApp assigns this path to
            // the data service.
            get { return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "EvneTra.db3"); }
        }

        public Activity Activity { get { return this; } }
        public bool PhotoTaking { get; set; }
        /// <summary>
        /// Set by whoever starts an activity for a result. It is called for every result, whatever
        /// the request code.
        /// </summary>
        public Action<int, Result, Intent> StartActivityAction { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The key is read as UTF-8 and trimmed, so a trailing newline in the asset does not
            // change it. The licence is passed on as raw bytes.
            Initer.Init(Encoding.UTF8.GetString(ReadAsset("license.key")).Trim(), ReadAsset("license.lic"));
            StartApp(savedInstanceState);
        }

        // An asset that is not shipped reads as empty, which the licence check refuses.
        byte[] ReadAsset(string name)
        {
            try
            {
                using (var stream = Assets.Open(name))
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
            catch (Exception)
            {
                return new byte[0];
            }
        }

        /// <summary>
        /// Everything after the licence step, in the order the code needs it.
        /// </summary>
        public void StartApp(Bundle bundle)
        {
            UIUtils.MainActivity = this;
            ServiceRepository.Register(Unique.GetInstance<DebugLogger>());
            // Registers the framework's services, including IDataService, so it must come before
            // the next line resolves it.
            CyneZo.Framework.Mobile.Droid.ServiceMonitor.Init();
            ServiceRepository.GetService<IDataService>().DataFilePath = DataFile;
            ServiceRepository.Register<ISBKSystemService, SystemService>();
            // Registered and then resolved at once, so the package's label and version name can be
            // filled in.
            var sys = ServiceRepository.GetService<ISBKSystemService>();
            sys.AppTitle = ApplicationInfo.LoadLabel(PackageManager);
            sys.AppVersion = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
            ServiceRepository.Register<INetworkClient, NetWorkClient>();
            Reachability.connectivityManager = (ConnectivityManager)GetSystemService(ConnectivityService);

            DeviceLayout.Init(Resources.DisplayMetrics);

            // Forms.Init must run before Module's Init and LoadApplication create Forms pages. The
            // page is started only after the application is loaded.
            Forms.Init(this, bundle);
            Module.Instance.Init(this);
            Module.Instance.MainPage = SAContentPage.Instance;
            LoadApplication(Module.Instance);
            SAContentPage.Instance.Start();
            StatusService.UpdateStatus(SystemState.AppStart);
        }

        public void Update(string msg, float progress)
        {
            LoggingService.Instance.I(LOG_CATEGORY, "{0} {1}", msg, progress);
        }

        protected override void OnResume()
        {
            base.OnResume();
            StatusService.UpdateStatus(SystemState.Resume);
            // The framework's state is a combination of flags, here Foreground and Normal
            // together.
            MobileStatus.UpdateStatus(MobileState.Foreground | MobileState.Normal);
        }

        protected override void OnPause()
        {
            base.OnPause();
            StatusService.UpdateStatus(SystemState.Suspend);
            MobileStatus.UpdateStatus(MobileState.Backgrounded);
        }

        public override void OnBackPressed()
        {
            // When GotoBack returns false, the default handling runs, which finishes the activity.
            if (!SAContentPage.Instance.GotoBack())
                base.OnBackPressed();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            StartActivityAction?.Invoke(requestCode, resultCode, data);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Every permission result, whatever its request code or outcome, is handed to the
            // photo service.
            ServiceRepository.GetService<IPhotoService>().AfterAndroidPremission();
        }

        public void Exit()
        {
            Finish();
        }
    }
}
