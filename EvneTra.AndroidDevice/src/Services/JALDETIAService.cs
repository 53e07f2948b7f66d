// Stands in for the web reference's client proxy of the app's web service (JALDETIAServiceExt.asmx):
// Execute(Guid, byte[]) as SOAP 1.1 over HttpClient; a soap:Fault or a failed call is thrown, or carried as Error.
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace EvneTra.DRAVATROWeb
{
    public class JALDETIAService
    {
        /// <summary>
        /// The SOAP 1.1 envelope namespace and the service's namespace, used for every element of
        /// the request and the response.
        /// </summary>
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/", Tns = "http://tempuri.org/";

        public string Url { get; set; }
        /// <summary>
        /// In milliseconds; the default of 100000 is 100 seconds, applied to the HttpClient created
        /// for each call.
        /// </summary>
        public int Timeout { get; set; } = 100000;
        public event EventHandler<ExecuteCompletedEventArgs> ExecuteCompleted;

        public byte[] Execute(Guid fid, byte[] paras)
        {
            // paras is sent as Base64 text, so the bytes 1, 2, 3 become AQID.
            var env = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body",
                new XElement(Tns + "Execute", new XElement(Tns + "fid", fid), new XElement(Tns + "paras", Convert.ToBase64String(paras)))));
            using (var http = new HttpClient { Timeout = TimeSpan.FromMilliseconds(Timeout) })
            using (var req = new HttpRequestMessage(HttpMethod.Post, Url) { Content = new StringContent(env.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml") })
            {
                req.Headers.Add("SOAPAction", "\"http://tempuri.org/Execute\"");
                // Send is synchronous and blocks the calling thread until the response arrives or
                // Timeout passes.
                using (var resp = http.Send(req))
                {
                    // A SOAP 1.1 service reports faults with status 500, so that status is let
                    // through to read the Fault. Any other failing status throws
                    // HttpRequestException.
                    if (resp.StatusCode != HttpStatusCode.InternalServerError)
                        resp.EnsureSuccessStatusCode();
                    var body = XDocument.Load(resp.Content.ReadAsStream()).Root.Element(Soap + "Body");
                    var fault = body.Element(Soap + "Fault");
                    if (fault != null)
                        throw new WebException((string)fault.Element("faultstring"));
                    return Convert.FromBase64String((string)body.Element(Tns + "ExecuteResponse").Element(Tns + "ExecuteResult"));
                }
            }
        }

        public void ExecuteAsync(Guid fid, byte[] paras, object userState)
        {
            // Runs on the thread pool and raises ExecuteCompleted there, not on the UI thread. Any
            // exception is caught and passed on as Error.
            Task.Run(() =>
            {
                byte[] result = null;
                Exception error = null;
                try { result = Execute(fid, paras); }
                catch (Exception e) { error = e; }
                ExecuteCompleted?.Invoke(this, new ExecuteCompletedEventArgs(result, error, userState));
            });
        }
    }

    public class ExecuteCompletedEventArgs : AsyncCompletedEventArgs
    {
        readonly byte[] result;

        /// <summary>
        /// Cancelled is always false.
        /// </summary>
        public ExecuteCompletedEventArgs(byte[] result, Exception error, object userState) : base(error, false, userState)
        {
            // result stays null when the call failed.
            this.result = result;
        }

        // As a generated proxy's: reading it after a failed call throws.
        public byte[] Result { get { RaiseExceptionIfNecessary(); return result; } }
    }
}
