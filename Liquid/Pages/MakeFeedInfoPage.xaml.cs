/*
 * Shows a read-only summary of the feed-making run in progress: each UpdateView call copies the
 * weights, scale, mix time, flags and start time from the running MakeFeedAuto into labels.
 */
using System.Windows.Controls;
using LiquidCore;
using LiquidCore.Auto;

namespace Liquid.Pages
{
    public partial class MakeFeedInfoPage
    {
        public MakeFeedInfoPage()
        {
            InitializeComponent();
        }

        public void UpdateView()
        {
            // If no run is active, a different kind is running, or the running object is not a
            // MakeFeedAuto, nothing changes and the labels keep what they showed last.
            if (AutoManager.IsRunning && AutoManager.Kind == AutoKind.MakeFeed)
            {
                var auto = AutoManager.Auto as MakeFeedAuto;
                if (auto != null)
                {
                    vTotal.Text = string.Format("总重量：{0:f1}KG", auto.TotalWeight);
                    vWater.Text = string.Format("清水量：{0:f1}KG", auto.WaterWeight);
                    vFeed.Text = string.Format("饲料量：{0:f1}KG", auto.Data.FeedWeight);
                    vScale.Text = string.Format("水料比：{0}", auto.Data.Scale);
                    vMixMinute.Text = string.Format("混合时长：{0}分钟", auto.Data.MixMinute);
                    vIsTransport.Text = string.Format("输送：{0}", auto.Data.AutoTransport ? "是" : "否");
                    vFerment.Text = string.Format("发酵水量：{0:f1}KG", auto.Data.FermentWeight);
                    vFermentStir.Text = string.Format("加发酵水搅拌：{0}", auto.Data.FermentStir ? "是" : "否");
                    vStartTime.Text = string.Format("开始时间：{0}", auto.StartTime);
                }
            }
        }
    }
}
