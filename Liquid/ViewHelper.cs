/*
 * Static helpers that turn core values into display text and convert between hour/minute pairs and
 * minutes since midnight.
 */
using System.Collections.Generic;
using LiquidCore;
using LiquidCore.Auto;
using LiquidData;

namespace Liquid
{
    /// <summary>
    /// 界面显示的名称和时间换算
    /// </summary>
    public class ViewHelper
    {
        public static string GetAutoName(AutoKind kind)
        {
            switch (kind)
            {
                case AutoKind.MakeFeed:
                    return "制作液态料";
                case AutoKind.MakeFerment:
                    return "制作发酵液";
                default:
                    return "无";
            }
        }

        /// <summary>
        /// Step enums use their member names as display text, so renaming a member changes what the
        /// screen shows.
        /// </summary>
        public static string GetMakeFeedStep(MakeFeedAutoStep step)
        {
            return step.ToString();
        }

        public static string GetMakeFermentStep(MakeFermentAutoStep step)
        {
            return step.ToString();
        }

        public static string GetTimingAuto(int autoType)
        {
            // Only the make-feed timing type has a name; any other type gives an empty string.
            return autoType == TimingData.TYPE_MAKEFEED ? "制作液态料" : string.Empty;
        }

        /// <summary>
        /// 一天中的分钟数
        /// </summary>
        public static int GetTime(int hour, int minute)
        {
            return hour * 60 + minute;
        }

        /// <summary>
        /// This is the inverse of GetTime. For example, 510 gives hour 8 here and minute 30 from
        /// GetMinute, since 8 * 60 + 30 = 510.
        /// </summary>
        public static int GetHour(int time)
        {
            return time / 60;
        }

        public static int GetMinute(int time)
        {
            return time % 60;
        }

        /// <summary>
        /// 操作组显示名称到操作组
        /// </summary>
        public static Dictionary<string, string> GetOptGroup()
        {
            var groups = new Dictionary<string, string>();
            foreach (var group in new[] { OptData.GROUP_WATER, OptData.GROUP_BACKFLOW, OptData.GROUP_TRANSPORT, OptData.GROUP_FERMENT, OptData.GROUP_CHARGE_BACKFLOW })
            {
                // The keys are display names from OptManager, so two groups sharing a name would
                // make Add throw.
                groups.Add(OptManager.GetOptName(group), group);
            }
            return groups;
        }
    }
}
