// Stand-in for TtUI's NumKey (the TtUI touch-screen library is not served by the registry):
// a numeric keypad window; OK raises Ok with the number, limited to SetMin/SetMax and rounded to SetPlace decimals.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace TtUI
{
    public class NumKey : Window
    {
        private readonly TextBlock mText = new TextBlock { FontSize = 32, Margin = new Thickness(8), TextAlignment = TextAlignment.Right };
        private int mPlace;
        private double mMin = double.MinValue;
        private double mMax = double.MaxValue;

        public event Action<Control, double> Ok;

        public NumKey()
        {
            WindowStyle = WindowStyle.ToolWindow;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SizeToContent = SizeToContent.WidthAndHeight;
            var keys = new System.Windows.Controls.Primitives.UniformGrid { Columns = 3 };
            foreach (var k in new[] { "7", "8", "9", "4", "5", "6", "1", "2", "3", ".", "0", "←", "取消", "", "确定" })
            {
                var button = new Button { Content = k, FontSize = 28, Width = 90, Height = 70, Margin = new Thickness(2), IsEnabled = k != "" };
                button.Click += (s, e) => press(k);
                keys.Children.Add(button);
            }
            var panel = new StackPanel();
            panel.Children.Add(mText);
            panel.Children.Add(keys);
            Content = panel;
        }

        public void SetNum(double num)
        {
            mText.Text = num == 0 ? "" : num.ToString(CultureInfo.InvariantCulture);
        }

        public void SetPlace(int place)
        {
            mPlace = place;
        }

        public void SetMin(double min)
        {
            mMin = min;
        }

        public void SetMax(double max)
        {
            mMax = max;
        }

        private void press(string key)
        {
            if (key == "确定")
            {
                if (double.TryParse(mText.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) && value >= mMin && value <= mMax)
                {
                    Ok?.Invoke(this, Math.Round(value, mPlace));
                }
                else
                {
                    Toast.Show(string.Format("请输入{0}到{1}", mMin, mMax));
                }
            }
            else if (key == "取消")
            {
                Close();
            }
            else if (key == "←")
            {
                mText.Text = mText.Text.Length > 0 ? mText.Text.Substring(0, mText.Text.Length - 1) : "";
            }
            else if (key != "." || (mPlace > 0 && !mText.Text.Contains(".")))
            {
                mText.Text += key;
            }
        }
    }
}
