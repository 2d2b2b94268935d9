/*
 * Shows the option groups in a list and, for the selected group, builds two stacks of cards: one
 * for start-type options and one for stop-type options, each read from OptData. Loading the page
 * selects the first group, which triggers the first build. When a card raises Moved, only its own
 * stack is rebuilt from OptData, so the cards show the stored order again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LiquidData;
using LiquidData.Models;


namespace Liquid.Pages
{
    /// <summary>
    /// Interaction logic for SettingOptPage.xaml
    /// </summary>
    public partial class SettingOptPage : UserControl
    {
        /// <summary>
        /// Options of the selected group, refilled on each rebuild; mStop below does the same for
        /// stop-type options.
        /// </summary>
        private List<OptModel> mStart;
        private List<OptModel> mStop;
        public SettingOptPage()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var groups = ViewHelper.GetOptGroup().Keys.ToArray();
            vList.ItemsSource = groups;
            // Setting the index raises SelectionChanged, which fills both stacks.
            vList.SelectedIndex = 0;
            vList.Focus();
        }

        private void vList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Without this check, the group lookup would call ToString on a null selection.
            if (vList.SelectedValue == null)
            {
                return;
            }
            loadStart();
            loadStop();
        }


        private void loadStart()
        {
            var dicGroup = ViewHelper.GetOptGroup();
            var group = dicGroup[vList.SelectedValue.ToString()];

            mStart = OptData.GetList(group, OptData.TYPE_START);

            vStart.Children.Clear();

            for (int i = 0; i < mStart.Count; i++)
            {
                Cards.OptCard card = new Cards.OptCard();
                // The first and last flags are set independently, so a single card gets both.
                if (i == 0)
                {
                    card.IsFirst = true;
                }
                if (i == mStart.Count - 1)
                {
                    card.IsLast = true;
                }
                // The whole stack is rebuilt so every card's first and last flags match the new
                // order.
                card.Moved += ()=> { loadStart(); };
                card.SetData(mStart[i]);
                vStart.Children.Add(card);
            }

        }
        private void loadStop()
        {
            var dicGroup = ViewHelper.GetOptGroup();
            var group = dicGroup[vList.SelectedValue.ToString()];

            mStop = OptData.GetList(group, OptData.TYPE_STOP);

            vStop.Children.Clear();
            for (int i = 0; i < mStop.Count; i++)
            {
                Cards.OptCard card = new Cards.OptCard();
                if (i == 0)
                {
                    card.IsFirst = true;
                }
                if (i == mStop.Count - 1)
                {
                    card.IsLast = true;
                }
                // Rebuilds only the stop stack, leaving the start cards as they are.
                card.Moved += () => { loadStop(); };
                card.SetData(mStop[i]);
                vStop.Children.Add(card);
            }

        }

    }
}
