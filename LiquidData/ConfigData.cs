/*
 * Keeps settings as rows of a key and a string value in ConfigModel. Init writes the full default
 * set for a new database, and AddOne adds a single key only when it is missing, which is how
 * DataManager's upgrade path uses it. The getters and UpdateValue read and overwrite values. Every
 * value is stored as text, so callers parse numbers and flags read through GetOne, GetAll or
 * GetByKeys.
 */
namespace LiquidData
{
    using System.Collections.Generic;
    using LiquidData.Models;

    public class ConfigData : DataBase
    {
        /// <summary>
        /// Holds the schema level that DataManager.Upgrade compares with VERSION_NO.
        /// </summary>
        public const string DB_VERSION = "DB_VERSION";
        public const string FERMENT_COUNT = "FERMENT_COUNT";
        public const string CTRL_ID = "CTRL_ID";
        public const string SCALE_ID = "SCALE_ID";

        public const string INVERTER_ID = "INVERTER_ID";
        public const string STIR_SPEED = "STIR_SPEED";

        public const string TANK_LOW = "TANK_LOW";
        public const string TANK_CAPACITY = "TANK_CAPACITY";

        public const string ALARM_WEIGHT = "ALARM_WEIGHT";
        public const string ALARM_WATER = "ALARM_WATER";
        public const string ALARM_FERMENT = "ALARM_FERMENT";
        public const string ALARM_CHARGE = "ALARM_CHARGE";

        public const string REGISTER_INFO = "REGISTER_INFO";
        public const string REGISTER_KEY = "REGISTER_KEY";

        public const string TRANSPORT_STIR_WEIGHT = "TRANSPORT_STIR_WEIGHT"; //搅拌罐转运手动停搅拌阀值
        public const string TRANSPORT_STIR_RUN = "TRANSPORT_STIR_RUN"; //搅拌电机运行间隔
        public const string TRANSPORT_STIR_STOP = "TRANSPORT_STIR_STOP"; //搅拌电机停止时长
        public const string TRANSPORT_STIR_END = "TRANSPORT_STIR_END";
        public const string MIX_STIR_END = "MIX_STIR_END";

        public const string AUTO_FEED = "AUTO_FEED"; //发酵液自动转搅拌罐发酵液量
        public const string AUTO_SCALE = "AUTO_SCALE"; //配料自动转搅拌罐戒备量
        public const string AUTO_MIX = "AUTO_MIX";
        public const string AUTO_TRANSPORT = "AUTO_TRANSPORT"; //初始化自动转搅拌罐
        public const string AUTO_FERMENT = "AUTO_FERMENT";
        public const string AUTO_FERMENT_STIR = "AUTO_FERMENT_STIR";  //配料自动发酵是否启用定时搅拌

        public const string MAKE_FERMENT_TOTAL = "MAKE_FERMENT_TOTAL"; //制作发酵液总量
        public const string MAKE_FERMENT_FEED = "MAKE_FERMENT_FEED"; //每次进料量
        public const string MAKE_FERMENT_STIR = "MAKE_FERMENT_STIR"; //搅拌时间

        public const string FERMENT_AUTO_MINUTE = "FERMENT_AUTO_MINUTE";  //制夜发酵时间，分钟
        public const string FERMENT_AUTO_GAP = "FERMENT_AUTO_GAP"; //制夜发酵时间，单位秒

        public const string AUTO_MODE = "AUTO_MODE";
        /// <summary>
        /// These are values, not keys: the AUTO_MODE row holds their text, "0" or "1".
        /// </summary>
        public const int AUTO_MODE_ONE = 0;
        public const int AUTO_MODE_TWO = 1;

        public const string AUTO_NUM = "AUTO_NUM";
        public const string AUTO_FEED_JIN = "AUTO_FEED_JIN";
        public const string AUTO_FERMENT_JIN = "AUTO_FERMENT_JIN";
        public const string AUTO_WATER_JIN = "AUTO_WATER_JIN";

