/*
 * Dialog that starts automatic stirring for one fermenter. On load it fills in the stir and gap
 * minutes last saved in ConfigData, and each value can be changed on a numeric keypad. On start
 * both values are saved back as the next defaults, passed to TaskManager.StartFermentAuto, and
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LiquidCore;
using LiquidData;

namespace Liquid.Widget
{
    /// <summary>
    /// 发酵罐自动搅拌：搅拌分钟和间隔分钟
    /// </summary>
    public partial class FermentAuto : Window
    {
        private int mIndex;

        public FermentAuto()
        {
            InitializeComponent();
        }

        /// <summary>
        /// index is zero-based; the title shows it plus one, so index 0 reads as fermenter 1.
        /// </summary>
        public void SetIndex(int index)
        {
            mIndex = index;
            vTitle.Text = string.Format("{0}号发酵罐自动搅拌", index + 1);
        }

        private void vClose_Click(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps it from travelling further up the element tree
            // before the window closes.
            e.Handled = true;
            Close();
        }

        private void vTop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void setKeyboard(UIElement control, double min, double max)
        {
            var key = new TtUI.NumKey();
            // The keypad always opens at 0 rather than the current text. Its result replaces the
            // text of control, which must be a TextBlock.
            key.SetNum(0);
            key.SetPlace(0);
            key.SetMin(min);
            key.SetMax(max);
            key.Ok += (s, w) =>
            {
                ((TextBlock)control).Text = w.ToString();
                key.Close();
            };
            key.ShowDialog();
        }

        private void vMinute_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The stir minutes are given the range 1 to 999, while the gap below may be 0.
            setKeyboard(vMinute, 1, 999);
        }

        private void vGap_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(vGap, 0, 999);
        }

        private void vStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If either text is not a whole number, or any later call throws, the exception is
                // swallowed and the window stays open. A throw after the config updates leaves
                // those values saved.
                int minute = int.Parse(vMinute.Text);
                int gap = int.Parse(vGap.Text);
                ConfigData.UpdateValue(ConfigData.FERMENT_AUTO_MINUTE, minute);
                ConfigData.UpdateValue(ConfigData.FERMENT_AUTO_GAP, gap);
                TaskManager.StartFermentAuto(mIndex, minute, gap);
                LogData.Add(string.Format("开始发酵罐{0}自动搅拌", mIndex + 1), string.Format("搅拌{0}分钟，间隔{1}分钟", minute, gap));
                Close();
            }
            catch (Exception)
            {
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var values = ConfigData.GetByKeys(new List<string> { ConfigData.FERMENT_AUTO_MINUTE, ConfigData.FERMENT_AUTO_GAP });
            vMinute.Text = values[ConfigData.FERMENT_AUTO_MINUTE].ToString();
            vGap.Text = values[ConfigData.FERMENT_AUTO_GAP].ToString();
        }
    }
}
