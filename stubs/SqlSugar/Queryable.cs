// Stand-in for the SqlSugar ORM (not served by the registry): the query, insert, update and delete
// builders LiquidData chains, executed on Microsoft.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SqlSugar
{
    public interface ISugarQueryable<T>
    {
        ISugarQueryable<T> Where(Expression<Func<T, bool>> expression);
        ISugarQueryable<T> OrderBy(string orderFileds);
        ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc);
        T First();
        List<T> ToList();
        int Count();
        TResult Max<TResult>(string maxField);
        Dictionary<string, object> ToDictionary(Expression<Func<T, object>> key, Expression<Func<T, object>> value);
        List<T> ToPageList(int pageIndex, int pageSize);
    }

    public interface IInsertable<T>
    {
        int ExecuteCommand();
        int ExecuteReturnIdentity();
    }

    public interface IUpdateable<T>
    {
        IUpdateable<T> Where(Expression<Func<T, bool>> expression);
        IUpdateable<T> SetColumns(Expression<Func<T, T>> columns);
        int ExecuteCommand();
    }

    public interface IDeleteable<T>
    {
        IDeleteable<T> Where(Expression<Func<T, bool>> expression);
        int ExecuteCommand();
    }

    internal class SugarQueryable<T> : ISugarQueryable<T> where T : class, new()
    {
        private readonly SqlSugarClient mDb;
        private readonly List<Func<T, bool>> mWheres = new List<Func<T, bool>>();
        private Func<IEnumerable<T>, IEnumerable<T>> mOrder = list => list;

        public SugarQueryable(SqlSugarClient db)
        {
            mDb = db;
        }

        /// <summary>
        /// The expression is compiled and run on each row in memory, where the real SqlSugar turns
        /// it into SQL; several Where calls must all hold.
        /// </summary>
        public ISugarQueryable<T> Where(Expression<Func<T, bool>> expression)
        {
            mWheres.Add(expression.Compile());
            return this;
        }

        /// <summary>
        /// Only the first word is taken as a property name, and a second word desc turns the order
        /// round, while the real OrderBy takes SQL order text; a name that is no property fails
        /// only when rows are read.
        /// </summary>
        public ISugarQueryable<T> OrderBy(string orderFileds)
        {
            var parts = orderFileds.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var property = typeof(T).GetProperty(parts[0]);
            var desc = parts.Length > 1 && parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
            return order(t => property.GetValue(t), desc ? OrderByType.Desc : OrderByType.Asc);
        }

        public ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc)
        {
            return order(expression.Compile(), type);
        }

        private ISugarQueryable<T> order(Func<T, object> key, OrderByType type)
        {
            mOrder = type == OrderByType.Desc ? list => list.OrderByDescending(key) : list => list.OrderBy(key);
            return this;
        }

        /// <summary>
        /// Every query loads the whole table and filters it in memory, so Count, Max and ToPageList
        /// send no COUNT, MAX or paged SQL as the real client does.
        /// </summary>
        private List<T> rows()
        {
            return mOrder(mDb.ReadAll<T>().Where(t => mWheres.All(w => w(t)))).ToList();
        }

        public T First()
        {
            return rows().FirstOrDefault();
        }

        public List<T> ToList()
        {
            return rows();
        }

        public int Count()
        {
            return rows().Count;
        }

        public TResult Max<TResult>(string maxField)
        {
            var property = typeof(T).GetProperty(maxField);
            var values = rows().Select(t => (TResult)property.GetValue(t)).ToList();
            return values.Count == 0 ? default(TResult) : values.Max();
        }

        public Dictionary<string, object> ToDictionary(Expression<Func<T, object>> key, Expression<Func<T, object>> value)
        {
            var k = key.Compile();
            var v = value.Compile();
            return rows().ToDictionary(t => k(t).ToString(), v);
        }

        public List<T> ToPageList(int pageIndex, int pageSize)
        {
            return rows().Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
        }
    }

    internal class SugarInsertable<T> : IInsertable<T> where T : class, new()
    {
        private readonly SqlSugarClient mDb;
        private readonly List<T> mList;

        public SugarInsertable(SqlSugarClient db, List<T> list)
        {
            mDb = db;
            mList = list;
        }

        private int insert(bool identity)
        {
            var info = EntityInfo.Get(typeof(T));
            var columns = info.Columns.Where(c => !c.Attribute.IsIdentity).ToList();
            var sql = "INSERT INTO " + EntityInfo.Quote(info.Table) + " (" + string.Join(", ", columns.Select(c => EntityInfo.Quote(c.Property.Name)))
                + ") VALUES (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
            int result = 0;
            using (var connection = mDb.Open())
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var item in mList)
                {
                    result += mDb.Execute(connection, transaction, sql, columns.Select((c, i) => new KeyValuePair<string, object>("@p" + i, EntityInfo.ToDb(c.Property.GetValue(item)))));
                }
                if (identity)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.Transaction = transaction;
                        command.CommandText = "SELECT last_insert_rowid()";
                        result = Convert.ToInt32(command.ExecuteScalar());
                    }
                }
                transaction.Commit();
            }
            return result;
        }

        public int ExecuteCommand()
        {
            return insert(false);
        }

        public int ExecuteReturnIdentity()
        {
            return insert(true);
        }
    }

    internal class SugarUpdateable<T> : IUpdateable<T> where T : class, new()
    {
        private readonly SqlSugarClient mDb;
        private List<T> mList;
        private Func<T, bool> mWhere;
        private Expression<Func<T, T>> mColumns;

        public SugarUpdateable(SqlSugarClient db, List<T> list)
        {
            mDb = db;
            mList = list;
        }

        public IUpdateable<T> Where(Expression<Func<T, bool>> expression)
        {
            mWhere = expression.Compile();
            return this;
        }

        public IUpdateable<T> SetColumns(Expression<Func<T, T>> columns)
        {
            mColumns = columns;
            return this;
        }

        /// <summary>
        /// SetColumns works here only with an object initializer built without the row, such as it
        /// =&gt; new T { A = 1 }, since it is evaluated once with null; the real client also takes
        /// forms like it.A + 1. Chosen rows are changed in memory and written back one UPDATE per
        /// primary key.
        /// </summary>
        public int ExecuteCommand()
        {
            var info = EntityInfo.Get(typeof(T));
            var columns = info.Columns.Where(c => !c.Attribute.IsPrimaryKey).ToList();
            var list = mList;
            if (mColumns != null)
            {
                // rows chosen by Where get only the members that SetColumns names
                var init = (MemberInitExpression)mColumns.Body;
                var names = init.Bindings.Select(b => b.Member.Name).ToList();
                var values = mColumns.Compile()(null);
                columns = columns.Where(c => names.Contains(c.Property.Name)).ToList();
                list = mDb.ReadAll<T>().Where(t => mWhere == null || mWhere(t)).ToList();
                foreach (var item in list)
                {
                    columns.ForEach(c => c.Property.SetValue(item, c.Property.GetValue(values)));
                }
            }
            var sql = "UPDATE " + EntityInfo.Quote(info.Table) + " SET " + string.Join(", ", columns.Select((c, i) => EntityInfo.Quote(c.Property.Name) + " = @p" + i))
                + " WHERE " + EntityInfo.Quote(info.Key.Property.Name) + " = @key";
            int result = 0;
            using (var connection = mDb.Open())
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var item in list)
                {
                    var args = columns.Select((c, i) => new KeyValuePair<string, object>("@p" + i, EntityInfo.ToDb(c.Property.GetValue(item))))
                        .Append(new KeyValuePair<string, object>("@key", EntityInfo.ToDb(info.Key.Property.GetValue(item))));
                    result += mDb.Execute(connection, transaction, sql, args);
                }
                transaction.Commit();
            }
            return result;
        }
    }

    internal class SugarDeleteable<T> : IDeleteable<T> where T : class, new()
    {
        private readonly SqlSugarClient mDb;
        private Func<T, bool> mWhere = t => true;

        public SugarDeleteable(SqlSugarClient db)
        {
            mDb = db;
        }

        public IDeleteable<T> Where(Expression<Func<T, bool>> expression)
        {
            mWhere = expression.Compile();
            return this;
        }

        /// <summary>
        /// Rows are matched in memory and deleted one by one by primary key, where the real client
        /// sends one DELETE with the condition in SQL.
        /// </summary>
        public int ExecuteCommand()
        {
            var info = EntityInfo.Get(typeof(T));
            var sql = "DELETE FROM " + EntityInfo.Quote(info.Table) + " WHERE " + EntityInfo.Quote(info.Key.Property.Name) + " = @key";
            var list = mDb.ReadAll<T>().Where(mWhere).ToList();
            int result = 0;
            using (var connection = mDb.Open())
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var item in list)
                {
                    result += mDb.Execute(connection, transaction, sql, new[] { new KeyValuePair<string, object>("@key", EntityInfo.ToDb(info.Key.Property.GetValue(item))) });
                }
                transaction.Commit();
            }
            return result;
        }
    }
}
