/*
 * Card for one operation in a group. It shows the valve code with the number ValveData gives for
 * it, and the wait seconds. The user can edit the wait on a numeric keypad or move the operation
 * up or down. A wait edit is saved through OptData, logged, and redrawn by the card itself. A move
 * is saved and reported through Moved, so the owner can rebuild the list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LiquidData;
using LiquidData.Models;

namespace Liquid.Cards
{
    /// <summary>
    /// 操作：阀门和等待秒数，上移下移
    /// </summary>
    public partial class OptCard : UserControl
    {
        private OptModel mData;

        /// <summary>
        /// Both flags are read only inside SetData, where they hide the up or down button, so set
        /// them before calling it.
        /// </summary>
        public bool IsFirst { get; set; }
        public bool IsLast { get; set; }

        public event Action Moved;

        public OptCard()
        {
            InitializeComponent();
        }

        public void SetData(OptModel data)
        {
            mData = data;
            vValve.Text = string.Format("{0}（{1}号）", data.OptCode, ValveData.GetNum(data.OptCode));
            vWait.Text = string.Format("等待{0}秒", data.WaitSecond);
            vUp.Visibility = IsFirst ? Visibility.Hidden : Visibility.Visible;
            vDown.Visibility = IsLast ? Visibility.Hidden : Visibility.Visible;
        }

        private void vWait_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var key = new TtUI.NumKey();
            key.SetNum(mData.WaitSecond);
            key.SetPlace(1);
            key.SetMin(0);
            key.SetMax(999);
            key.Ok += (s, w) =>
            {
                mData.WaitSecond = w;
                OptData.Update(mData);
                LogData.Add("更新操作等待", string.Format("{0} {1} {2}秒", mData.Group, mData.OptCode, w));
                SetData(mData);
                key.Close();
            };
            key.ShowDialog();
        }

        private void vUp_Click(object sender, RoutedEventArgs e)
        {
            OptData.Up(mData);
            Moved?.Invoke();
        }

        private void vDown_Click(object sender, RoutedEventArgs e)
        {
            OptData.Down(mData);
            Moved?.Invoke();
        }
    }
}
