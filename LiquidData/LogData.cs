/*
 * Appends timestamped log rows and reads them back as a count or as pages, newest first.
 */
namespace LiquidData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LiquidData.Models;

    public class LogData : DataBase
    {
        /// <summary>
        /// Created takes local time from DateTime.Now.
        /// </summary>
        public static void Add(string text, string ext = "")
        {
            var db = GetDb();
            db.Insertable(new LogModel()
            {
                Text = text,
                Ext = ext,
                Created = DateTime.Now
            }).ExecuteCommand();
        }

        public static int Count()
        {
            var db = GetDb();
            var count = db.Queryable<LogModel>().Count();
            return count;
        }

        /// <summary>
        /// Rows are ordered by Id descending. SqlSugar pages start at 1, so page 2 with size 20
        /// gives the 21st to 40th newest rows.
        /// </summary>
        public static List<LogModel> GetPage(int page, int size)
        {
            var db = GetDb();
            var list = db.Queryable<LogModel>().OrderBy(t => t.Id, SqlSugar.OrderByType.Desc).ToPageList(page, size);
            return list;
        }
    }
}
