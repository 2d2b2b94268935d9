/*
 * Opens the SQLite file in the application directory, creates the tables, seeds a new database and
 * brings older ones up to VERSION_NO. InitDatabase is the entry point: it notes whether the file
 * existed, lets SqlSugar create the tables, and for a new file runs the Init methods of ComData,
 * ConfigData, ValveData and OptData. It then always runs Upgrade. Every data class reaches the
 * database through GetDb, which builds a new client on each call.
 */
namespace LiquidData
{
    using System;
    using System.IO;
    using LiquidData.Models;
    using SqlSugar;

    public class DataManager
    {
        /// <summary>
        /// ConnectString is built from Filename when the class is first used, so changing Filename
        /// later does not change ConnectString.
        /// </summary>
        public static string Filename = AppDomain.CurrentDomain.BaseDirectory + "liquid.db";

        public static string ConnectString = "Data Source = " + Filename + "; Version=3;";

        /// <summary>
        /// Current schema level. Upgrade moves any other stored DB_VERSION to this value.
        /// </summary>
        public const int VERSION_NO = 12;

        public static void InitDatabase()
        {
            bool hasTable = true;
            // This check comes before the client is built and the tables are created, because
            // creating the tables makes the file exist and the check would then always pass.
            if (!File.Exists(Filename))
            {
                hasTable = false;
            }

            // InitKeyType.Attribute takes the primary and identity keys from the model attributes.
            // This client is used here only to create the tables.
            var db = new SqlSugar.SqlSugarClient(new SqlSugar.ConnectionConfig()
            {
                ConnectionString = ConnectString,
                DbType = SqlSugar.DbType.Sqlite,
                IsAutoCloseConnection = true,
                InitKeyType = InitKeyType.Attribute
            });

            var types = new Type[]
            {
                typeof(ConfigModel),
                typeof(ComModel),
                typeof(ValveModel),
                typeof(OptModel),
                typeof(TimingModel),
                typeof(LogModel)
            };
            // Creates the tables for these six models. TimingModel and LogModel get no seed rows
            // below.
            db.CodeFirst.InitTables(types);

            // Seeding order matters: ConfigData.Init looks up the ComModel rows with No 1 and 2,
            // so ComData.Init has to come first.
            if (!hasTable)
            {
                ComData.Init();
                ConfigData.Init();
                ValveData.Init();
                OptData.Init();
            }

            // This also runs on a new database, where ConfigData.Init has already set DB_VERSION
            // to VERSION_NO, so no upgrade block applies.
            Upgrade();
        }

