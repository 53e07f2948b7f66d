/*
 * Maintains an app's localized string and color resources as one bundle file, resource.bin under
 * Library/Resources, with resource.info holding its version and digest on two lines.
 * InitResourceManager first tries an online update through the injected CheckOnlineAction and
 * DownloadAction, otherwise copies an embedded gzip resource once. It then decrypts and
 * decompresses the bundle, deserializes it as an NDataSet and initializes the ResourceManager from
 * its StringDefinitions table. ColorDefinitions is kept for AssignColorDefinitions, which works
 * only after InitResourceManager has loaded it.
 */
using CyneZo.Framework.Mobile.Extensions;
using CyneZo.Framework.Mobile.Services;
using System.Linq;
using System.Reflection;

namespace CyneZo.Framework.Mobile.Droid.Services
{
    class ResourceUpdateService : IResourceUpdater
    {
        string ResourceDir;
        string ResourceFile;
        string ResourceInfo;
        string ResourceVersion;
        string ResourceDigest;
        System.Guid AppID;
        /// <summary>
        /// Key for the bundle's AES encryption, derived from AppID in InitResourceManager; CopyFile
        /// needs it set first.
        /// </summary>
        string pwd;
        Framework.Data.NDataTable colorTable;

        public System.Func<System.Guid, string, string, System.Threading.Tasks.Task<ResourceData>> DownloadAction { get; set; }
        public System.Func<System.Threading.Tasks.Task<bool>> CheckOnlineAction { get; set; }

        Framework.Logging.LoggingService logger = Framework.Logging.LoggingService.Instance;
        ResourceUpdateService()
        {
            var lib = System.IO.Path.GetFullPath(System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "..", "Library"));
            ResourceDir = lib + "/Resources/";
            if (!System.IO.Directory.Exists(ResourceDir))
            {
                System.IO.Directory.CreateDirectory(ResourceDir);
            }

            ResourceFile = ResourceDir + "resource.bin";
            ResourceInfo = ResourceDir + "resource.info";

            // With a missing or one-line info file, version and digest stay null, and a null
            // version is passed to DownloadAction.
            if (System.IO.File.Exists(ResourceInfo))
            {
                var data = System.IO.File.ReadAllLines(ResourceInfo);
                if(data.Length > 1)
                {
                    ResourceVersion = data[0];
                    ResourceDigest = data[1];
                }
            }
        }

        /// <summary>
        /// Decompresses the gzip stream and records the MD5 hex digest of the plain bytes and a
        /// 14-digit yyyyMMddHHmmss version. It then writes the bytes re-compressed and
        /// AES-encrypted with pwd, together with the matching info file.
        /// </summary>
        private void CopyFile(System.IO.Stream stm)
        {
            var ms = new System.IO.MemoryStream();
            Framework.Compress.Compressor.GZip.Decompress(stm, ms);
            var buff = ms.ToArray();
            ms.Close();
            ResourceDigest = Framework.Cryptography.CryptographyUtils.ToHexString(Framework.Cryptography.Digest.MD5.Compute(buff));
            ResourceVersion = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            System.IO.File.WriteAllBytes(ResourceFile, Framework.Encryption.Cryptor.AES.Encrypt(Framework.Compress.Compressor.GZip.Compress(buff), pwd, Framework.Encryption.IVMode.FromKey));
            System.IO.File.WriteAllLines(ResourceInfo, new string[] { ResourceVersion, ResourceDigest });
        }

