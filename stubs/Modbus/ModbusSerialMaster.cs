// Stand-in for NModbus4 (not served by the registry): a Modbus RTU master writing frames with
// CRC-16 to the SerialPort it is given and reading the replies; a timeout or a bad reply is sent
// again Transport.Retries times, then thrown to the caller, as is an exception reply.
using System;
using System.IO;
using System.IO.Ports;
using Modbus.IO;
using Modbus.Utility;

namespace Modbus.IO
{
    public class ModbusTransport
    {
        /// <summary>milliseconds to wait for a reply</summary>
        public int ReadTimeout { get; set; } = 1000;

        /// <summary>times a request is sent again after a timeout or a reply that fails its check</summary>
        public int Retries { get; set; } = 3;
    }
}

namespace Modbus.Utility
{
    public static class ModbusUtility
    {
        public static uint GetUInt32(ushort highOrderValue, ushort lowOrderValue)
        {
            return (uint)highOrderValue << 16 | lowOrderValue;
        }

        /// <summary>CRC-16/MODBUS of the frame, low byte first on the wire</summary>
        public static ushort CalculateCrc(byte[] data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}

namespace Modbus.Device
{
    public class ModbusSerialMaster
    {
        private readonly SerialPort mPort;

        private ModbusSerialMaster(SerialPort port)
        {
            mPort = port;
        }

        public ModbusTransport Transport { get; } = new ModbusTransport();

        public static ModbusSerialMaster CreateRtu(SerialPort serialPort)
        {
            return new ModbusSerialMaster(serialPort);
        }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            var reply = request(slaveAddress, 3, new[] { hi(startAddress), lo(startAddress), hi(numberOfPoints), lo(numberOfPoints) });
            var data = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
            {
                data[i] = (ushort)(reply[3 + 2 * i] << 8 | reply[4 + 2 * i]);
            }
            return data;
        }

        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            request(slaveAddress, 6, new[] { hi(registerAddress), lo(registerAddress), hi(value), lo(value) });
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            var body = new byte[5 + data.Length * 2];
            body[0] = hi(startAddress);
            body[1] = lo(startAddress);
            body[2] = hi((ushort)data.Length);
            body[3] = lo((ushort)data.Length);
            body[4] = (byte)(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                body[5 + 2 * i] = hi(data[i]);
                body[6 + 2 * i] = lo(data[i]);
            }
            request(slaveAddress, 16, body);
        }

        private static byte hi(ushort value)
        {
            return (byte)(value >> 8);
        }

        private static byte lo(ushort value)
        {
            return (byte)value;
        }

        /// <summary>sends one request, again after a timeout or a bad reply, and returns the whole checked reply</summary>
        private byte[] request(byte slave, byte function, byte[] body)
        {
            var frame = new byte[body.Length + 4];
            frame[0] = slave;
            frame[1] = function;
            body.CopyTo(frame, 2);
            var crc = ModbusUtility.CalculateCrc(frame, frame.Length - 2);
            frame[frame.Length - 2] = lo(crc);
            frame[frame.Length - 1] = hi(crc);

            byte[] reply;
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    reply = transfer(frame);
                    break;
                }
                catch (Exception e) when ((e is TimeoutException || e is IOException) && attempt < Transport.Retries)
                {
                }
            }
            if ((reply[1] & 0x80) != 0)
            {
                throw new IOException("Modbus exception reply, code " + reply[2]);
            }
            return reply;
        }

        /// <summary>sends the frame once and returns the whole reply, its CRC and request checked</summary>
        private byte[] transfer(byte[] frame)
        {
            byte slave = frame[0];
            byte function = frame[1];
            mPort.ReadTimeout = Transport.ReadTimeout;
            mPort.DiscardInBuffer();
            mPort.Write(frame, 0, frame.Length);

            var reply = new byte[256];
            read(reply, 0, 3);
            int length;
            if ((reply[1] & 0x80) != 0)
            {
                length = 5;
            }
            else if (reply[1] == 3)
            {
                length = 5 + reply[2];
            }
            else
            {
                length = 8;
            }
            read(reply, 3, length - 3);
            var crc = ModbusUtility.CalculateCrc(reply, length - 2);
            if (reply[length - 2] != lo(crc) || reply[length - 1] != hi(crc))
            {
                throw new IOException("Modbus reply with a bad CRC");
            }
            if (reply[0] != slave || (reply[1] & 0x7F) != function)
            {
                throw new IOException("Modbus reply to another request");
            }
            return reply;
        }

        /// <summary>reads count bytes, throwing TimeoutException when they do not come in time</summary>
        private void read(byte[] buffer, int offset, int count)
        {
            var deadline = DateTime.Now.AddMilliseconds(Transport.ReadTimeout);
            while (count > 0)
            {
                if (DateTime.Now > deadline)
                {
                    throw new TimeoutException("Modbus reply timed out");
                }
                int n = mPort.Read(buffer, offset, count);
                offset += n;
                count -= n;
            }
        }
    }
}
