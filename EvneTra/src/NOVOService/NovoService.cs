/*
 * Talks to the server through INetworkClient using a hybrid envelope. Each request table is
 * written as XML, GZip-compressed and AES-encrypted under a fresh per-call key, and that key is
 * RSA-encrypted with a server public key fetched for the same call. An RSA key pair made in Init
 * lets the server return its reply key encrypted to this app. Register awaits its reply inline,
 * while UpdateProfile and Upload call ExecuteAsync with a Guid array whose first entry tags the
 * request. Client_ExecuteCompleted decrypts the reply and raises the matching completion event,
 * with the success flag as sender.
 */
using CyneZo.Framework;
using CyneZo.Framework.Compress;
using CyneZo.Framework.Data;
using CyneZo.Framework.Encryption;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Services;
using EvneTra.SystemBase;
using EvneTra.User;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace EvneTra.NOVOService
{
    class NovoService : INovoService
    {
        const string LOG_CATEGORY = "NovoService";

        public event EventHandler RegisterFeedback;
        public event EventHandler<DocumentEventArgs> UploadDocCompleted;
        public event EventHandler UploadProfileCompleted;
        public static readonly Guid FIDGetCurrentPubKey = new Guid("CF66E46B-15B6-4167-97B6-01123F3529A1");
        static readonly Guid FIDRegister = new Guid("AA60503F-92D4-461C-B03C-728ACB9E65D1");
        static readonly Guid FIDUpdateProfile = new Guid("187F5CC5-295B-4EB7-849D-0BF6F74C2C91");
        static readonly Guid FIDUpload = new Guid("13C2E6AC-551C-4729-88AE-998BB7B5D051");
        /// <summary>
        /// These are new random values in each run; they only tag which request an ExecuteCompleted
        /// reply belongs to.
        /// </summary>
        static readonly Guid UploadId = Guid.NewGuid();
        static readonly Guid UploadProfileId = Guid.NewGuid();

        LoggingService logger;
        IUserService userService;
        byte[] appKey;
        INetworkClient client;
        bool inited;
        /// <summary>
        /// Made together in Init and kept only in memory, so each instance uses its own key pair.
        /// </summary>
        string myprv, mypub;
        ISBKSystemService sys;

        private NovoService()
        {
            this.client = ServiceRepository.GetService<INetworkClient>();
            this.logger = LoggingService.Instance;
            client.ExecuteCompleted += Client_ExecuteCompleted;
            sys = ServiceRepository.GetService<ISBKSystemService>();
        }

        private void Client_ExecuteCompleted(object sender, ExecutedEventArgs e)
        {
            // sender is the array passed to ExecuteAsync: [0] is the request tag and, for uploads,
            // [1] is the document Id.
            var paras = (Guid[])sender;
            var id = paras[0];
            bool succ = false;
            if (e.Result == null) succ = false;
            else
            {
                var reply = e.Result;
                if (reply != null)
                {
                    try
                    {
                        // The reply is a JSON array of two byte arrays: the AES key encrypted to
                        // this app's public key, then the encrypted payload.
                        var list = Serializer.Json.Deserialize<byte[][]>(reply);
                        var aeskey = Cryptor.RSA_PKCS1.Decrypt(list[0], myprv, 1024);
                        var data = Cryptor.AES.Decrypt(list[1], Convert.ToBase64String(aeskey), IVMode.Begin);
                        if (data.Length > 1)
                        {
                            var info = Encoding.UTF8.GetString(data, 0, data.Length);
                            logger.Debug(LOG_CATEGORY, info);
                        }
                        // Success means payload byte 0 equals OK; an empty payload throws here and
                        // ends in the catch as a failure.
                        succ = data[0] == OK;
                    }
                    catch (Exception ex)
                    {
                        // An unreadable reply counts as a failure, so the completion event still follows.
                        logger.Error(LOG_CATEGORY, ex);
                    }
                }
            }

            if (id == UploadProfileId)
                UploadProfileCompleted?.Invoke(succ, EventArgs.Empty);
            else if (id == UploadId)
                UploadDocCompleted?.Invoke(succ, new DocumentEventArgs { DocId = paras[1] });
        }

        static byte OK = 0x10; //16

        /// <summary>
        /// Runs at the start of every public request; after the first call it returns at once, so
        /// the key pair and userService are set up only once.
        /// </summary>
        void Init()
        {
            if (inited) return;

            if (string.IsNullOrWhiteSpace(mypub) || myprv.Length == 0)
            {
                var kp = Cryptor.RSA_PKCS1.CreateKeyPair(1024);
                this.myprv = kp.PrivateKey;
                // The public key's UTF-8 bytes are kept base64-encoded in mypub, and
                // SerializeAndEncrypt sends mypub's UTF-8 bytes.
                appKey = Encoding.UTF8.GetBytes(kp.PublicKey);
                mypub = Convert.ToBase64String(appKey);
            }

            userService = ServiceRepository.GetService<IUserService>();
            inited = true;
        }

        public bool NetAvaliable => client.Available;

        public async Task Register()
        {
            // r ends as the reply's first byte (0 to 255) or as -1 after any exception;
            // UserService treats a negative value as no network.
            int r = 1;
            Init();
            try
            {
                var table = GetUserTable();
                var paras = await SerializeAndEncrypt(table);
                var ret = await client.Execute(FIDRegister, paras);
                var list = Serializer.Json.Deserialize<byte[][]>(ret);
                var aeskey = Cryptor.RSA_PKCS1.Decrypt(list[0], myprv, 1024);
                var data = Cryptor.AES.Decrypt(list[1], Convert.ToBase64String(aeskey), IVMode.Begin);
                r = Convert.ToInt32(data[0]);
            }
            catch (Exception e)
            {
                logger.Error(LOG_CATEGORY, e);
                r = -1;
            }

            // The result is boxed as sender, and the event fires after the try whether it
            // succeeded or not.
            RegisterFeedback?.Invoke(r, EventArgs.Empty);
        }

        public async Task UpdateProfile()
        {
            Init();
            try
            {
                NDataTable table = GetUserTable();
                byte[] paras = await SerializeAndEncrypt(table);
                // The outcome arrives later in Client_ExecuteCompleted, tagged with
                // UploadProfileId.
                client.ExecuteAsync(FIDUpdateProfile, paras, new Guid[] { UploadProfileId });
            }
            catch (Exception e)
            {
                logger.Error(LOG_CATEGORY, e);
                // A failure before sending raises the completion event directly, so listeners hear
                // of the outcome either way.
                UploadProfileCompleted?.Invoke(false, EventArgs.Empty);
            }
        }

        public async Task Upload(Archive.Document doc)
        {
            Init();
            try
            {
                // Without image bytes nothing is sent and failure is reported at once, which lets
                // ArchiveService put the document back to Edited.
                if (doc.Image == null || doc.Image.ImageData == null)
                {
                    UploadDocCompleted?.Invoke(false, new DocumentEventArgs { DocId = doc.Id });
                    return;
                }
                // Values are positional, so the column order here must match row.Items below.
                var table = new NDataTable();
                table.Columns.Add(new NColumnDefinition { Name = "KVNr", Type = NType.String });
                table.Columns.Add(new NColumnDefinition { Name = "DocCode", Type = NType.String });
                table.Columns.Add(new NColumnDefinition { Name = "Vorname", Type = NType.String });
                table.Columns.Add(new NColumnDefinition { Name = "Name", Type = NType.String });
                table.Columns.Add(new NColumnDefinition { Name = "Handynummer", Type = NType.String });
                table.Columns.Add(new NColumnDefinition { Name = "Email", Type = NType.String });
                table.Columns.Add(new NColumnDefinition { Name = "IsVIP", Type = NType.Boolean });
                table.Columns.Add(new NColumnDefinition { Name = "Info", Type = NType.String });
                table.Columns.Add(new NColumnDefinition { Name = "Image", Type = NType.Binary });
                var row = table.NewRow();
                // Turns null or empty names and email into empty strings before they enter the
                // row.
                userService.CurrentUser.CheckOptionFields();
                row.Items = new object[] { userService.CurrentUser.KVNr, Capture.DocCode.GetCode(doc.DocType),
                    userService.CurrentUser.FirstName, userService.CurrentUser.LastName,
                    userService.CurrentUser.MobileNrVW + userService.CurrentUser.MobileNr,
                    userService.CurrentUser.Email, userService.CurrentUser.IsVIP, sys.SystemInfo, doc.Image.ImageData };
                byte[] paras = await SerializeAndEncrypt(table);
                logger.I("Upload", "Upload document int {0} bytes, include {1} image.", paras.Length, doc.Image.ImageData.Length);
                // UploadId tags the request, and doc.Id lets the completion name the document.
                client.ExecuteAsync(FIDUpload, paras, new Guid[] { UploadId, doc.Id });
            }
            catch (Exception e)
            {
                logger.Error(LOG_CATEGORY, e);
                UploadDocCompleted?.Invoke(false, new DocumentEventArgs { DocId = doc.Id });
            }
        }

        internal UI.SAContentPage Page;
        public void ResetStyles()
        {
            Page.stacks.Clear();
            TitleViews.views.Clear();
        }

        /// <summary>
        /// Sends a fresh random 16-byte token and AES-decrypts the answer, using the first 10
        /// characters of the token's 24-character base64 form as the key. Returns null when the
        /// client is offline.
        /// </summary>
        async Task<byte[]> GetServerPubKey()
        {
            if (client.Available)
            {
                byte[] tKey = Guid.NewGuid().ToByteArray();
                byte[] pub = await client.Execute(FIDGetCurrentPubKey, tKey);
                return Cryptor.AES.Decrypt(pub, Convert.ToBase64String(tKey).Remove(10), IVMode.Begin);
            }
            return null;
        }

        private NDataTable GetUserTable()
        {
            // One table serves both Register and UpdateProfile; its column order matches the row
            // values below.
            NDataTable table = new NDataTable();
            table.Columns.Add(new NColumnDefinition { Name = "MobileNr", Type = NType.String });
            table.Columns.Add(new NColumnDefinition { Name = "KVNr", Type = NType.String });
            table.Columns.Add(new NColumnDefinition { Name = "FirstName", Type = NType.String });
            table.Columns.Add(new NColumnDefinition { Name = "LastName", Type = NType.String });
            table.Columns.Add(new NColumnDefinition { Name = "DateOfBirth", Type = NType.DateTime });
            table.Columns.Add(new NColumnDefinition { Name = "Email", Type = NType.String });
            NDataRow row = table.NewRow();
            row.Items = new object[] { userService.CurrentUser.MobileNrVW + userService.CurrentUser.MobileNr,
                userService.CurrentUser.KVNr,
                userService.CurrentUser.FirstName,
                userService.CurrentUser.LastName,
                userService.CurrentUser.DateOfBirth,
                userService.CurrentUser.Email,
            };
            return table;
        }

        async Task<byte[]> SerializeAndEncrypt(NDataTable table)
        {
            // The 16-byte key is used as a base64 string for AES and as raw bytes under RSA, so
            // the receiver can rebuild the same AES key.
            byte[] tKey = Guid.NewGuid().ToByteArray();
            if (client.Available)
            {
                var src = Compressor.GZip.Compress(table.ToXmlBuffer());
                byte[] eData = Cryptor.AES.Encrypt(src, Convert.ToBase64String(tKey), IVMode.Begin);
                // The app's public key goes under the same AES key, so the reply key can come back
                // encrypted to it.
                byte[] eMyKey = Cryptor.AES.Encrypt(Encoding.UTF8.GetBytes(mypub), Convert.ToBase64String(tKey), IVMode.Begin);
                byte[] rsapub = await GetServerPubKey();
                string pub = Encoding.UTF8.GetString(rsapub, 0, rsapub.Length);
                byte[] eKey = Cryptor.RSA_PKCS1.Encrypt(tKey, pub, 2048);
                // The envelope order is: RSA-wrapped key, encrypted app key, encrypted data.
                return Serializer.Json.Serialize(new byte[][] { eKey, eMyKey, eData });
            }
            // Each public method catches this and reports failure through its event.
            throw new Exception("Server is unavaliable!");
        }
    }
}
