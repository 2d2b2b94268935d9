/*
 * Starts the core before any window exists (CoreManager.Init, then Start), then shows the main
 * window and a modal start tip. On exit it stops the core.
 */
using System.Windows;
using LiquidCore;

namespace Liquid
{
    /// <summary>
    /// 启动核心，显示主窗口和启动提示；退出时停止核心
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            CoreManager.Init();
            CoreManager.Start();
            new MainWindow().Show();
            new Widget.StartTip().ShowDialog();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            CoreManager.Stop();
        }
    }
}
