/*
 * Starts scheduled liquid-feed jobs. A loop that wakes every 100 ms reloads today's timings from
 * TimingData when the date changes or Update is called. It looks only at the first entry: once
 * that entry's start minute has passed, it tries to start the job through AutoManager and then
 * removes the entry. It starts suspended, and nothing fires until Recover is called.
 */
using LiquidData;
using LiquidData.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using LiquidCore.Auto;

namespace LiquidCore
{
    public class TimingManager
    {

        private static Thread mThread;
        private static bool mIsRun = false;

        private static string mDate;
        private static bool mUpdate;
        private static bool mToStop = false;
        private static List<TimingModel> mList;

        public static bool IsSuspend { get; private set; }
        public static void Start()
        {
            if (!mIsRun)
            {
                mThread?.Join();
                mToStop = false;
                // Every Start begins suspended, so scheduled jobs need an explicit Recover.
                IsSuspend = true;
                mIsRun = true;
                mThread = new Thread(task);
                mThread.Start();
            }
        }
        private static void gap()
        {
            Thread.Sleep(100);
        }
        private static void task()
        {
            while (mIsRun)
            {
                try
                {
                    // A change in the date string marks the day rollover and forces a reload.
                    var date = DateTime.Now.ToString("yyyy-MM-dd");
                    //是否换天了
                    if (string.IsNullOrEmpty(mDate) || date != mDate)
                    {
                        mUpdate = true;
                        mDate = date;
                    }

                    // Minutes since midnight; for example, 13:45 gives 825.
                    var now = DateTime.Now.Hour * 60 + DateTime.Now.Minute;
                    if (mUpdate)
                    {
                        //0点换天时，包括0点的定时
                        mList = TimingData.GetByTime(now == 0 ? -1 : now);
                        mUpdate = false;
                    }

                    if (mList.Count > 0)
                    {
                        // A late entry fires on the first check after its time, and at most one
                        // entry is handled per pass.
                        if (mList[0].StartTime <= now)
                        {
                            try
                            {
                                // If any condition fails, the entry is dropped rather than
                                // retried.
                                if (NetManager.IsKey && !IsSuspend && !AutoManager.IsRunning && !ManualManager.IsRunning && mList[0].AutoType == TimingData.TYPE_MAKEFEED)
                                {
                                    if (mList[0].AutoMode == ConfigData.AUTO_MODE_TWO)
                                    {
                                        MakeFeedAuto2Data data = MakeFeedAuto2Data.GetObject(mList[0].Auto);
                                        AutoManager.StartAuto(AutoKind.MakeFeed, data, mList[0].AutoMode);
                                        LogData.Add("定时开始制作液态料", JsonConvert.SerializeObject(data));
                                    }
                                    else
                                    {
                                        MakeFeedAutoData data = MakeFeedAutoData.GetObject(mList[0].Auto);
                                        AutoManager.StartAuto(AutoKind.MakeFeed, data);
                                        LogData.Add("定时开始制作液态料", JsonConvert.SerializeObject(data));
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // The failure is logged, and the entry is still removed below.
                                LogData.Add("定时制作液态料失败", e.Message);
                            }
                            mList.RemoveAt(0);
                        }
                    }
                }
                catch (Exception)
                {
                }
                if (mToStop)
                {
                    mIsRun = false;
                }
                gap();
            }
        }
        public static void Stop()
        {
            mToStop = true;
        }
        public static bool IsRun()
        {
            return mIsRun;
        }
        public static void Update()
        {
            mUpdate = true;
        }
        /// <summary>
        /// Returns the first pending entry or null; mList is set on the loop's first pass.
        /// </summary>
        public static TimingModel GetNext()
        {
            if (mList.Count > 0)
            {
                return mList[0];
            }
            return null;
        }
        public static void Suspend()
        {
            IsSuspend = true;
        }
        public static void Recover()
        {
            IsSuspend = false;
        }
    }
}
