/*
 * Maps table com through SqlSugar: each row stores a serial port name with a number and a kind,
 * keyed by an auto-increment Id.
 */
using SqlSugar;

namespace LiquidData.Models
{
    /// <summary>
    /// 串口设备
    /// </summary>
    [SugarTable("com")]
    public class ComModel
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        [SugarColumn(ColumnDescription = "编号", IsNullable = true)]
        public int No { get; set; }
        [SugarColumn(ColumnDescription = "类别", IsNullable = true)]
        public int Kind { get; set; }
        [SugarColumn(ColumnDescription = "串口", IsNullable = true)]
        public string Com { get; set; }
    }
}
