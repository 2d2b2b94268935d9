/*
 * Edits the parameters of the second automatic feed-making mode through text fields and
 * checkboxes, and shows a live summary of the resulting weights. Values come from stored
 * configuration through SetDataDefault or from a caller's data object through SetData, and both
 * paths end in ChangeTip. ChangeTip rebuilds the data from the fields, runs the MakeFeedAuto
 * calculation and caches its scale in mScale for the next GetData. Tapping a numeric field opens a
 * modal keypad, and a confirmed value refreshes the summary; SaveHistory writes the fields back to
 * configuration.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LiquidCore;
using LiquidCore.Auto;
using LiquidData;
using TtUI;

namespace Liquid.Pages
{
    public partial class MakeFeed2Page
    {
        /// <summary>
        /// Holds the scale produced by the last ChangeTip. It is 0 until the first calculation, is
        /// never edited directly, and is only carried into GetData.
        /// </summary>
        private double mScale;

        public MakeFeed2Page()
        {
            InitializeComponent();
        }


        public void SetData(MakeFeedAuto2Data data)
        {
            vNum.Text = data.Num.ToString();
            vFermentJin.Text = data.FermentJin.ToString();
            vWaterJin.Text = data.WaterJin.ToString();
            vFeedJin.Text = data.FeedJin.ToString();
            vMixMinute.Text = data.MixMinute.ToString();
            vIsTransport.IsChecked = data.AutoTransport;
            vFermentStir.IsChecked = data.FermentStir;
            // Recomputes the summary so vTip and mScale match the values just shown.
            ChangeTip();
        }


        public void SetDataDefault()
        {
            // Each stored value is turned to text and parsed, so a value that does not parse as
            // the expected int, double or bool throws here.
            var values = ConfigData.GetByKeys(new List<string>
            {
                "AUTO_FEED_JIN", "AUTO_FERMENT_JIN", "AUTO_WATER_JIN", "AUTO_NUM", "AUTO_MIX", "AUTO_TRANSPORT",
                "AUTO_FERMENT_STIR"
            });
            var data = new MakeFeedAuto2Data
            {
                Num = int.Parse(values["AUTO_NUM"].ToString()),
                FeedJin = double.Parse(values["AUTO_FEED_JIN"].ToString()),
                FermentJin = double.Parse(values["AUTO_FERMENT_JIN"].ToString()),
                WaterJin = double.Parse(values["AUTO_WATER_JIN"].ToString()),
                MixMinute = int.Parse(values["AUTO_MIX"].ToString()),
                AutoTransport = bool.Parse(values["AUTO_TRANSPORT"].ToString()),
                FermentStir = bool.Parse(values["AUTO_FERMENT_STIR"].ToString())
            };
            SetData(data);
        }


        public MakeFeedAuto2Data GetData()
        {
            // Rebuilds the data only from field text, so each field must hold text that int.Parse
            // or double.Parse accepts. IsChecked.Value throws if a checkbox is in its null state.
            // Scale comes from mScale, that is, from the previous calculation rather than from a
            // field.
            return new MakeFeedAuto2Data
            {
                FeedJin = double.Parse(vFeedJin.Text),
                FermentJin = double.Parse(vFermentJin.Text),
                WaterJin = double.Parse(vWaterJin.Text),
                Num = int.Parse(vNum.Text),
                MixMinute = int.Parse(vMixMinute.Text),
                AutoTransport = vIsTransport.IsChecked.Value,
                FermentStir = vFermentStir.IsChecked.Value,
                Scale = mScale
            };
        }


        public void ChangeTip()
        {
            // The entered values go in as Data2 with mode two. After Calc, the results are read
            // from auto.Data and from the auto's own weight properties.
            var auto = new MakeFeedAuto
            {
                Data2 = GetData(),
                Mode = ConfigData.AUTO_MODE_TWO
            };
            auto.Calc();
            // Cached so that the next GetData, and any caller that starts a run from it, carries
            // the scale this calculation produced.
            mScale = auto.Data.Scale;
            vTip.Text = string.Format("饲料{0:f1}KG，发酵水{1:f1}KG，清水{2:f1}KG，\n水料比：{3}，总料量{4:f1}KG{5}。", auto.Data.FeedWeight,
                auto.Data.FermentWeight,
                auto.WaterWeight, auto.Data.Scale, auto.TotalWeight, auto.IsWeightOver ? "，超过容量" : "");
        }


        public void SaveHistory()
        {
            // Only the fields are stored. The scale is not saved; ChangeTip recomputes it after
            // the next load.
            ConfigData.UpdateValue("AUTO_FEED_JIN", vFeedJin.Text);
            ConfigData.UpdateValue("AUTO_FERMENT_JIN", vFermentJin.Text);
            ConfigData.UpdateValue("AUTO_WATER_JIN", vWaterJin.Text);
            ConfigData.UpdateValue("AUTO_NUM", vNum.Text);
            ConfigData.UpdateValue("AUTO_TRANSPORT", vIsTransport.IsChecked);
            ConfigData.UpdateValue("AUTO_MIX", vMixMinute.Text);
            ConfigData.UpdateValue("AUTO_FERMENT_STIR", vFermentStir.IsChecked);
        }


        private void setKeyboard(UIElement control, int place, double min, double max)
        {
            // Only the Ok handler sets this. ShowDialog blocks until the keypad closes, so
            // afterwards the flag tells a confirmed entry from a cancelled one.
            var finish = false;
            var key = new NumKey();
            // The keypad always starts at 0 rather than at the field's current value; min and max
            // bound what it accepts.
            key.SetNum(0);
            key.SetPlace(place);
            key.SetMin(min);
            key.SetMax(max);
            // control must be a TextBlock: the cast throws for any other element, and a null
            // sender fails when Text is set.
            key.Ok += (s, w) =>
            {
                ((TextBlock) control).Text = w.ToString();
                finish = true;
                key.Close();
            };
            key.ShowDialog();
            if (finish)
            {
                // Recalculates only after a confirmed value; closing the keypad any other way
                // leaves the summary untouched.
                ChangeTip();
            }
        }

        private void vMixMinute_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Whole minutes, 1 to 999.
            setKeyboard(sender as UIElement, 0, 1, 999);
        }

        private void vNum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 0, 1, 9999);
        }

        private void vFeedJin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Two decimal places, 0 to 99; the water and ferment fields below allow up to 999.
            setKeyboard(sender as UIElement, 2, 0, 99);
        }

        private void vWaterJin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 2, 0, 999);
        }

        private void vFermentJin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 2, 0, 999);
        }
    }
}
