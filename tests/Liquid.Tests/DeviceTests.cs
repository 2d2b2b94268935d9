using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DeviceStandIn;
using LiquidDevice;
using Xunit;

namespace Liquid.Tests
{
    public class DeviceTests
    {
        /// <summary>waits up to 5 s for a condition that a device thread brings about</summary>
        public static bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            // Polls every 20 ms until the condition holds or time runs out, then evaluates it once
            // more. A condition that turns true at the deadline still passes, and that last result
            // is returned.
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(20);
            }
            return condition();
        }

        [Fact]
        public void ValveBoardSetsAndReadsItsRelays()
        {
            using (var device = new ModbusSlave(true))
            {
                var board = new RelayBoard();
                board.SetPortName(device.PortName);
                board.Connect();
                Assert.True(board.IsConnect);

                Assert.True(board.OpenNum(5));
                Assert.Equal(1, device[4]);
                // GetNumStatus and QueryNum must both report relay 5 as open.
                Assert.True(board.GetNumStatus(5));
                Assert.True(board.QueryNum(5));
                Assert.True(board.CloseNum(5));
                Assert.Equal(0, device[4]);
                Assert.False(board.GetNumStatus(5));

                Assert.True(board.OpenAllNum());
                Assert.All(Enumerable.Range(0, RelayBoard.NUM), r => Assert.Equal(1, device[r]));
                // Relay 48, at the top of the range just opened, reads open both ways.
                Assert.True(board.GetNumStatus(48) && board.QueryNum(48));
                Assert.True(board.CloseAllNum());
                Assert.False(board.QueryNum(1) || board.GetNumStatus(1));
                Assert.False(board.IsFault);
                board.DisConnect();
            }
        }

        [Fact]
        public void ScaleFollowsItsRegistersAndReportsJumps()
        {
            using (var device = new ModbusSlave())
            {
                // The weight is register 2 as the high word and register 3 as the low word, with
                // register 7 giving the decimal places: 1 × 65536 + 0x86A0 (34464) = 100000, and
                // 100000 / 10^3 = 100.
                device[2] = 1;
                device[3] = 0x86A0;
                device[7] = 3;
                var scale = new PollingScale();
                var errors = new List<string>();
                scale.ErrorLog += errors.Add;
                scale.SetPortName(device.PortName);
                scale.Connect();
                try
                {
                    Assert.True(Until(() => scale.Weight == 100));
                    // 0xFFFF gives 65536 + 65535 = 131071, which is 131.071. This step of about 31
                    // raises no error.
                    device[3] = 0xFFFF;
                    Assert.True(Until(() => scale.Weight == 131.071));
                    Assert.Empty(errors);
                    // A high word of 2 gives 196.607. That step of about 65.5 is logged as one
                    // jump, with both weights rounded to two places.
                    device[2] = 2;
                    Assert.True(Until(() => scale.Weight == 196.607 && errors.Count > 0));
                    Assert.Equal(new[] { "跳称：131.07KG到196.61KG" }, errors);
                    Assert.False(scale.IsFault);

                    device.IsSilent = true;
                    Assert.True(Until(() => scale.IsFault && scale.TimeoutError >= 2));
                    device.IsSilent = false;
                    Assert.True(Until(() => !scale.IsFault));
                }
                finally
                {
                    scale.DisConnect();
                    scale.Abort();
                }
            }
        }

        [Fact]
        public void InverterRunsBrakesAndReadsItsFault()
        {
            using (var device = new ModbusSlave())
            {
                var inverter = new V20Inverter();
                inverter.SetPortName(device.PortName);
                inverter.Connect();

                // Speed is scaled so 50 maps to 16384, with truncation: 30 gives 9830 and 20 gives
                // 6553. Only the first run writes 1150 first. The brake writes 1148 and resets
                // Speed to 0.
                Assert.True(inverter.SpeedRun(30));
                Assert.True(inverter.SpeedRun(20));
                Assert.Equal(20, inverter.Speed);
                Assert.True(inverter.InertiaBrake());
                Assert.Equal(0, inverter.Speed);
                Assert.Equal(new[] { "99:1150,0", "99:1151,9830", "99:1151,6553", "99:1148,0" },
                    device.Writes.Select(w => w.Key + ":" + string.Join(",", w.Value)));

                Assert.False(inverter.GetError());
                Assert.False(inverter.IsError);
                // GetError reads a nonzero register 53 as a fault and also sets IsError.
                device[53] = 1;
                Assert.True(inverter.GetError());
                Assert.True(inverter.IsError);
                inverter.DisConnect();
            }
        }

        [Fact]
        public void BoardThatMissesARequestIsAskedAgain()
        {
            using (var device = new ModbusSlave(true) { IsSilent = true })
            {
                var board = new RelayBoard();
                board.SetPortName(device.PortName);
                board.Connect();
                System.Threading.Tasks.Task.Delay(300).ContinueWith(t => device.IsSilent = false);
                Assert.True(board.OpenNum(1));
                Assert.Equal(1, device[0]);
                Assert.False(board.IsFault);
                board.DisConnect();
            }
        }

        [Fact]
        public void DeviceThatDoesNotAnswerIsAFault()
        {
            using (var device = new ModbusSlave(true) { IsSilent = true })
            {
                var board = new RelayBoard();
                board.SetPortName(device.PortName);
                board.Connect();
                // While the device stays silent, every call fails. After three failed calls,
                // TimeoutError reads 2.
                Assert.False(board.OpenNum(1));
                Assert.False(board.GetNumStatus(1));
                Assert.True(board.IsFault);
                Assert.False(board.CloseAllNum());
                Assert.Equal(2, board.TimeoutError);

                var inverter = new V20Inverter();
                inverter.SetPortName(device.PortName);
                board.DisConnect();
                inverter.Connect();
                Assert.False(inverter.SpeedRun(30));
                Assert.True(inverter.IsFault);
                // A failed run leaves Speed at 0.
                Assert.Equal(0, inverter.Speed);
                inverter.DisConnect();
            }

            var missing = new RelayBoard();
            // A port that cannot be opened sets Error and counts one connect error, and later
            // commands fail.
            missing.SetPortName("/nonexistent/port");
            missing.Connect();
            Assert.Equal("无法连接", missing.Error);
            Assert.Equal(1, missing.ConnectError);
            Assert.False(missing.OpenNum(1));
        }
    }
}
