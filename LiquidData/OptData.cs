/*
 * Holds the ordered steps of each operation as OptModel rows keyed by Group and OptType, each
 * naming an OptCode and an optional WaitSecond. Init seeds the default steps and UpgradeList adds
 * missing ones. GetList returns one group and type in Sort order, and Up and Down reorder a step
 * by swapping its Sort with a neighbour's. Sort is the only ordering field, so the swaps and
 * GetList depend on it together.
 */
namespace LiquidData
{
    using System.Collections.Generic;
    using LiquidData.Models;

    public class OptData : DataBase
    {
        /// <summary>
        /// Stored in OptType; a group's steps are split into a start list and a stop list.
        /// </summary>
        public const int TYPE_START = 0;
        public const int TYPE_STOP = 1;

        /// <summary>
        /// Group names. Some also appear as an OptCode inside other groups, as GROUP_BACKFLOW does
        /// within FERMENT and CHARGE_BACKFLOW.
        /// </summary>
        public const string GROUP_WATER = "WATER";
        public const string GROUP_BACKFLOW = "BACKFLOW";
        public const string GROUP_TRANSPORT = "TRANSPORT";
        public const string GROUP_FERMENT = "FERMENT";
        public const string GROUP_CHARGE_BACKFLOW = "CHARGE_BACKFLOW";

        /// <summary>
        /// Builds all default steps with one running Sort counter, so Sort is unique across groups:
        /// WATER gets 1 and 2, BACKFLOW 3 to 8, TRANSPORT 9 to 14, FERMENT 15 to 20 and
        /// CHARGE_BACKFLOW 21 to 28. For example, BACKFLOW starts with OUT, BACKFLOW, PUMP and
        /// stops with PUMP, OUT, BACKFLOW.
        /// </summary>
        public static void Init()
        {
            var list = new List<OptModel>();
            int sort = 1;
            // The post-increment hands out the current value and then moves on, so this step gets
            // 1 and the next one gets 2.
            list.Add(new OptModel()
            {
                Group = GROUP_WATER,
                OptType = TYPE_START,
                OptCode = GROUP_WATER,
                WaitSecond = 10,
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_WATER,
                OptType = TYPE_STOP,
                OptCode = GROUP_WATER,
                WaitSecond = 10,
                Sort = sort++
            });

            // Steps with no WaitSecond set keep whatever default the model gives that field.
            list.Add(new OptModel()
            {
                Group = GROUP_BACKFLOW,
                OptType = TYPE_START,
                OptCode = "OUT",
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_BACKFLOW,
                OptType = TYPE_START,
                OptCode = GROUP_BACKFLOW,
                WaitSecond = 10,
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_BACKFLOW,
                OptType = TYPE_START,
                OptCode = "PUMP",
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_BACKFLOW,
                OptType = TYPE_STOP,
                OptCode = "PUMP",
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_BACKFLOW,
                OptType = TYPE_STOP,
                OptCode = "OUT",
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_BACKFLOW,
                OptType = TYPE_STOP,
                OptCode = GROUP_BACKFLOW,
                WaitSecond = 10,
                Sort = sort++
            });

            //转运
            list.Add(new OptModel()
            {
                Group = GROUP_TRANSPORT,
                OptType = TYPE_START,
                OptCode = "OUT",
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_TRANSPORT,
                OptType = TYPE_START,
                OptCode = GROUP_TRANSPORT,
                WaitSecond = 10,
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_TRANSPORT,
                OptType = TYPE_START,
                OptCode = "PUMP",
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_TRANSPORT,
                OptType = TYPE_STOP,
                OptCode = "PUMP",
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_TRANSPORT,
                OptType = TYPE_STOP,
                OptCode = "OUT",
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_TRANSPORT,
                OptType = TYPE_STOP,
                OptCode = GROUP_TRANSPORT,
                WaitSecond = 10,
                Sort = sort++
            });

            //发酵罐发酵
            list.Add(new OptModel()
            {
                Group = GROUP_FERMENT,
                OptType = TYPE_START,
                OptCode = GROUP_FERMENT,
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_FERMENT,
                OptType = TYPE_START,
                OptCode = GROUP_BACKFLOW,
                WaitSecond = 10,
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_FERMENT,
                OptType = TYPE_START,
                OptCode = "PUMP",
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_FERMENT,
                OptType = TYPE_STOP,
                OptCode = "PUMP",
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_FERMENT,
                OptType = TYPE_STOP,
                OptCode = GROUP_FERMENT,
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_FERMENT,
                OptType = TYPE_STOP,
                OptCode = GROUP_BACKFLOW,
                WaitSecond = 10,
                Sort = sort++
            });

            //初始化自动开始发酵
            list.Add(new OptModel()
            {
                Group = GROUP_CHARGE_BACKFLOW,
                OptType = TYPE_START,
                OptCode = "OUT",
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_CHARGE_BACKFLOW,
                OptType = TYPE_START,
                OptCode = GROUP_BACKFLOW,
                WaitSecond = 10,
                Sort = sort++
            });
            // In this group only PUMP has a WaitSecond of 5. Upgrade inserts the same eight
            // CHARGE_BACKFLOW steps with the same codes and waits.
            list.Add(new OptModel()
            {
                Group = GROUP_CHARGE_BACKFLOW,
                OptType = TYPE_START,
                OptCode = "PUMP",
                WaitSecond = 5,
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_CHARGE_BACKFLOW,
                OptType = TYPE_START,
                OptCode = "IN",
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_CHARGE_BACKFLOW,
                OptType = TYPE_STOP,
                OptCode = "IN",
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_CHARGE_BACKFLOW,
                OptType = TYPE_STOP,
                OptCode = "PUMP",
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_CHARGE_BACKFLOW,
                OptType = TYPE_STOP,
                OptCode = "OUT",
                Sort = sort++
            });
            list.Add(new OptModel()
            {
                Group = GROUP_CHARGE_BACKFLOW,
                OptType = TYPE_STOP,
                OptCode = GROUP_BACKFLOW,
                WaitSecond = 10,
                Sort = sort++
            });

            // All rows go in one batch insert.
            var db = GetDb();
            db.Insertable(list).ExecuteCommand();
        }

