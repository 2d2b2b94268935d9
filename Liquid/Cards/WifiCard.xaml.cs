/*
 * Card for one visible WLAN network on one interface. SetData stores both, UpdateView shows the
 * SSID text and the signal quality as a percentage, and a click connects. A secured network first
 * asks for a password through WifiPwd, whose OK calls connect. An open network calls connect with
 * null. connect writes a WLAN profile named after the SSID, then connects using that profile.
 */
using System;
using System.Security;
using System.Windows.Controls;
using System.Windows.Input;
using LiquidData;
using Wifi;
using Wifi.Wlan;

namespace Liquid.Cards
{
    /// <summary>
    /// WIFI网络：名称和信号，点击输入密码并连接
    /// </summary>
    public partial class WifiCard : UserControl
    {
        private WlanClient.WlanInterface mIface;
        private WlanAvailableNetwork mNetwork;

        public WifiCard()
        {
            InitializeComponent();
        }

        public void SetData(WlanClient.WlanInterface iface, WlanAvailableNetwork network)
        {
            mIface = iface;
            mNetwork = network;
        }

        /// <summary>
        /// Reads mNetwork, so SetData must be called first.
        /// </summary>
        public void UpdateView()
        {
            vName.Text = WlanHelper.GetStringForSSID(mNetwork.dot11Ssid);
            vSignal.Text = string.Format("{0}%", mNetwork.wlanSignalQuality);
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (mNetwork.securityEnabled)
            {
                var win = new Widget.WifiPwd();
                win.OK = connect;
                win.ShowDialog();
            }
            else
            {
                connect(null);
            }
        }

        private void connect(string password)
        {
            // The SSID and password are XML-escaped because they are pasted into the profile XML
            // as text.
            var ssid = SecurityElement.Escape(WlanHelper.GetStringForSSID(mNetwork.dot11Ssid));
            // A null password selects an open, unencrypted profile. Any other password is written
            // as a WPA2-PSK AES passphrase in plain text (protected false), whatever security the
            // network reports.
            var security = password == null
                ? "<authEncryption><authentication>open</authentication><encryption>none</encryption><useOneX>false</useOneX></authEncryption>"
                : "<authEncryption><authentication>WPA2PSK</authentication><encryption>AES</encryption><useOneX>false</useOneX></authEncryption>"
                  + "<sharedKey><keyType>passPhrase</keyType><protected>false</protected><keyMaterial>" + SecurityElement.Escape(password) + "</keyMaterial></sharedKey>";
            var profile = "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\"><name>" + ssid
                + "</name><SSIDConfig><SSID><name>" + ssid + "</name></SSID></SSIDConfig><connectionType>ESS</connectionType><connectionMode>auto</connectionMode>"
                + "<MSM><security>" + security + "</security></MSM></WLANProfile>";
            try
            {
                mIface.SetProfile(WlanProfileFlags.AllUser, profile, true);
                mIface.Connect(WlanConnectionMode.Profile, Dot11BssType.Any, WlanHelper.GetStringForSSID(mNetwork.dot11Ssid));
                LogData.Add("连接WIFI", WlanHelper.GetStringForSSID(mNetwork.dot11Ssid));
            }
            catch (Exception ex)
            {
                // Any exception from SetProfile or Connect only raises a toast. The log entry is
                // written only when both calls have returned.
                TtUI.Toast.Show("连接失败：" + ex.Message);
            }
        }
    }
}
