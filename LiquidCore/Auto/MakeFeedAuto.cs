/*
 * Make-feed run built on AutoBase. After a safety check it weighs in water, ferment water and then
 * charge, mixes for a set time, and can optionally transport until the scale falls to TANK_LOW.
 * Calc derives the three weights from Data, or from Data2 in mode two, and flags a total above
 * tank capacity. work handles the current Step on each tick and calls next when that step reports
 * done. next advances Step, skips steps with nothing to do, and sets the target for the following
 * Add or Run.
 */
using System;
using LiquidData;

namespace LiquidCore.Auto
{
    /// <summary>
    /// 制作液态料步骤，名称即显示
    /// </summary>
    public enum MakeFeedAutoStep
    {
        安全检查,
        加水,
        从深水取部分去发酵,
        从深水取部分去烫煮,
        混合搅拌,
        输送,
        结束
    }

    /// <summary>
    /// 制作液态料
    /// </summary>
    public class MakeFeedAuto : AutoBase
    {
        public MakeFeedAutoData Data { get; set; }
        /// <summary>
        /// 模式2的数据，Calc由它生成Data
        /// </summary>
        public MakeFeedAuto2Data Data2 { get; set; }
        public int Mode { get; set; }
        public double WaterWeight { get; private set; }
        public double TotalWeight { get; private set; }
        public bool IsWeightOver { get; private set; }
        public MakeFeedAutoStep Step { get; private set; }

        // 加水后回流中
        private bool mIsReflux;
        // 步骤开始时间
        private DateTime mStepTime;
        // 输送搅拌间歇的开始
        private DateTime mCycleTime;

        protected override string Name
        {
            get { return "制作液态料"; }
        }

        public override void Calc()
        {
            // Mode two example: 100 head at 3 jin feed, 1 jin ferment and 6 jin water gives 150,
            // 50 and 300 KG. Scale is then (300 + 50) / 150 = 2.3.
            if (Mode == ConfigData.AUTO_MODE_TWO)
            {
                Data = new MakeFeedAutoData
                {
                    FeedWeight = Data2.Num * Data2.FeedJin / 2,
                    FermentWeight = Data2.Num * Data2.FermentJin / 2,
                    MixMinute = Data2.MixMinute,
                    AutoTransport = Data2.AutoTransport,
                    FermentStir = Data2.FermentStir
                };
                WaterWeight = Data2.Num * Data2.WaterJin / 2;
                Data.Scale = Data.FeedWeight == 0 ? 0 : Math.Round((WaterWeight + Data.FermentWeight) / Data.FeedWeight, 1);
            }
            else
            {
                // Mode one example: feed 200, scale 3 and ferment 100 give water 500. A ferment of
                // 700 would be capped to 600, leaving water at 0.
                Data.FermentWeight = Math.Min(Data.FermentWeight, Data.FeedWeight * Data.Scale);
                WaterWeight = Data.FeedWeight * Data.Scale - Data.FermentWeight;
            }
            TotalWeight = Data.FeedWeight + WaterWeight + Data.FermentWeight;
            IsWeightOver = TotalWeight > GetConfig(ConfigData.TANK_CAPACITY);
        }

        public override bool CanSkip()
        {
            return Step != MakeFeedAutoStep.安全检查 && Step != MakeFeedAutoStep.结束;
        }

