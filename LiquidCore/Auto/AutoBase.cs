/*
 * Shared engine for automatic runs. A subclass walks through its own steps in work and next, while
 * this base drives the devices for one step at a time. Add runs an operation group until the scale
 * reaches a target, and alarms when the weight stalls. Run keeps a group going for a fixed time
 * and can resume the remainder after a pause. RunGroup records the group and sets IsStart, and
 * stopDevices undoes both, so IsStart being false means the current step must (re)start its
 * devices. Work, Stop, End and Skip all lock the instance, so none of them run at the same time as
 * another.
 */
using System;
using System.Collections.Generic;
using LiquidData;

namespace LiquidCore.Auto
{
    /// <summary>
    /// 自动功能的共同部分：安全检查、加料到重量并报警、定时运行、停止设备
    /// </summary>
    public abstract class AutoBase : IAuto
    {
        // 当前步骤启动的操作组、搅拌、发酵罐搅拌
        private string mGroup;
        private bool mStir;
        private bool mFermentStir;

        // 加料量和目标重量，报警的重量和间隔
        private double mAdd;
        private double mTarget;
        private double mAlarmWeight;
        private double mAlarmRise;
        private int mAlarmSecond;

        // 定时运行的结束时间和剩余时间
        private DateTime mEnd;
        private TimeSpan mRemain;

        private Dictionary<string, object> mConfig;

        public bool IsEnd { get; private set; }
        public bool IsStart { get; private set; }
        public bool IsAlarmError { get; set; }
        public bool ToSuspend { get; set; }
        public DateTime StartTime { get; private set; }
        public DateTime NextTime { get; protected set; }

        protected abstract string Name { get; }

        /// <summary>
        /// Read fresh from the scale on each access, so two reads in one tick can differ.
        /// </summary>
        protected static double Weight
        {
            get { return DeviceManager.GetScale().Weight; }
        }

        public void Work()
        {
            lock (this)
            {
                if (IsEnd)
                {
                    return;
                }
                // The first tick, not construction, sets StartTime and calls Calc, so the subclass
                // data must be assigned before the first Work.
                if (StartTime == DateTime.MinValue)
                {
                    StartTime = DateTime.Now;
                    Calc();
                    LogData.Add(string.Format("自动{0}开始", Name));
                }
                work();
            }
        }

        public void Stop()
        {
            lock (this)
            {
                // Only a running timed step with time left saves its remainder, so the next Run
                // resumes it. For example, 90 s left of a 5 minute mix restarts as 90 s. An Add
                // step keeps its target because mTarget is only set while it is NaN.
                if (IsStart && mEnd > DateTime.Now)
                {
                    mRemain = mEnd - DateTime.Now;
                }
                stopDevices();
            }
        }

        public void End()
        {
            lock (this)
            {
                stopDevices();
                // stopDevices runs on every End, but the end is logged only once.
                if (!IsEnd)
                {
                    IsEnd = true;
                    LogData.Add(string.Format("自动{0}结束", Name));
                }
            }
        }

        public void Skip()
        {
            lock (this)
            {
                // Skip is ignored once the run has ended or when the subclass forbids it. Devices
                // stop before next, so the new step starts with IsStart false.
                if (!IsEnd && CanSkip())
                {
                    stopDevices();
                    next();
                }
            }
        }

        public abstract bool CanSkip();

        public abstract void Calc();

        /// <summary>
        /// 执行当前步骤
        /// </summary>
        protected abstract void work();

        /// <summary>
        /// 进入下一步骤
        /// </summary>
        protected abstract void next();

        /// <summary>
        /// 设置，每个自动功能读取一次
        /// </summary>
        protected double GetConfig(string key)
        {
            return double.Parse(getConfig(key));
        }

        protected bool IsConfig(string key)
        {
            return bool.Parse(getConfig(key));
        }

        private string getConfig(string key)
        {
            // All settings are loaded on first use and cached for this run, so later edits are not
            // seen. A missing key, or text that does not parse, throws.
            if (mConfig == null)
            {
                mConfig = ConfigData.GetAll();
            }
            return mConfig[key].ToString();
        }

        /// <summary>
        /// 安全检查：没有手动、操作空闲、称重正常，每秒检查一次
        /// </summary>
        protected bool IsSafe()
        {
            // NextTime limits the check to once a second. A failed check pushes NextTime one
            // second ahead; a passed check resets it to MinValue.
            if (DateTime.Now < NextTime)
            {
                return false;
            }
            NextTime = DateTime.Now.AddSeconds(1);
            if (ManualManager.IsRunning || OptManager.IsWork || OptManager.IsWorking || DeviceManager.GetScale().IsFault)
            {
                return false;
            }
            NextTime = DateTime.MinValue;
            return true;
        }

