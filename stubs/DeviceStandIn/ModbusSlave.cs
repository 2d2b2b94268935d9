// Stand-in for the machine's serial devices (the 48-relay board, the scale, the V20 inverter):
// a Modbus RTU slave at address 1 holding registers, answering functions 3, 6 and 16 on one end
// of a pseudo-terminal pair made with socat. The program opens the other end, PortName, as its COM port.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Modbus.Utility;

namespace DeviceStandIn
{
    public class ModbusSlave : IDisposable
    {
        public const byte ADDR = 1;
        private const int RELAY_ALL = 52;
        private const int RELAY_COUNT = 48;

        private readonly ushort[] mRegisters = new ushort[256];
        private readonly bool mIsRelayBoard;
        private readonly Process mSocat;
        private readonly SerialPort mPort;
        private readonly Thread mThread;
        private volatile bool mIsRun = true;

        /// <param name="isRelayBoard">writing register 52 sets the registers of relays 1-48 at once</param>
        public ModbusSlave(bool isRelayBoard = false)
        {
            mIsRelayBoard = isRelayBoard;
            var dir = Path.Combine(Path.GetTempPath(), "liquid-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var slaveEnd = Path.Combine(dir, "slave");
            PortName = Path.Combine(dir, "port");
            mSocat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={slaveEnd} pty,raw,echo=0,link={PortName}"));
            for (int i = 0; i < 100 && !(File.Exists(slaveEnd) && File.Exists(PortName)); i++)
            {
                Thread.Sleep(50);
            }
            mPort = new SerialPort(slaveEnd) { ReadTimeout = 200 };
            mPort.Open();
            mThread = new Thread(serve) { IsBackground = true };
            mThread.Start();
        }

        /// <summary>the path the program opens as its COM port</summary>
        public string PortName { get; private set; }

        /// <summary>no reply at all while set, as a device that is off</summary>
        public bool IsSilent { get; set; }

        /// <summary>every write received: start register and values</summary>
        public List<KeyValuePair<int, ushort[]>> Writes { get; } = new List<KeyValuePair<int, ushort[]>>();

        public ushort this[int register]
        {
            get { lock (mRegisters) return mRegisters[register]; }
            set { lock (mRegisters) mRegisters[register] = value; }
        }

        private void serve()
        {
            var frame = new byte[300];
            while (mIsRun)
            {
                try
                {
                    read(frame, 0, 2);
                    int length = frame[1] == 16 ? 7 : 6;
                    read(frame, 2, length - 2);
                    if (frame[1] == 16)
                    {
                        read(frame, 7, frame[6]);
                        length += frame[6];
                    }
                    read(frame, length, 2);
                    var crc = ModbusUtility.CalculateCrc(frame, length);
                    if (IsSilent || frame[0] != ADDR || frame[length] != (byte)crc || frame[length + 1] != (byte)(crc >> 8))
                    {
                        continue;
                    }
                    reply(answer(frame));
                }
                catch (TimeoutException)
                {
                }
                catch (Exception) when (!mIsRun)
                {
                }
            }
        }

        private byte[] answer(byte[] frame)
        {
            int function = frame[1];
            int start = frame[2] << 8 | frame[3];
            int count = frame[4] << 8 | frame[5];
            // Unlike the Modbus specification, which answers exception 3 for a read quantity of 0
            // or above 125 and for a function 16 byte count that does not match the quantity, this
            // checks only that the registers fit in its 256 and otherwise answers exception 2.
            if (function == 3 && start + count <= mRegisters.Length)
            {
                var data = new byte[3 + count * 2];
                data[2] = (byte)(count * 2);
                for (int i = 0; i < count; i++)
                {
                    data[3 + 2 * i] = (byte)(this[start + i] >> 8);
                    data[4 + 2 * i] = (byte)this[start + i];
                }
                return head(data, function);
            }
            if ((function == 6 && start < mRegisters.Length) || (function == 16 && start + count <= mRegisters.Length))
            {
                var values = new ushort[function == 6 ? 1 : count];
                for (int i = 0; i < values.Length; i++)
                {
                    int at = function == 6 ? 4 : 7 + 2 * i;
                    values[i] = (ushort)(frame[at] << 8 | frame[at + 1]);
                    write(start + i, values[i]);
                }
                lock (Writes) Writes.Add(new KeyValuePair<int, ushort[]>(start, values));
                var data = new byte[6];
                Array.Copy(frame, data, 6);
                return data;
            }
            // illegal function or address
            return head(new byte[] { 0, 0, (byte)(function == 3 || function == 6 || function == 16 ? 2 : 1) }, function | 0x80);
        }

        private void write(int register, ushort value)
        {
            if (mIsRelayBoard && register == RELAY_ALL)
            {
                for (int i = 0; i < RELAY_COUNT; i++)
                {
                    this[i] = value;
                }
            }
            this[register] = value;
        }

        private static byte[] head(byte[] data, int function)
        {
            data[0] = ADDR;
            data[1] = (byte)function;
            return data;
        }

        private void reply(byte[] data)
        {
            var crc = ModbusUtility.CalculateCrc(data, data.Length);
            var frame = new byte[data.Length + 2];
            data.CopyTo(frame, 0);
            frame[data.Length] = (byte)crc;
            frame[data.Length + 1] = (byte)(crc >> 8);
            mPort.Write(frame, 0, frame.Length);
        }

        private void read(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n = mPort.Read(buffer, offset, count);
                offset += n;
                count -= n;
            }
        }

        public void Dispose()
        {
            mIsRun = false;
            mThread.Join();
            mPort.Close();
            if (!mSocat.HasExited)
            {
                mSocat.Kill();
            }
            mSocat.WaitForExit();
        }
    }
}
