/*
 * Runs one ferment-liquid batch as a step machine over MakeFermentAutoStep. Calc derives the water
 * weight and water-to-feed ratio from Data and flags a total above the configured tank capacity.
 * Each work call carries out the current step until its helper reports it done. next then advances
 * Step and arms the new step with its target weight or run time.
 */
using System;
using LiquidData;

namespace LiquidCore.Auto
{
    /// <summary>
    /// 制作发酵液步骤，名称即显示
    /// </summary>
    public enum MakeFermentAutoStep
    {
        安全检查,
        加水,
        加料,
        开始加发酵水,
        结束
    }

    /// <summary>
    /// 制作发酵液
    /// </summary>
    public class MakeFermentAuto : AutoBase
    {
        public MakeFermentAutoData Data { get; set; }
        /// <summary>
        /// 水料比
        /// </summary>
        public double Scale { get; private set; }
        public double WaterWeight { get; private set; }
        public bool IsWeightOver { get; private set; }
        public MakeFermentAutoStep Step { get; private set; }

        protected override string Name
        {
            get { return "制作发酵液"; }
        }

        /// <summary>
        /// Trace: TotalWeight 60 with FeedWeight 20 gives WaterWeight 40 and Scale 2.0. TotalWeight
        /// 1001 with FeedWeight 50 gives 951 and 951/50 = 19.02, rounded to 19.0. A FeedWeight of 0
        /// gives Scale 0 instead of dividing by zero.
        /// </summary>
        public override void Calc()
        {
            WaterWeight = Data.TotalWeight - Data.FeedWeight;
            Scale = Data.FeedWeight == 0 ? 0 : Math.Round(WaterWeight / Data.FeedWeight, 1);
            IsWeightOver = Data.TotalWeight > GetConfig(ConfigData.TANK_CAPACITY);
        }

        /// <summary>
        /// Only the steps strictly between the safety check and the end can be skipped.
        /// </summary>
        public override bool CanSkip()
        {
            return Step != MakeFermentAutoStep.安全检查 && Step != MakeFermentAutoStep.结束;
        }

        protected override void work()
        {
            switch (Step)
            {
                case MakeFermentAutoStep.安全检查:
                    if (IsSafe())
                    {
                        next();
                    }
                    break;
                case MakeFermentAutoStep.加水:
                    if (Add(OptData.GROUP_WATER, ConfigData.ALARM_WATER, "加水"))
                    {
                        next();
                    }
                    break;
                case MakeFermentAutoStep.加料:
                    if (Add(OptData.GROUP_CHARGE_BACKFLOW, ConfigData.ALARM_CHARGE, "加料"))
                    {
                        next();
                    }
                    break;
                case MakeFermentAutoStep.开始加发酵水:
                    if (Run(OptData.GROUP_BACKFLOW, true))
                    {
                        next();
                    }
                    break;
                default:
                    Finish();
                    break;
            }
        }

        protected override void next()
        {
            // Step++ relies on the enum's declaration order being the run order. Each step reached
            // is armed here. Reaching 结束 arms nothing, so the following work call goes to Finish.
            Step++;
            if (Step == MakeFermentAutoStep.加水)
            {
                ToAdd(WaterWeight);
            }
            else if (Step == MakeFermentAutoStep.加料)
            {
                ToAdd(Data.FeedWeight);
            }
            else if (Step == MakeFermentAutoStep.开始加发酵水)
            {
                ToRun(TimeSpan.FromMinutes(Data.StirMinute));
            }
        }
    }
}
