/*
 * Runs at most one automatic production job at a time on a background thread. Public methods only
 * set request flags, and the loop consumes them. StartAuto records the kind, data and mode and
 * raises a start flag, and the loop then builds the IAuto job. On each pass the loop handles a
 * pending start, suspend, recover and end request, in that order, before letting the job work.
 * Suspend, Recover and End are refused while an earlier request is still pending. Stop only asks
 * the loop to exit, and IsRun reports when it has.
 */
using LiquidData;
using LiquidData.Models;
using System;
using System.Threading;
using LiquidCore.Auto;

namespace LiquidCore
{
    public class AutoManager
    {
        /// <summary>
        /// Start joins this thread before creating a new one, so a restart waits until the previous
        /// loop has finished.
        /// </summary>
        private static Thread mThread;
        /// <summary>
        /// True while the loop runs; the loop sets it false itself once it sees mToStop.
        /// </summary>
        private static bool mIsRun = false;
        private static bool mToStop = false;

        /// <summary>
        /// Compared with ConfigData.AUTO_MODE_TWO when the job is built, to choose which data
        /// object the MakeFeed job receives.
        /// </summary>
        private static int mMode = 0;
        public static IAuto Auto { get; private set; }
        public static bool IsSuspend { get; private set; }
        public static bool IsRunning { get; private set; }
        public static AutoKind Kind { get; private set; }

        /// <summary>
        /// The request flags below are set by the public methods and cleared by the loop after it
        /// acts; mIsDoing stays true from a Suspend, Recover or End call until the loop handles
        /// that request, so only one such request is pending at a time.
        /// </summary>
        private static bool mToStartAuto;
        private static bool mIsDoing;
        private static bool mToSuspend;
        private static bool mToRecover;
        private static bool mToEnd;
        public static void Start()
        {
            if (!mIsRun)
            {
                // Waits for a previous loop that was asked to stop but has not yet exited, so two
                // loops never run at once.
                mThread?.Join();
                mToStop = false;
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
                    //启动
                    if (IsRunning && mToStartAuto)
                    {
                        //制作液态料
                        if (Kind == AutoKind.MakeFeed)
                        {
                            // In mode two the job receives a MakeFeedAuto2Data plus the mode; in
                            // any other mode it receives a MakeFeedAutoData.
                            if (mMode == ConfigData.AUTO_MODE_TWO)
                            {
                                // The cast uses as, so data of the wrong type leaves Data2 null
                                // rather than throwing here.
                                Auto = new MakeFeedAuto()
                                {
                                    Data2 = mData as MakeFeedAuto2Data,
                                    Mode = mMode
                                };
                            }
                            else
                            {
                                Auto = new MakeFeedAuto()
                                {
                                    Data = mData as MakeFeedAutoData
                                };
                            }
                        }
                        //制作发酵料
                        else if (Kind == AutoKind.MakeFerment)
                        {
                            Auto = new MakeFermentAuto()
                            {
                                Data = mData as MakeFermentAutoData
                            };
                        }
                        // The start request is consumed here, so the job is built only once per
                        // StartAuto call.
                        IsSuspend = false;
                        mToStartAuto = false;
                    }
                    //暂停
                    if (mToSuspend)
                    {
                        // With no job running the request is still consumed and mIsDoing cleared,
                        // so the caller is not blocked.
                        if (IsRunning)
                        {
                            Auto.Stop();
                            IsSuspend = true;
                        }
                        mToSuspend = false;
                        mIsDoing = false;
                    }

                    //恢复
                    if (mToRecover)
                    {
                        if (IsRunning)
                        {
                            // Recovering clears the job's alarm flag and lifts the suspension, so
                            // Work is called again on this same pass.
                            Auto.IsAlarmError = false;
                            IsSuspend = false;
                        }
                        mToRecover = false;
                        mIsDoing = false;
                    }

                    //终止
                    if (mToEnd)
                    {
                        if (IsRunning)
                        {
                            // An ended job is told to End and then released, and resetting
                            // IsRunning lets StartAuto accept a new job.
                            Auto.End();
                            Auto = null;
                            Kind = AutoKind.None;
                            IsRunning = false;
                            IsSuspend = false;
                        }
                        mToEnd = false;
                        mIsDoing = false;
                    }

                    // While suspended, the loop only sleeps and rechecks requests. Because
                    // continue skips the stop check at the bottom, mIsRun is updated here so that
                    // Stop still takes effect.
                    if (IsSuspend)
                    {
                        gap();
                        mIsRun = !mToStop;
                        continue;
                    }
                    //工作
                    if (IsRunning && Auto != null)
                    {
                        // A job can ask to be suspended; the manager stops it and clears the job's
                        // flag so that the request is acted on once.
                        if (Auto.ToSuspend)
                        {
                            Auto.Stop();
                            IsSuspend = true;
                            Auto.ToSuspend = false;
                        }
                        else if (Auto.IsEnd)
                        {
                            // A job that reports IsEnd by itself is released without calling End
                            // on it.
                            Auto = null;
                            Kind = AutoKind.None;
                            IsRunning = false;
                        }
                        else
                        {
                            Auto.Work();
                        }
                    }
                    // The idle loop polls every 100 ms, and a running job is stepped about every
                    // 20 ms.
                    if (!IsRunning)
                    {
                        gap();
                    }
                    else
                    {
                        Thread.Sleep(20);
                    }
                }
                catch (Exception)
                {
                    // An exception from any step is swallowed, and the loop retries after a short
                    // pause.
                    gap();
                }
                if (mToStop)
                {
                    mIsRun = false;
                }
            }
        }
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
        /// Returns an empty string when the request is accepted, or a message when an earlier
        /// request is still pending.
        /// </summary>
        public static string Suspend()
        {
            if (mIsDoing)
            {
                return "操作未完成";
            }
            mIsDoing = true;
            mToSuspend = true;
            return string.Empty;
        }
        public static string Recover()
        {
            if (mIsDoing)
            {
                return "操作未完成";
            }
            // Recovery is refused while a manual function is running.
            if (ManualManager.IsRunning)
            {
                return "手动功能未停止";
            }
            mIsDoing = true;
            mToRecover = true;
            return string.Empty;
        }
        public static string End()
        {
            if (mIsDoing)
            {
                return "操作未完成";
            }
            mIsDoing = true;
            mToEnd = true;
            return string.Empty;
        }
        /// <summary>
        /// mLock serialises StartAuto calls; mData holds the job data until the loop casts it to
        /// the expected type.
        /// </summary>
        static object mLock = new object();
        static object mData = null;
        /// <summary>
        /// Returns null on success. It checks registration, then a running manual function, then a
        /// running job. IsRunning is set here rather than in the loop, so a second call fails even
        /// before the job is built. For example, StartAuto(MakeFeed, data, AUTO_MODE_TWO) leads the
        /// loop to build a MakeFeedAuto with Data2 and Mode set.
        /// </summary>
        public static string StartAuto(AutoKind kind, object data, int mode = 0)
        {
            lock (mLock)
            {
                if (!NetManager.IsKey)
                {
                    return "未注册";
                }
                if (ManualManager.IsRunning)
                {
                    return "手动功能正在运行中";
                }
                if (IsRunning)
                {
                    return "自动功能正在运行中";
                }
                Kind = kind;
                mData = data;
                mMode = mode;
                mToStartAuto = true;
                IsRunning = true;
                return null;
            }
        }
    }
}
