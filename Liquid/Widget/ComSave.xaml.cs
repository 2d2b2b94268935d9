/*
 * Dialog for adding or editing one serial-port record held in a ComModel. The caller passes the
 * model through SetData, which fills the title, port, kind and number controls. Saving validates
 * the number, writes the control values back into the model, then edits or adds the record
 * depending on its Id, logs it as JSON, refreshes devices through DeviceManager.UpdateCom and
 * closes. The port list is rebuilt on construction and each time the dropdown opens. SetData must
 * run before saving, because saving reads mData.
 */
using LiquidCore;
using LiquidData;
using LiquidData.Models;
using Newtonsoft.Json;
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Liquid.Widget
{
    /// <summary>
    /// ComSave.xaml 的交互逻辑
    /// </summary>
    public partial class ComSave
    {
        /// <summary>
        /// Model shared between SetData and the save handler; an Id above zero marks an existing
        /// record.
        /// </summary>
        private ComModel mData;

        public ComSave()
        {
            InitializeComponent();
            // The insertion order defines the stored Kind values, because SelectedIndex 0, 1 or 2
            // is saved directly as mData.Kind.
            vKind.Items.Add("控制");
            vKind.Items.Add("称重");
            vKind.Items.Add("变频器");
            freshCom();
        }

        public void SetData(ComModel data)
        {
            mData=data;
            if(mData.Id>0)
            {
                vTitle.Text="编辑通讯";
            }
            else
            {
                vTitle.Text="新增通讯";
            }
            vCom.Text=mData.Com;
            vKind.SelectedIndex=mData.Kind;
            vNo.Text=mData.No.ToString();
        }

        private void freshCom()
        {
            vCom.Items.Clear();
            // The blank first entry lets the port be left unset, so Com is then saved as an empty
            // string.
            vCom.Items.Add("");
            foreach(var port in SerialPort.GetPortNames())
            {
                vCom.Items.Add(port);
            }
        }

        private void setKeyboard(UIElement control,int place,double min,double max)
        {
            var key=new TtUI.NumKey();
            key.SetNum(0);
            key.SetPlace(place);
            key.SetMin(min);
            key.SetMax(max);
            // The chosen value replaces the target's text, and the cast assumes the control is a
            // TextBlock.
            key.Ok+=(s,w)=>
            {
                (control as TextBlock).Text=w.ToString();
                key.Close();
            };
            key.ShowDialog();
        }

        private void vClose_Click(object sender,MouseButtonEventArgs e)
        {
            e.Handled=true;
            Close();
        }

        private void vSave_Click(object sender,RoutedEventArgs e)
        {
            try
            {
                // Text that is not a number makes Parse throw, and the empty catch then leaves the
                // dialog open without saving.
                int no=int.Parse(vNo.Text);
                if(no==0)
                {
                    TtUI.Toast.Show("未设置编号");
                    return;
                }
                // Both checks run before any field of mData changes, so a rejected save leaves the
                // model as it was.
                if(ComData.IsNoExist(mData.Id,no))
                {
                    TtUI.Toast.Show("编号已存在");
                    return;
                }
                mData.No=no;
                mData.Com=vCom.Text;
                mData.Kind=vKind.SelectedIndex;
                if(mData.Id>0)
                {
                    ComData.ToEdit(mData);
                    LogData.Add("编辑通讯",JsonConvert.SerializeObject(mData));
                }
                else
                {
                    // A new record takes the Id returned by ToAdd, so the logged JSON includes it.
                    mData.Id=ComData.ToAdd(mData);
                    LogData.Add("增加通讯",JsonConvert.SerializeObject(mData));
                }
                DeviceManager.UpdateCom();
                Close();
            }
            catch(Exception)
            {
            }
        }

        private void vNo_MouseLeftButtonDown(object sender,MouseButtonEventArgs e)
        {
            setKeyboard(vNo,0,1,999);
        }

        private void vCom_DropDownOpened(object sender,EventArgs e)
        {
            freshCom();
        }
    }
}
