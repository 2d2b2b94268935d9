/*
 * Window for starting an automatic MakeFeed run: on load the vAutoFeed control is filled with
 * defaults, and on start its data is read, checked, saved to history and passed to
 * AutoManager.StartAuto with ConfigData.AUTO_MODE_TWO. The window closes only when the start call
 * reports no message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LiquidCore;
using LiquidData;

namespace Liquid.Widget
{
	/// <summary>
	/// 间隔制作
	/// </summary>
	public partial class MakeFeed2 : Window
	{
		public MakeFeed2()
		{
			InitializeComponent();
		}

        private void vClose_Click(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from routing further up the element tree after
            // the click closes the window.
            e.Handled = true;
            this.Close();
        }

		private void vTop_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.DragMove();
		}

		private void vStart_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				LiquidCore.Auto.MakeFeedAuto2Data data = this.vAutoFeed.GetData();

                // A Scale below 2.5 stops here, before history is saved or anything is started;
                // for example 2.4 shows the toast and leaves the window open, while 2.5 goes on.
                if (data.Scale < 2.5)
                {
                    TtUI.Toast.Show("水料比不能小于2.5。");
                    return;
                }

				this.vAutoFeed.SaveHistory();

				// A null or empty return means the run started; any other text is treated as a
				// message to log and show, and the window stays open.
				String s = LiquidCore.AutoManager.StartAuto(LiquidCore.Auto.AutoKind.MakeFeed, data, ConfigData.AUTO_MODE_TWO);

				// The start request is logged with the serialized data whether or not StartAuto
				// returned a message.
				LogData.Add("开始制作液态料", Newtonsoft.Json.JsonConvert.SerializeObject(data));

                if (!String.IsNullOrEmpty(s))
                {
                    LiquidData.LogData.Add(s, "");
                    TtUI.Toast.Show(s);
                }
				else
				{
					this.Close();
				}
			}
			catch (Exception ex)
			{
				// Any exception from reading the data, saving history or starting the run is shown
				// as a toast and the window stays open.
				TtUI.Toast.Show(ex.Message);
			}
		}

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
			vAutoFeed.SetDataDefault();
        }
    }
}
