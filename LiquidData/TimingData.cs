/*
 * Reads and writes timing plans through the shared database handle; both list queries return plans
 * in ascending StartTime order.
 */
using LiquidData.Models;
using System.Collections.Generic;
using System.Linq;

namespace LiquidData
{
    public class TimingData : DataBase
    {
        public const int TYPE_MAKEFEED = 0;

        public static List<TimingModel> GetList()
        {
            return GetDb().Queryable<TimingModel>().OrderBy(t => t.StartTime).ToList();
        }

        /// <summary>
        /// Only plans strictly later than start are returned: with start 600, a plan at 600 is
        /// skipped and one at 601 is included.
        /// </summary>
        public static List<TimingModel> GetByTime(int start)
        {
            return GetDb().Queryable<TimingModel>()
                .Where(t => t.StartTime > start)
                .OrderBy(t => t.StartTime).ToList();
        }

        /// <summary>
        /// Returns the identity Id the database assigned to the new row.
        /// </summary>
        public static int ToAdd(TimingModel data)
        {
            return GetDb().Insertable(data).ExecuteReturnIdentity();
        }

        public static void ToEdit(TimingModel data)
        {
            GetDb().Updateable(data)
                .ExecuteCommand();
        }

        public static void ToDelete(int id)
        {
            GetDb().Deleteable<TimingModel>()
                .Where(t => t.Id == id)
            .ExecuteCommand();
        }
    }
}
