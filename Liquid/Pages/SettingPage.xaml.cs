/*
 * Settings shell that puts one sub-page at a time into vContent, starting with SettingOptPage.
 * Each button click creates a new page instance, so a sub-page's state is not kept when the user
 * switches away. Tapping the version text more than five times reveals the channel, function and
 * log buttons.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LiquidCore;

namespace Liquid.Pages
{
    /// <summary>
    /// SettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingPage : UserControl
    {
        private int mNum;
        public SettingPage()
        {
            InitializeComponent();
            // Option settings are the page shown first.
            vContent.Child = new SettingOptPage();
        }

        private void vCom_Click(object sender, RoutedEventArgs e)
        {
            vContent.Child = new SettingComPage();
        }

        private void vFunc_Click(object sender, RoutedEventArgs e)
        {
            vContent.Child = new SettingFuncPage();
        }

        private void vOpt_Click(object sender, RoutedEventArgs e)
        {
            vContent.Child = new SettingOptPage();
        }

        private void vApp_Click(object sender, RoutedEventArgs e)
        {
            vContent.Child = new SettingAppPage();
        }

        private void vVersion_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Counts taps with no reset. From the sixth tap on, the three buttons are set visible,
            // and they stay visible.
            mNum++;
            if(mNum > 5)
            {
                vCom.Visibility = Visibility.Visible;
                vFunc.Visibility = Visibility.Visible;
                vLog.Visibility = Visibility.Visible;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            vVersion.Text = CoreManager.VERSION;
        }

        private void vLog_Click(object sender, RoutedEventArgs e)
        {
            // A fresh log page starts again at page 1.
            vContent.Child = new SettingLogPage();
        }
    }
}
