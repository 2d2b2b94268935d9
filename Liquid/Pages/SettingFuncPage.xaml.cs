/*
 * Settings page where the user edits valve values, the fermenter count, and which communication
 * channel drives the controller, scale and inverter. Tapping a value opens a numeric keypad
 * dialog. Its Ok handler writes the value to the TextBlock, saves it under the matching key in
 * ValveData or ConfigData, and adds a log entry. On load, the three combo boxes are filled from
 * ComData with a leading blank entry. The stored selections are then restored, with the mChange
 * flags keeping that restore from being saved back. The page also exits the application and clears
 * the registration, each after a confirmation.
 */
using LiquidCore;
using LiquidData;
using LiquidData.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace Liquid.Pages
{
    /// <summary>
    /// SettingFuncPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingFuncPage : UserControl
    {
        /// <summary>
        /// Channel lists in the same order as their combo box items, offset by one because item 0
        /// is the blank entry.
        /// </summary>
        private List<ComModel> mCtrls;
        private List<ComModel> mScales;
        private List<ComModel> mInverter;
        /// <summary>
        /// When false, the next SelectionChanged of the matching combo box comes from code, so it
        /// is not saved. The handler then sets the flag back to true, so only that one event is
        /// skipped.
        /// </summary>
        private bool mChangeCtrl = true;
        private bool mChangeScale = true;
        private bool mChangeInverter = true;
        public SettingFuncPage()
        {
            InitializeComponent();
        }
        #region 键盘事件
        /// <summary>
        /// Shows a modal keypad limited to min..max, starting at 0. The control that was tapped
        /// chooses the storage key. For example, tapping vValvePump and entering 3 saves PUMP = 3.
        /// </summary>
        private void setKeyboard(UIElement control, int place, double min, double max)
        {
            TtUI.NumKey key = new TtUI.NumKey();
            key.SetNum(0);
            key.SetPlace(place);
            key.SetMin(min);
            key.SetMax(max);
            // w is the entered number. Valve keys store it cast to int, while FERMENT_COUNT is
            // stored as w without the cast. The sender must be a TextBlock, because its Text is
            // set before anything is saved.
            key.Ok += (s, w) =>
            {
                (control as TextBlock).Text = w.ToString();
                if (control == vValveIn)
                {
                    ValveData.SaveOne("IN", (int)w);
                    LogData.Add("更新进料", w.ToString());
                }
                else if (control == vValveOut)
                {
                    ValveData.SaveOne("OUT", (int)w);
                    LogData.Add("更新出口阀", w.ToString());
                }
                else if (control == vValveWater)
                {
                    ValveData.SaveOne("WATER", (int)w);
                    LogData.Add("更新加水阀", w.ToString());
                }
                else if (control == vValvePump)
                {
                    ValveData.SaveOne("PUMP", (int)w);
                    LogData.Add("更新泵", w.ToString());
                }
                else if (control == vValveTransport)
                {
                    ValveData.SaveOne("TRANSPORT", (int)w);
                    LogData.Add("更新输送阀", w.ToString());
                }
                else if (control == vValveStir)
                {
                    ValveData.SaveOne("STIR", (int)w);
                    LogData.Add("更新搅拌", w.ToString());
                }
                else if (control == vValveBackflow)
                {
                    ValveData.SaveOne("BACKFLOW", (int)w);
                    LogData.Add("更新回流阀", w.ToString());
                }
                else if (control == vValveFerment)
                {
                    ValveData.SaveOne("FERMENT", (int)w);
                    LogData.Add("更新发酵阀", w.ToString());
                }
                else if (control == vFermentNum)
                {
                    ConfigData.UpdateValue("FERMENT_COUNT", w);
                    LogData.Add("更新发酵罐数量", w.ToString());
                }
                else if (control == vFermentStir0)
                {
                    ValveData.SaveOne("FERMENT0_STIR", (int)w);
                    LogData.Add("更新发酵罐1搅拌", w.ToString());
                }
                else if (control == vFermentStir1)
                {
                    ValveData.SaveOne("FERMENT1_STIR", (int)w);
                    LogData.Add("更新发酵罐2搅拌", w.ToString());
                }
                else if (control == vFermentStir2)
                {
                    ValveData.SaveOne("FERMENT2_STIR", (int)w);
                    LogData.Add("更新发酵罐3搅拌", w.ToString());
                }
                else if (control == vFermentStir3)
                {
                    ValveData.SaveOne("FERMENT3_STIR", (int)w);
                    LogData.Add("更新发酵罐4搅拌", w.ToString());
                }
                // The dialog is closed from its own Ok handler, which ends the blocking ShowDialog
                // call below.
                key.Close();
            };
            key.ShowDialog();
        }
        #endregion 键盘事件
        #region 加载
        /// <summary>
        /// Copies each stored valve value, looked up by key, into its TextBlock so the page shows
        /// what is saved.
        /// </summary>
        private void loadValve()
        {
            var it = ValveData.GetValves();
            vValveIn.Text = it["IN"].ToString();
            vValveOut.Text = it["OUT"].ToString();
            vValveStir.Text = it["STIR"].ToString();
            vValvePump.Text = it["PUMP"].ToString();
            vValveBackflow.Text = it["BACKFLOW"].ToString();
            vValveTransport.Text = it["TRANSPORT"].ToString();
            vValveWater.Text = it["WATER"].ToString();
            vValveFerment.Text = it["FERMENT"].ToString();
            vFermentStir0.Text = it["FERMENT0_STIR"].ToString();
            vFermentStir1.Text = it["FERMENT1_STIR"].ToString();
            vFermentStir2.Text = it["FERMENT2_STIR"].ToString();
            vFermentStir3.Text = it["FERMENT3_STIR"].ToString();
        }
        /// <summary>
        /// Restores the three combo boxes from the stored ids. It must run after UserControl_Loaded
        /// has filled mCtrls, mScales and mInverter. If no channel has the stored id, the box stays
        /// on the blank entry.
        /// </summary>
        private void loadConfig()
        {
            var it = ConfigData.GetAll();
            vFermentNum.Text = it["FERMENT_COUNT"].ToString();
            int ctrl = int.Parse(it["CTRL_ID"].ToString());
            for (int i = 0; i < mCtrls.Count; i++)
                if (mCtrls[i].Id == ctrl)
                {
                    // Cleared just before the programmatic change so the SelectionChanged it
                    // raises skips the save. For example, with channel ids [5, 7] and CTRL_ID 7,
                    // the match is at i = 1 and SelectedIndex becomes 2.
                    mChangeCtrl = false;
                    vCtrlCom.SelectedIndex = i + 1;
                    break;
                }
            int scale = int.Parse(it["SCALE_ID"].ToString());
            for (int i = 0; i < mScales.Count; i++)
                if (mScales[i].Id == scale)
                {
                    mChangeScale = false;
                    vScaleCom.SelectedIndex = (i + 1);
                    break;
                }
            int inverter = int.Parse(it["INVERTER_ID"].ToString());
            for (int i = 0; i < mInverter.Count; i++)
                if (mInverter[i].Id == inverter)
                {
                    mChangeInverter = false;
                    vInverterCom.SelectedIndex = (i + 1);
                    break;
                }
        }
        #endregion 加载

        private void vValve_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each valve TextBlock shares this handler and accepts whole numbers from 1 to 16.
            setKeyboard(sender as UIElement, 0, 1, 16);
        }

        private void vFermentNum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The fermenter count accepts 0 to 4.
            setKeyboard(sender as UIElement, 0, 0, 4);
        }

        /// <summary>
        /// Builds each combo box as a blank item followed by one "N号" item per channel. The flag is
        /// cleared before index 0 is selected, so the first selection is not saved. Only then do
        /// loadValve and loadConfig run, because loadConfig needs the filled lists.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            mCtrls = ComData.GetList(ComData.KIND_CTRL);
            vCtrlCom.Items.Add("");
            foreach (var it in mCtrls)
                vCtrlCom.Items.Add($"{it.No}号");
            mChangeCtrl = false;
            vCtrlCom.SelectedIndex = 0;

            mScales = ComData.GetList(ComData.KIND_WEIGHT);
            vScaleCom.Items.Add("");
            foreach (var it in mScales)
                vScaleCom.Items.Add($"{it.No}号");
            mChangeScale = false;
            vScaleCom.SelectedIndex = 0;

            mInverter = ComData.GetList(ComData.KIND_INVERTER);
            vInverterCom.Items.Add("");
            foreach (var it in mInverter)
                vInverterCom.Items.Add($"{it.No}号");
            mChangeInverter = false;
            vInverterCom.SelectedIndex = 0;

            loadValve();
            loadConfig();
            vUuid.Text = $"UUID:{NetManager.Uuid}";
            vUsername.Text = $"账号:{NetManager.Account}";
        }

        /// <summary>
        /// A user change saves the chosen channel id. Index 0, the blank item, saves 0, and index k
        /// saves mCtrls[k - 1].Id. DeviceManager.UpdateConfig runs after the new id is written. Any
        /// exception is swallowed.
        /// </summary>
        private void vCtrlCom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mChangeCtrl)
                {
                    int com = vCtrlCom.SelectedIndex == 0 ? 0 : mCtrls[vCtrlCom.SelectedIndex - 1].Id;
                    ConfigData.UpdateValue("CTRL_ID", com);
                    LogData.Add("更新控制", com.ToString());
                    DeviceManager.UpdateConfig();
                }
                mChangeCtrl = true;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same pattern as the controller box, saving to SCALE_ID from mScales.
        /// </summary>
        private void vScaleCom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mChangeScale)
                {
                    int com = vScaleCom.SelectedIndex == 0 ? 0 : mScales[vScaleCom.SelectedIndex - 1].Id;
                    ConfigData.UpdateValue("SCALE_ID", com);
                    LogData.Add("更新称重", com.ToString());
                    DeviceManager.UpdateConfig();
                }
                mChangeScale = true;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same pattern again, saving to INVERTER_ID from mInverter.
        /// </summary>
        private void vInverterCom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mChangeInverter)
                {
                    int com = vInverterCom.SelectedIndex == 0 ? 0 : mInverter[vInverterCom.SelectedIndex - 1].Id;
                    ConfigData.UpdateValue("INVERTER_ID", com);
                    LogData.Add("更新搅拌变频", com.ToString());
                    DeviceManager.UpdateConfig();
                }
                mChangeInverter = true;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// After the user confirms, the exit is logged first, then the core is stopped, and only
        /// then is the process killed.
        /// </summary>
        private void vExit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (TtUI.Choose.Show("确定退出吗？") == MessageBoxResult.OK)
            {
                LogData.Add("退出系统", "");
                CoreManager.Stop();
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// After the user confirms, the action is logged and NetManager.ClearRegister is called.
        /// </summary>
        private void vRegister_Click(object sender, RoutedEventArgs e)
        {
            if (TtUI.Choose.Show("重新注册？") == MessageBoxResult.OK)
            {
                LogData.Add("重新注册", "");
                NetManager.ClearRegister();
            }
        }
    }
}
