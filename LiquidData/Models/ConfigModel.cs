/*
 * Maps key-value settings to the config table; Key is the primary key, so each key holds one row.
 */
using SqlSugar;

namespace LiquidData.Models
{
    [SugarTable("config")]
    public class ConfigModel
    {
        [SugarColumn(IsPrimaryKey = true, ColumnDescription = "配置键")]
        public string Key { get; set; }
        [SugarColumn(ColumnDescription = "配置值",IsNullable =true)]
        public string Value { get; set; }
    }
}
