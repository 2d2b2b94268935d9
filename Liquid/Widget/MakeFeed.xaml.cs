/*
 * Dialog that starts make-feed in mode one. The vAutoFeed control supplies both the default values
 * and the entered parameters, and AutoManager.StartAuto runs them.
 */
using System;
using System.Windows;
using System.Windows.Input;
using LiquidCore;
using LiquidCore.Auto;
using LiquidData;
using Newtonsoft.Json;

namespace Liquid.Widget
{
    /// <summary>
    /// 制作液态料，模式1
    /// </summary>
    public partial class MakeFeed : Window
    {
        public MakeFeed()
        {
            InitializeComponent();
        }

        private void vClose_Click(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            Close();
        }

        private void vTop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void vStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MakeFeedAutoData data = vAutoFeed.GetData();
                // History is saved before the start, so the inputs are kept even when the start is
                // refused.
                vAutoFeed.SaveHistory();
                string s = AutoManager.StartAuto(AutoKind.MakeFeed, data);
                LogData.Add("开始制作液态料", JsonConvert.SerializeObject(data));
                // A non-empty string from StartAuto is a message: it is logged, shown as a toast,
                // and the window stays open. Only an empty result closes the window. The start
                // entry above is logged in both cases.
                if (!string.IsNullOrEmpty(s))
                {
                    LogData.Add(s, "");
                    TtUI.Toast.Show(s);
                }
                else
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                TtUI.Toast.Show(ex.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            vAutoFeed.SetDataDefault();
        }
    }
}
