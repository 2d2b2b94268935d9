/*
 * A settings page that shows stored configuration values, lets the user edit numeric ones through
 * a NumKey dialog, and lists nearby Wi-Fi networks three per page. On load it fills the controls
 * from ConfigData, sets mIsInit, scans Wi-Fi, and starts a two-second timer that rescans and
 * refreshes the network-access check box until the page unloads. Each numeric field's click
 * handler passes its own place count and min/max to setKeyboard, whose Ok callback matches the
 * clicked control to pick the config key, saves the value and logs it. Other buttons open a web
 * page or remote.exe when online, save toggles, or shut down or restart the machine after
 * CoreManager.Stop.
 */
using LiquidCore;
using LiquidData;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TtUI;
using Wifi;
using Wifi.Wlan;

namespace Liquid.Pages
{
    public partial class SettingAppPage : UserControl
    {
        /// <summary>
        /// First wireless interface found by loadWifi, or null when there is none; it is handed to
        /// every WifiCard.
        /// </summary>
        private WlanClient.WlanInterface mWlanIface;
        /// <summary>
        /// Networks with one entry per SSID, sorted strongest signal first; rebuilt on every scan.
        /// </summary>
        private List<WlanAvailableNetwork> mNetWorkList = new List<WlanAvailableNetwork>();
        /// <summary>
        /// One-based current page, set to 1 in UserControl_Loaded before the first scan.
        /// </summary>
        private int mPage;
        /// <summary>
        /// Always at least 1, even with no networks, because of the formula in loadWifi.
        /// </summary>
        private int mTotalPage;
        private const int PAGE_SIZE = 3;

        /// <summary>
        /// Created only in UserControl_Loaded, which is why UserControl_Unloaded checks it for
        /// null.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer mTimer;
        /// <summary>
        /// Becomes true only after loadConfig has set vAutoMode.SelectedIndex, so
        /// vAutoMode_SelectionChanged does not save or log the selection that loading itself
        /// causes.
        /// </summary>
        private bool mIsInit;

        public SettingAppPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens a numeric keypad for a TextBlock field; place, min and max go to NumKey unchanged.
        /// On Ok the entered value is first shown in the field, then the field is matched by
        /// reference against the known controls to choose the config key and log text; a control
        /// not in the chain only gets its text updated.
        /// </summary>
        private void setKeyboard(UIElement control, int place, double min, double max)
        {
            var key = new NumKey();
            key.SetNum(0);
            key.SetPlace(place);
            key.SetMin(min);
            key.SetMax(max);
            key.Ok += (Control s, double w) =>
            {
                (control as TextBlock).Text = w.ToString();
                if (control == vTankLow)
                {
                    ConfigData.UpdateValue("TANK_LOW", w);
                    LogData.Add("更新底重", w.ToString());
                }
                else if (control == vTankCapacity)
                {
                    ConfigData.UpdateValue("TANK_CAPACITY", w);
                    LogData.Add("更新容量", w.ToString());
                }
                else if (control == vAlarmWeight)
                {
                    ConfigData.UpdateValue("ALARM_WEIGHT", w);
                    LogData.Add("更新报警重量", w.ToString());
                }
                else if (control == vAlarmWater)
                {
                    ConfigData.UpdateValue("ALARM_WATER", w);
                    LogData.Add("更新加水报警时间", w.ToString());
                }
                else if (control == vAlarmFerment)
                {
                    ConfigData.UpdateValue("ALARM_FERMENT", w);
                    LogData.Add("更新加发酵水报警时间", w.ToString());
                }
                else if (control == vAlarmCharge)
                {
                    ConfigData.UpdateValue("ALARM_CHARGE", w);
                    LogData.Add("更新加料报警时间", w.ToString());
                }
                else if (control == vTransportStirWeight)
                {
                    ConfigData.UpdateValue("TRANSPORT_STIR_WEIGHT", w);
                    LogData.Add("更新自动输送搅拌启停开始重量", w.ToString());
                }
                else if (control == vTransportStirStop)
                {
                    ConfigData.UpdateValue("TRANSPORT_STIR_STOP", w);
                    LogData.Add("更新自动输送搅拌启停暂停时间", w.ToString());
                }
                else if (control == vTransportStirRun)
                {
                    ConfigData.UpdateValue("TRANSPORT_STIR_RUN", w);
                    LogData.Add("更新自动输送搅拌启停运行时间", w.ToString());
                }
                else if (control == vTransportStirEnd)
                {
                    ConfigData.UpdateValue("TRANSPORT_STIR_END", w);
                    LogData.Add("更新自动输送搅拌启停停止重量", w.ToString());
                }
                else if (control == vMixStirEnd)
                {
                    ConfigData.UpdateValue("MIX_STIR_END", w);
                    LogData.Add("更新自动混合搅拌停止重量", w.ToString());
                }
                else if (control == vStirSpeed)
                {
                    ConfigData.UpdateValue("STIR_SPEED", w);
                    LogData.Add("更新搅拌变频速度", w.ToString());
                }
                else if (control == vWaterReflux)
                {
                    ConfigData.UpdateValue("WATER_REFLUX", w);
                    LogData.Add("更新加水后回流时间", w.ToString());
                }
                else if (control == vFermentStirStop)
                {
                    ConfigData.UpdateValue("FERMENT_STIR_STOP", w);
                    LogData.Add("更新加发酵水搅拌停止时间", w.ToString());
                }
                // The keypad is closed only after the value has been saved and logged.
                key.Close();
            };
            key.ShowDialog();
        }

