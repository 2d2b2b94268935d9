using System;
using System.Linq;
using System.Threading;
using LiquidCore;
using LiquidData;
using Xunit;

using static Liquid.Tests.DeviceTests;

namespace Liquid.Tests
{
    [Collection("core")]
    public class CoreTests
    {
        private readonly CoreFixture mCore;

        /// <summary>
        /// xUnit builds a new instance for each test and hands it the one fixture of the "core"
        /// collection, so Ready runs before every test: the key is set, the tank flows and no
        /// operation is still running.
        /// </summary>
        public CoreTests(CoreFixture core)
        {
            mCore = core;
            mCore.Ready();
        }

        [Fact]
        public void StartBuildsTheDevicesAndAComChangeRebuildsThem()
        {
            mCore.SetWeight(42.5);
            Assert.True(DeviceManager.HasInverter());
            Assert.IsType<LiquidDevice.PollingScale>(DeviceManager.GetScale());
            Assert.IsType<LiquidDevice.V20Inverter>(DeviceManager.GetInverter());

            var scale = DeviceManager.GetScale();
            // UpdateCom with unchanged ports still replaces the devices: the old scale object ends
            // disconnected and a new one must read the same weight.
            DeviceManager.UpdateCom();
            Assert.True(Until(() => CoreFixture.Connected() && DeviceManager.GetScale() != scale));
            Assert.False(scale.IsConnect);
            Assert.True(Until(() => DeviceManager.GetScale().Weight == 42.5));
        }

        [Fact]
        public void UnregisteredCoreRefusesAndABadKeyStaysRefused()
        {
            NetManager.IsKey = false;
            // Without the key, every manual and automatic start is refused with the same message,
            // even a manual stop, and nothing starts running.
            Assert.Equal("未注册", ManualManager.Start(OptData.GROUP_WATER));
            Assert.Equal("未注册", ManualManager.Stop());
            Assert.Equal("未注册", AutoManager.StartAuto(LiquidCore.Auto.AutoKind.MakeFerment, new LiquidCore.Auto.MakeFermentAutoData()));
            Assert.False(AutoManager.IsRunning || ManualManager.IsRunning);

            ConfigData.UpdateValue(ConfigData.REGISTER_INFO, "{\"username\":\"farm\",\"password\":\"pwd\"}");
            ConfigData.UpdateValue(ConfigData.REGISTER_KEY, Convert.ToBase64String(new byte[128]));
            // Storing both settings is enough for the core to notice the registration on its own.
            // The account name is then read from the stored info.
            Assert.True(Until(() => NetManager.IsRegister));
            // The pause gives the key check time to run. The stored key is not accepted, so IsKey
            // must still be false afterwards.
            Thread.Sleep(2500);
            Assert.Equal("farm", NetManager.Account);
            Assert.False(NetManager.IsKey);

            // ClearRegister blanks both settings rather than removing them, and it drops the
            // registered state.
            NetManager.ClearRegister();
            Assert.Equal("", ConfigData.GetOne(ConfigData.REGISTER_KEY));
            Assert.Equal("", ConfigData.GetOne(ConfigData.REGISTER_INFO));
            Assert.False(NetManager.IsRegister);
            // Set back so later tests on the shared core are not refused.
            NetManager.IsKey = true;
        }

        [Fact]
        public void ManualGroupsRunTheirSequenceAndRefuseASecond()
        {
            var water = OptData.GetList(OptData.GROUP_WATER, OptData.TYPE_START)[0];
            // A one-second wait keeps the water group busy long enough to observe IsWorking and to
            // have a second group refused.
            water.WaitSecond = 1;
            OptData.Update(water);
            try
            {
                Assert.Equal("", ManualManager.Start(OptData.GROUP_WATER));
                Assert.True(Until(() => mCore.Tank.IsOpen(ValveData.CODE_WATER)));
                Assert.True(OptManager.IsWorking);
                // While one group is working, another start returns a refusal message instead of
                // an empty string.
                Assert.Equal("正在执行加水", ManualManager.Start(OptData.GROUP_BACKFLOW));
                Assert.True(Until(() => !OptManager.IsWorking));

                // The first Stop succeeds with an empty string. A second Stop finds no manual run
                // and returns a message.
                Assert.Equal("", ManualManager.Stop());
                Assert.Equal("手动未执行", ManualManager.Stop());
                Assert.True(Until(() => !mCore.Tank.IsOpen(ValveData.CODE_WATER)));
                // Even after the stop, another group is refused until the stopped group's wait has
                // run out, and CanOpt then turns true.
                Assert.Equal("加水操作延时未完成", ManualManager.Start(OptData.GROUP_BACKFLOW));
                Assert.True(Until(() => OptManager.CanOpt(OptData.GROUP_BACKFLOW)));
            }
            finally
            {
                // Restored to the fixture's short wait so the other tests are not slowed.
                water.WaitSecond = 0.2;
                OptData.Update(water);
            }
        }

