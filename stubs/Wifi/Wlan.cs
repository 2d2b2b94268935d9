// Stand-in for the Native WiFi wrapper of the Windows WLAN service, which this machine does not have:
// one interface that finds no networks, and the members SettingAppPage and WifiCard call.
using System;
using System.Text;
using Wifi.Wlan;

namespace Wifi.Wlan
{
    public enum WlanGetAvailableNetworkFlags
    {
        IncludeAllAdhocProfiles = 1,
        IncludeAllManualHiddenProfiles = 2
    }

    public enum WlanProfileFlags
    {
        AllUser = 0
    }

    public enum WlanConnectionMode
    {
        Profile = 0
    }

    public enum Dot11BssType
    {
        Infrastructure = 1,
        Any = 3
    }

    public struct Dot11Ssid
    {
        public uint SSIDLength;
        public byte[] SSID;
    }

    public struct WlanAvailableNetwork
    {
        public string profileName;
        public Dot11Ssid dot11Ssid;
        public bool securityEnabled;
        /// <summary>signal quality, 0 to 100</summary>
        public uint wlanSignalQuality;
    }
}

namespace Wifi
{
    public class WlanClient
    {
        public WlanClient()
        {
            Interfaces = new[] { new WlanInterface() };
        }

        public WlanInterface[] Interfaces { get; private set; }

        public class WlanInterface
        {
            /// <summary>
            /// Always empty in this stub, where the real wrapper asks the WLAN service for the
            /// networks in range.
            /// </summary>
            public WlanAvailableNetwork[] GetAvailableNetworkList(WlanGetAvailableNetworkFlags flags)
            {
                return new WlanAvailableNetwork[0];
            }

            public void SetProfile(WlanProfileFlags flags, string profileXml, bool overwrite)
            {
            }

            /// <summary>
            /// Always throws in this stub; the real call asks the service to connect.
            /// </summary>
            public void Connect(WlanConnectionMode mode, Dot11BssType bssType, string profile)
            {
                throw new InvalidOperationException("no network in range: " + profile);
            }
        }
    }

    public static class WlanHelper
    {
        public static string GetStringForSSID(Dot11Ssid ssid)
        {
            return Encoding.UTF8.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
        }
    }
}
