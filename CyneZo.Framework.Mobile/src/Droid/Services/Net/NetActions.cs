/*
 * Static network helpers for Android. DefaultDownloadResourceAction reads a version file for an
 * app ID and downloads the matching zip only when that version differs from the one given; its
 * signature fits ResourceUpdateService.DownloadAction. IsOnline reports connectivity from the
 * Android ConnectivityManager and caches the answer for five seconds.
 */
using CyneZo.Framework.Mobile.Services;
using CyneZo.Framework.Mobile.Services.Net;
using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyneZo.Framework.Mobile.Droid.Services.Net
{
    public class NetActions: INetService
    {
        const string DownloadActionLogCate = "DefaultDownloadResourceAction";
        /// <summary>
        /// Splitting on both \r and \n with empty entries removed handles LF and CRLF line ends
        /// alike.
        /// </summary>
        static System.Char[] Splitter = new System.Char[] { '\r', '\n' };

        static CyneZo.Framework.Logging.LoggingService logger = CyneZo.Framework.Logging.LoggingService.Instance;

        public static async Task<ResourceData> DefaultDownloadResourceAction(System.Guid appid, string currentVersion, string baseUrl)
        {
            ResourceData data = null;

            try
            {
                // A base of a or a/ both give a/files/{appid}/. The version.txt there must hold
                // the version on its first line and the digest on its second.
                string url = (baseUrl.EndsWith("/") ? baseUrl : (baseUrl + "/")) + "files/" + appid + "/";
                using (var wc = new WebClient())
                {
                    string requestUrl = url + "version.txt";
                    var vs = wc.DownloadString(requestUrl).Split(Splitter, System.StringSplitOptions.RemoveEmptyEntries);
                    if (vs != null && vs.Length > 1)
                    {
                        var version = vs[0];
                        var digest = vs[1];
                        // A null or blank currentVersion always downloads. Otherwise the trimmed
                        // first line is compared exactly, so 1.2 against 1.2 skips the download.
                        var download = string.IsNullOrWhiteSpace(currentVersion) || (!currentVersion.Equals(version.Trim()));

                        logger.I(DownloadActionLogCate, string.Format("Current version: {0}, available version {1}, download:{2}", currentVersion, version, download));
                        if (download)
                        {
                            // The zip is named after the version, so version 1.2 fetches 1.2.zip.
                            requestUrl = url + version + ".zip";

                            data = new ResourceData() { ResourceVersion = version, ResourceDigest = digest };
                            var file = wc.DownloadData(requestUrl);
                            await Task.Delay(5);
                            data.Resource = file;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                logger.E(DownloadActionLogCate, ex);
            }

            // null means up to date, a version file with fewer than two lines, or an error that
            // was logged.
            return data;
        }

        public static string CheckOnlineUrl = "https://www.google.de";
        static bool isOnline;
        static DateTime nextCheckOnline = DateTime.Today;
        public static System.Threading.Tasks.Task<bool> IsOnline()
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                // nextCheckOnline starts at midnight today, so the first call always queries.
                // Later calls within five seconds of a check return the cached value.
                if (nextCheckOnline > DateTime.Now) return isOnline;
                try
                {
                    var info = ((Android.Net.ConnectivityManager)Forms.Context.GetSystemService("connectivity")).ActiveNetworkInfo;
                    isOnline = info != null && info.IsConnected;
                }
                catch (System.Exception ex)
                {
                    logger.E("CheckOnline:", ex);
                    isOnline = false;
                }
                nextCheckOnline = DateTime.Now.AddSeconds(5);
                return isOnline;
            });
        }
        private NetActions()
        {
        }

    }
}
