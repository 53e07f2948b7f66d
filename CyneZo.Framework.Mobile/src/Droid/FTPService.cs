/*
 * Sends, removes and fetches files on an FTP server with FtpWebRequest, building each remote
 * address as url/directory/name and applying the shared Timeout to every request. Both upload
 * methods first walk the directory path one segment at a time, probing each level with a listing
 * and creating it when the probe fails, then send the bytes. Upload and download methods catch
 * errors and report them through the callback as a message plus a byte count, with an empty
 * message meaning success. DeleteFile instead lets the error fault its task. Downloads land in the
 * Temp folder of the IDeviceUtils service fetched at construction.
 */
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Devices;
using CyneZo.Framework.Mobile.Service;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace CyneZo.Framework.Mobile.Droid
{
    class FTPService : IFTPService
    {
        private const string SplitString = "/";
        /// <summary>
        /// Milliseconds; applies to every request this class creates.
        /// </summary>
        public int Timeout { get; set; } = 30000;
        IDeviceUtils deviceUtils;
        LoggingService logger = LoggingService.Instance;
        private FTPService()
        {
            // The device utilities must already be registered, since DownloadFile reads TempPath
            // from this instance.
            deviceUtils = ServiceRepository.GetService<IDeviceUtils>();
        }

        #region IFTPService
        public async Task<bool> UploadFile(string url, string directory, NetworkCredential credential, string filename, byte[] content, Action<string, int, int> callback)
        {
            var exMsg = "";
            try
            {
                // Empty segments are dropped, so "/a//b/" walks only a and b. An empty directory
                // skips the walk entirely.
                var dirs = directory.Split(SplitString.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (dirs != null && dirs.Length > 0)
                {
                    var remoteUrl = url;
                    foreach (var d in dirs)
                    {
                        remoteUrl += (remoteUrl.EndsWith("/") ? string.Empty : "/") + d + "/";

                        FtpWebRequest list_ftprequest = (FtpWebRequest)WebRequest.Create(remoteUrl);
                        list_ftprequest.Timeout = Timeout;
                        list_ftprequest.Method = WebRequestMethods.Ftp.ListDirectory;
                        list_ftprequest.Credentials = credential;

                        try
                        {
                            using (var response = (FtpWebResponse)list_ftprequest.GetResponse())
                            {
                            }
                        }
                        catch (Exception ex)
                        {
                            FtpWebRequest createRequest = (FtpWebRequest)WebRequest.Create(remoteUrl.Substring(0, remoteUrl.Length - 1));
                            createRequest.Timeout = Timeout;
                            createRequest.Method = WebRequestMethods.Ftp.MakeDirectory;
                            createRequest.Credentials = credential;

                            logger.E(this.GetType().ToString(), ex);
                            using (var response = (FtpWebResponse)createRequest.GetResponse())
                            {
                            }
                        }
                    }
                }


                var remoteFile = $"{url}/{directory}/{filename}";
                FtpWebRequest upload_ftprequest = (FtpWebRequest)WebRequest.Create(remoteFile);
                upload_ftprequest.Timeout = Timeout;
                upload_ftprequest.Method = WebRequestMethods.Ftp.UploadFile;

                upload_ftprequest.Credentials = credential;

                upload_ftprequest.ContentLength = content.Length;

                Stream upload_stream = upload_ftprequest.GetRequestStream();
                try
                {
                    // The stream is closed in finally before the GetResponse call below, which
                    // completes the transfer.
                    await upload_stream.WriteAsync(content, 0, content.Length);
                }
                finally
                {
                    upload_stream.Close();
                }

                using (var response = (FtpWebResponse)upload_ftprequest.GetResponse())
                {

                }

                upload_ftprequest = null;
                upload_stream = null;
            }
            catch (Exception ex)
            {
                exMsg = ex.Message;
            }
            // Called on both success and failure, with an empty message on success. The middle
            // value is always -1, and the last is the full content length even when the upload
            // failed.
            callback?.Invoke(exMsg, -1, content.Length);
            return string.IsNullOrWhiteSpace(exMsg) ? true : false;
        }

        public Task<bool> UploadFile(string url, string directory, NetworkCredential credential, string file, string sourceFile, Action<string, int, int> callback)
        {
            var content = File.ReadAllBytes(sourceFile);
            // The whole source file is read into memory. The remote name comes from the last path
            // part of file, not sourceFile; for example, "x/y/report.pdf" becomes "report.pdf".
            return this.UploadFile(url, directory, credential, Path.GetFileName(file), content, callback);
        }

        public async Task<bool> UploadBatch(string url, string directory, NetworkCredential credential, Tuple<string, byte[]>[] batchfilelist, Action<string, int, int> callback)
        {
            var exMsg = "";
            var fileLength = 0;
            try
            {
                // Uses the same level-by-level probe and create walk as the single-file upload.
                var dirs = directory.Split(SplitString.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (dirs != null && dirs.Length > 0)
                {
                    var remoteUrl = url;
                    foreach (var d in dirs)
                    {
                        remoteUrl += (remoteUrl.EndsWith("/") ? string.Empty : "/") + d + "/";

                        FtpWebRequest list_ftprequest = (FtpWebRequest)WebRequest.Create(remoteUrl);
                        list_ftprequest.Timeout = Timeout;
                        list_ftprequest.Method = WebRequestMethods.Ftp.ListDirectory;
                        list_ftprequest.Credentials = credential;

                        try
                        {
                            using (var response = (FtpWebResponse)list_ftprequest.GetResponse())
                            {
                            }
                        }
                        catch (Exception ex)
                        {
                            FtpWebRequest createRequest = (FtpWebRequest)WebRequest.Create(remoteUrl.Substring(0, remoteUrl.Length - 1));
                            createRequest.Timeout = Timeout;
                            createRequest.Method = WebRequestMethods.Ftp.MakeDirectory;
                            createRequest.Credentials = credential;

                            logger.E(this.GetType().ToString(), ex);
                            using (var response = (FtpWebResponse)createRequest.GetResponse())
                            {
                            }
                        }
                    }
                }

                // Files go one request at a time in array order. The first failure stops the loop,
                // and files sent before it stay on the server.
                foreach (var filetuple in batchfilelist)
                {
                    var remoteFile = $"{url}/{directory}/{filetuple.Item1}";
                    FtpWebRequest upload_ftprequest = (FtpWebRequest)WebRequest.Create(remoteFile);
                    upload_ftprequest.Timeout = Timeout;
                    upload_ftprequest.Method = WebRequestMethods.Ftp.UploadFile;

                    upload_ftprequest.Credentials = credential;

                    upload_ftprequest.ContentLength = filetuple.Item2.Length;

                    Stream upload_stream = upload_ftprequest.GetRequestStream();
                    try
                    {
                        await upload_stream.WriteAsync(filetuple.Item2, 0, filetuple.Item2.Length);
                        // Counts only the bytes of files whose write finished, so after a failure
                        // the callback reports the total sent before it.
                        fileLength += filetuple.Item2.Length;
                    }
                    finally
                    {
                        upload_stream.Close();
                    }


                    using (var response = (FtpWebResponse)upload_ftprequest.GetResponse())
                    {
                    }
                    upload_ftprequest = null;
                    upload_stream = null;
                }
            }
            catch (Exception ex)
            {
                exMsg = ex.Message;
            }
            callback?.Invoke(exMsg, -1, fileLength);
            return string.IsNullOrWhiteSpace(exMsg) ? true : false;
        }

        public Task<bool> DeleteFile(string url, string directory, NetworkCredential credential, string filename)
        {
            // Runs the blocking request on the thread pool. It yields true on success; on failure
            // the error is logged and rethrown, so the task faults instead of yielding false.
            return Task.Run(() =>
            {
                var ok = false;
                try
                {
                    logger.I(this.GetType().ToString(), $"{url}/{directory}/{filename}");
                    var remoteFile = $"{url}/{directory}/{filename}";
                    FtpWebRequest ftp = (FtpWebRequest)WebRequest.Create(remoteFile);
                    ftp.Timeout = Timeout;
                    ftp.Method = WebRequestMethods.Ftp.DeleteFile;
                    ftp.Credentials = credential;
                    ftp.GetResponse().Close();
                    ok = true;
                }
                catch (Exception ex)
                {
                    logger.E(this.GetType().ToString(), "uUloadfile {0}", ex);
                    throw ex;
                }
                return ok;
            });
        }

        public async Task<string> DownloadFile(string url, string directory, NetworkCredential credential, TimeSpan waitForAppear, string filename, Action<string, int, long> callback)
        {
            var exMsg = "";
            long fileStreamLength = 0;
            var output_filename = "";
            // The local name is the part after the last slash, so "in/res.xml" is saved as res.xml
            // in TempPath. A name with no slash is used whole.
            var index = filename.LastIndexOf("/");
            if (index <= 0)
                output_filename = filename;
            else
                output_filename = filename.Substring(index + 1);

            output_filename = System.IO.Path.Combine(deviceUtils.TempPath, output_filename);
            try
            {
                var exists = false;
                // The wait lasts at least three seconds; a longer waitForAppear extends it.
                var runUntil = DateTime.Now.AddSeconds(3);
                if (waitForAppear.TotalSeconds > 3)
                    runUntil = DateTime.Now.Add(waitForAppear);

                // Polls with a size request until the file answers. Each failed attempt is logged
                // and followed by a 500 ms pause, so a missing file is retried until the deadline.
                while (!exists && DateTime.Now < runUntil)
                {
                    var remoteFile = $"{url}/{directory}/{filename}";
                    FtpWebRequest urequest = (FtpWebRequest)WebRequest.Create(remoteFile);
                    urequest.Timeout = Timeout;

                    try
                    {
                        urequest.Method = WebRequestMethods.Ftp.GetFileSize;
                        urequest.Credentials = credential;
                        var fileStream = urequest.GetResponse().GetResponseStream();
                        exists = true;
                        fileStream.Close();
                    }
                    catch (Exception ex)
                    {
                        logger.E(this.GetType().ToString(), "Downloadfile {0}", ex);
                        await Task.Delay(500);
                    }
                    finally
                    {
                        try
                        {
                            // Errors from this extra response call are only logged and do not
                            // change exists.
                            urequest.GetResponse().Close();
                        }
                        catch (Exception ex)
                        {
                            logger.E(this.GetType().ToString(), "Downloadfile {0}", ex);
                        }
                    }
                }

                if (exists)
                {
                    logger.I(this.GetType().ToString(), "Begin download");
                    await Task.Delay(10);
                    var remoteFile = $"{url}/{directory}/{filename}";
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(remoteFile);
                    request.Timeout = Timeout;
                    request.Method = WebRequestMethods.Ftp.DownloadFile;
                    request.Credentials = credential;
                    // FileMode.Create overwrites any local file of the same name left from an
                    // earlier download.
                    var outputStream = new FileStream(output_filename, FileMode.Create);
                    var fileStream = request.GetResponse().GetResponseStream();
                    fileStream.CopyTo(outputStream);
                    // The reported length is the size of the local file after copying.
                    fileStreamLength = outputStream.Length;

                    outputStream.Close();
                    fileStream.Close();
                }
                else
                {
                    exMsg = "File not found.";
                }
            }
            catch (Exception ex)
            {
                exMsg = ex.Message;
            }
            callback?.Invoke(exMsg, -1, fileStreamLength);
            // Success returns the local path and failure returns the error text, both as strings.
            // The callback's message is empty only on success.
            return string.IsNullOrWhiteSpace(exMsg) ? output_filename : exMsg;
        }
        #endregion

    }
}
