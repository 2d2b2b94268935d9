/*
 * Polls a Modbus RTU weighing indicator on a background thread that the constructor starts at
 * once. Each pass builds an RTU master on the shared Port, reads six holding registers, converts
 * them into Weight, reports large jumps through SendErrorLog, sets IsFault, and then sleeps. Abort
 * stops the loop permanently.
 */
using Modbus.Device;
using Modbus.Utility;
using System;
using System.Threading;

namespace LiquidDevice
{
    /// <summary>
    /// Xk2称重器
    /// </summary>
    public class PollingScale: WeightScale
    {
        private const byte ADDR = 1;
        private const ushort DATA_START = 2;

        private const int TIME_OUT = 500;

        //字节长度
        private const ushort DATA_LEN = 6;

        /// <summary>
        /// 默认波特率
        /// </summary>
        private const int DEFAULT_BAUD = 9600;

        //跳称错误值
        private const double ERROR_WEIGHT = 50D;

        private Thread mThread;

        public PollingScale()
        {
            mThread = new Thread(task);
            mThread.IsBackground = true;
            mThread.Start();
        }

        protected override void BeforeConnect()
        {
            base.BeforeConnect();
            // SerialDevice.Connect calls this on a new port after the base defaults, so this baud
            // rate is the one used.
            Port.BaudRate = DEFAULT_BAUD;
        }

        public override void Abort()
        {
            if (mThread != null)
            {
                // Join waits for the current pass to end, which can take about one read timeout
                // plus the sleep. The flag is never cleared, so polling cannot restart on this
                // instance.
                mIsAbort = true;

                mThread.Join();
            }
        }

        /// <summary>
        /// 线程执行任务
        /// </summary>
        private void task()
        {
            while (mIsAbort == false)
            {
                try
                {
                    var master = ModbusSerialMaster.CreateRtu(Port);
                    //读取超时时间500毫秒
                    master.Transport.ReadTimeout = TIME_OUT;
                    var data = master.ReadHoldingRegisters(ADDR, DATA_START, DATA_LEN);
                    var weight = Weight;

                    // Registers 0 and 1 form a 32-bit raw value with the first as the high word,
                    // and register 5 is a power-of-ten divisor. For example, raw 12345 with
                    // data[5] = 2 gives 123.45.
                    this.Weight = (int)ModbusUtility.GetUInt32(data[0], data[1]) * Math.Pow(10, -data[5]);

                    //出现首次不为零现象；限制大跳动错误值；跳称采集
                    if (mIsInit == true)
                    {
                        // The new value is already stored in Weight, so a jump of more than 50 is
                        // only logged and is still kept.
                        if (weight - Weight > ERROR_WEIGHT || Weight - weight > ERROR_WEIGHT)
                        {
                            SendErrorLog(string.Format("跳称：{0:f2}KG到{1:f2}KG", weight, Weight));
                        }
                    }

                    // The first successful reading only seeds the comparison, so a start-up value
                    // far from zero is not logged as a jump.
                    mIsInit = true;

                    IsFault = false;
                }
                catch (Exception ex)
                {
                    IsFault = true;
                    TimeoutError++;

                    SendLog(ex.Message);
                }

                try
                {
                    Thread.Sleep(SLEEP_TIME);
                }
                catch (Exception)
                {
                }
            }
        }

        private const int SLEEP_TIME = 50;

        private bool mIsAbort;

        private bool mIsInit;
    }
}
