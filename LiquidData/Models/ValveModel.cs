/*
 * Maps table valve through SqlSugar: each row ties an IO code string to a relay number, keyed by
 * an auto-increment Id.
 */
using SqlSugar;

namespace LiquidData.Models
{
    /// <summary>
    /// 阀门
    /// </summary>
    [SugarTable("valve")]
    public class ValveModel
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        [SugarColumn(ColumnDescription = "IO码", IsNullable = true)]
        public string Code { get; set; }
        [SugarColumn(ColumnDescription = "继电器编号", IsNullable = true)]
        public int Num { get; set; }
    }
}
