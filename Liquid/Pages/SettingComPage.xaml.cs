/*
 * Lists serial devices from ComData and lets the user add, edit or delete one. Add and edit both
 * open the modal ComSave window and reload the list once it closes, whatever was done there.
 * Delete is refused while CanDel reports the device in use, and it asks for confirmation. It then
 * deletes the record, logs it as JSON and has DeviceManager refresh its ports.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LiquidCore;
using LiquidData;
using LiquidData.Models;
using Newtonsoft.Json;

namespace Liquid.Pages
{
    /// <summary>
    /// 串口设备：列表、新增、编辑、删除
    /// </summary>
    public partial class SettingComPage : UserControl
    {
        /// <summary>
        /// Indexed by ComModel.Kind, so Kind must be 0, 1 or 2.
        /// </summary>
        private static readonly string[] KINDS = { "控制", "称重", "变频器" };
        private List<ComModel> mList;

        public SettingComPage()
        {
            InitializeComponent();
        }

        private void loadData()
        {
            mList = ComData.GetList();
            // The display list is built in the same order as mList, so a SelectedIndex from vList
            // also indexes mList.
            vList.ItemsSource = mList.Select(t => string.Format("{0}号  {1}  {2}", t.No, KINDS[t.Kind], t.Com)).ToList();
        }

        private void save(ComModel data)
        {
            var win = new Widget.ComSave();
            win.SetData(data);
            win.ShowDialog();
            loadData();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            loadData();
        }

        private void vAdd_Click(object sender, RoutedEventArgs e)
        {
            save(new ComModel());
        }

        private void vEdit_Click(object sender, RoutedEventArgs e)
        {
            if (vList.SelectedIndex > -1)
            {
                save(mList[vList.SelectedIndex]);
            }
        }

        private void vDelete_Click(object sender, RoutedEventArgs e)
        {
            if (vList.SelectedIndex < 0)
            {
                return;
            }
            var data = mList[vList.SelectedIndex];
            if (!ComData.CanDel(data.Id))
            {
                TtUI.Toast.Show("通讯正在使用");
                return;
            }
            if (TtUI.Choose.Show("确定删除吗？") == MessageBoxResult.OK)
            {
                ComData.ToDelete(data.Id);
                LogData.Add("删除通讯", JsonConvert.SerializeObject(data));
                DeviceManager.UpdateCom();
                loadData();
            }
        }
    }
}
