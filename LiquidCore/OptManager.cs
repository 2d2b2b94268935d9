/*
 * Executes the valve sequences of named groups on a background thread that wakes every 100 ms.
 * RunOpt and StopOpt set the group and direction under mLock and flag a reload. The loop then
 * loads that group's start or stop operation list together with the valve map and steps through
 * the list. The first operation runs at once, and each later one waits for the previous
 * operation's WaitSecond. Valves open in the start direction and close in the stop direction.
 * CanOpt keeps other groups out while a group is active.
 */
using LiquidData;
using LiquidData.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace LiquidCore
{
    public class OptManager
    {

        private static Thread mThread;
        private static bool mIsRun = false;
        private static bool mToStop = false;

        /// <summary>
        /// mOpt is the current list; mOptIndex is the next operation to run, and mOptTime is when
        /// the last one ran.
        /// </summary>
        private static List<OptModel> mOpt;
        private static int mOptIndex;
        private static bool mUpdateOpt;
        private static DateTime mOptTime;
        /// <summary>
        /// Maps a valve code to its relay number; it is reloaded along with each operation list.
        /// </summary>
        private static Dictionary<string, int> mValves;
        private static object mLock = new object();
        /// <summary>
        /// Kept after a start sequence completes, and cleared only when a stop sequence completes.
        /// </summary>
        public static string Group { get; private set; }
        /// <summary>
        /// IsWork gives the direction (true opens, false closes); IsWorking is true while a
        /// sequence is still being stepped.
        /// </summary>
        public static bool IsWork { get; private set; }
        public static bool IsWorking { get; private set; }
        public static void Start()
        {
            if (!mIsRun)
            {
                mThread?.Join();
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
                    // The lock is shared with RunOpt and StopOpt, so a new request cannot
                    // interleave with a reload or a step.
                    lock (mLock)
                    {
                        //更新操作数据
                        if (mUpdateOpt)
                        {
                            mOpt = OptData.GetList(Group, IsWork ? OptData.TYPE_START : OptData.TYPE_STOP);
                            mOptIndex = 0;
                            mUpdateOpt = false;
                            mValves = ValveData.GetValves();
                        }
                        //判断是否工作中
                        if (IsWorking)
                        {
                            //是否时间执行操作
                            if (mOptIndex == 0 || (DateTime.Now - mOptTime).TotalSeconds >= mOpt[mOptIndex - 1].WaitSecond)
                            {
                                //判断操作是否完成
                                if (mOptIndex >= mOpt.Count)
                                {
                                    //结束操作
                                    if (!IsWork)
                                    {
                                        // Clearing the group after a stop sequence returns the
                                        // manager to idle, so CanOpt accepts any group again.
                                        Group = string.Empty;
                                    }
                                    IsWorking = false;
                                }
                                else
                                {
                                    //执行操作
                                    var opt = mOpt[mOptIndex];
                                    // Codes that are missing from the map, or that map to zero or
                                    // below, are skipped but still advance the index and the
                                    // timer.
                                    if (mValves.Keys.Contains(opt.OptCode))
                                    {
                                        if (mValves[opt.OptCode] > 0)
                                        {
                                            if (IsWork)
                                            {
                                                DeviceManager.GetCtrl().OpenNum(mValves[opt.OptCode]);
                                            }
                                            else
                                            {
                                                DeviceManager.GetCtrl().CloseNum(mValves[opt.OptCode]);
                                            }
                                        }
                                    }
                                    // For example, with the list [A wait 5, B wait 0], A runs at
                                    // once and B runs 5 seconds later. Because B waits 0, the next
                                    // pass finds the index past the end and finishes the sequence.
                                    mOptTime = DateTime.Now;
                                    mOptIndex++;
                                }
                            }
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
                Thread.Sleep(100);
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
        /// True when idle, or when the group equals the active Group. After a TRANSPORT start
        /// sequence completes, IsWork stays true, so only TRANSPORT may act until its stop sequence
        /// has run.
        /// </summary>
        public static bool CanOpt(string group)
        {
            bool b = false;
            if (!IsWork && !IsWorking)
            {
                b = true;
            }
            else
            {
                if (group == Group)
                {
                    b = true;
                }
            }
            return b;
        }
        /// <summary>
        /// Returns silently when refused, so callers check CanOpt first to report the reason.
        /// </summary>
        public static void RunOpt(string group)
        {
            lock (mLock)
            {
                if (!CanOpt(group))
                {
                    return;
                }
                IsWork = true;
                IsWorking = true;
                Group = group;
                mUpdateOpt = true;
            }
        }
        public static void StopOpt(string group)
        {
            lock (mLock)
            {
                if (!CanOpt(group))
                {
                    return;
                }
                IsWork = false;
                IsWorking = true;
                Group = group;
                mUpdateOpt = true;
            }
        }
        /// <summary>
        /// Returns an empty string for an unknown group.
        /// </summary>
        public static string GetOptName(string group)
        {
            string on = string.Empty;
            switch (group)
            {
                case "WATER":
                    on = "加水";
                    break;
                case "TRANSPORT":
                    on = "送料";
                    break;
                case "BACKFLOW":
                    on = "回流";
                    break;
                case "CHARGE_BACKFLOW":
                    on = "加料回流";
                    break;
                case "FERMENT":
                    on = "加发酵水";
                    break;
                default:
                    break;
            }
            return on;
        }
    }
}
