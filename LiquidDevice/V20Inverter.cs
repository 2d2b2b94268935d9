/*
 * Controls an inverter over Modbus RTU by writing two-word commands to holding registers starting
 * at 99 on slave address 1. SpeedRun sends a preparatory pair on the first run after a stop or a
 * detected fault, tracked by mIsReady, followed by the run pair carrying the scaled frequency.
 * InertiaBrake clears mIsReady and sends the stop pair, and GetError reads register 53 for a fault
 * flag. Each operation locks the instance and uses a 500 ms read timeout. In ImitateMode with no
 * open port, it only updates the cached speed or error state.
 */
using System;
using Modbus.Device;

namespace LiquidDevice
{
    /// <summary>
    /// V20变频器项目
    /// </summary>
    public class V20Inverter : Inverter
    {
        /// <summary>
        /// 默认波特率
        /// </summary>
        public const int DEFAULT_BAUD = 9600;
        
        private const byte ADDR = 1;
        private const ushort RATE_START = 99;

        private const int TIME_OUT = 500;

        /// <summary>
        /// Set after a run command succeeds, and cleared by InertiaBrake and by a detected fault.
        /// </summary>
        private bool mIsReady;

        protected override void BeforeConnect()
        {
            base.BeforeConnect();
            Port.BaudRate = DEFAULT_BAUD;
        }

        /// <summary>
        /// 按频率运行
        /// </summary>
        /// <param name="speed"></param>
        /// <returns></returns>
        public override bool SpeedRun(int speed)
        {
            lock (this)
            {
                bool isResult = false;
                if (IsConnect == true)
                {
                    try
                    {
                        if (IsDebug == true)
                            SendLog("频率：" + speed);

                        var master = ModbusSerialMaster.CreateRtu(Port);
                        //读取超时时间500毫秒
                        master.Transport.ReadTimeout = TIME_OUT;

                        // The preparatory pair is written only while mIsReady is false. If that
                        // write throws, the run write is skipped and mIsReady stays false.
                        if (mIsReady == false)
                        {
                            master.WriteMultipleRegisters(ADDR, RATE_START, new ushort[] { 1150, 0 });
                        }

                        // Scales the frequency so 50 Hz maps to 16384, multiplying before the
                        // integer division. For example, 25 gives 25 * 16384 / 50 = 8192, and 1
                        // gives 327 after truncation.
                        master.WriteMultipleRegisters(ADDR, RATE_START, new ushort[] { 1151, (ushort)(speed * 16384 / 50) });

                        isResult = true;

                        mIsReady = true;


                    }
                    catch (Exception)
                    {
                        TimeoutError++;

                        if (IsDebug == true)
                            SendLog("运行出错");
                    }

                    if (isResult == true)
                    {
                        if (IsDebug == true)
                            SendLog("运行成功");

                        // Speed holds the last frequency the drive accepted, or the requested one
                        // in imitation mode.
                        mSpeed = speed;
                    }
                }
                else if (ImitateMode)
                {
                    mSpeed = speed;
                    isResult = true;
                }

                // Without a port or imitation mode the result is false, so IsFault becomes true.
                IsFault = !isResult;

                return isResult;
            }
        }

        /// <summary>
        /// 惯性停车
        /// </summary>
        /// <returns></returns>
        public override bool InertiaBrake()
        {
            lock (this)
            {
                bool isResult = false;
                // Cleared before the connection check, so even a failed stop makes the next
                // SpeedRun resend the preparatory pair.
                mIsReady = false;
                if (IsConnect == true)
                {
                    try
                    {
                        if (IsDebug == true)
                            SendLog("停止");

                        var master = ModbusSerialMaster.CreateRtu(Port);
                        //读取超时时间500毫秒
                        master.Transport.ReadTimeout = TIME_OUT;
                        master.WriteMultipleRegisters(ADDR, RATE_START, new ushort[] { 1148, 0 });

                        isResult = true;
                    }
                    catch (Exception)
                    {
                        TimeoutError++;

                        if (IsDebug == true)
                            SendLog("停止出错");
                    }

                    if (isResult == true)
                    {
                        if (IsDebug == true)
                            SendLog("停止成功");

                        // Speed drops to 0 only after the stop write succeeds.
                        mSpeed = 0;
                    }
                }
                else if (ImitateMode == true)
                {
                    mSpeed = 0;
                    isResult = true;
                }

                IsFault = !isResult;

                return isResult;
            }

        }

        /// <summary>
        /// 获取故障状态
        /// </summary>
        /// <returns></returns>
        public override bool GetError()
        {
            lock (this)
            {
                bool isResult = false;
                if (IsConnect == true)
                {
                    try
                    {
                        if (IsDebug == true)
                            SendLog("获取故障状态");

                        var master = ModbusSerialMaster.CreateRtu(Port);
                        //读取超时时间500毫秒
                        master.Transport.ReadTimeout = TIME_OUT;
                        // Only a value of exactly 1 in register 53 is treated as a fault.
                        var data = master.ReadHoldingRegisters(ADDR, 53, 1);
                        if (data[0] == 1)
                        {
                            IsError = true;
                            isResult = true;
                            // Forces the preparatory pair on the next SpeedRun after a fault.
                            mIsReady = false;
                            SendLog("故障");
                        }
                        else
                        {
                            // A non-fault reading leaves IsError as it was and returns false.
                            // These two status messages are logged even when IsDebug is off.
                            SendLog("无故障");
                        }

                    }
                    catch (Exception)
                    {
                        // Only a communication failure sets IsFault here, and a successful read
                        // does not clear it.
                        IsFault = true;
                        TimeoutError++;

                        if (IsDebug == true)
                            SendLog("通讯超时");
                    }

                }
                else if (ImitateMode == true)
                {
                    // In imitation mode the drive is reported healthy and the method returns
                    // false.
                    IsError = false;
                }

                return isResult;
            }
        }
    }
}
