/*
 * Reports whether any network connection is available, logging each check and turning the
 * platform's availability flag into a NetworkStatus value.
 */
using System.Net.NetworkInformation;
using SoltaRel.Models;

namespace SoltaRel.Common
{
    internal class NetworkInformationUtils
    {
        public static NetworkStatus GetNetworkStatus()
        {
            Debugger.Log("GetNetworkStatus.");
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                return NetworkStatus.NetworkAvailable;
            }
            return NetworkStatus.NoNetwork;
        }
    }
}
