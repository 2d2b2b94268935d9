using System;
using System.IO.Ports;

namespace LiquidDevice
{
    /// <summary>
    /// 串口设备
    /// </summary>
    public class SerialDevice
    {
        /// <summary>
        /// This is null until the first Connect, so Port is null before it too.
        /// </summary>
        private SerialPort mPort;

        private string mPortName;

        /// <summary>
        /// 串口
        /// </summary>
        protected SerialPort Port
        {
            get { return mPort; }
        }

        /// <summary>
        /// 设置串口号
        /// </summary>
        /// <param name="portName"></param>
        public void SetPortName(string portName)
        {
            mPortName = portName;
        }

        /// <summary>
        /// 超时时间
        /// </summary>
        private const int PORT_TIMEOUT = 1000;

        private const int BAUD_RATE = 9600;

        /// <summary>
        /// 增加该方法，用于设置连接前的特殊设置
        /// </summary>
        protected virtual void BeforeConnect()
        {
            mPort.Parity = Parity.None;
            mPort.BaudRate = BAUD_RATE;
        }

        /// <summary>
        /// 错误提示
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// 连接错误累计
        /// </summary>
        public int ConnectError { get; set; }

        /// <summary>
        /// 超时错误累计
        /// </summary>
        public int TimeoutError { get; set; }

        /// <summary>
        /// 模拟模式
        /// </summary>
        public bool ImitateMode { get; set; }
        /// <summary>
        /// 连接串口
        /// </summary>
        public void Connect()
        {
            try
            {
                // A port that is open under the same name is kept, so repeated calls are cheap.
                if (mPort == null || mPort.PortName != mPortName || !mPort.IsOpen)
                {
                    // The old port is closed before it is replaced, since a port name cannot be
                    // opened twice.
                    DisConnect();

                    mPort = new SerialPort();
                    BeforeConnect();
                    mPort.PortName = mPortName;
                    mPort.ReadTimeout = PORT_TIMEOUT;
                    mPort.WriteTimeout = PORT_TIMEOUT;
                    mPort.Open();
                    // Error is cleared only after a successful open.
                    Error = null;
                }

            }
            catch (Exception)
            {
                // mPort keeps the unopened port, so IsConnect stays false and the next Connect
                // retries.
                ConnectError++;
                Error = "无法连接";
            }
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        public void DisConnect()
        {
            if (mPort != null && mPort.IsOpen == true)
                mPort.Close();
        }

        /// <summary>
        /// 是否连接
        /// </summary>
        public bool IsConnect
        {
            get { return mPort != null && mPort.IsOpen == true; }
        }


        /// <summary>
        /// 记录日志
        /// </summary>
        public event Action<string> Log;


        /// <summary>
        /// 发送日志
        /// </summary>
        /// <param name="log"></param>
        protected void SendLog(string log)
        {
            if (Log != null)
                Log(log);
        }


        /// <summary>
        /// Debug模式
        /// </summary>
        public bool IsDebug { get; set; }

        /// <summary>
        /// 故障
        /// </summary>
        public bool IsFault { get; set; }
    }


    /// <summary>
    /// 变频器
    /// </summary>
    public abstract class Inverter : SerialDevice
    {
        /// <summary>
        /// 变频器频率
        /// </summary>
        protected int mSpeed;

        /// <summary>
        /// 按频率运行
        /// </summary>
        /// <param name="speed">单位HZ</param>
        /// <returns></returns>
        public abstract bool SpeedRun(int speed);

        /// <summary>
        /// 惯性制动
        /// </summary>
        /// <returns></returns>
        public abstract bool InertiaBrake();

        /// <summary>
        /// 获取频率，单位hz
        /// </summary>
        public int Speed
        {
            // This is the last frequency commanded successfully, not one read from the drive.
            get { return mSpeed; }
        }


        /// <summary>
        /// 故障状态
        /// </summary>
        public bool IsError { get; set; }


        /// <summary>
        /// 获取故障状态
        /// </summary>
        /// <returns></returns>
        public abstract bool GetError();
    }
}
