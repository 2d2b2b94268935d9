/*
 * Checks the data layer against a real SQLite file: the defaults written at first start, upgrading
 * from an early version, and reading and writing settings, serial devices, operations, timings,
 * the log and the valve map. A fresh database is built once for the "data" collection, and all its
 * tests share its rows. Tests that add devices or timings, reorder steps or remap a valve remove
 * or restore them where other tests count or read them. The assembly-wide setting runs the
 * collections one at a time, because this fixture and the core fixture both delete and recreate
 * the same database file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LiquidData;
using LiquidData.Models;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Liquid.Tests
{
    /// <summary>A fresh liquid.db, created the way the program does it at its first start.</summary>
    public class DataFixture
    {
        /// <summary>
        /// Deleting the file first means the database is always built from nothing, as at a first
        /// start.
        /// </summary>
        public DataFixture()
        {
            File.Delete(DataManager.Filename);
            DataManager.InitDatabase();
        }
    }

    [CollectionDefinition("data")]
    public class DataCollection : ICollectionFixture<DataFixture>
    {
    }

    [Collection("data")]
    public class DataTests
    {
        [Fact]
        public void FirstStartCreatesTheDefaults()
        {
            Assert.Equal(new[] { "COM1", "COM2", "COM3" }, ComData.GetList().Select(t => t.Com));
            Assert.Equal("12", ConfigData.GetOne(ConfigData.DB_VERSION));
            // The control-device setting holds the id of the first control serial device.
            Assert.Equal(ComData.GetList(ComData.KIND_CTRL)[0].Id.ToString(), ConfigData.GetOne(ConfigData.CTRL_ID));
            // Version 12 defaults: 38 settings, 12 valves and five operation groups.
            Assert.Equal(38, ConfigData.GetAll().Count);
            Assert.Equal(12, ValveData.GetValves().Count);
            Assert.Equal(new[] { "BACKFLOW", "CHARGE_BACKFLOW", "FERMENT", "TRANSPORT", "WATER" }, OptData.GetAll().Select(t => t.Group).Distinct().OrderBy(t => t));
        }

        [Fact]
        public void UpgradeAddsEveryLaterStepOnce()
        {
            // The test rolls the database back to look like version 1 and lets the normal start-up
            // path upgrade it.
            var db = DataManager.GetDb();
            var inverter = ComData.GetList(ComData.KIND_INVERTER)[0];
            var laterKeys = new[] { ConfigData.TRANSPORT_STIR_WEIGHT, ConfigData.MIX_STIR_END, ConfigData.REGISTER_KEY, ConfigData.FERMENT_AUTO_GAP,
                ConfigData.AUTO_FERMENT_STIR, ConfigData.AUTO_WATER_JIN, ConfigData.MAKE_FERMENT_STIR, ConfigData.STIR_SPEED, ConfigData.FERMENT_TANK_STIR, ConfigData.FERMENT_STIR_STOP };
            try
            {
                // Removed: the settings added after version 1, the inverter device and the
                // charge-backflow steps. An old CHARGE group is added, which the upgrade must take
                // away.
                db.Deleteable<ConfigModel>().Where(t => laterKeys.Contains(t.Key)).ExecuteCommand();
                db.Deleteable<ComModel>().Where(t => t.Kind == ComData.KIND_INVERTER).ExecuteCommand();
                db.Deleteable<OptModel>().Where(t => t.Group == OptData.GROUP_CHARGE_BACKFLOW).ExecuteCommand();
                db.Insertable(new OptModel() { Group = "CHARGE", OptCode = "IN" }).ExecuteCommand();
                ConfigData.UpdateValue(ConfigData.DB_VERSION, 1);
                // an earlier version's tables, without the columns added since
                using (var connection = new SqliteConnection("Data Source=" + DataManager.Filename + ";Pooling=False"))
                {
                    // Pooling is off so the file handle is released when the connection is
                    // disposed, before the data layer opens the file again. The two columns are
                    // dropped with plain SQL to recreate the older table shape.
                    connection.Open();
                    var command = connection.CreateCommand();
                    command.CommandText = "ALTER TABLE timing DROP COLUMN AutoMode; ALTER TABLE opt DROP COLUMN WaitSecond";
                    command.ExecuteNonQuery();
                }

                // InitDatabase on an existing file brings it to version 12 by itself, so the
                // settings and the operation count are read after it.
                DataManager.InitDatabase();
                var config = ConfigData.GetAll();
                var opts = OptData.GetAll().Count;
                // A second Upgrade at the current version must change nothing, which the last two
                // assertions check.
                DataManager.Upgrade();

                Assert.Equal("12", config[ConfigData.DB_VERSION]);
                Assert.All(laterKeys, k => Assert.True(config.ContainsKey(k)));
                Assert.Equal("30", config[ConfigData.STIR_SPEED]);
                Assert.Single(ComData.GetList(ComData.KIND_INVERTER));
                // The charge-backflow steps come back in order with waits 0, 10, 5, 0, 0, 0, 0 and
                // 10.
                Assert.Equal(new[] { 0.0, 10, 5, 0, 0, 0, 0, 10 }, OptData.GetAll().Where(t => t.Group == OptData.GROUP_CHARGE_BACKFLOW).Select(t => t.WaitSecond));
                // Writing and reading AutoMode proves the dropped column was added back.
                int timing = TimingData.ToAdd(new TimingModel() { StartTime = 60, AutoMode = 1, Auto = "{}" });
                Assert.Equal(1, TimingData.GetList().Single(t => t.Id == timing).AutoMode);
                TimingData.ToDelete(timing);
                Assert.DoesNotContain(OptData.GetAll(), t => t.Group == "CHARGE");
                Assert.Equal(config, ConfigData.GetAll());
                Assert.Equal(opts, OptData.GetAll().Count);
            }
            finally
            {
                // The inverter row made by the upgrade is replaced by the one read before, with
                // its id, so other tests see the original device.
                db.Deleteable<ComModel>().Where(t => t.Kind == ComData.KIND_INVERTER).ExecuteCommand();
                db.Insertable(inverter).ExecuteCommand();
            }
        }

        [Fact]
        public void SettingsAreReadAndWritten()
        {
            // Values come back as strings, whatever type was stored.
            Assert.Equal("1000", ConfigData.GetOne(ConfigData.TANK_CAPACITY));
            var some = ConfigData.GetByKeys(new List<string>() { ConfigData.TANK_LOW, ConfigData.STIR_SPEED });
            Assert.Equal(new Dictionary<string, object>() { { "TANK_LOW", "20" }, { "STIR_SPEED", "30" } }, some);

            ConfigData.UpdateValue(ConfigData.ALARM_WEIGHT, 7);
            // The dictionary overload updates several keys at once. It takes an int and a string
            // alike.
            ConfigData.UpdateValue(new Dictionary<string, object>() { { ConfigData.ALARM_WATER, 21 }, { ConfigData.ALARM_CHARGE, "31" } });
            Assert.Equal("7", ConfigData.GetOne(ConfigData.ALARM_WEIGHT));
            Assert.Equal("21", ConfigData.GetOne(ConfigData.ALARM_WATER));
            Assert.Equal("31", ConfigData.GetAll()[ConfigData.ALARM_CHARGE]);
        }

        [Fact]
        public void SerialDevicesAreListedAddedEditedAndDeleted()
        {
            // The id is above 3 because three default devices exist. No 0 sits beside the default
            // scale's No 2.
            int id = ComData.ToAdd(new ComModel() { No = 0, Kind = ComData.KIND_WEIGHT, Com = "COM9" });
            Assert.True(id > 3);
            Assert.Equal(new[] { 0, 2 }, ComData.GetList(ComData.KIND_WEIGHT).Select(t => t.No));
            // IsNoExist(id, 2) is true and IsNoExist(id, 0) false: the default scale's number
            // counts, but the checked row's own number does not.
            Assert.True(ComData.IsNoExist(id, 2));
            Assert.False(ComData.IsNoExist(id, 0));

            ComData.ToEdit(new ComModel() { Id = id, No = 5, Kind = ComData.KIND_WEIGHT, Com = "COM8" });
            // The added device is last in the list, so the edit is read back from there.
            var edited = ComData.GetList().Last();
            Assert.Equal((id, 5, "COM8"), (edited.Id, edited.No, edited.Com));

            ComData.ToDelete(id);
            // Deleting leaves the three defaults that FirstStartCreatesTheDefaults counts.
            Assert.Equal(3, ComData.GetList().Count);
        }

        [Fact]
        public void OperationsKeepTheirOrder()
        {
            // A group's start steps come back in Sort order.
            var list = OptData.GetList(OptData.GROUP_BACKFLOW, OptData.TYPE_START);
            Assert.Equal(new[] { "OUT", "BACKFLOW", "PUMP" }, list.Select(t => t.OptCode));

            // Down swaps a step with the next one and Up with the previous one, so the pair
            // restores the order.
            OptData.Down(list[0]);
            Assert.Equal(new[] { "BACKFLOW", "OUT", "PUMP" }, OptData.GetList(OptData.GROUP_BACKFLOW, OptData.TYPE_START).Select(t => t.OptCode));
            OptData.Up(list[0]);
            list = OptData.GetList(OptData.GROUP_BACKFLOW, OptData.TYPE_START);
            Assert.Equal(new[] { "OUT", "BACKFLOW", "PUMP" }, list.Select(t => t.OptCode));

            // nothing above the first nor below the last, even where another type follows
            OptData.Up(list[0]);
            OptData.Down(list[2]);
            // The Sort values compared are the ones read before the two moves that must do
            // nothing.
            Assert.Equal(list.Select(t => t.Sort), OptData.GetList(OptData.GROUP_BACKFLOW, OptData.TYPE_START).Select(t => t.Sort));

            // 2.5 also shows that WaitSecond keeps fractions.
            list[1].WaitSecond = 2.5;
            OptData.Update(list[1]);
            Assert.Equal(2.5, OptData.GetList(OptData.GROUP_BACKFLOW, OptData.TYPE_START)[1].WaitSecond);
        }

        [Fact]
        public void TimingsAreKeptInTimeOrder()
        {
            // The later timing is added first, so the list order cannot come from insertion order.
            int late = TimingData.ToAdd(new TimingModel() { StartTime = 600, Auto = "{}" });
            int early = TimingData.ToAdd(new TimingModel() { StartTime = 300, Auto = "{}" });
            // An edit can move a timing's StartTime and replace its mode and Auto text.
            TimingData.ToEdit(new TimingModel() { Id = early, StartTime = 360, AutoMode = 1, Auto = "{\"Num\":5}" });

            Assert.Equal(new[] { 360, 600 }, TimingData.GetList().Select(t => t.StartTime));
            Assert.Equal("{\"Num\":5}", TimingData.GetList()[0].Auto);
            // GetByTime(360) returns only the timing at 600. The timing at exactly 360 is left
            // out.
            Assert.Equal(new[] { late }, TimingData.GetByTime(360).Select(t => t.Id));

            // Both timings are deleted, so the table is empty again.
            TimingData.ToDelete(late);
            TimingData.ToDelete(early);
            Assert.Empty(TimingData.GetList());
        }

        [Fact]
        public void LogIsPagedNewestFirst()
        {
            // Counted first, since the log may already hold lines.
            int before = LogData.Count();
            for (int i = 0; i < 12; i++)
            {
                LogData.Add("line" + i, i.ToString());
            }

            Assert.Equal(before + 12, LogData.Count());
            // Pages are numbered from 1. Page 1 of size 5 holds the newest five lines, newest
            // first, and page 2 the five before them.
            Assert.Equal(new[] { "line11", "line10", "line9", "line8", "line7" }, LogData.GetPage(1, 5).Select(t => t.Text));
            Assert.Equal(new[] { "line6", "line5", "line4", "line3", "line2" }, LogData.GetPage(2, 5).Select(t => t.Text));
            // The second argument of Add is read back as Ext.
            Assert.Equal("11", LogData.GetPage(1, 1)[0].Ext);
        }

        [Fact]
        public void ValvesMapCodesToRelays()
        {
            // Codes map to relay numbers counted from 1, and an unknown code gives 0.
            Assert.Equal(2, ValveData.GetNum(ValveData.CODE_WATER));
            Assert.Equal(0, ValveData.GetNum("NONE"));

            ValveData.SaveOne(ValveData.CODE_FERMENT3_STIR, 20);
            Assert.Equal(20, ValveData.GetValves()[ValveData.CODE_FERMENT3_STIR]);
            Assert.Equal(1, ValveData.GetValves()[ValveData.CODE_IN]);
            // Set back to 13 for any test that reads the valve map later.
            ValveData.SaveOne(ValveData.CODE_FERMENT3_STIR, 13);
        }
    }
}
