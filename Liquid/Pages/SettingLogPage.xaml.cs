/*
 * Paged view of log entries, ten per page. Previous and next buttons and a keypad change the page
 * number, and loadData clamps it into range before fetching that page from LogData.
 */
using LiquidData;
using LiquidData.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace Liquid.Pages
{
    /// <summary>
    /// SettingLogPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingLogPage : UserControl
    {
        /// <summary>
        /// One-based current page; loadData corrects it when it is out of range.
        /// </summary>
        private int mPage = 1;
        private int mSize = 10;
        private List<LogModel> mData;
        private int mTotalPage;

        public SettingLogPage()
        {
            InitializeComponent();
            this.Loaded += SettingLogPage_Loaded;
            vPrePage.Click += vPrePage_Click;
            vNextPage.Click += vNextPage_Click;
            vPage.Click += vPage_Click;
        }

        #region 键盘事件
        private void setKeyboard(UIElement control, int place, double min, double max)
        {
            TtUI.NumKey key = new TtUI.NumKey();
            key.SetNum(0);
            key.SetPlace(place);
            key.SetMin(min);
            key.SetMax(max);
            key.Ok += (s, w) =>
            {
                // The range check in loadData still runs on the entered number.
                mPage =(int) w;
                loadData();
                key.Close();
            };
            key.ShowDialog();
        }
        #endregion 键盘事件

        private void vPage_Click(object sender, RoutedEventArgs e)
        {
            // The keypad range ends at mTotalPage, which loadData sets on page load.
            setKeyboard(sender as UIElement, 0, 1, mTotalPage);
        }

        private void vNextPage_Click(object sender, RoutedEventArgs e)
        {
            // Going past the last page is pulled back by the clamp in loadData.
            mPage++;
            loadData();
        }

        private void vPrePage_Click(object sender, RoutedEventArgs e)
        {
            mPage--;
            loadData();
        }

        private void SettingLogPage_Loaded(object sender, RoutedEventArgs e)
        {
            loadData();
        }

        /// <summary>
        /// Integer division gives the page count. For 25 entries, (24 / 10) + 1 = 3. For 0 entries,
        /// -1 / 10 truncates to 0, so there is still 1 page. The page is clamped only after the
        /// count is refreshed, so entries added meanwhile are included.
        /// </summary>
        private void loadData()
        {
            int count =LogData.Count();
            mTotalPage = (count - 1) / mSize + 1;
            if (mPage > mTotalPage)
                mPage = mTotalPage;
            else if (mPage < 1)
                mPage = 1;
            vPage.Content = mPage;
            vTotalPage.Text = mTotalPage.ToString();
            mData = LogData.GetPage(mPage,mSize);
            vList.ItemsSource = mData;
        }
    }
}
