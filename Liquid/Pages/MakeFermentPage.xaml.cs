/*
 * Edits the feed weight, total weight and stir minutes for a ferment run and shows the resulting
 * scale and clear water. SetDataDefault loads stored values and hands them to SetData, which fills
 * the fields and calls ChangeTip. ChangeTip rebuilds the data from the fields and runs the
 * MakeFermentAuto calculation. Each numeric field opens a modal keypad, and a confirmed entry
 * refreshes the tip; SaveHistory stores the three fields under the MAKE_FERMENT keys.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LiquidCore;
using LiquidCore.Auto;
using LiquidData;
using TtUI;

namespace Liquid.Pages
{
    /// <summary>
    ///     发酵料搅拌
    /// </summary>
    public partial class MakeFermentPage
    {
        public MakeFermentPage()
        {
            InitializeComponent();
        }

        public void SetData(MakeFermentAutoData data)
        {
            vFeed.Text = data.FeedWeight.ToString();
            vTotal.Text = data.TotalWeight.ToString();
            vStirMinute.Text = data.StirMinute.ToString();
            // Keeps the tip consistent with the fields just filled.
            ChangeTip();
        }


        public void SetDataDefault()
        {
            // A stored value that does not parse throws: feed and total must parse as a double,
            // stir minutes as an int.
            var values = ConfigData.GetByKeys(new List<string>
            {
                "MAKE_FERMENT_TOTAL", "MAKE_FERMENT_FEED", "MAKE_FERMENT_STIR"
            });
            var data = new MakeFermentAutoData
            {
                FeedWeight = double.Parse(values["MAKE_FERMENT_FEED"].ToString()),
                TotalWeight = double.Parse(values["MAKE_FERMENT_TOTAL"].ToString()),
                StirMinute = int.Parse(values["MAKE_FERMENT_STIR"].ToString())
            };
            SetData(data);
        }


        public MakeFermentAutoData GetData()
        {
            // Reads only field text; stir minutes must be a whole number because of int.Parse.
            return new MakeFermentAutoData
            {
                FeedWeight = double.Parse(vFeed.Text),
                TotalWeight = double.Parse(vTotal.Text),
                StirMinute = int.Parse(vStirMinute.Text)
            };
        }

        public void SaveHistory()
        {
            ConfigData.UpdateValue("MAKE_FERMENT_TOTAL", vTotal.Text);
            ConfigData.UpdateValue("MAKE_FERMENT_FEED", vFeed.Text);
            ConfigData.UpdateValue("MAKE_FERMENT_STIR", vStirMinute.Text);
        }


        public void ChangeTip()
        {
            var auto = new MakeFermentAuto {Data = GetData()};
            auto.Calc();
            // A scale of 0 is shown as a dash instead of a number.
            vTip.Text = string.Format("水料比：{0}，清水{1:f1}KG{2}。", auto.Scale == 0 ? "-" : auto.Scale.ToString(),
                auto.WaterWeight, auto.IsWeightOver ? ",超过容量" : "");
        }


        private void setKeyboard(UIElement control, int place, double min, double max)
        {
            // Only Ok sets this. ShowDialog returns after the keypad closes, so a cancelled entry
            // leaves it false and skips the recalculation.
            var finish = false;
            var key = new NumKey();
            key.SetNum(0);
            key.SetPlace(place);
            key.SetMin(min);
            key.SetMax(max);
            // The cast requires a TextBlock sender.
            key.Ok += (s, w) =>
            {
                ((TextBlock) control).Text = w.ToString();
                finish = true;
                key.Close();
            };
            key.ShowDialog();
            if (finish)
            {
                ChangeTip();
            }
        }

        private void vFeedWeight_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Feed and total both take one decimal place, from 1 to 9999.
            setKeyboard(sender as UIElement, 1, 1, 9999);
        }

        private void vTotal_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 1, 1, 9999);
        }

        private void vStirMinute_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Whole minutes from 1 to 999.
            setKeyboard(sender as UIElement, 0, 1, 999);
        }
    }
}
