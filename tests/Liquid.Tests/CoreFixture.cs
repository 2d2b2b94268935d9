using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DeviceStandIn;
using LiquidCore;
using LiquidData;
using Xunit;

namespace Liquid.Tests
{
    /// <summary>
    /// The tank that the tests play: while IN, WATER or FERMENT is open the weight rises by Rate every
    /// 50 ms (counted per valve in Added); while TRANSPORT and PUMP are open it falls.
    /// </summary>
    public class Tank : IDisposable
    {
        public const double Rate = 1;
        private readonly ModbusSlave mBoard;
        private readonly ModbusSlave mScale;
        private readonly Thread mThread;
        private volatile bool mIsRun = true;
        private double mWeight;

        public Tank(ModbusSlave board, ModbusSlave scale)
        {
            mBoard = board;
            mScale = scale;
            // Register 3 holds the weight in tenths, so 42.5 is written as 425.
            mScale[7] = 1;
            mThread = new Thread(() =>
            {
                while (mIsRun)
                {
                    // The thread adds 1 for each open inlet every 50 ms, so 40 takes about 2 s.
                    // Transport needs both TRANSPORT and PUMP open, and the weight never goes
                    // below 0.
                    lock (this)
                    {
                        foreach (var code in new[] { ValveData.CODE_IN, ValveData.CODE_WATER, ValveData.CODE_FERMENT })
                        {
                            if (!IsFrozen && IsOpen(code))
                            {
                                Added.AddOrUpdate(code, Rate, (k, v) => v + Rate);
                                Weight += Rate;
                            }
                        }
                        if (!IsFrozen && IsOpen(ValveData.CODE_TRANSPORT) && IsOpen(ValveData.CODE_PUMP))
                        {
                            Weight = Math.Max(0, Weight - Rate);
                        }
                    }
                    Thread.Sleep(50);
                }
            });
            mThread.Start();
        }

        /// <summary>nothing flows in or out while set</summary>
        public bool IsFrozen { get; set; }

        public ConcurrentDictionary<string, double> Added { get; } = new ConcurrentDictionary<string, double>();

        public double Weight
        {
            get { return mWeight; }
            set
            {
                mWeight = value;
                mScale[3] = (ushort)Math.Round(value * 10);
            }
        }

        private Dictionary<string, int> mValves;

        public bool IsOpen(string code)
        {
            mValves = mValves ?? ValveData.GetValves();
            // Register index is the relay number minus one. The valve map is read once, on first
            // use.
            return mBoard[mValves[code] - 1] == 1;
        }

        public void Dispose()
        {
            mIsRun = false;
            mThread.Join();
        }
    }

    /// <summary>
    /// One core for the whole run, started as the program starts it, its three serial devices
    /// pointed at the stand-ins; operation waits set short. Stopped at the end with a process suspended,
    /// when every relay must be off and the inverter braked.
    /// </summary>
    public class CoreFixture : IDisposable
    {
        public ModbusSlave Board = new ModbusSlave(true);
        public ModbusSlave Scale = new ModbusSlave();
        public ModbusSlave Inverter = new ModbusSlave();
        public Tank Tank;

        public CoreFixture()
        {
            Environment.SetEnvironmentVariable("LIQUID_PING_HOST", "127.0.0.1");
            // Each run starts from a fresh database. File.Delete does not throw when the file is
            // absent.
            File.Delete(DataManager.Filename);
            CoreManager.Init();
            // The tank's thread calls IsOpen at once, which reads ValveData, so the core must be
            // initialised first.
            Tank = new Tank(Board, Scale);
            CoreManager.Start();

            // The list order is board, scale, inverter. UpdateConfig and UpdateCom then rebuild
            // the devices on these ports.
            var coms = ComData.GetList();
            coms[0].Com = Board.PortName;
            coms[1].Com = Scale.PortName;
            coms[2].Com = Inverter.PortName;
            coms.ForEach(ComData.ToEdit);
            ConfigData.UpdateValue(ConfigData.INVERTER_ID, coms[2].Id);
            var opts = OptData.GetAll();
            opts.ForEach(t => t.WaitSecond = 0.2);
            OptData.Update(opts);
            DeviceManager.UpdateConfig();
            DeviceManager.UpdateCom();
            Assert.True(DeviceTests.Until(() => Connected(), 10000));
        }

        public static bool Connected()
        {
            try
            {
                // Devices may be absent or being rebuilt while this polls, so a throw counts as
                // not connected.
                return DeviceManager.GetCtrl().IsConnect && DeviceManager.GetInverter().IsConnect && !DeviceManager.GetScale().IsFault;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>before each test: past the licence, the tank flowing, no operation running</summary>
        public void Ready()
        {
            NetManager.IsKey = true;
            Tank.IsFrozen = false;
            Assert.True(DeviceTests.Until(() => !OptManager.IsWork && !OptManager.IsWorking));
        }

        /// <summary>sets the tank's weight and waits for the scale to read it</summary>
        public void SetWeight(double weight)
        {
            Tank.Weight = weight;
            Assert.True(DeviceTests.Until(() => DeviceManager.GetScale().Weight == weight));
        }

        /// <summary>the board's writes of these valves since a count of writes: code and 1 open, 0 closed</summary>
        public string RelayWrites(int since, params string[] codes)
        {
            // Writes are keyed by register, one less than the relay number. For example, FERMENT
            // with a first value of 1 gives FERMENT1.
            var nums = codes.Select(c => ValveData.GetNum(c) - 1).ToList();
            lock (Board.Writes)
            {
                return string.Join(" ", Board.Writes.Skip(since).Where(w => nums.Contains(w.Key))
                    .Select(w => codes[nums.IndexOf(w.Key)] + w.Value[0]));
            }
        }

        /// <summary>relay registers 0-47 of the board</summary>
        public IEnumerable<int> OpenRelays()
        {
            // Returns relay numbers, 1 to 48, not register indexes.
            return Enumerable.Range(0, 48).Where(r => Board[r] == 1).Select(r => r + 1);
        }

        public void Dispose()
        {
            NetManager.IsKey = true;
            // A suspended process, the stirrer and one more relay are left on, so Stop has
            // something to switch off.
            AutoManager.StartAuto(LiquidCore.Auto.AutoKind.MakeFerment, new LiquidCore.Auto.MakeFermentAutoData { FeedWeight = 20, TotalWeight = 60 });
            AutoManager.Suspend();
            Assert.True(DeviceTests.Until(() => AutoManager.IsSuspend));
            ManualManager.StartStir();
            Board[20] = 1;
            CoreManager.Stop();
            Tank.Dispose();
            var braked = Inverter.Writes.Last().Value[0] == 1148;
            var open = OpenRelays().ToList();
            Board.Dispose();
            Scale.Dispose();
            Inverter.Dispose();
            if (open.Count > 0 || !braked)
            {
                throw new Exception("CoreManager.Stop left relays open or the inverter running");
            }
        }
    }

    [CollectionDefinition("core")]
    public class CoreCollection : ICollectionFixture<CoreFixture>
    {
    }
}
