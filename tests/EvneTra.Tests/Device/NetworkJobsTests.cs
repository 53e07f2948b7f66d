/*
 * Runs the app's network jobs end to end. The constructor starts the app harness, returns it to a
 * new user and starts the replacement server in a temporary folder. Each test then drives screens
 * by tapping and reads what the server stored there. Screens are found through private fields of
 * SAContentPage read by reflection, and AppHarness.Pump reports whether a condition came true
 * while the app ran its queued work, so every call is wrapped in Assert.True. StopServer tolerates
 * a server that a test has already stopped.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Graphics;
using Android.Net;
using CyneZo.Framework;
using CyneZo.Framework.Compress;
using CyneZo.Framework.Cryptography;
using CyneZo.Framework.Data;
using CyneZo.Framework.Encryption;
using CyneZo.Framework.Mobile.Services;
using CyneZo.Framework.Mobile.UI.ImageProcessing;
using EvneTra.Archive;
using EvneTra.Capture;
using EvneTra.NOVOService;
using EvneTra.SystemBase;
using EvneTra.UI;
using EvneTra.UI.Controls;
using EvneTra.UI.Views.Capture;
using EvneTra.User;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms;
using Xunit;

namespace EvneTra.Tests.Device
{
    // The app's jobs over the network against the replacement server on the app's port (loopback), driven on its
    // screens. Each test ends with the app as it starts for a new user: the menu under the welcome overlay.
    [Collection("Platform")]
    public class NetworkJobsTests : IDisposable
    {
        /// <summary>
        /// These flags select the private instance fields and properties that the tests read from
        /// the page, the services and the check buttons.
        /// </summary>
        const BindingFlags F = BindingFlags.Instance | BindingFlags.NonPublic;
        static readonly Assembly App = typeof(Module).Assembly;
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own data and resource
        /// folders under a fresh name.
        /// </summary>
        readonly string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "evnetra-jobs-" + Guid.NewGuid().ToString("N"));
        readonly SAContentPage page;
        readonly IUserService us;
        readonly IArchiveService ars;
        WebApplication server;

        public NetworkJobsTests()
        {
            AppHarness.Start();
            page = SAContentPage.Instance;
            us = ServiceRepository.GetService<IUserService>();
            ars = ServiceRepository.GetService<IArchiveService>();
            NewUser();
            StartServer();
        }

        public void Dispose()
        {
            StopServer();
            // Tests that cut the network set ActiveType to null; Wifi is restored before NewUser
            // so the next test starts online.
            ConnectivityManager.ActiveType = ConnectivityType.Wifi;
            NewUser();
            // The delete is recursive, taking the server's users, uploads and res folders with it.
            Directory.Delete(dir, true);
        }

        // The app as it starts for a new user, whatever screen it shows.
        void NewUser()
        {
            // This waits until the page shows any view at all.
            Assert.True(AppHarness.Pump(() => Current != null));
            // A visible login overlay or the menu is left as it is; any other screen is swapped
            // for the menu first and waited for.
            if (!LoginShown && Current != "ViewMenu")
            {
                page.ShowView(App.GetType("EvneTra.ViewMenu"));
                Show("ViewMenu");
            }
            AppHarness.ToNewUser();
        }

        void StartServer()
        {
            // NetWorkClient's port: 60010 in debug builds, else 30010
            var port = ServiceRepository.GetService<ISBKSystemService>().IsDev ? 60010 : 30010;
            // The server gets the app's port and keeps users and uploads under data and resource
            // versions under res, the folders that the tests read back.
            server = global::EvneTra.Server.Program.Create(new[] { "--port", port.ToString(), "--data", Dir("data"), "--resources", Dir("res") });
            server.StartAsync().Wait();
        }

        void StopServer()
        {
            // The null checks let both a test and Dispose call this; the field is cleared so the
            // second call does nothing.
            server?.StopAsync().Wait();
            server?.DisposeAsync().AsTask().Wait();
            server = null;
        }

        /// <summary>
        /// For example, Dir("data", "users", "A123456789.xml") gives the folder for this test
        /// followed by data/users/A123456789.xml.
        /// </summary>
        string Dir(params string[] parts) { return System.IO.Path.Combine(new[] { dir }.Concat(parts).ToArray()); }

        /// <summary>
        /// GetField gives null for an unknown name, so a renamed field fails here with
        /// NullReferenceException.
        /// </summary>
        object Field(string name) { return typeof(SAContentPage).GetField(name, F).GetValue(page); }
        Element View { get { return (Element)Field("CurrentView"); } }
        string Current { get { return View?.GetType().Name; } }
        bool LoginShown { get { return ((VisualElement)Field("login")).IsVisible; } }

        // That view is current and in place (in the overlay or the page), its UpdateUI done.
        void Show(string view)
        {
            // A view counts as shown only once it is current and attached, either with a parent or
            // as contentContainer's content; on failure the message names the view that was shown
            // instead.
            Assert.True(AppHarness.Pump(() => Current == view && (View.Parent != null || ((ContentView)Field("contentContainer")).Content == View)), "expected " + view + ", shown " + Current);
        }

        /// <summary>
        /// This searches only below the current view, so controls of other screens never match.
        /// </summary>
        T[] All<T>() { return ((IElementController)View).Descendants().OfType<T>().ToArray(); }

        /// <summary>
        /// Placeholders are compared upper-cased; Single fails if none or several editors match.
        /// </summary>
        DataEditor Editor(string placeholder) { return All<DataEditor>().Single(x => x.Placeholder == placeholder.ToUpper()); }

        static void Tap(Element e)
        {
            // Buttons are clicked; any other view fires every tap recognizer it has, and a view
            // with neither is silently left alone.
            if (e is Button b) ((IButtonController)b).SendClicked();
            else foreach (var g in ((View)e).GestureRecognizers.OfType<TapGestureRecognizer>()) g.SendTapped((View)e);
        }

        // From step one: the numbers, "weiter", both consents on step two, start.
        void EnterNumbers(string mobile, string kv)
        {
            Editor(LanguageDefinitions.Handynummer).Text = mobile;
            Editor(LanguageDefinitions.Versichertennummer).Text = kv;
            // Step one has exactly one button, and Single fails if that changes.
            Tap(All<Button>().Single());
            Show("ViewLogin2");
            foreach (var cb in All<ContentView>().Where(x => x.GetType().Name == "CheckButton"))
                if (!(bool)cb.GetType().GetProperty("State", F).GetValue(cb)) Tap(cb);
            // Start is a label with a tap recognizer, found by its upper-cased text.
            Tap(All<Label>().Single(x => x.Text == LanguageDefinitions.StartLogin.ToUpper()));
        }

        void Welcome()
        {
            Tap(All<Button>().Single());
            Show("ViewLogin");
        }

        /// <summary>
        /// The defaults are the first listed, non-VIP person of the theory below.
        /// </summary>
        void Register(string mobile = "1701234567", string kv = "A123456789")
        {
            Welcome();
            EnterNumbers(mobile, kv);
            Show("ViewSuccessRegistrierung");
            // The success view must give way to the menu with the login overlay closed.
            Assert.True(AppHarness.Pump(() => Current == "ViewMenu" && !LoginShown));
        }

        [Theory]
        [InlineData("1701234567", "A123456789", false)]
        [InlineData("1609876543", "B987654321", true)]
        public void AListedPersonIsRegisteredAndTheOverlayClosesToTheMenu(string mobile, string kv, bool vip)
        {
            Register(mobile, kv);
            Assert.False(us.ShouldLogin);
            Assert.Equal(vip, us.CurrentUser.IsVIP);
            // Registering writes the person's table to users under their insurance number.
            Assert.True(File.Exists(Dir("data", "users", kv + ".xml")));
        }

        // The state a UserService made at the next start reads from the saved settings (then detached again).
        string NextStartState()
        {
            // The non-public constructor builds a second UserService from the saved settings, and
            // its constructor subscribes to the NovoService events.
            var next = Activator.CreateInstance(us.GetType(), true);
            var ns = ServiceRepository.GetService<INovoService>();
            foreach (var e in new[] { "RegisterFeedback", "UploadProfileCompleted" })
                typeof(INovoService).GetEvent(e).RemoveEventHandler(ns, Delegate.CreateDelegate(typeof(EventHandler), next, "Ns_" + e));
            return us.GetType().GetField("userState", F).GetValue(next).ToString();
        }

        [Fact]
        public void AnUnlistedPersonIsSentBackTwiceThenKeptOutForAnHour()
        {
            Welcome();
            foreach (var error in new[] { LanguageDefinitions.RegTryError1, LanguageDefinitions.RegTryError2 })
            {
                // Z000000000 is not on the server's list, so each try is refused.
                EnterNumbers("1701234567", "Z000000000");
                Show("ViewLogin");
                // The first and second refusals each return to step one with their own message.
                Assert.Contains(All<Label>(), x => x.Text == error);
            }
            EnterNumbers("1701234567", "Z000000000");
            Show("ViewNotInsured");
            var settings = ServiceRepository.GetService<ISettingService>();
            // The third refusal leads to ViewNotInsured and stores a try count of 3.
            Assert.True(AppHarness.Pump(() => settings.GetSetting("UserRegTryCount", 0) == 3));
            Assert.Equal("TryCountExpired", NextStartState());
            // Moving the last login 61 minutes back lifts the hour's lock, so a fresh start begins
            // from None.
            settings.SaveSetting("LastLoginAt", DateTime.Now.AddMinutes(-61));
            Assert.Equal("None", NextStartState());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WithoutServerOrNetworkTheConnectionErrorShowsAndStepOneComesBack(bool networkOff)
        {
            // A null ActiveType means no network at all; the other case keeps the network but
            // refuses the connection because no server listens.
            if (networkOff) ConnectivityManager.ActiveType = null;
            else StopServer();
            Welcome();
            EnterNumbers("1701234567", "A123456789");
            Show("ViewVerbindungNichtMoeglich");
            Show("ViewLogin");
            // The failed start leaves the user still required to log in.
            Assert.True(us.ShouldLogin);
        }

        // Step two's start without network when the registration's worker is done before the main thread shows
        // the next view (UserService.Login: Register, then ViewDatenabgleich): the error view still comes after it.
        [Fact]
        public void WithoutNetworkTheConnectionErrorFollowsTheViewShownAfterRegister()
        {
            ConnectivityManager.ActiveType = null;
            ((System.Threading.Tasks.Task)us.GetType().GetMethod("Register").Invoke(us, null)).Wait();
            // The pauses let queued main-thread work run before and after ViewDatenabgleich is
            // shown.
            Thread.Sleep(300);
            page.ShowView(App.GetType("EvneTra.UI.Views.Login.ViewDatenabgleich"));
            Thread.Sleep(300);
            Show("ViewVerbindungNichtMoeglich");
            Show("ViewLogin");
        }

        [Fact]
        public void ProfileSaveOnlineStoresTheChangedFieldsOnTheServer()
        {
            Register();
            // The profile tile is the one whose tap recognizer carries the ProfileView type as its
            // parameter.
            Tap(All<ContentView>().Single(x => x.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => (g.CommandParameter as Type)?.Name == "ProfileView")));
            Show("ProfileView");
            Tap(All<Button>().Single(x => x.Text == LanguageDefinitions.ButtonEdit.ToUpper()));
            Editor(LanguageDefinitions.Login2Vorname).Text = "Erika";
            Editor(LanguageDefinitions.Login2Nachname).Text = "Neumann";
            Tap(All<Button>().Single(x => x.Text == LanguageDefinitions.ButtonSave.ToUpper()));
            // Saving shows the indicator first, then returns to the profile.
            Show("ViewIndicator");
            Show("ProfileView");
            var stored = XmlSerializerUtils.FromXml<NDataTable>(File.OpenRead(Dir("data", "users", "A123456789.xml")));
            // The stored row must begin with the full mobile number, with the +49 prefix joined
            // on, then the insurance number and both new names.
            Assert.Equal(new object[] { "+491701234567", "A123456789", "Erika", "Neumann" }, stored.Rows[0].Items.Take(4));
        }

        static byte[] Jpeg()
        {
            // This is a 120 by 160 picture filled with one light colour (red 230, green 230, blue
            // 250, opaque), saved as JPEG at quality 90.
            var bmp = Bitmap.CreateBitmap(120, 160, Bitmap.Config.Argb8888);
            new Canvas(bmp).DrawColor(new Android.Graphics.Color(230, 230, 250, 255));
            var ms = new MemoryStream();
            bmp.Compress(Bitmap.CompressFormat.Jpeg, 90, ms);
            return ms.ToArray();
        }

        // The end of a capture of that type: the result screen with the cropped picture, then its "send".
        Document Capture(DocumentType type, byte[] jpeg, ImageSheet sheet = null)
        {
            // The capture process is a Unique singleton; its private Document is the one that the
            // result view's send uploads.
            var process = Unique.GetInstance(App.GetType("EvneTra.Capture.CaptureProcess"));
            var doc = (Document)process.GetType().GetProperty("Document", F).GetValue(process);
            doc.DocType = type;
            // Unless a sheet is given, the picture is passed as the crop.
            page.ShowView(typeof(ImageCaptureResultView), new object[] { sheet ?? new ImageSheet { CroptedImage = jpeg } });
            Show("ImageCaptureResultView");
            Tap(All<Button>().Single(x => x.Text == LanguageDefinitions.ButtonSenden.ToUpper()));
            return doc;
        }

        NDataRow Upload(byte[] jpeg)
        {
            // Every stored upload is read, and the row whose ninth item holds the same picture
            // bytes is picked; Single fails if none or several match.
            return Directory.GetFiles(Dir("data", "uploads")).Select(x => XmlSerializerUtils.FromXml<NDataTable>(File.OpenRead(x)).Rows[0])
                .Single(x => jpeg.SequenceEqual((byte[])x.Items[8]));
        }

        [Fact]
        public void SendAtTheEndOfACaptureUploadsTheDocumentAndMovesItToTheSentList()
        {
            Register();
            var jpeg = Jpeg();
            var doc = Capture(DocumentType.Krankmeldung, jpeg);
            Show("ArchiveView");
            Assert.Contains(doc, ars.DocumentList);
            Assert.DoesNotContain(doc, ars.OutboxList);
            // A sent document is Executed, with a send time within the last minute.
            Assert.True(doc.Status == DocumentStatus.Executed && doc.SentAt > DateTime.Now.AddMinutes(-1));
            // The upload row starts with the insurance number and the code of the document type,
            // AU for Krankmeldung.
            Assert.Equal(new object[] { "A123456789", "AU" }, Upload(jpeg).Items.Take(2));
        }

        // The reply to the upload is made for the key the request carried; the app then holds another one.
        [Fact]
        public void AnUploadReplyThatFailsToDecryptShowsTheSendFailureAndSendAgainSendsIt()
        {
            Register();
            var ns = ServiceRepository.GetService<INovoService>();
            var key = ns.GetType().GetField("myprv", F);
            var prv = key.GetValue(ns);
            // With a fresh private key in myprv, the app can't open the RSA-wrapped key of the
            // upload reply.
            key.SetValue(ns, Cryptor.RSA_PKCS1.CreateKeyPair(1024).PrivateKey);
            Document doc;
            try
            {
                doc = Capture(DocumentType.Krankmeldung, Jpeg());
                Show("ViewSendFail");
            }
            finally { key.SetValue(ns, prv); }
            // A failed send leaves the document in the Edited state.
            Assert.Equal(DocumentStatus.Edited, doc.Status);
            Tap(All<Label>().Single(x => x.Text == LanguageDefinitions.ButtonSendTryAgain.ToUpper()));
            Show("ArchiveView");
            Assert.Contains(doc, ars.DocumentList);
        }

        // A result the editor left without a crop goes to the outbox with its result picture.
        [Fact]
        public void OfflineAnUncroppedResultIsKeptWithItsPicture()
        {
            Register();
            ConnectivityManager.ActiveType = null;
            var jpeg = Jpeg();
            // The sheet has only a result picture and no crop.
            var doc = Capture(DocumentType.Krankmeldung, jpeg, new ImageSheet { ResultImage = jpeg });
            Show("ViewSendFail");
            // The document must hold the result picture instead.
            Assert.Equal(jpeg, doc.Image.ImageData);
            Assert.Contains(doc, ars.OutboxList);
            Tap(All<View>().Single(x => x.GetType().Name == "BackButton"));
            Show("ViewMenu");
            // Removing the document leaves the archive without it for the teardown.
            ars.Remove(doc);
        }

        [Fact]
        public void AServerErrorOnSendShowsTheSendFailureAndKeepsTheDocumentInTheOutbox()
        {
            Register();
            // the server can't store the upload, so it answers the send with a fault
            Directory.Delete(Dir("data", "uploads"));
            var doc = Capture(DocumentType.Krankmeldung, Jpeg());
            Show("ViewSendFail");
            // The failed send keeps the document in the outbox.
            Assert.Contains(doc, ars.OutboxList);
            ars.Remove(doc);
        }

        [Fact]
        public void WithTheServerStoppedTheDocumentStaysInTheOutboxUntilTheTimerSendsIt()
        {
            Register();
            var jpeg = Jpeg();
            ConnectivityManager.ActiveType = null;
            var doc = Capture(DocumentType.Studienbescheinigung, jpeg);
            // Offline, the send fails at once and the document stays in the outbox.
            Show("ViewSendFail");
            Tap(All<View>().Single(x => x.GetType().Name == "BackButton"));
            Show("ViewMenu");
            // The server is stopped before the network comes back, so the next timed send reaches
            // no server and fails.
            StopServer();
            ConnectivityManager.ActiveType = ConnectivityType.Wifi;
            var failed = false;
            // The flag is set once a completion for this document arrives with a false sender, and
            // it stays set after that.
            EventHandler<DocumentEventArgs> done = (s, e) => failed |= e.DocId == doc.Id && !(bool)s;
            var ns = ServiceRepository.GetService<INovoService>();
            ns.UploadDocCompleted += done;
            // This waits up to 30000 for the timed send to fail and for the document to return to
            // Edited; the handler is always removed.
            try { Assert.True(AppHarness.Pump(() => failed && doc.Status == DocumentStatus.Edited, 30000)); }
            finally { ns.UploadDocCompleted -= done; }
            Assert.Contains(doc, ars.OutboxList);
            StartServer();
            // Once the server is back, the timer alone must move the document to the sent list.
            Assert.True(AppHarness.Pump(() => ars.DocumentList.Contains(doc), 30000));
            Assert.True(doc.SentAt > DateTime.Now.AddMinutes(-1));
            // IM is the code of Studienbescheinigung.
            Assert.Equal("IM", Upload(jpeg).Items[1]);
        }

        [Fact]
        public void ANewerResourceVersionIsDownloadedStoredEncryptedAndReachesTheResourceManager()
        {
            var appid = Guid.NewGuid();
            var sys = ServiceRepository.GetService<ISBKSystemService>();
            Func<NDataTable> texts = () => XmlSerializerUtils.FromXml<NDataTable>(sys.LoadEmbeddedResource("EvneTra.Resources.EvneTra.nvl", typeof(LanguageDefinitions)));
            var table = texts();
            // A copy of the embedded texts is renamed StringDefinitions and wrapped in a data set.
            table.TableName = "StringDefinitions";
            var row = table.Rows.Single(x => (string)x.Items[0] == "AppTitle");
            // Both the third and the fourth item are changed, so AppTitle changes whichever text
            // column the current culture reads.
            row.Items[2] = row.Items[3] = "Neue Fassung";
            var set = new NDataSet();
            set.Tables.Add(table);
            var xml = set.ToXmlBuffer();
            Directory.CreateDirectory(Dir("res", appid.ToString()));
            // The server keeps resource versions under res, in a folder per app id; the file name,
            // 20300101000000, is the version.
            File.WriteAllBytes(Dir("res", appid.ToString(), "20300101000000.xml"), xml);
            var up = ServiceRepository.GetService<IResourceUpdater>();
            // This is the folder where the updater keeps resource.info and resource.bin.
            var res = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "..", "Library", "Resources");
            try
            {
                // InitResourceManager takes the app id; its own update asks the code's default host, so it runs offline
                // here (the online check holds its answer for 5 seconds). No default resource of its format ships ("none").
                ConnectivityManager.ActiveType = null;
                up.InitResourceManager(typeof(Module), "none", appid).Wait();
                Thread.Sleep(5100);
                ConnectivityManager.ActiveType = ConnectivityType.Wifi;
                up.UpdateResource(server.Urls.Single() + "/").Wait();
                // resource.info holds the version on its first line and the hex MD5 of the
                // downloaded XML on its second.
                Assert.Equal(new[] { "20300101000000", CryptographyUtils.ToHexString(Digest.MD5.Compute(xml)) }, File.ReadAllLines(System.IO.Path.Combine(res, "resource.info")));
                var stored = File.ReadAllBytes(System.IO.Path.Combine(res, "resource.bin"));
                // resource.bin is the GZip-compressed XML, AES-encrypted with the IV taken from
                // the key; the key is the Base64 of the app id's 16 bytes, 24 characters, from the
                // eleventh character on, so it is 14 characters long.
                Assert.Equal(xml, Compressor.GZip.Decompress(Cryptor.AES.Decrypt(stored, Convert.ToBase64String(appid.ToByteArray()).Substring(10), IVMode.FromKey)));
                // The second pause again outlasts the held online answer, so the following offline
                // start really runs offline.
                Thread.Sleep(5100);
                ConnectivityManager.ActiveType = null;
                // Offline, the start loads the stored version, which carries the new title.
                up.InitResourceManager(typeof(Module), "none", appid).Wait();
                Assert.Equal("Neue Fassung", LanguageDefinitions.AppTitle);
            }
            finally
            {
                // The embedded texts go back into RM, so later tests read the original strings.
                LanguageDefinitions.RM.Init(texts());
            }
        }
    }
}