        /// <summary>
        /// Every key read here must exist in the dictionary, and the boolean and integer entries
        /// must parse, otherwise the indexer or Parse throws.
        /// </summary>
        private void loadConfig()
        {
            Dictionary<string, object> data = ConfigData.GetAll();

            vTankLow.Text = data["TANK_LOW"].ToString();
            vTankCapacity.Text = data["TANK_CAPACITY"].ToString();

            // An INVERTER_ID of 0 hides the stir-speed box, and STIR_SPEED is then not loaded into
            // it.
            if (int.Parse(data["INVERTER_ID"].ToString()) == 0)
            {
                vStirSpeedBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                vStirSpeed.Text = data["STIR_SPEED"].ToString();
            }

            vAlarmWeight.Text = data["ALARM_WEIGHT"].ToString();
            vAlarmWater.Text = data["ALARM_WATER"].ToString();
            vAlarmCharge.Text = data["ALARM_CHARGE"].ToString();
            vAlarmFerment.Text = data["ALARM_FERMENT"].ToString();

            vTransportStirWeight.Text = data["TRANSPORT_STIR_WEIGHT"].ToString();
            vTransportStirRun.Text = data["TRANSPORT_STIR_RUN"].ToString();
            vTransportStirStop.Text = data["TRANSPORT_STIR_STOP"].ToString();
            vTransportStirEnd.Text = data["TRANSPORT_STIR_END"].ToString();
            vMixStirEnd.Text = data["MIX_STIR_END"].ToString();
            vFermentTankStir.IsChecked = bool.Parse(data["FERMENT_TANK_STIR"].ToString());
            // AUTO_MODE is an index into the two items added in UserControl_Loaded, so those items
            // must exist before this runs.
            vAutoMode.SelectedIndex = int.Parse(data["AUTO_MODE"].ToString());
            vWaterReflux.Text = data["WATER_REFLUX"].ToString();
            vFermentStirStop.Text = data["FERMENT_STIR_STOP"].ToString();
        }

        /// <summary>
        /// Scans with the first wireless interface, keeps the first network seen for each SSID,
        /// sorts, recomputes the page count, clamps the current page and redraws. With no interface
        /// the list becomes empty and one empty page is shown.
        /// </summary>
        private void loadWifi()
        {
            WlanClient wlan = new WlanClient();
            mWlanIface = wlan.Interfaces.Length > 0 ? wlan.Interfaces[0] : null;

            mNetWorkList.Clear();
            // default(WlanGetAvailableNetworkFlags) passes the zero value, with no flag set.
            WlanAvailableNetwork[] networks = mWlanIface != null ? mWlanIface.GetAvailableNetworkList(default(WlanGetAvailableNetworkFlags)) : new WlanAvailableNetwork[0];

            List<string> nets = new List<string>();
            foreach (WlanAvailableNetwork network in networks)
            {
                //去重
                string ssid = WlanHelper.GetStringForSSID(network.dot11Ssid);
                if (!nets.Contains(ssid))
                {
                    mNetWorkList.Add(network);
                    nets.Add(ssid);
                }
            }

            //排序
            mNetWorkList.Sort((WlanAvailableNetwork a, WlanAvailableNetwork b) =>
            {
                // Comparing b to a gives descending order, e.g. qualities 40, 90, 70 become 90,
                // 70, 40.
                return b.wlanSignalQuality.CompareTo(a.wlanSignalQuality);
            });

            //页数
            mTotalPage = ((mNetWorkList.Count - 1) / PAGE_SIZE) + 1;

            //修正
            if (mPage > mTotalPage) { mPage = mTotalPage; }

            changePage();
        }

