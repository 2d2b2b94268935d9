/*
 * Plain parameter objects for the automatic runs. The two make-feed classes round-trip through
 * Json.NET via GetData and GetObject. Mode one is given in kilograms with a water ratio. Mode two
 * is given per head in jin and is turned into mode-one data by MakeFeedAuto.Calc.
 */
using Newtonsoft.Json;

namespace LiquidCore.Auto
{
    /// <summary>
    /// 制作液态料数据，模式1
    /// </summary>
    public class MakeFeedAutoData
    {
        /// <summary>
        /// In mode one, water plus ferment equals FeedWeight times Scale. For example, 200 KG of
        /// feed at scale 3 gives 600 KG of liquid.
        /// </summary>
        public double FeedWeight { get; set; }
        public double FermentWeight { get; set; }
        /// <summary>
        /// 水料比
        /// </summary>
        public double Scale { get; set; }
        public double MixMinute { get; set; }
        public bool AutoTransport { get; set; }
        public bool FermentStir { get; set; }

        public string GetData()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static MakeFeedAutoData GetObject(string data)
        {
            return JsonConvert.DeserializeObject<MakeFeedAutoData>(data);
        }
    }

    /// <summary>
    /// 制作液态料数据，模式2，按头数，单位斤
    /// </summary>
    public class MakeFeedAuto2Data
    {
        /// <summary>
        /// Quantities here are per head; Calc multiplies them by Num and halves the result to get
        /// kilograms.
        /// </summary>
        public int Num { get; set; }
        public double FeedJin { get; set; }
        public double FermentJin { get; set; }
        public double WaterJin { get; set; }
        public int MixMinute { get; set; }
        public bool AutoTransport { get; set; }
        public bool FermentStir { get; set; }
        public double Scale { get; set; }

        public string GetData()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static MakeFeedAuto2Data GetObject(string data)
        {
            return JsonConvert.DeserializeObject<MakeFeedAuto2Data>(data);
        }
    }

    /// <summary>
    /// 制作发酵液数据
    /// </summary>
    public class MakeFermentAutoData
    {
        public double FeedWeight { get; set; }
        public double TotalWeight { get; set; }
        public int StirMinute { get; set; }
    }
}
