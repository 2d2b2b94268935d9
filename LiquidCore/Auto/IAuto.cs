namespace LiquidCore.Auto
{
    /// <summary>
    /// 自动功能类别
    /// </summary>
    public enum AutoKind
    {
        None,
        MakeFeed,
        MakeFerment
    }

    /// <summary>
    /// 自动功能，AutoManager每20毫秒调用Work
    /// </summary>
    public interface IAuto
    {
        /// <summary>
        /// AutoManager calls this every 20 ms on its own thread while the auto is running and not
        /// suspended.
        /// </summary>
        void Work();
        /// <summary>
        /// 暂停，停止当前步骤的设备
        /// </summary>
        void Stop();
        /// <summary>
        /// 终止，停止全部设备
        /// </summary>
        void End();
        /// <summary>
        /// 跳过当前步骤
        /// </summary>
        void Skip();
        bool CanSkip();
        bool IsEnd { get; }
        /// <summary>
        /// 当前步骤的设备运行中
        /// </summary>
        bool IsStart { get; }
        /// <summary>
        /// AutoManager sets this to false on Recover, so the auto can go on.
        /// </summary>
        bool IsAlarmError { get; set; }
        /// <summary>
        /// AutoManager reads this before each Work. When true it calls Stop, suspends, and resets
        /// this to false.
        /// </summary>
        bool ToSuspend { get; set; }
    }
}
