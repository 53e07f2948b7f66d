/*
 * Prints each log entry to the console with a timestamp, then posts a copy as a small JSON object
 * to MonitorUrl on a thread-pool task. Posting is skipped while MonitorUrl is blank or the clock
 * is not yet past tryAgain. A run of failed posts moves tryAgain two minutes ahead.
 */
using CyneZo.Framework.Logging;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace CyneZo.Framework.Shared
{
    public class DebugLogger : ILogger
    {
        private DebugLogger()
        {
            AcceptLevels = LogLevel.Debug | LogLevel.Error | LogLevel.Info | LogLevel.Monitor;
        }

        public LogLevel AcceptLevels { get; set; }
        public string MonitorUrl { get; set; }
        /// <summary>
        /// Starts at midnight today, so it never holds back the first post.
        /// </summary>
        DateTime tryAgain = DateTime.Today;
        int tryCount;
        public void WriteLog(string category, LogLevel level, string formatMesage, params object[] args)
        {
            var methodeName = "";
            var className = "";
            // The timestamp is argument 5 but is printed first. The class and method names are
            // always empty here.
            Console.WriteLine("{5} {0} {1} {2}:{3}=> {4}", className, methodeName, category, level, string.Format(formatMesage, args), DateTime.Now.ToString("HH:mm:ss fff"));
            // The post runs off the caller's thread, so WriteLog returns without waiting for the
            // network.
            Task.Run(() =>
            {
                SendLog(className, methodeName, category, level, formatMesage, args);
            });
        }

        void SendLog(string className, string methodeName, string category, LogLevel level, string formatMesage, params object[] args)
        {
            if (string.IsNullOrWhiteSpace(MonitorUrl)) return;
            if (DateTime.Now <= tryAgain) return;
            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(MonitorUrl);
                httpWebRequest.ContentType = "application/json; charset=utf-8";
                httpWebRequest.Method = "POST";
                httpWebRequest.Accept = "application/json; charset=utf-8";


                var json = new StringBuilder();
                json.Append("{");
                json.AppendFormat("\"className\":\"{0}\",", className);
                json.AppendFormat("\"methodeName\":\"{0}\",", methodeName);
                json.AppendFormat("\"category\":\"{0}\",", category);
                json.AppendFormat("\"level\":\"{0}\",", level);
                // Only the message is Base64-encoded from its UTF-8 bytes, so quotes or line
                // breaks in it cannot break the JSON. The other fields are inserted as they are.
                json.AppendFormat("\"message\":\"{0}\"", Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format(formatMesage, args))));
                json.Append("}");


                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(json);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                // A failed request throws here and lands in the catch. The response body is never
                // read.
                using (var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                }
                tryCount = 0;
            }
            catch (Exception)
            {
                // Because of the post-increment, failures one to four only count up. The fifth in
                // a row resets the count and pauses posting for two minutes.
                if (tryCount++ > 3)
                {
                    tryCount = 0;
                    tryAgain = DateTime.Now.AddMinutes(2);
                }
            }
        }
        /// <summary>
        /// Runs the action synchronously on the calling thread and lets any exception propagate.
        /// </summary>
        internal static void Watch(string cat, Action act)
        {
            act();

        }

    }
}
