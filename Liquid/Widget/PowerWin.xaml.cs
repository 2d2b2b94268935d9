/*
 * Full-screen overlay for shutting down or restarting the machine; clicking the background closes
 * it. Each button opens a modal Choose prompt, and only its OK handler sets isOk, which is read
 * after ShowDialog returns. On confirmation the action is logged, CoreManager is stopped and the
 * shutdown command runs with no delay.
 */
using LiquidCore;
using LiquidData;
using System.Diagnostics;
using System.Windows;

namespace Liquid.Widget
{
    /// <summary>
    /// PowerWin.xaml 的交互逻辑
    /// </summary>
    public partial class PowerWin
    {
        public PowerWin()
        {
            InitializeComponent();
            Left=0;
            Top=0;
            Width=System.Windows.SystemParameters.PrimaryScreenWidth;
            Height=System.Windows.SystemParameters.PrimaryScreenHeight;
            // The explicit bounds and the maximized state both make the window cover the primary
            // screen.
            WindowState=WindowState.Maximized;
            vBox.MouseLeftButtonUp+=(w,t)=>
            {
                Close();
            };
            vShutDown.Click+=(w,t)=>
            {
                bool isOk=false;
                var choose=new TtUI.Choose();
                choose.SetMessage("确定关机？");
                choose.OK+=()=>
                {
                    isOk=true;
                    choose.Close();
                };
                choose.ShowDialog();
                if(isOk)
                {
                    LogData.Add("关机","");
                    // Logging and stopping the core come first because "/t 0" starts the shutdown
                    // at once.
                    CoreManager.Stop();
                    Process.Start("shutdown","/s /t 0");
                }
            };
            vRestart.Click+=(w,t)=>
            {
                bool isOk=false;
                var choose=new TtUI.Choose();
                choose.SetMessage("确定重启？");
                choose.OK+=()=>
                {
                    isOk=true;
                    choose.Close();
                };
                choose.ShowDialog();
                if(isOk)
                {
                    LogData.Add("重启","");
                    CoreManager.Stop();
                    Process.Start("shutdown","/r /t 0");
                }
            };
        }
    }
}
