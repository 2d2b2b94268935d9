/*
 * Window for switching seven valves by hand. On load it reads a map from valve key to controller
 * number, fills the check boxes from the controller, and starts a 200 ms timer that repeats that
 * refresh until the window unloads. Each click handler reads the valve's live status from
 * DeviceManager.GetCtrl() and opens it if closed or closes it if open, so the device, not the
 * check box, decides the direction. Every controller call is wrapped in an empty catch, so
 * failures leave the view unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LiquidCore;
using LiquidData;
using System.Collections.Generic;

namespace Liquid.Widget
{
	/// <summary>
	/// 手动控制开关
	/// </summary>
	public partial class SingleCtrl : Window
	{
        /// <summary>
        /// Keys used here are WATER, BACKFLOW, OUT, TRANSPORT, FERMENT, PUMP and IN. The map is
        /// null until Window_Loaded, so any lookup before then throws and the exception is
        /// swallowed.
        /// </summary>
        Dictionary<String, int> mValves;

        /// <summary>
        /// Created in Window_Loaded and stopped in Window_Unloaded; it keeps the check boxes in
        /// step with the device.
        /// </summary>
        DispatcherTimer mTimer;

        public SingleCtrl()
		{
			this.InitializeComponent();
		}


		private void vClose_Click(object sender, MouseButtonEventArgs e)
		{
			this.Close();
		}

		private void vTop_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.DragMove();
		}

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {            
			// The map has to be loaded before the first updateView call and before the timer
			// starts, because both index into it.
			mValves = LiquidData.ValveData.GetValves();
			updateView();
            
            mTimer = new DispatcherTimer();
            // 200 ms gives about five refreshes per second. DispatcherTimer ticks run on the UI
            // thread, so the tick handler can set the check boxes directly.
            mTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            mTimer.Tick += (w, t) =>
                {
                    updateView();
                };
            mTimer.Start();
        }

        private void updateView()
        {
            // The assignments run in order, so an error at one key stops the rest. For example, if
            // "OUT" is missing, WATER and BACKFLOW update and the later boxes keep their old state
            // until a tick succeeds.
            try
			{
				vWater.IsChecked     = DeviceManager.GetCtrl().GetNumStatus(mValves["WATER"]);
				vBackflow.IsChecked  = DeviceManager.GetCtrl().GetNumStatus(mValves["BACKFLOW"]);
				vOut.IsChecked       = DeviceManager.GetCtrl().GetNumStatus(mValves["OUT"]);
				vTransport.IsChecked = DeviceManager.GetCtrl().GetNumStatus(mValves["TRANSPORT"]);
				vFerment.IsChecked   = DeviceManager.GetCtrl().GetNumStatus(mValves["FERMENT"]);
				vPump.IsChecked      = DeviceManager.GetCtrl().GetNumStatus(mValves["PUMP"]);
				vIn.IsChecked        = DeviceManager.GetCtrl().GetNumStatus(mValves["IN"]);
			}
			catch (Exception)
			{
			}
        }

        private void vIn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the control's own IsChecked flips on click and disagrees with the device,
                // the next tick resets it from GetNumStatus.
                if (DeviceManager.GetCtrl().GetNumStatus(mValves["IN"]))
                {
                    DeviceManager.GetCtrl().CloseNum(mValves["IN"]);
                    // Only this valve logs its switching, and the log entry carries its controller
                    // number.
                    LogData.Add("关闭开关：" + mValves["IN"].ToString(), "");
                }
                else
                {
                    DeviceManager.GetCtrl().OpenNum(mValves["IN"]);
                    LogData.Add("打开开关：" + mValves["IN"].ToString(), "");
                }
            }
            catch (Exception)
            {
            }
        }

        private void vWater_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same read-then-flip pattern as vIn_Click, without logging.
                if (DeviceManager.GetCtrl().GetNumStatus(mValves["WATER"]))
                {
                    DeviceManager.GetCtrl().CloseNum(mValves["WATER"]);
                }
                else
                {
                    DeviceManager.GetCtrl().OpenNum(mValves["WATER"]);
                }
            }
            catch (Exception)
            {
            }
        }

        private void vOut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A missing "OUT" key or a controller failure is ignored, and nothing changes.
                if (DeviceManager.GetCtrl().GetNumStatus(mValves["OUT"]))
                {
                    DeviceManager.GetCtrl().CloseNum(mValves["OUT"]);
                }
                else
                {
                    DeviceManager.GetCtrl().OpenNum(mValves["OUT"]);
                }
            }
            catch (Exception)
            {
            }
        }

        private void vBackflow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DeviceManager.GetCtrl().GetNumStatus(mValves["BACKFLOW"]))
                {
                    DeviceManager.GetCtrl().CloseNum(mValves["BACKFLOW"]);
                }
                else
                {
                    DeviceManager.GetCtrl().OpenNum(mValves["BACKFLOW"]);
                }
            }
            catch (Exception)
            {
            }
        }

        private void vPump_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The pump is switched like the valves, through the number mapped under "PUMP".
                if (DeviceManager.GetCtrl().GetNumStatus(mValves["PUMP"]))
                {
                    DeviceManager.GetCtrl().CloseNum(mValves["PUMP"]);
                }
                else
                {
                    DeviceManager.GetCtrl().OpenNum(mValves["PUMP"]);
                }
            }
            catch (Exception)
            {
            }
        }

        private void vTransport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DeviceManager.GetCtrl().GetNumStatus(mValves["TRANSPORT"]))
                {
                    DeviceManager.GetCtrl().CloseNum(mValves["TRANSPORT"]);
                }
                else
                {
                    DeviceManager.GetCtrl().OpenNum(mValves["TRANSPORT"]);
                }
            }
            catch (Exception)
            {
            }
        }

        private void vFerment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The fermentation valve follows the same toggle.
                if (DeviceManager.GetCtrl().GetNumStatus(mValves["FERMENT"]))
                {
                    DeviceManager.GetCtrl().CloseNum(mValves["FERMENT"]);
                }
                else
                {
                    DeviceManager.GetCtrl().OpenNum(mValves["FERMENT"]);
                }
            }
            catch (Exception)
            {
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // The null check covers an unload that happens without Window_Loaded having created
            // the timer.
            if (mTimer != null)
            {
                mTimer.Stop();
            }
        }
    }
}
