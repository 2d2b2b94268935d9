/*
 * Keeps the serial-port assignments as ComModel rows. Init seeds them for a new database, and the
 * other methods list, check, add, edit and delete rows, each through a fresh client from GetDb.
 */
namespace LiquidData
{
    using System.Collections.Generic;
    using LiquidData.Models;

    public class ComData : DataBase
    {
        public const int KIND_CTRL = 0;
        public const int KIND_WEIGHT = 1;
        public const int KIND_INVERTER = 2;

        /// <summary>
        /// Seeds ports No 1 to 3 on COM1 to COM3. ConfigData.Init then reads rows No 1 and 2 for
        /// their Ids, so this has to run first.
        /// </summary>
        public static void Init()
        {
            var db = GetDb();
            db.Insertable(new List<ComModel>()
            {
                new ComModel()
                {
                    No = 1,
                    Kind = KIND_CTRL,
                    Com = "COM1"
                },
                new ComModel()
                {
                    No = 2,
                    Kind = KIND_WEIGHT,
                    Com = "COM2"
                },
                new ComModel()
                {
                    No = 3,
                    Kind = KIND_INVERTER,
                    Com = "COM3"
                }
            }).ExecuteCommand();
        }

        /// <summary>
        /// The default -1, or any negative kind, returns all rows; 0 or above returns only that
        /// kind. Both results are sorted by No.
        /// </summary>
        public static List<ComModel> GetList(int kind = -1)
        {
            var db = GetDb();
            List<ComModel> list;
            if (kind > -1)
            {
                list = db.Queryable<ComModel>().Where(s => s.Kind == kind).OrderBy("No").ToList();
            }
            else
            {
                list = db.Queryable<ComModel>().OrderBy("No").ToList();
            }

            return list;
        }

        /// <summary>
        /// True when a row other than this id already uses no. Pass the edited row's id so that row
        /// does not match itself.
        /// </summary>
        public static bool IsNoExist(int id, int no)
        {
            return GetDb().Queryable<ComModel>().Where(t => t.Id != id).Where(t => t.No == no).Count() > 0;
        }

        /// <summary>
        /// Returns the identity value of the new row.
        /// </summary>
        public static int ToAdd(ComModel data)
        {
            return GetDb().Insertable(data).ExecuteReturnIdentity();
        }

        public static void ToEdit(ComModel data)
        {
            GetDb().Updateable(data).ExecuteCommand();
        }

        public static void ToDelete(int id)
        {
            GetDb().Deleteable<ComModel>().Where(t => t.Id == id).ExecuteCommand();
        }

        public static bool CanDel(int id)
        {
            return true;
        }
    }
}