        /// <summary>
        /// Inserts each step only when no row has the same Group, OptType and OptCode. An existing
        /// step keeps its Sort and WaitSecond, and a new step keeps the Sort it was given. A triple
        /// repeated within opts is inserted once, since each insert is done before the next lookup.
        /// </summary>
        public static void UpgradeList(List<OptModel> opts)
        {
            var db = GetDb();
            foreach (OptModel item in opts)
            {
                var exist = db.Queryable<OptModel>()
                .Where(it => it.Group == item.Group)
                .Where(it => it.OptType == item.OptType)
                .Where(it => it.OptCode == item.OptCode).First();

                if (exist == null)
                {
                    db.Insertable(item).ExecuteCommand();
                }
            }
        }

        /// <summary>
        /// Returns one group's start or stop steps with the lowest Sort first.
        /// </summary>
        public static List<OptModel> GetList(string group, int type)
        {
            var db = GetDb();
            var list = db.Queryable<OptModel>()
                .Where(t => t.Group == group)
                .Where(t => t.OptType == type)
                .OrderBy(t => t.Sort, SqlSugar.OrderByType.Asc)
                .ToList();
            return list;
        }

        public static List<OptModel> GetAll()
        {
            var db = GetDb();
            var list = db.Queryable<OptModel>().ToList();
            return list;
        }

        /// <summary>
        /// Updateable writes the whole row, matched by the model's primary key.
        /// </summary>
        public static void Update(OptModel data)
        {
            var db = GetDb();
            db.Updateable(data).ExecuteCommand();
        }

        /// <summary>
        /// Same as the single form, for many rows in one call.
        /// </summary>
        public static void Update(List<OptModel> list)
        {
            var db = GetDb();
            db.Updateable(list).ExecuteCommand();
        }

        /// <summary>
        /// Moves a step one place earlier by swapping Sort with the nearest lower Sort in the same
        /// group and type. For example, with sorts 3, 4 and 5, Up on 4 finds 3, so data becomes 3
        /// and the other step becomes 4. A step that is already first finds nothing, and nothing
        /// changes. data is changed in place, so the caller's object carries the new Sort.
        /// </summary>
        public static void Up(OptModel data)
        {
            var db = GetDb();
            var before = db.Queryable<OptModel>()
                .Where(t => t.Group == data.Group)
                .Where(t => t.OptType == data.OptType)
                .Where(t => t.Sort < data.Sort)
                .OrderBy(t => t.Sort, SqlSugar.OrderByType.Desc)
                .First();
            if (before != null)
            {
                int temp = before.Sort;
                before.Sort = data.Sort;
                data.Sort = temp;
                // Both rows are written in one Updateable call.
                db.Updateable(new List<OptModel>()
                {
                    before,
                    data
                }).ExecuteCommand();
            }
        }

        /// <summary>
        /// Mirror of Up: swaps with the nearest higher Sort. With sorts 3, 4 and 5, Down on 4 gives
        /// it 5 and the other step 4, and the last step stays where it is.
        /// </summary>
        public static void Down(OptModel data)
        {
            var db = GetDb();
            var next = db.Queryable<OptModel>()
                .Where(t => t.Group == data.Group)
                .Where(t => t.OptType == data.OptType)
                .Where(t => t.Sort > data.Sort)
                .OrderBy(t => t.Sort, SqlSugar.OrderByType.Asc)
                .First();
            if (next != null)
            {
                int temp = next.Sort;
                next.Sort = data.Sort;
                data.Sort = temp;
                db.Updateable(new List<OptModel>()
                {
                    next,
                    data
                }).ExecuteCommand();
            }
        }
    }
}