        /// <summary>
        /// 进入加料步骤，目标为设备首次启动时的重量加上weight
        /// </summary>
        protected void ToAdd(double weight)
        {
            // NaN marks the target as not yet fixed; Add fixes it from the current weight when the
            // group first starts.
            mAdd = weight;
            mTarget = double.NaN;
        }

        /// <summary>
        /// 运行操作组直到重量到达目标，重量不上升时报警；到达时返回true
        /// </summary>
        protected bool Add(string group, string alarmKey, string step)
        {
            if (!IsStart)
            {
                if (!OptManager.CanOpt(group))
                {
                    return false;
                }
                // The alarm interval comes from the step's own key and the required rise from
                // ALARM_WEIGHT. The weight at start becomes the baseline.
                mAlarmSecond = (int)GetConfig(alarmKey);
                mAlarmRise = GetConfig(ConfigData.ALARM_WEIGHT);
                mAlarmWeight = Weight;
                if (double.IsNaN(mTarget))
                {
                    mTarget = mAlarmWeight + mAdd;
                }
                NextTime = DateTime.Now.AddSeconds(mAlarmSecond);
                RunGroup(group);
                LogData.Add(string.Format("自动{0}：{1}，目标{2:f1}KG", Name, step, mTarget));
            }
            var weight = Weight;
            if (weight >= mTarget)
            {
                stopDevices();
                return true;
            }
            // Example with a 30 s interval and a 5 KG rise. The baseline is 100 at start. A
            // reading of 106 at 20 s moves the baseline to 106 and the deadline to 50 s. If the
            // weight stays below 111 until then, the alarm is raised.
            if (weight - mAlarmWeight >= mAlarmRise)
            {
                mAlarmWeight = weight;
                NextTime = DateTime.Now.AddSeconds(mAlarmSecond);
            }
            else if (DateTime.Now > NextTime && !IsAlarmError)
            {
                // IsAlarmError stays set until it is cleared from outside, so the alarm is logged
                // only once. Neither flag stops the group here.
                IsAlarmError = true;
                ToSuspend = true;
                LogData.Add(string.Format("自动{0}：{1}报警，{2}秒内重量未增加{3}KG", Name, step, mAlarmSecond, mAlarmRise));
            }
            return false;
        }

        /// <summary>
        /// 进入定时步骤
        /// </summary>
        protected void ToRun(TimeSpan time)
        {
            mRemain = time;
        }

        /// <summary>
        /// 运行操作组到时间结束，暂停后继续剩余时间；结束时返回true
        /// </summary>
        protected bool Run(string group, bool stir)
        {
            if (!IsStart)
            {
                if (!OptManager.CanOpt(group))
                {
                    return false;
                }
                // Time counts from when the group actually starts, using mRemain as set by ToRun
                // or Stop. NextTime is set to the end time.
                mEnd = DateTime.Now + mRemain;
                NextTime = mEnd;
                RunGroup(group);
                // The stir flag is applied only when the step starts, not on later ticks.
                Stir(stir);
            }
            if (DateTime.Now >= mEnd)
            {
                stopDevices();
                return true;
            }
            return false;
        }

        protected void RunGroup(string group)
        {
            OptManager.RunOpt(group);
            mGroup = group;
            IsStart = true;
        }

        protected void Stir(bool on)
        {
            // Manual stir commands go out only on a change, so repeated calls with the same value
            // do nothing.
            if (on != mStir)
            {
                if (on)
                {
                    ManualManager.StartStir();
                }
                else
                {
                    ManualManager.StopStir();
                }
                mStir = on;
            }
        }

        /// <summary>
        /// 使用中的发酵罐搅拌
        /// </summary>
        protected void FermentStir(bool on)
        {
            if (on == mFermentStir)
            {
                return;
            }
            int count = (int)GetConfig(ConfigData.FERMENT_COUNT);
            Action[] start = { ManualManager.StartFermentStir0, ManualManager.StartFermentStir1, ManualManager.StartFermentStir2, ManualManager.StartFermentStir3 };
            Action[] stop = { ManualManager.StopFermentStir0, ManualManager.StopFermentStir1, ManualManager.StopFermentStir2, ManualManager.StopFermentStir3 };
            // Switches fermenters 0 to count-1, capped at TaskManager.FERMENT_COUNT. With a
            // configured count of 2, fermenters 0 and 1 are switched.
            for (int i = 0; i < count && i < TaskManager.FERMENT_COUNT; i++)
            {
                (on ? start : stop)[i]();
            }
            mFermentStir = on;
        }

        protected void Finish()
        {
            stopDevices();
            IsEnd = true;
            LogData.Add(string.Format("自动{0}完成", Name));
        }

        private void stopDevices()
        {
            // Only the group started through RunGroup is stopped. Stirring and fermenter stirring
            // are switched off through their change checks.
            if (mGroup != null)
            {
                OptManager.StopOpt(mGroup);
                mGroup = null;
            }
            Stir(false);
            FermentStir(false);
            IsStart = false;
        }
    }
}
