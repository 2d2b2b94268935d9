/*
 * xUnit tests that run the automatic processes on the CoreFixture of simulated devices. They cover
 * the weight calculations and full runs of feed and ferment making, checked by the weight added
 * through each valve and the order of relay writes. They also cover an alarm that suspends a run
 * followed by recover, skip and end, the timing scheduler, and the public-key decryption in Utils.
 * Tests in the core collection run one after another, and each test that changes ConfigData sets
 * the value back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using LiquidCore;
using LiquidCore.Auto;
using LiquidData;
using LiquidData.Models;
using Xunit;

using static Liquid.Tests.DeviceTests;

namespace Liquid.Tests
{
    [Collection("core")]
    public class AutoTests
    {
        private readonly CoreFixture mCore;

        /// <summary>
        /// Readies the fixture and clears its per-valve record of added weight, so AssertAdded
        /// counts only the current test's run.
        /// </summary>
        public AutoTests(CoreFixture core)
        {
            mCore = core;
            mCore.Ready();
            mCore.Tank.Added.Clear();
        }

        /// <summary>
        /// StartAuto returns null when it starts and a message otherwise. The auto appears on
        /// AutoManager.Auto only afterwards, so this waits for it. A kind that does not match T
        /// gives null from the cast.
        /// </summary>
        private T Started<T>(object data, AutoKind kind, int mode = 0) where T : class, IAuto
        {
            Assert.Null(AutoManager.StartAuto(kind, data, mode));
            Assert.True(Until(() => AutoManager.Auto != null));
            return AutoManager.Auto as T;
        }

        private void AssertAdded(string code, double weight)
        {
            // Accepts the target up to 8 above it, nothing below.
            Assert.InRange(mCore.Tank.Added.GetValueOrDefault(code), weight, weight + 8);
        }

        [Fact]
        public void CalcWorksOutBothModesAndTheFerment()
        {
            // Mode 0, per the asserts: feed 100 at scale 3 asks for 300 of liquid, all of it
            // ferment since 400 was offered. FermentWeight becomes 300, water 0 and total 400.
            var mode1 = new MakeFeedAuto { Data = new MakeFeedAutoData { FeedWeight = 100, Scale = 3, FermentWeight = 400 } };
            mode1.Calc();
            Assert.Equal((300, 0, 400, false), (mode1.Data.FermentWeight, mode1.WaterWeight, mode1.TotalWeight, mode1.IsWeightOver));

            // Mode 1 multiplies each per-unit amount by Num and halves it: feed 100×1/2 = 50,
            // ferment 100×1.5/2 = 75, water 100×3.3/2 = 165. Scale is (75+165)/50 = 4.8 and the
            // total 290. Num 400 raises the total to 1160, above the configured capacity.
            var mode2 = new MakeFeedAuto { Mode = 1, Data2 = new MakeFeedAuto2Data { Num = 100, FeedJin = 1, FermentJin = 1.5, WaterJin = 3.3, MixMinute = 4, AutoTransport = true } };
            mode2.Calc();
            Assert.Equal((50, 75, 165, 4.8, 290), (mode2.Data.FeedWeight, mode2.Data.FermentWeight, mode2.WaterWeight, mode2.Data.Scale, mode2.TotalWeight));
            Assert.True(mode2.Data.AutoTransport && mode2.Data.MixMinute == 4 && !mode2.IsWeightOver);
            mode2.Data2.Num = 400;
            mode2.Calc();
            Assert.True(mode2.IsWeightOver);

            // 1001 − 50 = 951 of water and 951/50 = 19.02, rounded to 19. A feed of 0 gives a
            // Scale of 0.
            var ferment = new MakeFermentAuto { Data = new MakeFermentAutoData { FeedWeight = 50, TotalWeight = 1001 } };
            ferment.Calc();
            Assert.Equal((951, 19, true), (ferment.WaterWeight, ferment.Scale, ferment.IsWeightOver));
            ferment.Data.FeedWeight = 0;
            ferment.Calc();
            Assert.Equal(0, ferment.Scale);
        }

        [Fact]
        public void MakeFeedModeOneRunsEveryStep()
        {
            ConfigData.UpdateValue(ConfigData.WATER_REFLUX, 1);
            mCore.SetWeight(30);
            // Board writes before this point are left out of RelayWrites.
            int since = mCore.Board.Writes.Count;
            var data = new MakeFeedAutoData { FeedWeight = 20, Scale = 3, FermentWeight = 20, MixMinute = 0.05, AutoTransport = true, FermentStir = true };
            var auto = Started<MakeFeedAuto>(MakeFeedAutoData.GetObject(data.GetData()), AutoKind.MakeFeed);
            // While an auto runs, manual groups and a second auto are refused with these messages.
            Assert.Equal("先暂停自动功能", ManualManager.Start(OptData.GROUP_WATER));
            Assert.Equal("自动功能正在运行中", AutoManager.StartAuto(AutoKind.MakeFerment, new MakeFermentAutoData()));

            Assert.True(Until(() => !AutoManager.IsRunning, 60000));
            ConfigData.UpdateValue(ConfigData.WATER_REFLUX, 0);
            Assert.Equal(MakeFeedAutoStep.结束, auto.Step);
            // Feed 20 at scale 3 is 60 of liquid, here 20 of ferment and 40 of water.
            AssertAdded(ValveData.CODE_WATER, 40);
            AssertAdded(ValveData.CODE_FERMENT, 20);
            AssertAdded(ValveData.CODE_IN, 20);
            Assert.InRange(mCore.Tank.Weight, 0, 20);
            Assert.True(Until(() => !mCore.OpenRelays().Any()));
            // The exact order of water, backflow, ferment and transport relay switching over the
            // whole run.
            Assert.Equal("WATER1 WATER0 BACKFLOW1 BACKFLOW0 FERMENT1 BACKFLOW1 FERMENT0 BACKFLOW0 BACKFLOW1 BACKFLOW0 BACKFLOW1 BACKFLOW0 TRANSPORT1 TRANSPORT0",
                mCore.RelayWrites(since, ValveData.CODE_WATER, ValveData.CODE_BACKFLOW, ValveData.CODE_FERMENT, ValveData.CODE_TRANSPORT));
            Assert.Equal("FERMENT0_STIR1 FERMENT1_STIR1 FERMENT0_STIR0 FERMENT1_STIR0",
                mCore.RelayWrites(since, ValveData.CODE_FERMENT0_STIR, ValveData.CODE_FERMENT1_STIR, ValveData.CODE_FERMENT2_STIR));
            Assert.StartsWith("STIR1 STIR0", mCore.RelayWrites(since, ValveData.CODE_STIR));
        }

        [Fact]
        public void MakeFeedModeTwoRunsEveryStep()
        {
            ConfigData.UpdateValue(ConfigData.FERMENT_TANK_STIR, true);
            mCore.SetWeight(30);
            int since = mCore.Board.Writes.Count;
            var data = new MakeFeedAuto2Data { Num = 20, FeedJin = 2, FermentJin = 1, WaterJin = 4, MixMinute = 0, AutoTransport = false, FermentStir = false };
            // Num 20 gives feed 20×2/2 = 20, ferment 10, water 40 and Scale (10+40)/20 = 2.5.
            var auto = Started<MakeFeedAuto>(MakeFeedAuto2Data.GetObject(data.GetData()), AutoKind.MakeFeed, 1);

            Assert.True(Until(() => !AutoManager.IsRunning, 60000));
            ConfigData.UpdateValue(ConfigData.FERMENT_TANK_STIR, false);
            Assert.Equal((20, 10, 40, 2.5), (auto.Data.FeedWeight, auto.Data.FermentWeight, auto.WaterWeight, auto.Data.Scale));
            AssertAdded(ValveData.CODE_WATER, 40);
            AssertAdded(ValveData.CODE_FERMENT, 10);
            AssertAdded(ValveData.CODE_IN, 20);
            // Without transport the tank keeps its 30 plus the 70 added, so 100, with room for
            // overshoot.
            Assert.InRange(mCore.Tank.Weight, 100, 115);
            Assert.True(Until(() => !mCore.OpenRelays().Any()));
            Assert.Equal("STIR1 STIR0 STIR1 STIR0", mCore.RelayWrites(since, ValveData.CODE_STIR, ValveData.CODE_FERMENT0_STIR));
            // With AutoTransport false the transport relay is never written.
            Assert.Equal("", mCore.RelayWrites(since, ValveData.CODE_TRANSPORT));
        }

        [Fact]
        public void MakeFermentRunsEveryStep()
        {
            mCore.SetWeight(0);
            // Total 60 less feed 20 leaves 40 of water, a Scale of 2. StirMinute 0 makes the
            // backflow step's run time zero.
            var auto = Started<MakeFermentAuto>(new MakeFermentAutoData { FeedWeight = 20, TotalWeight = 60, StirMinute = 0 }, AutoKind.MakeFerment);

            Assert.True(Until(() => !AutoManager.IsRunning, 60000));
            Assert.Equal(MakeFermentAutoStep.结束, auto.Step);
            Assert.Equal((40, 2), (auto.WaterWeight, auto.Scale));
            AssertAdded(ValveData.CODE_WATER, 40);
            AssertAdded(ValveData.CODE_IN, 20);
            Assert.True(Until(() => !mCore.OpenRelays().Any()));
        }

        [Fact]
        public void AlarmSuspendsAndTheProcessRecoversSkipsAndEnds()
        {
            // The water alarm is set to 1 and the fixture tank frozen, so the run is expected to
            // suspend on an alarm with the step still at 加水. finally puts the alarm back to 20.
            ConfigData.UpdateValue(ConfigData.ALARM_WATER, 1);
            mCore.Tank.IsFrozen = true;
            var auto = Started<MakeFermentAuto>(new MakeFermentAutoData { FeedWeight = 20, TotalWeight = 60, StirMinute = 1 }, AutoKind.MakeFerment);
            try
            {
                Assert.True(Until(() => auto.IsStart && mCore.Tank.IsOpen(ValveData.CODE_WATER)));
                Assert.True(Until(() => AutoManager.IsSuspend && auto.IsAlarmError));
                Assert.True(Until(() => !mCore.Tank.IsOpen(ValveData.CODE_WATER)));
                Assert.False(auto.IsStart);
                Assert.Equal(MakeFermentAutoStep.加水, auto.Step);

                mCore.Tank.IsFrozen = false;
                Assert.Equal("", AutoManager.Recover());
                Assert.True(Until(() => !auto.IsAlarmError && mCore.Tank.IsOpen(ValveData.CODE_WATER)));
                Assert.True(Until(() => auto.Step == MakeFermentAutoStep.加料 && auto.IsStart, 10000));
                // Skip advances at once: the step is already 开始加发酵水 on the next line.
                auto.Skip();
                Assert.Equal(MakeFermentAutoStep.开始加发酵水, auto.Step);
                Assert.True(Until(() => auto.IsStart && mCore.Tank.IsOpen(ValveData.CODE_STIR) && mCore.Tank.IsOpen(ValveData.CODE_BACKFLOW)));
                // StirMinute 1 puts NextTime 50 to 60 seconds ahead.
                Assert.InRange((auto.NextTime - DateTime.Now).TotalSeconds, 50, 60);
                AssertAdded(ValveData.CODE_WATER, 40);
                // Skipping cut the feed short, so less than its 20 went in.
                Assert.InRange(mCore.Tank.Added.GetValueOrDefault(ValveData.CODE_IN), 0, 19);
                Assert.Equal("", AutoManager.Suspend());
                Assert.True(Until(() => AutoManager.IsSuspend && !auto.IsStart));
            }
            finally
            {
                ConfigData.UpdateValue(ConfigData.ALARM_WATER, 20);
                Assert.Equal("", AutoManager.End());
            }
            // End stops the run, leaves no relay open and sets the inverter speed to 0.
            Assert.True(Until(() => !AutoManager.IsRunning && auto.IsEnd && !AutoManager.IsSuspend));
            Assert.True(Until(() => !mCore.OpenRelays().Any()));
            Assert.Equal(0, DeviceManager.GetInverter().Speed);
        }

        [Fact]
        public void TimingStartsFeedMakingAtItsMinuteUnlessSuspended()
        {
            // Near the end of a minute the test waits into the next one, so now below is not read
            // just before the minute turns.
            if (DateTime.Now.Second >= 57)
            {
                System.Threading.Thread.Sleep(4000);
            }
            // the scheduler runs again when started after a stop
            TimingManager.Stop();
            Assert.True(Until(() => !TimingManager.IsRun()));
            TimingManager.Start();
            System.Threading.Thread.Sleep(300);
            Assert.True(TimingManager.IsRun());

            // Minutes since midnight; a plan at now + 1 falls due in the coming minute.
            int now = DateTime.Now.Hour * 60 + DateTime.Now.Minute;
            var mode1 = new MakeFeedAutoData { FeedWeight = 20, Scale = 3, FermentWeight = 20, MixMinute = 1 };
            var mode2 = new MakeFeedAuto2Data { Num = 10, FeedJin = 2, FermentJin = 1, WaterJin = 4, MixMinute = 1 };
            // While the scheduler is suspended, the due plan becomes next, is passed over within
            // 65 seconds and starts nothing.
            TimingManager.Suspend();
            int suspended = TimingData.ToAdd(new TimingModel { StartTime = now + 1, AutoMode = 0, Auto = mode1.GetData() });
            TimingManager.Update();
            Assert.True(Until(() => TimingManager.GetNext()?.Id == suspended));
            Assert.True(Until(() => TimingManager.GetNext() == null, 65000));
            Assert.False(AutoManager.IsRunning);

            TimingManager.Recover();
            // a plan whose data does not read is passed over and logged; the next one runs
            int broken = TimingData.ToAdd(new TimingModel { StartTime = now + 2, AutoMode = 0 });
            int running = TimingData.ToAdd(new TimingModel { StartTime = now + 2, AutoMode = 1, Auto = mode2.GetData() });
            TimingManager.Update();
            try
            {
                Assert.True(Until(() => AutoManager.Auto != null, 65000));
                var auto = AutoManager.Auto as MakeFeedAuto;
                Assert.Equal((AutoKind.MakeFeed, 1, 10, 4.0), (AutoManager.Kind, auto.Mode, auto.Data2.Num, auto.Data2.WaterJin));
                Assert.Contains(LogData.GetPage(1, 50), t => t.Text == "定时制作液态料失败");
            }
            finally
            {
                // The plans are removed with the scheduler suspended and the auto ended.
                TimingManager.Suspend();
                AutoManager.End();
                TimingData.ToDelete(suspended);
                TimingData.ToDelete(broken);
                TimingData.ToDelete(running);
                Assert.True(Until(() => !AutoManager.IsRunning && !mCore.OpenRelays().Any()));
            }
        }
    }

    public class UtilsTests
    {
        [Fact]
        public void KeyEncryptedWithThePrivateKeyIsReadWithThePublicOne()
        {
            // Builds the cipher by hand. The 161-byte message splits into blocks of 117 and 44
            // bytes. Each block is padded to 128 bytes as 00 01, then 8 or 81 FF bytes, then 00,
            // then the data. Each is then raised to the private exponent d and left-padded with
            // zeros to 128 bytes.
            using (var rsa = RSA.Create(1024))
            {
                var key = rsa.ExportParameters(true);
                var modulus = new BigInteger(key.Modulus, true, true);
                var d = new BigInteger(key.D, true, true);
                var message = Encoding.UTF8.GetBytes("{\"uuid\":\"" + new string('7', 150) + "\"}");
                var cipher = message.Chunk(117).SelectMany(chunk =>
                {
                    var block = new byte[128];
                    block[1] = 1;
                    Array.Fill(block, (byte)0xFF, 2, 128 - 3 - chunk.Length);
                    chunk.CopyTo(block, 128 - chunk.Length);
                    var c = BigInteger.ModPow(new BigInteger(block, true, true), d, modulus).ToByteArray(true, true);
                    return new byte[128 - c.Length].Concat(c);
                }).ToArray();
                var pem = rsa.ExportSubjectPublicKeyInfoPem();

                Assert.Equal(message, Utils.decryptByPublicKey(Convert.ToBase64String(cipher), pem));
                // A flipped bit in the first block spoils its decrypted padding. Then 100 bytes
                // are not a whole block, so the length check throws.
                cipher[5] ^= 1;
                Assert.Throws<CryptographicException>(() => Utils.decryptByPublicKey(Convert.ToBase64String(cipher), pem));
                Assert.Throws<CryptographicException>(() => Utils.decryptByPublicKey(Convert.ToBase64String(cipher, 0, 100), pem));
            }
        }
    }
}