        protected override void work()
        {
            switch (Step)
            {
                case MakeFeedAutoStep.安全检查:
                    if (IsSafe())
                    {
                        next();
                    }
                    break;
                case MakeFeedAutoStep.加水:
                    // This step has two phases sharing one case. First water is added to the
                    // target. Then, if WATER_REFLUX is positive, backflow runs for that many
                    // seconds. mIsReflux is never cleared, so the reflux phase runs once per run.
                    if (mIsReflux ? Run(OptData.GROUP_BACKFLOW, false) : Add(OptData.GROUP_WATER, ConfigData.ALARM_WATER, "加水"))
                    {
                        var reflux = GetConfig(ConfigData.WATER_REFLUX);
                        if (!mIsReflux && reflux > 0)
                        {
                            // 加水后回流时间
                            mIsReflux = true;
                            ToRun(TimeSpan.FromSeconds(reflux));
                        }
                        else
                        {
                            next();
                        }
                    }
                    break;
                case MakeFeedAutoStep.从深水取部分去发酵:
                    var stirStop = GetConfig(ConfigData.FERMENT_STIR_STOP);
                    // The stir window counts from entering the step (mStepTime), and 0 means no
                    // limit. isStarting is read before Add so that the tick which starts the group
                    // can be recognised.
                    var isStirTime = stirStop == 0 || DateTime.Now < mStepTime.AddSeconds(stirStop);
                    var isStarting = !IsStart;
                    if (Add(OptData.GROUP_FERMENT, ConfigData.ALARM_FERMENT, "加发酵水"))
                    {
                        next();
                    }
                    else if (IsStart && (isStarting || !isStirTime))
                    {
                        // Stirring is set on the starting tick, and again on each tick after the
                        // window closes, which turns both stirs off. Repeated calls change
                        // nothing.
                        Stir(isStirTime && IsConfig(ConfigData.FERMENT_TANK_STIR));
                        FermentStir(isStirTime && Data.FermentStir);
                    }
                    break;
                case MakeFeedAutoStep.从深水取部分去烫煮:
                    if (Add(OptData.GROUP_CHARGE_BACKFLOW, ConfigData.ALARM_CHARGE, "加料"))
                    {
                        next();
                    }
                    break;
                case MakeFeedAutoStep.混合搅拌:
                    // The stir flag counts only on the tick that starts the run. After that, a
                    // weight below MIX_STIR_END switches stirring off, and this case never
                    // switches it back on.
                    if (Run(OptData.GROUP_BACKFLOW, Weight >= GetConfig(ConfigData.MIX_STIR_END)))
                    {
                        next();
                    }
                    else if (Weight < GetConfig(ConfigData.MIX_STIR_END))
                    {
                        Stir(false);
                    }
                    break;
                case MakeFeedAutoStep.输送:
                    transport();
                    break;
                default:
                    // Step 结束 lands here; Finish stops the devices and marks the run ended.
                    Finish();
                    break;
            }
        }

        /// <summary>
        /// 输送到低位，搅拌：高于阀值一直搅拌，之间间歇搅拌，低于结束值不搅拌
        /// </summary>
        private void transport()
        {
            if (!IsStart)
            {
                if (!OptManager.CanOpt(OptData.GROUP_TRANSPORT))
                {
                    return;
                }
                RunGroup(OptData.GROUP_TRANSPORT);
            }
            var weight = Weight;
            // Stepping on leaves the transport group running until the next tick, when 结束 calls
            // Finish, which stops it.
            if (weight <= GetConfig(ConfigData.TANK_LOW))
            {
                next();
                return;
            }
            bool stir = weight > GetConfig(ConfigData.TRANSPORT_STIR_WEIGHT);
            if (!stir && weight >= GetConfig(ConfigData.TRANSPORT_STIR_END))
            {
                if (mCycleTime == DateTime.MinValue)
                {
                    mCycleTime = DateTime.Now;
                }
                var run = GetConfig(ConfigData.TRANSPORT_STIR_RUN);
                // Between TRANSPORT_STIR_END and TRANSPORT_STIR_WEIGHT, stirring cycles "run"
                // seconds on and then "stop" seconds off, counted from entering that band. With
                // run 10 and stop 20, 35 s in gives 5 < 10, so stirring is on; 45 s in gives 15,
                // so it is off.
                stir = (DateTime.Now - mCycleTime).TotalSeconds % (run + GetConfig(ConfigData.TRANSPORT_STIR_STOP)) < run;
            }
            else
            {
                // Leaving the band resets the cycle, so re-entering it starts with stirring on.
                mCycleTime = DateTime.MinValue;
            }
            Stir(stir);
        }

        protected override void next()
        {
            mStepTime = DateTime.Now;
            Step++;
            if (Step == MakeFeedAutoStep.加水)
            {
                ToAdd(WaterWeight);
            }
            else if (Step == MakeFeedAutoStep.从深水取部分去发酵)
            {
                // With no ferment water, the step is skipped and falls through to the charge
                // target below, which is why the following check is not an else.
                if (Data.FermentWeight <= 0)
                {
                    Step++;
                }
                else
                {
                    ToAdd(Data.FermentWeight);
                }
            }
            if (Step == MakeFeedAutoStep.从深水取部分去烫煮)
            {
                ToAdd(Data.FeedWeight);
            }
            else if (Step == MakeFeedAutoStep.混合搅拌)
            {
                ToRun(TimeSpan.FromMinutes(Data.MixMinute));
            }
            else if (Step == MakeFeedAutoStep.输送 && !Data.AutoTransport)
            {
                // Without AutoTransport, the run goes straight to 结束.
                Step++;
            }
        }
    }
}
