/*
 * Edits the parameters of the ratio-based feed-making mode and shows the clear water and total
 * weight it would need. Defaults come from configuration through SetDataDefault, or a caller
 * supplies data through SetData. Either way, ChangeTip runs the MakeFeedAuto calculation and
 * writes its ferment weight back into the field, so afterwards the field shows the calculated
 * value. Numeric fields are edited only through the modal keypad, which triggers ChangeTip on
 * confirmation, and SaveHistory stores the fields in configuration.
 */
using System.Windows;
using System.Windows.Input;
using LiquidCore;
using LiquidCore.Auto;
using LiquidData;
using TtUI;
using System.Collections.Generic;

namespace Liquid.Pages
{
    public partial class MakeFeedPage
    {
        public MakeFeedPage()
        {
            InitializeComponent();
        }



        public void SetData(MakeFeedAutoData data)
        {
            vFermentWeight.Text = data.FermentWeight.ToString();
            vFeedWeight.Text = data.FeedWeight.ToString();
            vScale.Text = data.Scale.ToString();
            vMixMinute.Text = data.MixMinute.ToString();
            vIsTransport.IsChecked = data.AutoTransport;
            vFermentStir.IsChecked = data.FermentStir;
            // Recomputes the summary, which may replace the ferment weight just displayed with the
            // calculated one.
            ChangeTip();
        }


        public void SetDataDefault()
        {
            // Values are parsed from their text form, so a stored value that is not a valid number
            // or bool throws.
            var values = ConfigData.GetByKeys(new List<string>
            {
                "AUTO_FEED", "AUTO_FERMENT", "AUTO_MIX", "AUTO_SCALE", "AUTO_TRANSPORT", "AUTO_FERMENT_STIR"
            });
            var data = new MakeFeedAutoData
            {
                FeedWeight = double.Parse(values["AUTO_FEED"].ToString()),
                Scale = double.Parse(values["AUTO_SCALE"].ToString()),
                FermentWeight = double.Parse(values["AUTO_FERMENT"].ToString()),
                MixMinute = int.Parse(values["AUTO_MIX"].ToString()),
                AutoTransport = bool.Parse(values["AUTO_TRANSPORT"].ToString()),
                FermentStir = bool.Parse(values["AUTO_FERMENT_STIR"].ToString())
            };
            SetData(data);
        }

        public MakeFeedAutoData GetData()
        {
            // Every field must hold parseable text, and a checkbox in its null state makes
            // IsChecked.Value throw. Mix minutes is parsed as a double here.
            return new MakeFeedAutoData
            {
                FermentWeight = double.Parse(vFermentWeight.Text),
                FeedWeight = double.Parse(vFeedWeight.Text),
                Scale = double.Parse(vScale.Text),
                MixMinute = double.Parse(vMixMinute.Text),
                AutoTransport = vIsTransport.IsChecked.Value,
                FermentStir = vFermentStir.IsChecked.Value
            };
        }

        public void SaveHistory()
        {
            // The stored ferment weight is the field's text, which after ChangeTip is the
            // calculated value rather than what was typed.
            ConfigData.UpdateValue("AUTO_FEED", vFeedWeight.Text);
            ConfigData.UpdateValue("AUTO_FERMENT", vFermentWeight.Text);
            ConfigData.UpdateValue("AUTO_SCALE", vScale.Text);
            ConfigData.UpdateValue("AUTO_TRANSPORT", vIsTransport.IsChecked);
            ConfigData.UpdateValue("AUTO_MIX", vMixMinute.Text);
            ConfigData.UpdateValue("AUTO_FERMENT_STIR", vFermentStir.IsChecked);
        }




        public void ChangeTip()
        {
            // Unlike the mode-two page, Data is set directly and no Mode is assigned.
            var auto = new MakeFeedAuto {Data = GetData()};
            auto.Calc();
            // Writing the result back means later edits, GetData and SaveHistory all start from
            // the calculated ferment weight. For example, if Calc adjusts a typed value, the
            // adjusted value is what they see.
            vFermentWeight.Text = auto.Data.FermentWeight.ToString();
            vTip.Text = string.Format("清水{0:f1}KG，总料量{1:f1}KG{2}。", auto.WaterWeight, auto.TotalWeight,
                auto.IsWeightOver ? ",超过容量" : "");
        }


        private void setKeyboard(UIElement control, int place, double min, double max)
        {
            // Stays false unless Ok fires before the modal keypad closes.
            var finish = false;
            var key = new NumKey();
            key.SetNum(0);
            key.SetPlace(place);
            key.SetMin(min);
            key.SetMax(max);
            // The sender must be a TextBlock. Its text is replaced with the number's default
            // string form.
            key.Ok += (s, w) =>
            {
                ((System.Windows.Controls.TextBlock)control).Text = w.ToString();
                finish = true;
                key.Close();
            };
            key.ShowDialog();
            if (finish)
            {
                // Runs only on confirmation, and may also rewrite the ferment weight field.
                ChangeTip();
            }
        }

        private void vFeedWeight_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // One decimal place, 1 to 9999.
            setKeyboard(sender as UIElement, 1, 1, 9999);
        }

        private void vScale_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Scale accepts 3 to 999 with one decimal place.
            setKeyboard(sender as UIElement, 1, 3, 999);
        }

        private void vMixMinute_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            setKeyboard(sender as UIElement, 0, 1, 999);
        }

        private void vFermentWeight_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ferment weight may be 0, unlike feed weight, which starts at 1.
            setKeyboard(sender as UIElement, 1, 0, 9999);
        }
    }
}
