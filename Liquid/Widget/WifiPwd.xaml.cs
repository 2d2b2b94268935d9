/*
 * Window that takes one line of text and passes it to the caller through the OK callback when
 * confirmed. Closing through vClose passes nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Liquid.Widget
{
	/// <summary>
	/// 设置WIFI密码
	/// </summary>
	public partial class WifiPwd : Window
	{
		public Action<String> OK;
		public WifiPwd()
		{
			InitializeComponent();
		}

		private void vClose_Click(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			this.Close();
		}

		private void vOK_Click(object sender, RoutedEventArgs e)
		{
			// The callback is optional, and the window closes after OK either way.
			if (OK != null)  OK(this.vText.Text);
			this.Close();
		}
	}
}
