using System.Data;
using Npgsql;
using Torvoza.Core;

namespace Torvoza.Vip.Agent
{
    /// <summary>
    /// 零售付款方式数据
    /// </summary>
    public static class RetailPayment
    {
        public static DataTable SelectAll()
        {
            return DbHelper.Query("RetailPayment", "SELECT * FROM \"RetailPayment\" ORDER BY \"SortID\"").Tables[0];
        }

        /// <summary>
        /// 在一个事务中写入 RetailPayment 表的新增、修改（可改主键）和删除
        /// </summary>
        public static void Save(DataSet dataSet)
        {
            using (NpgsqlConnection connection = DbHelper.Open())
            using (NpgsqlTransaction transaction = connection.BeginTransaction())
            using (var adapter = new NpgsqlDataAdapter("SELECT * FROM \"RetailPayment\"", connection) { AcceptChangesDuringUpdate = false })
            using (var builder = new NpgsqlCommandBuilder(adapter) { ConflictOption = ConflictOption.OverwriteChanges })
            {
                adapter.Update(dataSet.Tables["RetailPayment"]);
                transaction.Commit();
            }
        }
    }
}
