/*
 * Gives each data class a fresh client from DataManager.GetDb.
 */
namespace LiquidData
{
    using SqlSugar;

    public class DataBase
    {
        protected static SqlSugarClient GetDb()
        {
            return DataManager.GetDb();
        }
    }
}