        public const string FERMENT_TANK_STIR = "FERMENT_TANK_STIR";
        public const string WATER_REFLUX = "WATER_REFLUX"; //清水回流

        public const string FERMENT_STIR_STOP = "FERMENT_STIR_STOP"; //发酵罐是否手动停止搅拌

        /// <summary>
        /// Writes every default in one batch insert. DB_VERSION is set to VERSION_NO, so the
        /// Upgrade that follows on a new database has nothing to do. A key added here also needs an
        /// AddOne step in Upgrade so that existing databases get it.
        /// </summary>
        public static void Init()
        {
            var db = GetDb();
            var configList = new List<ConfigModel>();
            configList.Add(new ConfigModel()
            {
                Key = DB_VERSION,
                Value = DataManager.VERSION_NO.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = FERMENT_COUNT,
                Value = "2"
            });
            configList.Add(new ConfigModel()
            {
                Key = TANK_LOW,
                Value = "20"
            });
            configList.Add(new ConfigModel()
            {
                Key = TANK_CAPACITY,
                Value = "1000"
            });

            // Needs ComData.Init to have run first. First yields null when no row has No 1, and
            // reading Id would then throw; the same holds for No 2 below.
            var ctrlCom = db.Queryable<ComModel>().Where(t => t.No == 1).First();
            configList.Add(new ConfigModel()
            {
                Key = CTRL_ID,
                Value = ctrlCom.Id.ToString()
            });
            var scaleCom = db.Queryable<ComModel>().Where(t => t.No == 2).First();
            configList.Add(new ConfigModel()
            {
                Key = SCALE_ID,
                Value = scaleCom.Id.ToString()
            });
            // Stored as "0" rather than the Id of the inverter row that ComData.Init seeds as No
            // 3, unlike CTRL_ID and SCALE_ID, which hold real row Ids.
            configList.Add(new ConfigModel()
            {
                Key = INVERTER_ID,
                Value = "0"
            });
            configList.Add(new ConfigModel()
            {
                Key = ALARM_WEIGHT,
                Value = "5"
            });

            configList.Add(new ConfigModel()
            {
                Key = ALARM_WATER,
                Value = "20"
            });

            configList.Add(new ConfigModel()
            {
                Key = ALARM_CHARGE,
                Value = "30"
            });

            configList.Add(new ConfigModel()
            {
                Key = ALARM_FERMENT,
                Value = "20"
            });

            configList.Add(new ConfigModel()
            {
                Key = REGISTER_INFO,
                Value = ""
            });

            configList.Add(new ConfigModel()
            {
                Key = REGISTER_KEY,
                Value = ""
            });

            // Numbers are written with int.ToString, giving plain digit text such as "260".
            configList.Add(new ConfigModel()
            {
                Key = TRANSPORT_STIR_WEIGHT,
                Value = 260.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = TRANSPORT_STIR_RUN,
                Value = 5.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = TRANSPORT_STIR_STOP,
                Value = 10.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = TRANSPORT_STIR_END,
                Value = 100.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = MIX_STIR_END,
                Value = 100.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = AUTO_FEED,
                Value = 100.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = AUTO_MIX,
                Value = 10.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = AUTO_FERMENT,
                Value = 100.ToString()
            });

            // bool.TrueString stores the text "True", which readers of this flag have to parse.
            configList.Add(new ConfigModel()
            {
                Key = AUTO_FERMENT_STIR,
                Value = bool.TrueString
            });

            configList.Add(new ConfigModel()
            {
                Key = AUTO_SCALE,
                Value = 3.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = AUTO_TRANSPORT,
                Value = bool.TrueString
            });

            // A new database starts in AUTO_MODE_TWO, while Upgrade adds AUTO_MODE_ONE for
            // databases older than level 8.
            configList.Add(new ConfigModel()
            {
                Key = AUTO_MODE,
                Value = AUTO_MODE_TWO.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = AUTO_NUM,
                Value = 100.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = AUTO_FEED_JIN,
                Value = 1.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = AUTO_FERMENT_JIN,
                Value = 1.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = AUTO_WATER_JIN,
                Value = 3.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = MAKE_FERMENT_TOTAL,
                Value = 500.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = MAKE_FERMENT_FEED,
                Value = 50.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = MAKE_FERMENT_STIR,
                Value = 5.ToString()
            });

            // The defaults 2 and 120 give the same span if read as minutes and seconds, as the key
            // comments say.
            configList.Add(new ConfigModel()
            {
                Key = FERMENT_AUTO_MINUTE,
                Value = 2.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = FERMENT_AUTO_GAP,
                Value = 120.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = STIR_SPEED,
                Value = "30"
            });
            // false.ToString() stores the text "False".
            configList.Add(new ConfigModel()
            {
                Key = FERMENT_TANK_STIR,
                Value = false.ToString()
            });

            // WATER_REFLUX and FERMENT_STIR_STOP hold "0" as text, not "False", so they are read
            // as numbers, not as booleans.
            configList.Add(new ConfigModel()
            {
                Key = WATER_REFLUX,
                Value = 0.ToString()
            });

            configList.Add(new ConfigModel()
            {
                Key = FERMENT_STIR_STOP,
                Value = 0.ToString()
            });
            // DataManager calls this when the database file did not exist before, so the table
            // starts empty.
            db.Insertable(configList).ExecuteCommand();
        }

