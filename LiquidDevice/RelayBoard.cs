/*
 * Drives a Modbus RTU relay board with 48 numbered channels and keeps a local record of which
 * channels it has switched. Each public operation locks the instance and builds an RTU master on
 * the shared Port with a 1000 ms read timeout. It then writes or reads one holding register at
 * slave address 1, where channel n maps to register n - 1. The mNumStatus cache changes only after
 * a write succeeds, or directly in ImitateMode when the port is not open. The switching operations
 * set IsFault to the inverse of their result.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Modbus.Utility;
using Modbus.IO;
using Modbus.Device;

namespace LiquidDevice
{
    /// <summary>
    /// 阀门控制板
    /// 50通道模块阀门控制板
    /// </summary>
    public class RelayBoard : SerialDevice
    {
        public const int DEFAULT_BAUD = 38400;
        public const int TIMEOUT = 1000;
        public const int ADDR = 1;

        /// <summary>
        /// Channels 1 to NUM form the range that OpenAllNum marks and getNumData packs.
        /// </summary>
        public const int NUM = 48;

        /// <summary>
        /// 增加该方法，用于设置连接前的特殊设置
        /// </summary>
        protected override void BeforeConnect()
        {
            base.BeforeConnect();
            // Called by SerialDevice.Connect on a freshly created port after the base defaults, so
            // this baud rate wins.
            Port.BaudRate = DEFAULT_BAUD;
        }




        //真实的编号对应的状态
        private Dictionary<int, bool> mNumStatus = new Dictionary<int, bool>();

        // 输入的真实状态
        private Dictionary<int, bool> mInputStatus = new Dictionary<int, bool>();

        /// <summary>
        /// 获取编号的状态
        /// </summary>
        /// <param name="num">编号</param>
        /// <returns></returns>
        public bool GetNumStatus(int num)
        {
            // Reports the cached state, not the board's. A channel that was never opened, or was
            // cleared by CloseAllNum, reads as false.
            return mNumStatus.ContainsKey(num) && mNumStatus[num];
        }

        /// <summary>
        /// 获取全部端口数据
        /// </summary>
        /// <returns></returns>
        private ushort[] getNumData()
        {
            // Three 16-bit words give 48 bits, one per channel.
            ushort[] data = new ushort[3];
            foreach (var item in mNumStatus)
            {
                // Channel n sits at bit (n - 1) % 16 of word (n - 1) / 16. For example, channel 18
                // gives pos 17, word 1, bit 1, so data[1] becomes 0x0002. Keys outside 1 to 48 are
                // skipped.
                var pos = item.Key - 1;
                if (pos >= 0 && pos < NUM)
                {
                    if (item.Value == true)
                        data[pos / 16] |= (ushort)(1 << (pos % 16));
                    else
                        data[pos / 16] &= (ushort)(~(1 << (pos % 16)));
                }
            }

            return data;
        }

        /// <summary>
        /// 打开编号
        /// </summary>
        /// <param name="num">编号</param>
        /// <returns></returns>
        public bool OpenNum(int num)
        {
            // Serialises every board operation on this instance, so two callers never interleave
            // requests on the port.
            lock (this)
            {
                bool isResult = false;
                if (IsConnect == true)
                {
                    try
                    {
                        var master = ModbusSerialMaster.CreateRtu(Port);
                        //读取超时时间1000毫秒
                        master.Transport.ReadTimeout = TIMEOUT;

                        // Writing 1 to register num - 1 switches the channel on. The cache is
                        // updated only if this write returns without an exception.
                        master.WriteSingleRegister(ADDR, (ushort)(num - 1), 1);

                        mNumStatus[num] = true;

                        isResult = true;
                    }
                    catch (Exception)
                    {
                        // A failed or timed-out request leaves the cache unchanged, and the method
                        // returns false.
                        TimeoutError++;
                    }
                }
                else if (ImitateMode == true)
                {
                    // Without an open port, imitation mode only updates the cache. If neither a
                    // port nor imitation mode is available, the result stays false.
                    mNumStatus[num] = true;
                    isResult = true;
                }

                // Every call overwrites IsFault, so one success clears an earlier fault.
                IsFault = !isResult;
                return isResult;
            }
        }

        /// <summary>
        /// 关闭编号
        /// </summary>
        /// <param name="num">编号</param>
        /// <returns></returns>
        public bool CloseNum(int num)
        {
            lock (this)
            {
                bool isResult = false;
                if (IsConnect == true)
                {
                    try
                    {
                        var master = ModbusSerialMaster.CreateRtu(Port);
                        //读取超时时间1000毫秒
                        master.Transport.ReadTimeout = TIMEOUT;
                        // Uses the same register as OpenNum, written with 0.
                        master.WriteSingleRegister(ADDR, (ushort)(num - 1), 0);
                        mNumStatus[num] = false;

                        isResult = true;
                    }
                    catch (Exception)
                    {
                        TimeoutError++;
                    }
                }
                else if (ImitateMode == true)
                {
                    mNumStatus[num] = false;
                    isResult = true;
                }

                IsFault = !isResult;

                return isResult;
            }

        }

        /// <summary>
        /// 关闭全部编号
        /// </summary>
        /// <returns></returns>
        public bool CloseAllNum()
        {
            lock (this)
            {
                bool isResult = false;
                if (IsConnect == true)
                {
                    try
                    {
                        var master = ModbusSerialMaster.CreateRtu(Port);
                        //读取超时时间1000毫秒
                        master.Transport.ReadTimeout = TIMEOUT;
                        // One write to register 52 switches every channel together. Emptying the
                        // cache afterwards makes GetNumStatus read every channel as off.
                        master.WriteSingleRegister(ADDR, 52, 0);

                        mNumStatus.Clear();

                        isResult = true;
                    }
                    catch (Exception)
                    {
                        TimeoutError++;
                    }
                }
                else if (ImitateMode == true)
                {
                    mNumStatus.Clear();
                    isResult = true;
                }

                IsFault = !isResult;

                return isResult;
            }
        }

        /// <summary>
        /// 打开全部编号
        /// </summary>
        /// <returns></returns>
        public bool OpenAllNum()
        {
            lock (this)
            {
                bool isResult = false;
                if (IsConnect == true)
                {
                    try
                    {
                        var master = ModbusSerialMaster.CreateRtu(Port);
                        //读取超时时间1000毫秒
                        master.Transport.ReadTimeout = TIMEOUT;
                        master.WriteSingleRegister(ADDR, 52, 1);

                        // Marks channels 1 to 48 as on, the same range that getNumData packs.
                        for (int i = 0; i < NUM; i++)
                        {
                            mNumStatus[i + 1] = true;
                        }

                        isResult = true;
                    }
                    catch (Exception)
                    {
                        TimeoutError++;
                    }
                }
                else if (ImitateMode == true)
                {
                    for (int i = 0; i < NUM; i++)
                    {
                        mNumStatus[i + 1] = true;
                    }

                    isResult = true;
                }

                IsFault = !isResult;

                return isResult;
            }
        }

        /// <summary>
        /// 查询编号状态
        /// </summary>
        /// <param name="num">编号</param>
        /// <returns></returns>
        public bool QueryNum(int num)
        {
            lock (this)
            {
                bool isResult = false;
                if (IsConnect == true)
                {
                    try
                    {
                        var master = ModbusSerialMaster.CreateRtu(Port);
                        //读取超时时间1000毫秒
                        master.Transport.ReadTimeout = TIMEOUT;

                        // Reads the board's live value for the channel, and only an exact 1 counts
                        // as on.
                        var data = master.ReadHoldingRegisters(ADDR, (ushort)(num - 1), 1);
                        if (data[0] == 1)
                            isResult = true;
                    }
                    catch (Exception)
                    {
                        TimeoutError++;
                    }
                }

                // Returns false on a timeout, when disconnected, and in imitation mode. Unlike the
                // switching operations, it neither updates the cache nor touches IsFault.
                return isResult;
            }
        }
    }
}
