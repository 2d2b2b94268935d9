/*
 * Owns the serial devices listed in the COM table and keeps them connected from a loop that wakes
 * once a second. When a rebuild is flagged, the loop disconnects the old devices and rebuilds
 * mComs and mDevices from ComData, creating a relay board, scale or inverter for each record kind.
 * Every pass then reconnects each device and polls the configured inverter for errors. Getters
 * look devices up by id, or by the control, scale and inverter ids that UpdateConfig reads from
 * config.
 */
using LiquidData;
using LiquidData.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using LiquidDevice;

namespace LiquidCore
{
    public class DeviceManager
    {

        private static Thread mThread;
        private static bool mIsRun = false;
        /// <summary>
        /// Set once StopAllDevice succeeds inside the loop; a failure leaves it false, so turning
        /// everything off is retried on the next pass.
        /// </summary>
        private static bool mHasInit;
        /// <summary>
        /// These ids are keys into mDevices; an inverter id of zero or below means no inverter is
        /// configured.
        /// </summary>
        private static int mScaleId;
        private static int mCtrlId;
        private static int mInverterId;
        /// <summary>
        /// Both dictionaries are keyed by the COM record id and are rebuilt together.
        /// </summary>
        private static Dictionary<int, ComModel> mComs = new Dictionary<int, ComModel>();
        private static Dictionary<int, SerialDevice> mDevices = new Dictionary<int, SerialDevice>();
        /// <summary>
        /// Starts true, so the first pass builds the device table.
        /// </summary>
        private static bool mUpdateCom = true;
        private static void task()
        {
            while (mIsRun)
            {
                try
                {
                    if (mUpdateCom)
                    {
                        // clearDevice runs before the dictionaries are cleared, because it reads
                        // mComs to find which devices are scales.
                        clearDevice();
                        mComs.Clear();
                        mDevices.Clear();
                        foreach (var m in ComData.GetList())
                        {
                            mComs.Add(m.Id, m);
                            // For a kind other than these three no device is added, so the indexer
                            // below throws; the outer catch then ends the pass with mUpdateCom
                            // still true, and the rebuild is retried a second later.
                            if (m.Kind == ComData.KIND_CTRL)
                            {
                                mDevices.Add(m.Id, new RelayBoard());
                            }
                            else if (m.Kind == ComData.KIND_WEIGHT)
                            {
                                mDevices.Add(m.Id, new PollingScale());
                            }
                            else if (m.Kind == ComData.KIND_INVERTER)
                            {
                                mDevices.Add(m.Id, new V20Inverter());
                            }
                            mDevices[m.Id].SetPortName(m.Com);
                            mDevices[m.Id].Connect();
                        }
                        mUpdateCom = false;
                    }
                    foreach (var m in mDevices)
                    {
                        // Connect is called on every device each pass.
                        m.Value.Connect();
                        if (m.Key == mInverterId)
                        {
                            // GetError is polled only when the configured inverter entry really is
                            // an Inverter.
                            if (m.Value is Inverter m1)
                            {
                                m1.GetError();
                            }
                        }
                    }
                    if (!mHasInit)
                    {
                        try
                        {
                            StopAllDevice();
                            mHasInit = true;
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
                catch (Exception)
                {
                }
                Thread.Sleep(1000);
            }
        }
        private static void clearDevice()
        {
            foreach (var m in mDevices)
            {
                m.Value.DisConnect();
                // A scale is also aborted after it is disconnected.
                if (mComs[m.Key].Kind == ComData.KIND_WEIGHT)
                {
                    (m.Value as WeightScale).Abort();
                }
            }
        }
        /// <summary>
        /// These getters use the indexer, which throws KeyNotFoundException for an unknown id; the
        /// as cast returns null when the device is of another type.
        /// </summary>
        public static RelayBoard GetRelayBoard(int id)
        {
            return mDevices[id] as RelayBoard;
        }
        public static WeightScale GetWeightScale(int id)
        {
            return mDevices[id] as WeightScale;
        }
        public static RelayBoard GetCtrl()
        {
            return mDevices[mCtrlId] as RelayBoard;
        }
        public static WeightScale GetScale()
        {
            return mDevices[mScaleId] as WeightScale;
        }
        public static Inverter GetInverter()
        {
            return mDevices[mInverterId] as Inverter;
        }
        /// <summary>
        /// Checks only the configured id, not whether such a device exists.
        /// </summary>
        public static bool HasInverter()
        {
            return mInverterId > 0;
        }
        public static SerialDevice GetCom(int id)
        {
            return mDevices[id];
        }
        public static void Init()
        {
            UpdateConfig();
        }
        public static void Start()
        {
            if (!mIsRun)
            {
                mIsRun = true;
                mThread = new Thread(task);
                mThread.Start();
            }
        }
        /// <summary>
        /// Clears the flag and joins the loop so that no rebuild runs concurrently, then turns all
        /// outputs off and disconnects.
        /// </summary>
        public static void Stop()
        {
            mIsRun = false;
            if (mThread != null)
            {
                mThread.Join();
            }
            StopAllDevice();
            clearDevice();
        }
        /// <summary>
        /// Only flags the rebuild; it takes effect on the loop's next pass, within about a second.
        /// </summary>
        public static void UpdateCom()
        {
            mUpdateCom = true;
        }
        public static void UpdateConfig()
        {
            // int.Parse throws if any of the three values is missing or not numeric.
            var config = ConfigData.GetByKeys(new List<string>() { "CTRL_ID", "SCALE_ID", "INVERTER_ID" });
            mCtrlId = int.Parse(config["CTRL_ID"].ToString());
            mScaleId = int.Parse(config["SCALE_ID"].ToString());
            mInverterId = int.Parse(config["INVERTER_ID"].ToString());
        }
        /// <summary>
        /// Closes every output on each relay board but brakes only the inverter whose id is
        /// configured.
        /// </summary>
        public static void StopAllDevice()
        {
            foreach (var m in mComs)
            {
                if (m.Value.Kind == ComData.KIND_CTRL)
                {
                    (mDevices[m.Key] as RelayBoard).CloseAllNum();
                }
                else if (m.Value.Kind == ComData.KIND_INVERTER && m.Value.Id == mInverterId)
                {
                    (mDevices[m.Key] as Inverter).InertiaBrake();
                }
            }
        }
    }
}
