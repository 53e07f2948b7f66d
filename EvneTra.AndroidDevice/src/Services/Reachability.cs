/*
 * Decides whether the device has a usable connection from Android's ConnectivityManager, which
 * must be assigned to the static field first; while it is null, every status is NotReachable.
 * Ethernet and Wi-Fi are tried first and both report ReachableViaWiFiNetwork. Only when neither
 * qualifies does a connected mobile network report ReachableViaCarrierDataNetwork. IsHostReachable
 * returns true for every host, so the result rests on connection state alone.
 */
using System;

using Android.Net;

using CyneZo.Framework;

using CyneZo.Framework.Logging;

namespace EvneTra.AndroidDevice.Services
{
	public class Reachability
	{
		public static ConnectivityManager connectivityManager;

		const string defaulthost = "http://www.vendor.example";
		static ConnectivityType[] nettypes = new ConnectivityType[]{
			ConnectivityType.Ethernet,
			ConnectivityType.Wifi
		};

		public static NetworkStatus InternetConnectionStatus()
		{
			var netStatus = NetworkStatus.NotReachable;
			if (connectivityManager != null) {
				var ntinfo = connectivityManager.ActiveNetworkInfo;
				if (ntinfo != null && ntinfo.IsConnected) {
                    netStatus = CheckNet();
                    if (netStatus == NetworkStatus.NotReachable)
                    {
						if (connectivityManager.GetNetworkInfo(ConnectivityType.Mobile)?.GetState () == NetworkInfo.State.Connected &&
							IsHostReachable(defaulthost))
                            netStatus = NetworkStatus.ReachableViaCarrierDataNetwork;
						else netStatus = NetworkStatus.NotReachable;
                    }
				}
			}
			return netStatus;
		}
		static NetworkStatus CheckNet()
		{
			var status = NetworkStatus.NotReachable;
			// The first connected type ends the loop, and a lookup that throws is logged before
			// the next type is tried.
			foreach (var type in nettypes) {
				try {
					var info = connectivityManager.GetNetworkInfo(type);
					if (info != null && info.GetState() == NetworkInfo.State.Connected &&
						IsHostReachable(defaulthost)) {
                        status = NetworkStatus.ReachableViaWiFiNetwork;
						break;
					}
				} catch (Exception ex) {
					LoggingService.Instance.E("Reachability", ex);
				}
			}
			return status;
		}

        public static bool IsHostReachable(string host)
        {
            return true;
        }


	}
}
