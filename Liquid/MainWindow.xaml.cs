/*
 * Shell window that swaps its content area between pages. It builds a new page on every click, so
 * a page keeps no state across switches. The power button opens a modal window.
 */
using System.Windows;
using Liquid.Pages;

namespace Liquid
{
    /// <summary>
    /// 主窗口：首页和设置切换，电源窗口
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            vContent.Child = new HomePage();
        }

        private void vHome_Click(object sender, RoutedEventArgs e)
        {
            vContent.Child = new HomePage();
        }

        private void vSetting_Click(object sender, RoutedEventArgs e)
        {
            vContent.Child = new SettingPage();
        }

        private void vPower_Click(object sender, RoutedEventArgs e)
        {
            new Widget.PowerWin().ShowDialog();
        }
    }
}
