/*
 * Keeps a mapping from valve codes to numbers as ValveModel rows through the shared database
 * handle. Init seeds default numbers with AddOne, which inserts only codes not yet present, so
 * repeated calls keep numbers changed later by SaveOne. GetNum reads the number for one code and
 * GetValves loads every code and number into a dictionary.
 */
using LiquidData.Models;
using System.Collections.Generic;
using System.Linq;

namespace LiquidData
{
    public class ValveData : DataBase
    {
        //IO码
        public const string CODE_WATER = "WATER";
        public const string CODE_IN = "IN";
        public const string CODE_OUT= "OUT";
        public const string CODE_BACKFLOW = "BACKFLOW";
        public const string CODE_PUMP = "PUMP";
        public const string CODE_STIR = "STIR";
        public const string CODE_TRANSPORT = "TRANSPORT";
        public const string CODE_FERMENT = "FERMENT";
        //发酵罐阀门搅拌码
        public const string CODE_FERMENT0_STIR = "FERMENT0_STIR";
        public const string CODE_FERMENT1_STIR = "FERMENT1_STIR";
        public const string CODE_FERMENT2_STIR = "FERMENT2_STIR";
        public const string CODE_FERMENT3_STIR = "FERMENT3_STIR";

        /// <summary>
        /// 初始化默认的配置
        /// </summary>
        public static void Init()
        {
            AddOne(CODE_IN, 1);
            AddOne(CODE_WATER, 2);
            AddOne(CODE_OUT, 3);
            AddOne(CODE_BACKFLOW, 4);
            AddOne(CODE_PUMP, 5);
            AddOne(CODE_STIR, 6);
            AddOne(CODE_TRANSPORT, 7);
            AddOne(CODE_FERMENT, 8);
            AddOne(CODE_FERMENT0_STIR, 10);
            AddOne(CODE_FERMENT1_STIR, 11);
            AddOne(CODE_FERMENT2_STIR, 12);
            AddOne(CODE_FERMENT3_STIR, 13);
        }

        /// <summary>
        /// Returns 0 when no row has the code; none of Init's defaults is 0, so a 0 result does not
        /// match any seeded number.
        /// </summary>
        public static int GetNum(string code)
        {
            var r = 0;
            ValveModel model = GetDb().Queryable<ValveModel>().Where(t=>t.Code==code).First();
            if(model != null)
            {
                r = model.Num;
            }
            return r;
        }

        public static void AddOne(string code,int num)
        {
            var db = GetDb();
            var model = db.Queryable<ValveModel>()
                .Where(it => it.Code == code).First();

            // An existing row is left untouched, so a number saved with SaveOne is not reset when
            // Init runs again.
            if (model==null)
            {
                model = new ValveModel {
                    Code = code,
                    Num = num
                };
                db.Insertable(model).ExecuteCommand();
            }
        }

        /// <summary>
        /// Changes only the Num column of rows matching the code; a code with no row is not
        /// created, so a new code needs AddOne first.
        /// </summary>
        public static void SaveOne(string code,int num)
        {
            GetDb().Updateable<ValveModel>()
                .Where(t => t.Code == code)
                .SetColumns(t => new ValveModel { Num = num })
                .ExecuteCommand();
        }

        /// <summary>
        /// ToDictionary throws if two rows share a Code; AddOne checks for the code before
        /// inserting, which keeps codes unique for this call.
        /// </summary>
        public static Dictionary<string, int> GetValves()
        {
            return GetDb().Queryable<ValveModel>()
                .ToList().ToDictionary(t => t.Code, t => t.Num);
        }

    }
}
