/*
 * Whether the network is reachable, and if so whether over carrier data or Wi-Fi.
 */
namespace EvneTra.AndroidDevice.Services
{
    public enum NetworkStatus
    {
        NotReachable, ReachableViaCarrierDataNetwork, ReachableViaWiFiNetwork
    }
}
