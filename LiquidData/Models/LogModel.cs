/*
 * Maps one log entry to the log table, with an Id the database assigns and nullable Text and
 * Created columns.
 */
using SqlSugar;
using System;

namespace LiquidData.Models
{
    [SugarTable("log")]
    public class LogModel
    {
        [SugarColumn(IsPrimaryKey = true,IsIdentity = true)]
        public int Id { get; set; }
        [SugarColumn(IsNullable = true)]
        public string Text { get; set; }
        /// <summary>
        /// Ext is stored in a text column instead of the default string column type.
        /// </summary>
        [SugarColumn(IsNullable = true, ColumnDataType = "text")]
        public string Ext { get; set; }
        [SugarColumn(IsNullable = true)]
        public DateTime Created { get; set; }
    }
}
