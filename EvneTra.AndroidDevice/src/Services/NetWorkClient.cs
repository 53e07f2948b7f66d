/*
 * Sends a function id and a byte payload to the server's web service and returns the reply bytes,
 * either as a Task or through the ExecuteCompleted event. The constructor chooses the port from
 * the system service's IsDev flag and reads the host from settings, then builds the service URL
 * and timeout once. A later change to the host setting or the flag therefore needs a new instance.
 * Available asks Reachability about the network and the stored host before callers try a call.
 */
using System;
using System.Threading.Tasks;

using CyneZo.Framework;
using CyneZo.Framework.Logging;
using CyneZo.Framework.Mobile.Services;

using EvneTra;
using EvneTra.NOVOService;
using EvneTra.DRAVATROWeb;
using EvneTra.SystemBase;

namespace EvneTra.AndroidDevice.Services {
    public class NetWorkClient : INetworkClient {
        const string LOG_CATEGORY = "NetWorkClient";
        public const string HOST_SETTING = "ServerHost";
        DRAVATROWeb.JALDETIAService webservice;
        const string host_sim = "192.168.13.107";
        const string host_device = "203.0.113.24";
        LoggingService logger ;
        string host;
        const int PRODUCT_PORT = 30010;
        const int DEV_PORT = 60010;
        private NetWorkClient()
        {
			var port = DEV_PORT;
            logger = LoggingService.Instance;
            // The port stays DEV_PORT only while IsDev is true; every other build talks to
            // PRODUCT_PORT.
            if (!ServiceRepository.GetService<ISBKSystemService>().IsDev)
            {
                port = PRODUCT_PORT;
            }
            // A saved ServerHost setting wins, and host_device is used only when none is stored.
            host = ServiceRepository.GetService<ISettingService>().GetSetting(HOST_SETTING, host_device);
			webservice = new DRAVATROWeb.JALDETIAService() {
				Url = string.Format("http://{0}:{1}/AUApp/JALDETIAServiceExt.asmx", host,port),
				Timeout=60000,
			};
            logger.I(typeof(NetWorkClient).ToString(), string.Format("WebService: {0}, {1}", webservice.Url, port));
            webservice.ExecuteCompleted += Webservice_ExecuteCompleted;
        }
        public event EventHandler<ExecutedEventArgs> ExecuteCompleted;
        private void Webservice_ExecuteCompleted(object sender, ExecuteCompletedEventArgs e) {
            if (e.Error != null) {
                logger.Warning(LOG_CATEGORY, e.Error);
            }
            if(ExecuteCompleted!=null) {
                // A failed call's Result throws; it is passed on as no result.
                ExecuteCompleted(e.UserState,new ExecutedEventArgs() { Result=e.Error == null ? e.Result : null});
            }
        }
        /// <summary>
        /// The blocking proxy call runs on a pool thread, so a failed call comes back as a faulted
        /// task and never raises ExecuteCompleted.
        /// </summary>
        public Task<byte[]> Execute(Guid fid, byte[] paras) {
            return Task.Run(() => {
                return webservice.Execute(fid, paras);
            });
        }
        public void ExecuteAsync(Guid fid, byte[] paras, Guid[] ids) {
            webservice.ExecuteAsync(fid, paras, ids);
        }
        public bool Available {
            get {
                try {
					// With no active connection at all, the host probe is skipped and the answer
					// is false.
					if (Reachability.InternetConnectionStatus() == NetworkStatus.NotReachable)
						return false;
					return Reachability.IsHostReachable(host);
                } catch (Exception ex) {
                    logger.Error(LOG_CATEGORY, ex);
                    return false;
                }
            }
        }
    }
}