        /// <summary>
        /// Steps the schema up level by level. Each block "verVal &lt; n" holds the changes for
        /// level n, and every block above the stored level runs in order. For example, a stored
        /// level of 9 runs the blocks for 10, 11 and 12 and then writes 12. Most blocks use AddOne,
        /// which skips keys that already exist.
        /// </summary>
        public static void Upgrade()
        {
            var db = GetDb();
            var version = db.Queryable<ConfigModel>().Where(it => it.Key == ConfigData.DB_VERSION).First();
            int verVal = 1;
            // A database with no DB_VERSION row is treated as level 1 and gets that row, so every
            // block below runs.
            if (version == null)
            {
                ConfigData.AddOne(ConfigData.DB_VERSION, verVal.ToString());
            }
            else
            {
                // int.Parse throws if the stored text is not a number.
                verVal = int.Parse(version.Value);
            }

            if (verVal < 2)
            {
                // The new CHARGE_BACKFLOW steps go after the highest existing Sort. With a maximum
                // of 28, the increment makes 29, and the post-increments give the eight steps 29
                // to 36.
                var maxSort = db.Queryable<OptModel>().Max<int>("Sort");
                maxSort++;
                // UpgradeList skips any step whose group, type and code already exist, so running
                // this block twice adds nothing twice.
                OptData.UpgradeList(new System.Collections.Generic.List<OptModel>()
                {
                    new OptModel()
                    {
                        Group = OptData.GROUP_CHARGE_BACKFLOW,
                        OptType = OptData.TYPE_START,
                        OptCode = "OUT",
                        Sort = maxSort++
                    },
                    new OptModel()
                    {
                        Group = OptData.GROUP_CHARGE_BACKFLOW,
                        OptType = OptData.TYPE_START,
                        OptCode = OptData.GROUP_BACKFLOW,
                        WaitSecond = 10,
                        Sort = maxSort++
                    },
                    new OptModel()
                    {
                        Group = OptData.GROUP_CHARGE_BACKFLOW,
                        OptType = OptData.TYPE_START,
                        OptCode = "PUMP",
                        WaitSecond = 5,
                        Sort = maxSort++
                    },
                    new OptModel()
                    {
                        Group = OptData.GROUP_CHARGE_BACKFLOW,
                        OptType = OptData.TYPE_START,
                        OptCode = "IN",
                        Sort = maxSort++
                    },
                    new OptModel()
                    {
                        Group = OptData.GROUP_CHARGE_BACKFLOW,
                        OptType = OptData.TYPE_STOP,
                        OptCode = "IN",
                        Sort = maxSort++
                    },
                    new OptModel()
                    {
                        Group = OptData.GROUP_CHARGE_BACKFLOW,
                        OptType = OptData.TYPE_STOP,
                        OptCode = "PUMP",
                        Sort = maxSort++
                    },
                    new OptModel()
                    {
                        Group = OptData.GROUP_CHARGE_BACKFLOW,
                        OptType = OptData.TYPE_STOP,
                        OptCode = "OUT",
                        Sort = maxSort++
                    },
                    new OptModel()
                    {
                        Group = OptData.GROUP_CHARGE_BACKFLOW,
                        OptType = OptData.TYPE_STOP,
                        OptCode = OptData.GROUP_BACKFLOW,
                        WaitSecond = 10,
                        Sort = maxSort++
                    }
                });
                db.Deleteable<OptModel>().Where(t => t.Group == "CHARGE").ExecuteCommand();
            }

            if (verVal < 3)
            {
                ConfigData.AddOne(ConfigData.TRANSPORT_STIR_WEIGHT, 260.ToString());
                ConfigData.AddOne(ConfigData.TRANSPORT_STIR_RUN, 5.ToString());
                ConfigData.AddOne(ConfigData.TRANSPORT_STIR_STOP, 10.ToString());
                ConfigData.AddOne(ConfigData.AUTO_FEED, 100.ToString());
                ConfigData.AddOne(ConfigData.AUTO_SCALE, 3.ToString());
                ConfigData.AddOne(ConfigData.AUTO_MIX, 10.ToString());
                ConfigData.AddOne(ConfigData.AUTO_FERMENT, 100.ToString());
                ConfigData.AddOne(ConfigData.AUTO_TRANSPORT, bool.TrueString);
            }

            if (verVal < 4)
            {
                ConfigData.AddOne(ConfigData.TRANSPORT_STIR_END, 100.ToString());
                ConfigData.AddOne(ConfigData.MIX_STIR_END, 100.ToString());
            }

            if (verVal < 5)
            {
                ConfigData.AddOne(ConfigData.REGISTER_INFO, "");
                ConfigData.AddOne(ConfigData.REGISTER_KEY, "");
            }

            if (verVal < 6)
            {
                ConfigData.AddOne(ConfigData.FERMENT_AUTO_MINUTE, 2.ToString());
                ConfigData.AddOne(ConfigData.FERMENT_AUTO_GAP, 120.ToString());
            }

            if (verVal < 7)
            {
                ConfigData.AddOne(ConfigData.AUTO_FERMENT_STIR, bool.TrueString);
            }

            if (verVal < 8)
            {
                ConfigData.AddOne(ConfigData.AUTO_MODE, ConfigData.AUTO_MODE_ONE.ToString());
                ConfigData.AddOne(ConfigData.AUTO_NUM, 100.ToString());
                ConfigData.AddOne(ConfigData.AUTO_FEED_JIN, 1.ToString());
                ConfigData.AddOne(ConfigData.AUTO_FERMENT_JIN, 1.ToString());
                ConfigData.AddOne(ConfigData.AUTO_WATER_JIN, 3.ToString());
            }

            if (verVal < 9)
            {
                ConfigData.AddOne(ConfigData.MAKE_FERMENT_TOTAL, 500.ToString());
                ConfigData.AddOne(ConfigData.MAKE_FERMENT_FEED, 50.ToString());
                ConfigData.AddOne(ConfigData.MAKE_FERMENT_STIR, 5.ToString());
            }

            if (verVal < 10)
            {
                // This is a direct insert with no check for an existing No 3 row. It runs once
                // because DB_VERSION is raised at the end.
                db.Insertable(new ComModel()
                {
                    No = 3,
                    Kind = ComData.KIND_INVERTER,
                    Com = "COM3"
                }).ExecuteCommand();
                // INVERTER_ID is stored as "0", not as the Id of the row just inserted.
                ConfigData.AddOne(ConfigData.INVERTER_ID, 0.ToString());
                ConfigData.AddOne(ConfigData.STIR_SPEED, 30.ToString());
            }

            if (verVal < 11)
            {
                ConfigData.AddOne(ConfigData.FERMENT_TANK_STIR, false.ToString());
            }

            // This is the level 12 block, written with VERSION_NO. It runs for any stored level
            // below the current one.
            if (verVal < VERSION_NO)
            {
                ConfigData.AddOne(ConfigData.WATER_REFLUX, 0.ToString());
                ConfigData.AddOne(ConfigData.FERMENT_STIR_STOP, 0.ToString());
            }

            // This also fires when the stored level is above 12, writing 12 back. UpdateValue
            // works here because the DB_VERSION row exists by now, either read above or added by
            // AddOne.
            if (verVal != VERSION_NO)
            {
                ConfigData.UpdateValue(ConfigData.DB_VERSION, VERSION_NO.ToString());
            }
        }

        /// <summary>
        /// Each call returns a new client with IsAutoCloseConnection, so each query opens and
        /// closes its own connection and no client state is shared between calls. Unlike the client
        /// in InitDatabase, this one sets no InitKeyType.
        /// </summary>
        public static SqlSugarClient GetDb()
        {
            return new SqlSugarClient(new ConnectionConfig()
            {
                ConnectionString = ConnectString,
                DbType = SqlSugar.DbType.Sqlite,
                IsAutoCloseConnection = true
            });
        }
    }
}
