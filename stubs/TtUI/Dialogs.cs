// Stand-in for TtUI's Toast and Choose (the TtUI touch-screen library is not served by the registry).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TtUI
{
    /// <summary>a short message that closes itself after two seconds</summary>
    public static class Toast
    {
        public static void Show(string text)
        {
            var window = new Window
            {
                Content = new TextBlock { Text = text, FontSize = 24, Margin = new Thickness(20) },
                WindowStyle = WindowStyle.None,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true,
                ShowActivated = false
            };
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                window.Close();
            };
            window.Show();
            timer.Start();
        }
    }

    /// <summary>asks OK or cancel; OK is raised by the OK button, which does not close the window itself</summary>
    public class Choose : Window
    {
        private readonly TextBlock mMessage = new TextBlock { FontSize = 24, Margin = new Thickness(20) };

        public event Action OK;

        public Choose()
        {
            WindowStyle = WindowStyle.ToolWindow;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SizeToContent = SizeToContent.WidthAndHeight;
            var ok = new Button { Content = "确定", FontSize = 24, Width = 120, Margin = new Thickness(10) };
            var cancel = new Button { Content = "取消", FontSize = 24, Width = 120, Margin = new Thickness(10) };
            ok.Click += (s, e) => OK?.Invoke();
            cancel.Click += (s, e) => Close();
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            var panel = new StackPanel();
            panel.Children.Add(mMessage);
            panel.Children.Add(buttons);
            Content = panel;
        }

        public void SetMessage(string message)
        {
            mMessage.Text = message;
        }

        public static MessageBoxResult Show(string message)
        {
            var result = MessageBoxResult.Cancel;
            var choose = new Choose();
            choose.SetMessage(message);
            choose.OK += () =>
            {
                result = MessageBoxResult.OK;
                choose.Close();
            };
            choose.ShowDialog();
            return result;
        }
    }
}