        /// <summary>
        /// The key must exist. First yields null for a missing key, and the Value access then
        /// throws. The value comes back as its stored text.
        /// </summary>
        public static string GetOne(string key)
        {
            var db = GetDb();
            var data = db.Queryable<ConfigModel>().Where(it => it.Key == key).First();
            return data.Value.ToString();
        }

        /// <summary>
        /// Inserts def only when no row has this key. An existing value is left as it is, so
        /// Upgrade can repeat these calls without resetting user settings.
        /// </summary>
        public static void AddOne(string key, string def)
        {
            var db = GetDb();
            var data = db.Queryable<ConfigModel>().Where(it => it.Key == key).First();
            if (data == null)
            {
                db.Insertable(new ConfigModel()
                {
                    Key = key,
                    Value = def
                }).ExecuteCommand();
            }
        }

        /// <summary>
        /// Maps every key to its stored string, boxed as object.
        /// </summary>
        public static Dictionary<string, object> GetAll()
        {
            var db = GetDb();
            var data = db.Queryable<ConfigModel>().ToDictionary(it => it.Key, it => it.Value);
            return data;
        }

        /// <summary>
        /// keys.Contains becomes a SQL IN filter. Requested keys that have no row are absent from
        /// the result, so callers must check before indexing.
        /// </summary>
        public static Dictionary<string, object> GetByKeys(List<string> keys)
        {
            var db = GetDb();
            var data = db.Queryable<ConfigModel>().Where(t => keys.Contains(t.Key)).ToDictionary(it => it.Key, it => it.Value);
            return data;
        }

        /// <summary>
        /// Each value is turned into text with ToString, so a null value throws before anything is
        /// written. All entries go through one Updateable call, which only changes existing rows;
        /// keys not yet in the table are not created, and AddOne is what adds them.
        /// </summary>
        public static void UpdateValue(Dictionary<string, object> data)
        {
            var list = new List<ConfigModel>();
            foreach (var item in data)
            {
                list.Add(new ConfigModel()
                {
                    Key = item.Key,
                    Value = item.Value.ToString()
                });
            }

            var db = GetDb();
            db.Updateable(list).ExecuteCommand();
        }

        /// <summary>
        /// Single-key form of the batch update, with the same text conversion and no insert for a
        /// missing key.
        /// </summary>
        public static void UpdateValue(string key, object value)
        {
            var data = new ConfigModel()
            {
                Key = key,
                Value = value.ToString()
            };
            var db = GetDb();
            db.Updateable(data).ExecuteCommand();
        }
    }
}
