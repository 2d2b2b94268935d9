/*
 * Shows a window for editing timed liquid-feed jobs. Stored TimingModel records are listed on the
 * left, and the selected record (mData) is shown on the right. When the window loads, loadData
 * fills ShowList from TimingData and sets vList.SelectedIndex. The selection handler then copies a
 * record into mData and calls dataToView, which builds a MakeFeedPage or MakeFeed2Page depending
 * on AutoMode. Saving reads that page back, stores the record, logs it, calls
 * TimingManager.Update, and reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json;
using TtUI;
using Liquid.Pages;
using Liquid.Widget;
using LiquidCore;
using LiquidCore.Auto;
using LiquidData;
using LiquidData.Models;
using LiquidDevice;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace Liquid.Widget
{
	/// <summary>
	/// Interaction logic for TimingWin.xaml
	/// </summary>
	public partial class TimingWin : Window
	{
		/// <summary>
		/// One row of vList: Time is "HH:MM" text and Name is the auto-type label.
		/// </summary>
		public class ShowItem
		{
			public string Time { get; set; }
			public string Name { get; set; }
		}

		private TimingModel mData;
		private List<TimingModel> mList;
		private UserControl vMakeFeed;

		/// <summary>
		/// Opens a modal NumKey limited to min..max with the given decimal places; Ok writes the
		/// value into the control as a TextBlock and closes the pad.
		/// </summary>
		private void setKeyboard(UIElement control, int place, double min, double max)
		{
			var win = new NumKey();
			win.SetNum(0);
			win.SetPlace(place);
			win.SetMin(min);
			win.SetMax(max);
			win.Ok += (s, v) =>
			{
				(control as TextBlock).Text = v.ToString();
				win.Close();
			};
			win.ShowDialog();
		}

		public ObservableCollection<ShowItem> ShowList { get; set; }

		public TimingWin()
		{
			InitializeComponent();

			// dataToView sets SelectedIndex from AutoType, so AutoType values must match item
			// positions in this combo.
			vAutoType.Items.Add(ViewHelper.GetTimingAuto(TimingData.TYPE_MAKEFEED));

			ShowList = new ObservableCollection<ShowItem>();
			vList.ItemsSource = ShowList;
			// loadData clears ShowList on load, so this row is replaced by stored records.
			ShowList.Add(new ShowItem() { Name = "制作液态料", Time = "08:00" });
		}

		private void add()
		{
			// A new model keeps Id 0, which dataToView and vSave_Click treat as not yet stored.
			// StartTime is minutes after midnight: 6 * 60 = 360 is 06:00.
			mData = new TimingModel();
			mData.AutoType = TimingData.TYPE_MAKEFEED;
			mData.StartTime = 6 * 60;
			mData.AutoMode = int.Parse(ConfigData.GetOne("AUTO_MODE"));

			// Clearing the selection keeps the list from pointing at another record; the selection
			// handler ignores -1.
			vList.SelectedIndex = -1;
		}

		private void dataToView()
		{
			// Each call builds a fresh page, so any unsaved edits in the previous page are
			// dropped.
			if (mData.AutoMode == ConfigData.AUTO_MODE_TWO)//新模式
			{
				vMakeFeed = new MakeFeed2Page();
			}
			else
			{
				vMakeFeed = new MakeFeedPage();
			}

			vAuto.Child = vMakeFeed;
			vHour.Text = ViewHelper.GetHour(mData.StartTime).ToString();
			vMinute.Text = ViewHelper.GetMinute(mData.StartTime).ToString();
			vAutoType.SelectedIndex = mData.AutoType;
			if (mData.Id == 0)
			{
				vDelete.Visibility = Visibility.Hidden;
				vHead.Background = System.Windows.Media.Brushes.Green;
				vHeadName.Text = "增加定时";

				if (mData.AutoMode == ConfigData.AUTO_MODE_TWO)//新模式
				{
					(vMakeFeed as MakeFeed2Page).SetDataDefault();
				}
				else
				{
					(vMakeFeed as MakeFeedPage).SetDataDefault();
				}
			}
			else
			{
				vHead.Background = System.Windows.Media.Brushes.CornflowerBlue;
				vHeadName.Text = "编辑定时";
				vDelete.Visibility = Visibility.Visible;

				if (mData.AutoMode == ConfigData.AUTO_MODE_TWO)//新模式
				{
					// Auto holds the serialized settings; the parser must match the mode the
					// record was saved under.
					MakeFeedAuto2Data d = MakeFeedAuto2Data.GetObject(mData.Auto);
					(vMakeFeed as MakeFeed2Page).SetData(d);
				}
				else
				{
					MakeFeedAutoData d = MakeFeedAutoData.GetObject(mData.Auto);
					(vMakeFeed as MakeFeedPage).SetData(d);
				}
			}
		}

		private void loadData()
		{
			// Rebuilds the list and reselects the row whose Id equals mData.Id, or row 0 if none
			// matches. Clearing ShowList resets the selection to -1, so setting SelectedIndex
			// raises SelectionChanged, which runs dataToView.
			mList = TimingData.GetList();

			ShowList.Clear();

			// With no stored records, a blank new record is shown instead.
			if (mList.Count == 0)
			{
				add();
				dataToView();
			}
			else
			{
				int index = 0;
				for (int i = 0; i < mList.Count; i++)
				{
					if (mData != null && mData.Id == mList[i].Id)
					{
						index = i;
					}

					ShowList.Add(new ShowItem()
					{
						Name = ViewHelper.GetTimingAuto(mList[i].AutoType),
						Time = string.Format("{0:D2}:{1:D2}", (mList[i].StartTime / 60), (mList[i].StartTime % 60)),
					});
				}

				vList.SelectedIndex = index;
			}
		}

		private void vBack_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.Close();
		}

		private void vTop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				loadData();
			}
			catch (Exception)
			{
			}
		}

		private void vList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (vList.SelectedIndex > -1)
				{
					// mList and ShowList are filled in the same order, so the row index is also
					// the list index.
					mData = mList[vList.SelectedIndex];
					dataToView();
				}
			}
			catch (Exception)
			{
			}
		}

		private void vSave_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (mData.AutoMode == ConfigData.AUTO_MODE_TWO)//新模式
				{
					var d = (vMakeFeed as MakeFeed2Page).GetData();

					// In mode two, a ratio below 2.5 stops the save before anything is stored.
					if (d.Scale < 2.5)
					{
						Toast.Show("水料比不能小于2.5。");

						return;
					}

					mData.Auto = d.GetData();
				}
				else
				{
					var d = (vMakeFeed as MakeFeedPage).GetData();

					mData.Auto = d.GetData();
				}

				// Parse errors from the time fields fall to the catch below and show as a toast.
				mData.StartTime = ViewHelper.GetTime(int.Parse(vHour.Text), int.Parse(vMinute.Text));
				mData.AutoType = vAutoType.SelectedIndex;

				if (mData.Id == 0)
				{
					// ToAdd returns the new Id, so saving again edits this record instead of
					// adding a second.
					mData.Id = TimingData.ToAdd(mData);

					LogData.Add("增加定时", JsonConvert.SerializeObject(mData));
				}
				else
				{
					TimingData.ToEdit(mData);

					LogData.Add("修改定时", JsonConvert.SerializeObject(mData));
				}
				TimingManager.Update();

				Toast.Show("保存成功");

				if (mData.AutoMode == ConfigData.AUTO_MODE_TWO)//新模式
				{
					(vMakeFeed as MakeFeed2Page).SaveHistory();
				}
				else
				{
					(vMakeFeed as MakeFeedPage).SaveHistory();
				}
				
				// Reselects this record, because its Id is now in the list.
				loadData();
			}
			catch (Exception ex)
			{
				Toast.Show(ex.Message);
			}
		}

		private void vHour_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			setKeyboard(sender as UIElement, 0, 0, 23);
		}

		private void vMinute_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			setKeyboard(sender as UIElement, 0, 0, 59);
		}

		private void vAdd_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				add();
				dataToView();
			}
			catch (Exception)
			{
			}
		}

		private void vDelete_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// After the reload, the deleted Id no longer matches any row, so row 0 is
				// selected.
				if (vList.SelectedIndex > -1)
				{
					TimingData.ToDelete(mData.Id);

					LogData.Add("删除定时", JsonConvert.SerializeObject(mData));

					TimingManager.Update();

					loadData();
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
