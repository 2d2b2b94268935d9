/*
 * Runs manual operations. Start and Stop hand a named valve group to OptManager, and only do so
 * while registered and with any automatic job suspended. The TRANSPORT group also starts a watcher
 * thread that stops it once the scale weight falls to TANK_LOW. The stirring methods switch relay
 * outputs and the inverter directly and record the outcome in flags. OpenValve and CloseValve map
 * a valve code to its relay number.
 */
using LiquidData;
using System;
using System.Threading;

namespace LiquidCore
{
    public class ManualManager
    {

        private static Thread mThread;
        /// <summary>
        /// Keeps the TRANSPORT watcher thread looping; Stop clears it, so the watcher exits within
        /// about a second.
        /// </summary>
        private static bool mIsTask;

        /// <summary>
        /// Read by AutoManager and TimingManager, which refuse to start automatic work while this
        /// is true.
        /// </summary>
        public static bool IsRunning { get; private set; }
        public static string Group { get; private set; }
        /// <summary>
        /// Returns an empty string on success, or a message explaining the refusal.
        /// </summary>
        public static string Start(string group)
        {
            if (!NetManager.IsKey)
            {
                return "未注册";
            }
            if (AutoManager.IsRunning && !AutoManager.IsSuspend)
            {
                return "先暂停自动功能";
            }
            if (IsRunning)
            {
                return "正在执行" + OptManager.GetOptName(OptManager.Group);
            }
            // IsRunning is set before the CanOpt check and reset if OptManager refuses.
            IsRunning = true;
            // CanOpt passes only when OptManager is idle or already busy with this same group.
            if (!OptManager.CanOpt(group))
            {
                IsRunning = false;
                return OptManager.GetOptName(OptManager.Group) + "操作延时未完成";
            }
            Group = group;
            OptManager.RunOpt(group);

            if (group == "TRANSPORT")
            {
                mIsTask = true;
                mThread = new Thread(() =>
                {
                    while (mIsTask)
                    {
                        try
                        {
                            // For example, with TANK_LOW at 50 and a scale reading of 49.5, Stop
                            // is called. If Stop refuses, for example because an automatic job is
                            // running, the check repeats a second later. Parse or device errors
                            // are swallowed.
                            if (double.Parse(ConfigData.GetOne("TANK_LOW")) >= DeviceManager.GetScale().Weight)
                            {
                                Stop();
                            }
                        }
                        catch (Exception)
                        {

                        }
                        Thread.Sleep(1000);
                    }
                });
                mThread.Start();
            }
            else
            {
                mIsTask = false;
            }
            return string.Empty;
        }
        public static string Stop()
        {
            if (!NetManager.IsKey)
            {
                return "未注册";
            }
            if (AutoManager.IsRunning && !AutoManager.IsSuspend)
            {
                return "先暂停自动功能";
            }
            if (!IsRunning)
            {
                return "手动未执行";
            }
            // The stop is refused while OptManager is still busy with another group's sequence.
            if (!OptManager.CanOpt(Group))
            {
                return OptManager.GetOptName(OptManager.Group) + "操作延时未完成";
            }
            // Queues the group's stop sequence; IsRunning is cleared at once, even though
            // OptManager may still be closing valves.
            OptManager.StopOpt(Group);
            mIsTask = false;
            IsRunning = false;
            return string.Empty;
        }
        public static bool IsStir { get; private set; }
        /// <summary>
        /// A STIR relay number of zero or below counts as success without touching the board. The
        /// inverter runs at STIR_SPEED only if one is configured. IsStir is true only if both steps
        /// succeed.
        /// </summary>
        public static void StartStir()
        {
            bool b1 = true;
            int n = ValveData.GetNum("STIR");
            if (n > 0)
            {
                b1 = DeviceManager.GetCtrl().OpenNum(n);
            }

            bool b2 = true;
            if (DeviceManager.HasInverter())
            {
                var speed = int.Parse(ConfigData.GetOne("STIR_SPEED"));
                b2 = DeviceManager.GetInverter().SpeedRun(speed);
            }

            IsStir = b1 && b2;
        }
        /// <summary>
        /// Brakes the inverter before closing the stir relay, which is the reverse of the start
        /// order.
        /// </summary>
        public static void StopStir()
        {
            bool b1 = true;
            if (DeviceManager.HasInverter())
            {
                b1 = DeviceManager.GetInverter().InertiaBrake();
            }

            bool b2 = true;
            int n = ValveData.GetNum("STIR");
            if (n > 0)
            {
                b2 = DeviceManager.GetCtrl().CloseNum(n);
            }

            IsStir = !b1 && !b2;
        }

        public static bool IsFermentStir0 { get; private set; }
        /// <summary>
        /// IsFermentStir0 changes only when the relay command succeeds; with no relay configured it
        /// keeps its previous value. The three methods that follow work the same way for tanks 1 to
        /// 3.
        /// </summary>
        public static void StartFermentStir0()
        {
            int n = ValveData.GetNum("FERMENT0_STIR");
            if (n > 0)
            {
                if (DeviceManager.GetCtrl().OpenNum(n))
                {
                    IsFermentStir0 = true;
                }
            }
        }
        public static void StopFermentStir0()
        {
            int n = ValveData.GetNum("FERMENT0_STIR");
            if (n > 0)
            {
                if (DeviceManager.GetCtrl().CloseNum(n))
                {
                    IsFermentStir0 = false;
                }
            }
        }
        public static bool IsFermentStir1 { get; private set; }
        public static void StartFermentStir1()
        {
            int n = ValveData.GetNum("FERMENT1_STIR");
            if (n > 0)
            {
                if (DeviceManager.GetCtrl().OpenNum(n))
                {
                    IsFermentStir1 = true;
                }
            }
        }
        public static void StopFermentStir1()
        {
            int n = ValveData.GetNum("FERMENT1_STIR");
            if (n > 0)
            {
                if (DeviceManager.GetCtrl().CloseNum(n))
                {
                    IsFermentStir1 = false;
                }
            }
        }
        public static bool IsFermentStir2 { get; private set; }
        public static void StartFermentStir2()
        {
            int n = ValveData.GetNum("FERMENT2_STIR");
            if (n > 0)
            {
                if (DeviceManager.GetCtrl().OpenNum(n))
                {
                    IsFermentStir2 = true;
                }
            }
        }
        public static void StopFermentStir2()
        {
            int n = ValveData.GetNum("FERMENT2_STIR");
            if (n > 0)
            {
                if (DeviceManager.GetCtrl().CloseNum(n))
                {
                    IsFermentStir2 = false;
                }
            }
        }

        public static bool IsFermentStir3 { get; private set; }
        public static void StartFermentStir3()
        {
            int n = ValveData.GetNum("FERMENT3_STIR");
            if (n > 0)
            {
                if (DeviceManager.GetCtrl().OpenNum(n))
                {
                    IsFermentStir3 = true;
                }
            }
        }
        public static void StopFermentStir3()
        {
            int n = ValveData.GetNum("FERMENT3_STIR");
            if (n > 0)
            {
                if (DeviceManager.GetCtrl().CloseNum(n))
                {
                    IsFermentStir3 = false;
                }
            }
        }

        /// <summary>
        /// Returns false without touching the board when the code maps to no relay number above
        /// zero.
        /// </summary>
        public static bool OpenValve(string code)
        {
            int n = ValveData.GetNum(code);
            return n > 0 && DeviceManager.GetCtrl().OpenNum(n);
        }
        public static bool CloseValve(string code)
        {
            int n = ValveData.GetNum(code);
            return n > 0 && DeviceManager.GetCtrl().CloseNum(n);
        }
    }
}
