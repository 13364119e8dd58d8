/*
 * Loads and saves the retail payment table. SelectAll returns a table sorted by SortID that allows
 * new rows without an id, and Save writes the RetailPayment table of a DataSet back in one
 * transaction.
 */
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
        /// <summary>
        /// 全部付款方式（按序号），带字段长度；不设主键，新增行在保存前可以没有编号
        /// </summary>
        public static DataTable SelectAll()
        {
            DataTable table = DbHelper.Query("RetailPayment", "SELECT * FROM \"RetailPayment\" ORDER BY \"SortID\"").Tables[0];
            // AddWithKey set a primary key from the database; clearing it lets several new rows
            // sit with an empty PaymentID.
            table.PrimaryKey = null;
            table.Columns["PaymentID"].AllowDBNull = true;
            return table;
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
                // The DataSet must contain a table named "RetailPayment".
                adapter.Update(dataSet.Tables["RetailPayment"]);
                transaction.Commit();
            }
        }
    }
}
