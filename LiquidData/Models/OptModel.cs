/*
 * Maps one tank operation step to the opt table, with a group name, operation code, start/stop
 * type, wait seconds and a sort value.
 */
using SqlSugar;

namespace LiquidData.Models
{
    /// <summary>
    /// 罐体操作
    /// </summary>
    [SugarTable("opt")]
    public class OptModel 
    {
        /// <summary>
        /// Id is an identity column, so the database assigns it on insert.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        [SugarColumn( ColumnDescription = "操作组",IsNullable=true)]
        public string Group { get; set; }
        [SugarColumn(ColumnDescription = "操作码", IsNullable = true)]
        public string OptCode { get; set; }
        [SugarColumn(ColumnDescription = "启动和停止类别", IsNullable = true)]
        public int OptType { get; set; }
        [SugarColumn(ColumnDescription = "等待", IsNullable = true)]
        public double WaitSecond { get; set; }
        [SugarColumn(ColumnDescription = "顺序", IsNullable = true)]
        public int Sort { get; set; }
    }
}
