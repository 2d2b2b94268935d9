/*
 * Starts and stops the background managers as a group. Init prepares the database and device
 * configuration, and Start launches each manager and logs the start.
 */
using LiquidData;
using System.IO.Ports;

namespace LiquidCore
{
    public class CoreManager
    {
        public const string VERSION = "V1.17";
        public const int VERSION_NUM = 1;
        public static void Init()
        {
            DataManager.InitDatabase();
            DeviceManager.Init();
        }
        public static void Start()
        {
            DeviceManager.Start();
            OptManager.Start();
            AutoManager.Start();
            TimingManager.Start();
            NetManager.Start();
            TaskManager.Start();
            LogData.Add("开始运行", "");
        }
        public static void Stop()
        {
            TaskManager.Stop();
            TimingManager.Stop();
            OptManager.Stop();
            AutoManager.Stop();
            while (TaskManager.IsRun() || AutoManager.IsRun() || TimingManager.IsRun() || OptManager.IsRun()) ;
            DeviceManager.Stop();
            NetManager.Stop();
        }
    }
}