        [Fact]
        public void TransportStopsItselfAtTankLow()
        {
            // From 40, the tank drains 1 every 50 ms while TRANSPORT and PUMP are open. The run
            // must end by itself within 10 s, with the weight left between 0 and 20.
            mCore.SetWeight(40);
            // Only writes logged after this count belong to this run.
            int since = mCore.Board.Writes.Count;
            Assert.Equal("", ManualManager.Start(OptData.GROUP_TRANSPORT));
            Assert.True(Until(() => !ManualManager.IsRunning, 10000));
            Assert.True(Until(() => OptManager.CanOpt(OptData.GROUP_WATER)));
            Assert.InRange(mCore.Tank.Weight, 0, 20);
            // The valves open in the order OUT, TRANSPORT, PUMP, and close in the order PUMP, OUT,
            // TRANSPORT.
            Assert.Equal("OUT1 TRANSPORT1 PUMP1 PUMP0 OUT0 TRANSPORT0",
                mCore.RelayWrites(since, ValveData.CODE_OUT, ValveData.CODE_TRANSPORT, ValveData.CODE_PUMP));
        }

        [Fact]
        public void StirrersStartAndStop()
        {
            int since = mCore.Inverter.Writes.Count;
            ManualManager.StartStir();
            Assert.True(ManualManager.IsStir);
            Assert.True(mCore.Tank.IsOpen(ValveData.CODE_STIR));
            Assert.Equal(30, DeviceManager.GetInverter().Speed);
            // Speed is sent scaled so that 50 maps to 16384. In integer arithmetic 30 × 16384 / 50
            // = 9830, written after 1151.
            Assert.Equal(new ushort[] { 1151, 30 * 16384 / 50 }, mCore.Inverter.Writes.Skip(since).Last().Value);
            ManualManager.StopStir();
            Assert.False(ManualManager.IsStir);
            Assert.False(mCore.Tank.IsOpen(ValveData.CODE_STIR));
            // Stopping ends with a 1148 write, the same value the fixture checks at shutdown.
            Assert.Equal(1148, mCore.Inverter.Writes.Last().Value[0]);

            ManualManager.StartFermentStir0();
            ManualManager.StartFermentStir1();
            ManualManager.StartFermentStir2();
            ManualManager.StartFermentStir3();
            Assert.True(ManualManager.IsFermentStir0 && ManualManager.IsFermentStir1 && ManualManager.IsFermentStir2 && ManualManager.IsFermentStir3);
            // The four ferment stirrers sit on relays 10 to 13, numbered from 1 as OpenRelays
            // reports them.
            Assert.Equal(new[] { 10, 11, 12, 13 }, mCore.OpenRelays());
            ManualManager.StopFermentStir0();
            ManualManager.StopFermentStir1();
            ManualManager.StopFermentStir2();
            ManualManager.StopFermentStir3();
            Assert.False(ManualManager.IsFermentStir0 || ManualManager.IsFermentStir1 || ManualManager.IsFermentStir2 || ManualManager.IsFermentStir3);
            Assert.Empty(mCore.OpenRelays());
        }

        [Fact]
        public void FermentTankAutoStirRunsPausesAndStops()
        {
            // Tank 1 starts with a 2-minute run and a 3-minute gap, as the NextTime ranges below
            // show.
            TaskManager.StartFermentAuto(1, 2, 3);
            // The list is indexed by tank number. Moving NextTime to now forces the next phase
            // change instead of waiting out the minutes.
            var fa = TaskManager.FermentAutoList[1];
            Assert.True(Until(() => ManualManager.IsFermentStir1 && fa.IsAuto));
            Assert.InRange((fa.NextTime - DateTime.Now).TotalMinutes, 1.9, 2);

            // the minutes are over: the gap
            fa.NextTime = DateTime.Now;
            Assert.True(Until(() => fa.IsGap && !ManualManager.IsFermentStir1));
            Assert.InRange((fa.NextTime - DateTime.Now).TotalMinutes, 2.9, 3);
            // the gap is over: it runs again
            fa.NextTime = DateTime.Now;
            Assert.True(Until(() => !fa.IsGap && ManualManager.IsFermentStir1));

            TaskManager.StopFermentAuto(1);
            Assert.True(Until(() => !fa.IsAuto && !ManualManager.IsFermentStir1));
            Assert.Empty(mCore.OpenRelays());

            // stopped just as a gap ends: it stays stopped
            TaskManager.StartFermentAuto(1, 2, 3);
            Assert.True(Until(() => fa.IsAuto));
            fa.NextTime = DateTime.Now;
            Assert.True(Until(() => fa.IsGap));
            fa.NextTime = DateTime.Now;
            TaskManager.StopFermentAuto(1);
            // A stop that arrives just as a gap ends must win. Once the stop request is consumed,
            // the 1.2 s pause lets the loop pass again, and nothing may have restarted.
            Assert.True(Until(() => !fa.ToStop));
            Thread.Sleep(1200);
            Assert.False(fa.IsAuto || fa.ToStart || ManualManager.IsFermentStir1);
        }
    }
}
