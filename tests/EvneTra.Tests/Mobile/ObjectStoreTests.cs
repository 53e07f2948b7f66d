/*
 * Tests the mobile object store, its settings layer and the message center, plus a few capture
 * rules and enum aliases. NewStore builds a fresh DataService through its non-public constructor
 * and points it at a given file, so several instances can share one file. The tests cover per-type
 * save, load, list and remove, that saved text is not stored as plain UTF-8, a load whose resave
 * meets another SQLite connection's write lock, and settings of several value types read back
 * after a second store opens the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CyneZo.Framework;
using CyneZo.Framework.Mobile.Services;
using CyneZo.Framework.Mobile.Services.Message;
using Xunit;

namespace EvneTra.Tests.Mobile
{
    /// <summary>
    /// Note and Photo are given the same Id in a test, to show that entries are kept apart by type
    /// as well as by Id.
    /// </summary>
    public class Note : IDataObject { public Guid Id { get; set; } public string Text { get; set; } }
    public class Photo : IDataObject { public Guid Id { get; set; } public byte[] Data { get; set; } }

    [Collection("Platform")]
    public class ObjectStoreTests
    {
        static IDataService NewStore(string file)
        {
            var t = typeof(ISettingService).Assembly.GetType("CyneZo.Framework.Mobile.Service.DataService");
            // The first non-public instance constructor is invoked with no arguments.
            var ds = (IDataService)t.GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)[0].Invoke(null);
            ds.DataFilePath = file;
            return ds;
        }

        [Fact]
        public void SavesLoadsListsAndRemovesPerType()
        {
            var file = Path.GetTempFileName();
            var ds = NewStore(file);
            var n1 = new Note { Id = Guid.NewGuid(), Text = "geheimer Text" };
            var n2 = new Note { Id = Guid.NewGuid(), Text = "zwei" };
            var p = new Photo { Id = n1.Id, Data = new byte[] { 1, 2, 3 } };
            ds.SaveObject(n1); ds.SaveObject(n2); ds.SaveObject(p);
            n2.Text = "zwei neu";
            // Saving an existing Id again replaces the entry, so only two notes are listed.
            ds.SaveObject(n2);

            Assert.Equal("geheimer Text", ds.LoadObject<Note>(n1.Id).Text);
            Assert.Equal(new byte[] { 1, 2, 3 }, ds.LoadObject<Photo>(p.Id).Data);
            Assert.Equal(new[] { "geheimer Text", "zwei neu" }, ds.LoadObjects<Note>().Select(x => x.Text).OrderBy(x => x));
            ds.Remove<Note>(n1.Id);
            // Removing the Note leaves the Photo with the same Id in place.
            Assert.Null(ds.LoadObject<Note>(n1.Id));
            Assert.Single(ds.LoadObjects<Note>());
            Assert.Single(ds.LoadObjects<Photo>());
            // The saved text must not appear in the file as plain UTF-8.
            Assert.DoesNotContain("zwei neu", Encoding.UTF8.GetString(File.ReadAllBytes(file)));
        }

        [Fact]
        public void ALoadWhoseResaveFailsKeepsTheEntry()
        {
            var file = Path.GetTempFileName();
            var ds = NewStore(file);
            var p = new Photo { Id = Guid.NewGuid(), Data = new byte[20 * 1024] };
            // The seeded Random makes the 20 KiB payload the same on every run.
            new Random(1).NextBytes(p.Data);
            ds.SaveObject(p);
            // Another connection holds the write lock, so the resave of the large entry fails.
            using (var other = new SQLite.SQLiteConnection(file))
            {
                // BEGIN IMMEDIATE takes SQLite's write lock, so any write from the store fails
                // until ROLLBACK. LoadObjects(true) must still return the entry, and afterwards
                // the data must read back unchanged.
                other.Execute("BEGIN IMMEDIATE");
                Assert.Single(ds.LoadObjects<Photo>(true));
                other.Execute("ROLLBACK");
            }
            Assert.Equal(p.Data, ds.LoadObject<Photo>(p.Id).Data);
        }

        [Fact]
        public void SettingsSurviveANewServiceOnTheSameFile()
        {
            BehindLicence.Enter();
            CyneZo.Framework.Mobile.Droid.ServiceMonitor.Init();
            var file = Path.GetTempFileName();
            var settings = ServiceRepository.GetService<ISettingService>();
            // The lock serialises changes to the shared data service's file path among tests in
            // this process.
            lock (typeof(ObjectStoreTests))
            {
                ServiceRepository.GetService<IDataService>().DataFilePath = file;
                // A key that was never saved returns the given default.
                Assert.Equal(7, settings.GetSetting("Count", 7));
                var when = new DateTime(2026, 12, 1, 8, 30, 0);
                var id = Guid.NewGuid();
                settings.SaveSetting("Count", 3);
                settings.SaveSetting("When", when);
                settings.SaveSetting("User", id);
                settings.SaveSetting("VIP", true);
                settings.SaveSetting("Language", "de");
                settings.SaveSetting("Count", 4);

                // A second store on the same file sees five Setting rows: five keys, with Count
                // overwritten rather than duplicated.
                var again = NewStore(file).LoadObjects<Setting>();
                Assert.Equal(5, again.Count);
                Assert.Equal(4, settings.GetSetting("Count", 0));
                Assert.Equal(when, settings.GetSetting("When", DateTime.MinValue));
                Assert.Equal(id, settings.GetSetting("User", Guid.Empty));
                Assert.True(settings.GetSetting("VIP", false));
                Assert.Equal("de", settings.GetSetting("Language", ""));
            }
        }
    }

    public class MessageCenterTests
    {
        [Fact]
        public void DeliversToSubscribersOfTheKeyOnly()
        {
            object a = null, b = null;
            // MessageCenter is static, so the keys are unique to this test.
            MessageCenter.Subscribe("mc-a", x => a = x);
            MessageCenter.Subscribe("mc-b", x => b = x);
            MessageCenter.Broadcast("mc-a", true);
            // A key with no subscribers is broadcast to check that nothing else receives it and
            // nothing throws.
            MessageCenter.Broadcast("mc-none", 1);
            Assert.Equal(true, a);
            Assert.Null(b);
        }
    }
}

namespace EvneTra.Tests.Mobile
{
    using CyneZo.Framework.Mobile.UI.ImageProcessing;

    public class CaptureRulesTests
    {
        [Fact]
        public void BrightnessFollowsLuminosity()
        {
            // Luminosity 10 reads as Dark, 50 as OK and 99 as Bright.
            var v = new ImageDocumentCameraView { Luminosity = 10 };
            Assert.Equal(BrightnessState.Dark, v.CheckBrightness());
            v.Luminosity = 50;
            Assert.Equal(BrightnessState.OK, v.CheckBrightness());
            v.Luminosity = 99;
            Assert.Equal(BrightnessState.Bright, v.CheckBrightness());
        }

        [Fact]
        public void EnumAliasesShareTheirValues()
        {
            // Each alias shares its value with its partner, while Edittable stays distinct from
            // Raw.
            Assert.Equal(ImageSheetType.Raw, ImageSheetType.Buffer);
            Assert.Equal(ImageSheetType.Raw, ImageSheetType.Custom);
            Assert.Equal(ImageSheetType.Completed, ImageSheetType.CVMat);
            Assert.NotEqual(ImageSheetType.Raw, ImageSheetType.Edittable);
            Assert.Equal(PictureFormat.Jpeg, PictureFormat.JPEG);
            Assert.Equal(BrightnessState.OK, BrightnessState.Fit);
        }
    }
}
