using System;

namespace LiquidDevice
{
    /// <summary>
    /// 称重设备
    /// </summary>
    public class WeightScale: SerialDevice
    {
        /// <summary>
        /// 重量
        /// </summary>
        public double Weight { get; set; }


        /// <summary>
        /// 强制中断
        /// </summary>
        public virtual void Abort()
        {
        }

        /// <summary>
        /// 错误日志记录
        /// </summary>
        public event Action<string> ErrorLog;

        /// <summary>
        /// 发送错误日志
        /// </summary>
        public void SendErrorLog(string txt)
        {
            // With no subscribers the event is null and invoking it would throw, so the message is
            // simply dropped.
            if (ErrorLog != null)
                ErrorLog(txt);
        }
    }
}