        public async System.Threading.Tasks.Task InitResourceManager(System.Type type, string embeddedResourceName, System.Guid appID, string useCulture="")
        {
            AppID = appID;
            // A Guid has 16 bytes, which Base64 turns into 24 characters; dropping the first 10
            // leaves a 14-character key.
            pwd = System.Convert.ToBase64String(AppID.ToByteArray()).Substring(10);
            var RM = Unique.GetInstance<Framework.Resource.ResourceManager>(false);

            // The update runs before the existence check, so a freshly downloaded bundle is used
            // instead of the embedded one; UpdateResource logs its own errors.
            await UpdateResource("http://resources.example:19094/Appresource/");
            if (!System.IO.File.Exists(ResourceFile))
            {
                var assembly = type.GetTypeInfo().Assembly;
                try
                {
                    var stm = assembly.GetManifestResourceStream(embeddedResourceName);
                    // A missing or empty embedded resource is only logged; the following read of
                    // ResourceFile then fails and is logged by the outer catch.
                    if (stm == null || stm.Length <= 0)
                    {
                        logger.I("UpdateResource", "the default resource is not found.");
                    }
                    else
                        CopyFile(stm);
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception("Copy resource file is faild.", ex);
                }
            }

            try
            {
                var encrypt = System.IO.File.ReadAllBytes(ResourceFile);
                byte[] data = null;
                // Downloaded bytes are written as received, so a failed decryption falls back to
                // the raw bytes, which are then treated as gzip data.
                try
                {
                    data = Framework.Encryption.Cryptor.AES.Decrypt(encrypt, pwd, Framework.Encryption.IVMode.FromKey);
                }
                catch
                {
                    logger.W(GetType().Name, "Resource is not yet encrypted!");
                    data = encrypt;
                }

                var buff = Framework.Compress.Compressor.GZip.Decompress(data);
                var xml = System.Text.Encoding.UTF8.GetString(buff);
                // Drops everything up to the first >, such as a leading XML declaration, before
                // deserializing.
                data = System.Text.Encoding.UTF8.GetBytes(xml.Substring(xml.IndexOf('>') + 1));
                var dataSet = Framework.Data.XmlSerializerUtils.FromXml<Framework.Data.NDataSet>(new System.IO.MemoryStream(data));

                var table = dataSet.Tables.FirstOrDefault(x => x.TableName.Equals("StringDefinitions", System.StringComparison.CurrentCultureIgnoreCase));
                colorTable = dataSet.Tables.FirstOrDefault(x => x.TableName.Equals("ColorDefinitions", System.StringComparison.CurrentCultureIgnoreCase));

                // Maps the column names English and Deutsch, matched case-sensitively, to EN_US
                // and DE_DE. A missing StringDefinitions table throws here and is logged by the
                // outer catch.
                foreach (var col in table.Columns)
                {
                    if (col.Name.Equals("English")) col.Name = "EN_US";
                    if (col.Name.Equals("Deutsch")) col.Name = "DE_DE";
                }

                RM.Init(table);
                // Without useCulture, picks the first supported culture equal to the current
                // culture or its parent, so de-AT can match de. Otherwise it matches by name
                // ignoring case. FirstOrDefault yields null when nothing matches.
                if (string.IsNullOrWhiteSpace(useCulture))
                    RM.CurrentCulture = RM.SupportedCultures.FirstOrDefault(x => x.Equals(System.Globalization.CultureInfo.CurrentCulture)
                        || x.Equals(System.Globalization.CultureInfo.CurrentCulture.Parent));
                else
                {
                    RM.CurrentCulture = RM.SupportedCultures.FirstOrDefault(x => x.Name.Equals(useCulture, System.StringComparison.CurrentCultureIgnoreCase));
                }
            }
            catch (System.Exception ex)
            {
                logger.E(GetType().Name, ex.ToString());
            }
        }

        public async System.Threading.Tasks.Task UpdateResource(string baseUrl = "http://resources.example:19094/Appresource/")
        {
            try
            {
                if (CheckOnlineAction == null || DownloadAction == null)
                {
                    logger.E(GetType().Name + "->" + "UpdateResource", "CheckOnlineAction or DownloadAction are not defined.");
                    return;
                }
                // Both calls get 2000 with a fallback value, false or a null ResourceData, and a
                // null result is reported as no new version.
                var online = await CheckOnlineAction().WithTimeout(2000, false);
                if (online)
                {
                    var r = await DownloadAction(AppID, ResourceVersion, baseUrl).WithTimeout(2000, default(ResourceData));
                    if (r == null)
                    {
                        logger.I(GetType().Name + "->" + "UpdateResource", "no new version available.");
                        return;
                    }
                    // The info file is rewritten with the new version so the next DownloadAction
                    // compares against it.
                    System.IO.File.WriteAllBytes(ResourceFile, r.Resource);
                    ResourceVersion = r.ResourceVersion;
                    ResourceDigest = r.ResourceDigest;
                    System.IO.File.WriteAllLines(ResourceInfo, new string[] { ResourceVersion, ResourceDigest });
                    logger.I(GetType().Name + "->" + "UpdateResource", "New version are downloaded.");
                }
                else
                    logger.I(GetType().Name + "->" + "UpdateResource", "Offline, UpdateResource is ignored.");
            }
            catch (System.Exception ex)
            {
                logger.E(GetType().Name + "->" + "UpdateResource", ex);
            }
        }

        public System.Threading.Tasks.Task AssignColorDefinitions(System.Type colorDefinitions)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // Only public static fields of colorDefinitions are set. A field gets the
                    // color from the row whose first item equals its name, ignoring case, parsed
                    // from the hex string in the second item: a field Primary and a row primary,
                    // #336699 set Primary to that color.
                    var fs = colorDefinitions.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                    foreach (var f in fs)
                    {
                        // Errors are caught per field, so one bad row or a null colorTable is
                        // logged for that field and the loop continues.
                        try
                        {
                            var color = colorTable.Rows.FirstOrDefault(x => x.Items[0].ToString().Equals(f.Name, System.StringComparison.CurrentCultureIgnoreCase));
                            if (color != null)
                            {
                                f.SetValue(null, Xamarin.Forms.Color.FromHex(color.Items[1].ToString()));
                            }
                        }
                        catch(System.Exception ex)
                        {
                            logger.E("AssignColorDefinitions", ex);
                        }
                    }
                }
                catch(System.Exception ex)
                {
                    logger.E("AssignColorDefinitions", ex);
                }
            });
        }
    }
}
