/*
 * Shows the parameters of the ferment run in progress. Each UpdateView call reads the total, clear
 * water, feed, scale, stir time and start time from the running MakeFermentAuto into labels.
 */
using System.Windows.Controls;
using LiquidCore;
using LiquidCore.Auto;

namespace Liquid.Pages
{
    /// <summary>
    ///     发酵料搅拌设置
    /// </summary>
    public partial class MakeFermentInfoPage
    {
        public MakeFermentInfoPage()
        {
            InitializeComponent();
        }

        public void UpdateView()
        {
            // The labels keep their previous text unless a MakeFerment run is active and its
            // object really is a MakeFermentAuto.
            if (AutoManager.IsRunning && AutoManager.Kind == AutoKind.MakeFerment)
            {
                var auto = AutoManager.Auto as MakeFermentAuto;
                if (auto != null)
                {
                    vTotal.Text = string.Format("总重量：{0:f1}KG", auto.Data.TotalWeight);
                    vWater.Text = string.Format("清水量：{0:f1}KG", auto.WaterWeight);
                    vFeed.Text = string.Format("饲料量：{0:f1}KG", auto.Data.FeedWeight);
                    vScale.Text = string.Format("水料比：{0}", auto.Scale);
                    vStirMinute.Text = string.Format("搅拌时长：{0}分钟", auto.Data.StirMinute);
                    vStartTime.Text = string.Format("开始时间：{0}", auto.StartTime);
                }
            }
        }
    }
}
