/*
 * Runs timed stirring for four fermentation tanks in a loop that wakes every 500 ms. Each tank has
 * a FermentAuto record whose ToStart and ToStop flags are set by StartFermentAuto and
 * StopFermentAuto and acted on by the loop. The loop switches the tank's stir relay through
 * ManualManager and alternates Minute minutes of stirring with Gap minutes of rest, or runs once
 * for Minute minutes when Gap is 0. The list is created on the loop's first pass, so the public
 * methods need the loop to have run.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace LiquidCore
{
    public class TaskManager
    {
        /// <summary>
        /// Matches the four StartFermentStirN and StopFermentStirN methods, which are chosen by
        /// index.
        /// </summary>
        public const int FERMENT_COUNT = 4;
        private static Thread mThread;
        private static bool mIsRun = false;

        public static List<FermentAuto> FermentAutoList { get; private set; }
        public class FermentAuto
        {
            /// <summary>
            /// Minute and Gap are the stir and rest lengths in minutes; NextTime is when the
            /// current phase ends.
            /// </summary>
            public int Minute { get; set; }
            public int Gap { get; set; }
            public DateTime NextTime { get; set; }
            /// <summary>
            /// 正在自动
            /// </summary>
            public bool IsAuto { get; set; }
            /// <summary>
            /// 间歇搅拌
            /// </summary>
            public bool IsGap { get; set; }
            /// <summary>
            /// 下次启动
            /// </summary>
            public bool ToStart { get; set; }
            /// <summary>
            /// 下次停止
            /// </summary>
            public bool ToStop { get; set; }
        }
        /// <summary>
        /// The list is built only once, so tank state survives a Stop and Start of the loop.
        /// </summary>
        private static bool mToInit = true;
        public static void Start()
        {
            if (!mIsRun)
            {
                mThread?.Join();
                // mToStop is declared further down with Stop.
                mToStop = false;
                mIsRun = true;
                mThread = new Thread(task);
                mThread.Start();
            }
        }
        private static void task()
        {
            while (mIsRun)
            {
                try
                {
                    if (mToInit)
                    {
                        FermentAutoList = new List<FermentAuto>();
                        for (int i = 0; i < FERMENT_COUNT; i++)
                        {
                            FermentAutoList.Add(new FermentAuto());
                        }
                        mToInit = false;
                    }
                    for (int i = 0; i < FERMENT_COUNT; i++)
                    {
                        var fa = FermentAutoList[i];
                        //启动发酵子缸搅拌
                        if (fa.ToStart)
                        {
                            // The index selects the stir method for tank 0 to 3.
                            if (i == 0)
                            {
                                ManualManager.StartFermentStir0();
                            }
                            else if (i == 1)
                            {
                                ManualManager.StartFermentStir1();
                            }
                            else if (i == 2)
                            {
                                ManualManager.StartFermentStir2();
                            }
                            else if (i == 3)
                            {
                                ManualManager.StartFermentStir3();
                            }
                            // NextTime was already set, either by StartFermentAuto or by the
                            // end-of-rest branch below.
                            fa.IsAuto = true;
                            fa.ToStart = false;
                        }
                        //是否到达下次切换时间
                        if (fa.IsAuto && fa.NextTime < DateTime.Now)
                        {
                            //是间歇中
                            if (fa.IsGap)
                            {
                                // At the end of a rest, the tank is flagged to start and given a
                                // new stir period; the relay switches on during the next pass,
                                // within 500 ms.
                                fa.ToStart = true;
                                fa.NextTime = DateTime.Now.AddMinutes(fa.Minute);
                                fa.IsGap = false;
                            }
                            //是搅拌中
                            else
                            {
                                //停止发酵子缸搅拌
                                if (i == 0)
                                {
                                    ManualManager.StopFermentStir0();
                                }
                                else if (i == 1)
                                {
                                    ManualManager.StopFermentStir1();
                                }
                                else if (i == 2)
                                {
                                    ManualManager.StopFermentStir2();
                                }
                                else if (i == 3)
                                {
                                    ManualManager.StopFermentStir3();
                                }

                                //搅拌时间结束
                                if (fa.Gap == 0)
                                {
                                    // With Gap 0 the tank stirs once for Minute minutes and then
                                    // leaves automatic mode.
                                    fa.IsAuto = false;
                                }
                                //没有搅拌时间
                                else
                                {
                                    // For example, with Minute 10 and Gap 20, the tank stirs for
                                    // 10 minutes, rests for 20, stirs for 10 again, and so on.
                                    fa.NextTime = DateTime.Now.AddMinutes(fa.Gap);
                                    fa.IsGap = true;
                                }
                            }
                        }
                        //停止发酵子缸搅拌
                        if (fa.ToStop)
                        {
                            // ToStop is handled last in the pass, so it overrides any start or
                            // timing change made earlier in the same pass, and it clears all four
                            // flags.
                            if (i == 0)
                            {
                                ManualManager.StopFermentStir0();
                            }
                            else if (i == 1)
                            {
                                ManualManager.StopFermentStir1();
                            }
                            else if (i == 2)
                            {
                                ManualManager.StopFermentStir2();
                            }
                            else if (i == 3)
                            {
                                ManualManager.StopFermentStir3();
                            }
                            fa.IsAuto = false;
                            fa.IsGap = false;
                            fa.ToStart = false;
                            fa.ToStop = false;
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
                Thread.Sleep(500);
            }
        }
        private static bool mToStop = false;
        /// <summary>
        /// 退出线程
        /// </summary>
        public static void Stop()
        {
            mToStop = true;
        }
        public static bool IsRun()
        {
            return mIsRun;
        }
        /// <summary>
        /// The index must be 0 to 3. The call is ignored while the tank is already automatic or has
        /// a start pending.
        /// </summary>
        public static void StartFermentAuto(int index, int minute, int gap)
        {
            FermentAuto fa = FermentAutoList[index];
            if (fa.IsAuto || fa.ToStart)
            {
                return;
            }
            fa.Minute = minute;
            fa.Gap = gap;
            fa.NextTime = DateTime.Now.AddMinutes(fa.Minute);
            fa.ToStart = true;
        }
        /// <summary>
        /// Only raises the flag, and a repeated call while the flag is pending does nothing; the
        /// loop performs the stop.
        /// </summary>
        public static void StopFermentAuto(int index)
        {
            FermentAuto fa = FermentAutoList[index];
            if (fa.ToStop)
            {
                return;
            }
            fa.ToStop = true;
        }
    }
}
