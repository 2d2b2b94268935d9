// Stand-in for the SqlSugar ORM (not served by the registry): SqlSugarClient hands storage to
// Microsoft.Data.Sqlite. Tables come from [SugarTable]/[SugarColumn]; rows are read into the model
// classes, and filters and ordering are applied in memory with the compiled expressions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace SqlSugar
{
    public class SqlSugarClient
    {
        private readonly string mConnectionString;

        /// <summary>
        /// Only the Data Source value is kept and pooling is turned off, where the real client
        /// passes the whole string to its provider; a string without Data Source makes First throw
        /// here.
        /// </summary>
        public SqlSugarClient(ConnectionConfig config)
        {
            // Microsoft.Data.Sqlite refuses keywords such as Version=3: only the file is passed on
            var source = config.ConnectionString.Split(';')
                .Select(s => s.Split('=', 2))
                .First(p => p[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))[1].Trim();
            mConnectionString = new SqliteConnectionStringBuilder { DataSource = source, Pooling = false }.ToString();
            CodeFirst = new CodeFirstProvider(this);
        }

        public CodeFirstProvider CodeFirst { get; private set; }

        public ISugarQueryable<T> Queryable<T>() where T : class, new()
        {
            return new SugarQueryable<T>(this);
        }

        public IInsertable<T> Insertable<T>(T data) where T : class, new()
        {
            return new SugarInsertable<T>(this, new List<T> { data });
        }

        public IInsertable<T> Insertable<T>(List<T> list) where T : class, new()
        {
            return new SugarInsertable<T>(this, list);
        }

        public IUpdateable<T> Updateable<T>(T data) where T : class, new()
        {
            return new SugarUpdateable<T>(this, new List<T> { data });
        }

        public IUpdateable<T> Updateable<T>(List<T> list) where T : class, new()
        {
            return new SugarUpdateable<T>(this, list);
        }

        public IUpdateable<T> Updateable<T>() where T : class, new()
        {
            return new SugarUpdateable<T>(this, null);
        }

        public IDeleteable<T> Deleteable<T>() where T : class, new()
        {
            return new SugarDeleteable<T>(this);
        }

        internal SqliteConnection Open()
        {
            var connection = new SqliteConnection(mConnectionString);
            connection.Open();
            return connection;
        }

        internal int Execute(SqliteConnection connection, SqliteTransaction transaction, string sql, IEnumerable<KeyValuePair<string, object>> args)
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = sql;
                foreach (var arg in args)
                {
                    command.Parameters.AddWithValue(arg.Key, arg.Value ?? DBNull.Value);
                }
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads every row into new model objects; columns with no matching property, and database
        /// nulls, are skipped, so those properties keep their defaults.
        /// </summary>
        internal List<T> ReadAll<T>() where T : class, new()
        {
            var info = EntityInfo.Get(typeof(T));
            var list = new List<T>();
            using (var connection = Open())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT * FROM " + EntityInfo.Quote(info.Table);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var item = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            var column = info.Columns.FirstOrDefault(c => c.Property.Name == reader.GetName(i));
                            if (column != null && !reader.IsDBNull(i))
                            {
                                column.Property.SetValue(item, EntityInfo.FromDb(reader.GetValue(i), column.Property.PropertyType));
                            }
                        }
                        list.Add(item);
                    }
                }
            }
            return list;
        }
    }

    public class CodeFirstProvider
    {
        private readonly SqlSugarClient mDb;

        internal CodeFirstProvider(SqlSugarClient db)
        {
            mDb = db;
        }

        public void InitTables(params Type[] types)
        {
            using (var connection = mDb.Open())
            {
                foreach (var type in types)
                {
                    var info = EntityInfo.Get(type);
                    var columns = info.Columns.Select(c => EntityInfo.Quote(c.Property.Name) + " " + c.Definition());
                    mDb.Execute(connection, null, "CREATE TABLE IF NOT EXISTS " + EntityInfo.Quote(info.Table) + " (" + string.Join(", ", columns) + ")",
                        new KeyValuePair<string, object>[0]);

                    // a table left by an earlier version gets the columns that it lacks
                    var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "PRAGMA table_info(" + EntityInfo.Quote(info.Table) + ")";
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                existing.Add(reader.GetString(1));
                            }
                        }
                    }
                    foreach (var column in info.Columns.Where(c => !existing.Contains(c.Property.Name)))
                    {
                        mDb.Execute(connection, null, "ALTER TABLE " + EntityInfo.Quote(info.Table) + " ADD COLUMN " + EntityInfo.Quote(column.Property.Name) + " " + column.Definition(),
                            new KeyValuePair<string, object>[0]);
                    }
                }
            }
        }
    }

    internal class ColumnInfo
    {
        public PropertyInfo Property;
        public SugarColumn Attribute;

        public string Definition()
        {
            var type = Attribute.ColumnDataType;
            if (string.IsNullOrEmpty(type))
            {
                var t = Property.PropertyType;
                type = t == typeof(int) || t == typeof(long) || t == typeof(bool) ? "INTEGER"
                    : t == typeof(double) || t == typeof(float) || t == typeof(decimal) ? "REAL" : "TEXT";
            }
            if (Attribute.IsPrimaryKey)
            {
                return Attribute.IsIdentity ? "INTEGER PRIMARY KEY AUTOINCREMENT" : type + " PRIMARY KEY";
            }
            return Attribute.IsNullable ? type + " NULL" : type + " NOT NULL";
        }
    }

    internal class EntityInfo
    {
        private static readonly Dictionary<Type, EntityInfo> mCache = new Dictionary<Type, EntityInfo>();

        public string Table;
        public List<ColumnInfo> Columns;
        public ColumnInfo Key;

        public static EntityInfo Get(Type type)
        {
            lock (mCache)
            {
                if (!mCache.TryGetValue(type, out var info))
                {
                    var table = type.GetCustomAttribute<SugarTable>();
                    info = new EntityInfo
                    {
                        Table = table != null ? table.TableName : type.Name,
                        Columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                            .Where(p => p.CanRead && p.CanWrite)
                            .Select(p => new ColumnInfo { Property = p, Attribute = p.GetCustomAttribute<SugarColumn>() ?? new SugarColumn() })
                            .ToList()
                    };
                    info.Key = info.Columns.FirstOrDefault(c => c.Attribute.IsPrimaryKey);
                    mCache[type] = info;
                }
                return info;
            }
        }

        public static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public static object ToDb(object value)
        {
            if (value is DateTime time)
            {
                return time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            if (value is bool b)
            {
                return b ? 1 : 0;
            }
            return value;
        }

        public static object FromDb(object value, Type type)
        {
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool))
            {
                return Convert.ToInt64(value) != 0;
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
