// Stand-in for the SqlSugar ORM (not served by the registry): the settings and attributes LiquidData uses.
using System;

namespace SqlSugar
{
    /// <summary>
    /// Only Sqlite here; SqlSugar's DbType also lists other databases, such as MySql and SqlServer.
    /// </summary>
    public enum DbType { Sqlite }

    public enum InitKeyType { Attribute, SystemTable }

    public enum OrderByType { Asc, Desc }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
        public DbType DbType { get; set; }
        public bool IsAutoCloseConnection { get; set; }
        public InitKeyType InitKeyType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SugarTable : Attribute
    {
        public SugarTable(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsNullable { get; set; }
        public string ColumnDataType { get; set; }
        public string ColumnDescription { get; set; }
    }
}
