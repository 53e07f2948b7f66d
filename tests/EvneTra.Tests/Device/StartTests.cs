/*
 * Checks the app's start: the host program stops at the licence check, while the harness start
 * wires the services and shows the menu with the new user's welcome. It also checks the recurring
 * timer's spacing, the layout profile derived from display metrics, and the system service's
 * thumbnail, outbox icon and URL intents. Static state changed along the way, such as
 * LayoutService fields and the main activity, is restored in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using CyneZo.Framework;
using CyneZo.Framework.Mobile.Droid.UI;
using EvneTra.AndroidDevice;
using EvneTra.AndroidDevice.Services;
using EvneTra.NOVOService;
using EvneTra.SystemBase;
using EvneTra.UI;
using EvneTra.UI.Services;
using Xamarin.Forms;
using Xunit;

namespace EvneTra.Tests.Device
{
    /// <summary>
    /// xUnit does not run tests in the same collection in parallel, so these tests take turns with
    /// ScreensTests on the shared platform.
    /// </summary>
    [Collection("Platform")]
    public class StartTests
    {
        [Fact]
        public void HostStopsAtTheLicenceCheckWithItsMessage()
        {
            // Main must throw with exactly this message.
            var e = Assert.ThrowsAny<Exception>(() => AndroidHost.Program.Main());
            Assert.Equal("Invalid key or license.", e.Message);
        }

        /// <summary>
        /// Walks from e up through its parents to the first element with the type name and returns
        /// that element's visibility. It returns false for a null e or when no such ancestor
        /// exists.
        /// </summary>
        static bool InVisible(Element e, string typeName)
        {
            for (; e != null; e = e.Parent)
                if (e.GetType().Name == typeName) return ((VisualElement)e).IsVisible;
            return false;
        }

        [Fact]
        public void StartBringsUpTheMenuAndForANewUserTheWelcomeInTheLoginOverlay()
        {
            var activity = AppHarness.Start();
            Assert.Same(activity, UIUtils.MainActivity);
            Assert.IsType<SystemService>(ServiceRepository.GetService<ISBKSystemService>());
            Assert.IsType<NetWorkClient>(ServiceRepository.GetService<INetworkClient>());
            Assert.Equal(NetworkStatus.ReachableViaWiFiNetwork, Reachability.InternetConnectionStatus());
            lock (AppHarness.Log) Assert.Contains("MainActivity: UI 1", AppHarness.Log);
            Assert.Same(SAContentPage.Instance, Module.Instance.MainPage);
            var page = SAContentPage.Instance;
            // Waits until the menu exists and the welcome sits inside a visible login container.
            Assert.True(AppHarness.Pump(() => AppHarness.Find(page, "ViewMenu") != null && InVisible(AppHarness.Find(page, "ViewWelcome"), "LoginContainer")));
            // The app's image control has an Android renderer, so it has really been rendered.
            Assert.NotNull(Xamarin.Forms.Platform.Android.Platform.GetRenderer((VisualElement)AppHarness.Find(page, "XImage")));
        }

        [Fact]
        public void OneFiveSecondTimerTicksAfterTheStart()
        {
            AppHarness.Start();
            var clock = System.Diagnostics.Stopwatch.StartNew();
            var ticks = new List<long>();
            EventHandler tick = (s, e) => ticks.Add(clock.ElapsedMilliseconds);
            Module.TimerProcessing += tick;
            // Collects ticks for about 5.3 seconds, with a wait limit of 6000 ms, and unsubscribes
            // even on failure.
            try { AppHarness.Pump(() => clock.ElapsedMilliseconds > 5300, 6000); }
            finally { Module.TimerProcessing -= tick; }
            Assert.NotEmpty(ticks);
            // Zip pairs each tick with the one before it, and every gap must exceed 4500 ms.
            Assert.All(ticks.Skip(1).Zip(ticks, (b, a) => b - a), gap => Assert.True(gap > 4500, "ticks " + string.Join(", ", ticks)));
        }

        [Fact]
        public void TheProfileFollowsTheScreen()
        {
            AppHarness.Start();
            // These are the mutable public static fields that DeviceLayout.Init changes. They are
            // saved and restored because other tests read them.
            var fields = typeof(LayoutService).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => !f.IsInitOnly && !f.IsLiteral).ToArray();
            var saved = fields.Select(f => f.GetValue(null)).ToArray();
            try
            {
                // 480×720 pixels at density 1.5 gives 320×480, since 480 / 1.5 = 320 and 720 / 1.5
                // = 480.
                DeviceLayout.Init(new Android.Util.DisplayMetrics { WidthPixels = 480, HeightPixels = 720, Density = 1.5f });
                Assert.Equal(new[] { 320, 480, 80 }, new[] { LayoutService.ScreenWidth, LayoutService.ScreenHeight, LayoutService.BottomBarHeight });
                DeviceLayout.Init(Resources.System.DisplayMetrics);
                Assert.Equal(new[] { 360, 592, 96 }, new[] { LayoutService.ScreenWidth, LayoutService.ScreenHeight, LayoutService.BottomBarHeight });
                Assert.Equal(1, LayoutService.ScaleFactorX);
            }
            finally
            {
                for (int i = 0; i < fields.Length; i++) fields[i].SetValue(null, saved[i]);
            }
        }

        /// <summary>
        /// Keeps the intents it is asked to start instead of starting them.
        /// </summary>
        class Recorder : Android.App.Activity
        {
            public readonly List<Intent> Started = new List<Intent>();
            public override void StartActivity(Intent intent) { Started.Add(intent); }
        }

        [Fact]
        public void SystemServiceMakesThumbnailOutboxIconAndOpensUrls()
        {
            var activity = AppHarness.Start();
            var sys = ServiceRepository.GetService<ISBKSystemService>();
            var photo = Bitmap.CreateBitmap(400, 300, Bitmap.Config.Argb8888);
            new Canvas(photo).DrawColor(new Android.Graphics.Color(0, 200, 0, 255));
            var jpeg = new System.IO.MemoryStream();
            photo.Compress(Bitmap.CompressFormat.Jpeg, 90, jpeg);
            // Makes a thumbnail from a green 400×300 JPEG. The result starts with the JPEG
            // start-of-image marker and decodes at 40×40.
            var thumb = sys.CreateThumbnail(jpeg.ToArray());
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, thumb.Take(2));
            var t = BitmapFactory.DecodeByteArray(thumb, 0, thumb.Length);
            Assert.Equal(new[] { 40, 40 }, new[] { t.Width, t.Height });

            // The icon for three waiting documents is 150×113, with a blue background at (10, 10)
            // and the red badge at (118, 56).
            var icon = sys.CreateOutboxIcon(3).Result;
            var i = BitmapFactory.DecodeByteArray(icon, 0, icon.Length).SKBitmap;
            Assert.Equal(new[] { 150, 113 }, new[] { i.Width, i.Height });
            Assert.True(i.GetPixel(10, 10).Blue > 80 && i.GetPixel(10, 10).Red < 40);   // blue ground
            Assert.True(i.GetPixel(118, 56).Red > 160 && i.GetPixel(118, 56).Blue < 60); // red badge

            var rec = new Recorder();
            // OpenUrl goes through UIUtils.MainActivity, so the recorder sees each intent. The
            // real activity is put back in finally.
            UIUtils.MainActivity = rec;
            try
            {
                sys.OpenUrl("tel:+4930123456");
                sys.OpenUrl("http://www.example.org/");
            }
            finally { UIUtils.MainActivity = activity; }
            // The tel URI becomes a dial intent and the web address a view intent, in call order.
            Assert.Equal(new[] { Intent.ActionDial, Intent.ActionView }, rec.Started.Select(x => x.Action));
            Assert.Equal("tel:+4930123456", rec.Started[0].Data.ToString());
        }
    }
}