        /// <summary>
        /// Shows list indexes (mPage-1)*3 to mPage*3-1, stopping at the end of the list; page 2 of
        /// 5 networks shows indexes 3 and 4. The label then reads current/total.
        /// </summary>
        private void changePage()
        {
            vWifi.Children.Clear();
            for (int i = (mPage - 1) * PAGE_SIZE; i < (mPage * PAGE_SIZE) && i < mNetWorkList.Count; i++)
            {
                var card = new Cards.WifiCard();
                card.SetData(mWlanIface, mNetWorkList[i]);
                card.UpdateView();
                vWifi.Children.Add(card);
            }
            vWifiPage.Text = string.Format("{0}/{1}", mPage, mTotalPage);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Items are added before loadConfig so the saved AUTO_MODE index has something to
            // select.
            vAutoMode.Items.Add("模式1");
            vAutoMode.Items.Add("模式2");

            loadConfig();

            mIsInit = true;
            mPage = 1;
            loadWifi();

            vWifiNet.IsChecked = NetManager.Accessible;

            // Every two seconds the access flag and the whole network list are refreshed,
            // rebuilding the cards on the current page; any exception in a tick is caught so later
            // ticks still run.
            mTimer = new System.Windows.Threading.DispatcherTimer();
            mTimer.Interval = new TimeSpan(0, 0, 2);
            mTimer.Tick += (object s, EventArgs w) =>
            {
                try
                {
                    vWifiNet.IsChecked = NetManager.Accessible;

                    loadWifi();
                }
                catch (Exception)
                {
                }
            };
            mTimer.Start();
        }

        private void vAlarm_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Place 0 and range 1 to 999 for whichever field raised the event; setKeyboard picks
            // the config key from that sender.
            setKeyboard(sender as UIElement, 0, 1.0, 999.0);
        }

        private void vTankCapacity_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 1, 1.0, 9999.0);
        }

        private void vTankLow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 1, 0.0, 999.0);
        }

        private void vWifiPre_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Already on the first page, so there is nothing to go back to.
            if (mPage == 1)
            {
                return;
            }
            mPage--;
            changePage();
        }

        private void vWifiNext_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Already on the last page; with one page this handler does nothing.
            if (mPage == mTotalPage)
            {
                return;
            }
            mPage++;
            changePage();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stopping the timer ends the rescans once the page is unloaded; a later load creates
            // a new timer.
            if (mTimer != null)
            {
                mTimer.Stop();
            }
        }

        private void vUpdate_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Without network access only a toast is shown; errors from starting the process
                // are caught and ignored.
                if (!NetManager.Accessible)
                {
                    Toast.Show("未联网");
                    return;
                }
                System.Diagnostics.Process.Start("explorer.exe", "https://device.example/liquid");
            }
            catch (Exception)
            {
            }
        }

        private void vRemote_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!NetManager.Accessible)
                {
                    Toast.Show("未联网");
                    return;
                }
                // Runs remote.exe from the application's base directory.
                System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory + "remote.exe");
            }
            catch (Exception)
            {

            }
        }

        private void vAlarmWeight_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 1, 0.0, 99.0);
        }

        private void vTransportStirStop_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 0, 0.0, 999.0);
        }

        private void vTransportStirWeight_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 1, 0.0, 9999.0);
        }

        private void vTransportStirRun_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 0, 0.0, 999.0);
        }

        private void vMixStirEnd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 0, 0.0, 9999.0);
        }

        private void vTransportStirEnd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 0, 0.0, 9999.0);
        }

        private void vStirSpeed_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 0, 1.0, 50.0);
        }

        private void vClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // On confirmation the event is logged and CoreManager is stopped before Windows is
            // told to shut down, -s, after a 5-second delay, -t 5, run through cmd /C.
            if (Choose.Show("5秒后关机？") == MessageBoxResult.OK)
            {
                LogData.Add("关机", "");
                CoreManager.Stop();
                string command = string.Format("shutdown -s -t {0}", 5);
                System.Diagnostics.Process.Start("cmd.exe", "/C " + command);
            }
        }

        private void vRestart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Same sequence as the shutdown handler, but -r restarts instead of shutting down.
            if (Choose.Show("5秒后重启？") == MessageBoxResult.OK)
            {
                LogData.Add("重启", "");
                CoreManager.Stop();
                string command = string.Format("shutdown -r -t {0}", 5);
                System.Diagnostics.Process.Start("cmd.exe", "/C " + command);
            }
        }

        private void vAutoMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Ignores the selection change that happens before loading has finished; the index
                // is saved zero-based but logged as mode index plus 1.
                if (mIsInit)
                {
                    LogData.Add(string.Format("更新模式{0}", vAutoMode.SelectedIndex + 1), "");
                    ConfigData.UpdateValue("AUTO_MODE", vAutoMode.SelectedIndex);
                }
            }
            catch (Exception)
            {
            }
        }

        private void vFermentTankStir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LogData.Add(string.Format("{0}加发酵水搅拌罐搅拌", vFermentTankStir.IsChecked.Value ? "开启" : "关闭"), "");
                // Saves the nullable bool as its text form, which loadConfig reads back with
                // bool.Parse.
                ConfigData.UpdateValue("FERMENT_TANK_STIR", vFermentTankStir.IsChecked.ToString());
            }
            catch (Exception)
            {
            }
        }

        private void vWaterReflux_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 0, 0.0, 999.0);
        }

        private void vFermentStirStop_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 0, 0.0, 999.0);
        }
    }
}
