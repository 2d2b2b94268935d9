using SqlSugar;

namespace LiquidData.Models
{
    /// <summary>
    /// 定时计划
    /// </summary>
    [SugarTable("timing")]
    public class TimingModel
    {
        /// <summary>
        /// Id is an identity column assigned by the database on insert.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        /// <summary>
        /// 定时时间
        /// </summary>
        [SugarColumn(IsNullable =true)]
        public int StartTime { get; set; }
        /// <summary>
        /// 类型
        /// 0给料
        /// 1自动给料
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int AutoType { get; set; }
        /// <summary>
        /// 模式
        /// 0普通模式
        /// 1三次搅拌
        /// 2一次搅拌
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int AutoMode { get; set; }

        /// <summary>
        /// Auto uses the text column type rather than the default string column type.
        /// </summary>
        [SugarColumn(IsNullable =true, ColumnDataType = "text")]
        public string Auto { get; set; }
    }
}
