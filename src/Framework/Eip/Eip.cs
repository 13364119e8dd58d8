/*
 * Business helpers built on DbHelper: an information message box, writing an operation log header
 * and its detail rows in one transaction, checking grid cell text against column lengths, and
 * asking the database whether the current user holds a module right.
 */
using System.Data;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using Npgsql;
using Torvoza.Common;
using Torvoza.Core;

namespace Torvoza.Eip
{
    public static class BusinessCommon
    {
        public static void ShowMessage(string text, string caption)
        {
            XtraMessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// 记录操作日志：一行 LogData，detail 的各行记入 LogDataDetail
        /// </summary>
        public static void RecordOperateLogData(int logType, string fileName, string moduleName, string operate, string billNo, string remark, DataTable detail = null)
        {
            using (NpgsqlConnection connection = DbHelper.Open())
            using (NpgsqlTransaction transaction = connection.BeginTransaction())
            {
                // RETURNING gives the new LogID, which links every detail row to this header.
                object logId = DbHelper.Command(connection, "INSERT INTO \"LogData\" (\"LogType\", \"FileName\", \"ModuleName\", \"Operate\", \"BillNo\", \"Remark\", \"UserID\") VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6) RETURNING \"LogID\"",
                                                logType, fileName, moduleName, operate, billNo, remark, DbHelper.UserID).ExecuteScalar();
                if (detail != null)
                {
                    // Each detail row must carry TableName, BillNo, ItemName, OldValue and
                    // NewValue columns, or the DataRow indexer throws.
                    foreach (DataRow row in detail.Rows)
                    {
                        DbHelper.Command(connection, "INSERT INTO \"LogDataDetail\" (\"LogID\", \"TableName\", \"BillNo\", \"ItemName\", \"OldValue\", \"NewValue\") VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                                         logId, row["TableName"], row["BillNo"], row["ItemName"], row["OldValue"], row["NewValue"]).ExecuteNonQuery();
                    }
                }
                // The commit comes only after every insert. An exception before it leaves the
                // transaction uncommitted, so disposing it discards the header and any detail
                // rows.
                transaction.Commit();
            }
        }

        /// <summary>
        /// 检查行中文本是否超过字段长度，超过的列标出错误
        /// </summary>
        public static bool CheckMaxLengthGridView(GridView view, int rowHandle)
        {
            // The grid's DataSource must be a DataTable, or the cast throws.
            foreach (DataColumn column in ((DataTable)view.GridControl.DataSource).Columns)
            {
                // A MaxLength of -1, as on non-text columns, means no limit, so the column is
                // skipped.
                if (column.MaxLength <= 0) continue;
                if (ConvertService.ConvertToString(view.GetRowCellValue(rowHandle, column.ColumnName)).Length > column.MaxLength)
                {
                    view.SetColumnError(view.Columns[column.ColumnName], string.Format("长度不能超过{0}个字符", column.MaxLength));
                    // Checking stops at the first column that is too long, so one call marks at
                    // most one error. For example, MaxLength 10 with 12 characters returns false
                    // with "长度不能超过10个字符".
                    return false;
                }
            }
            return true;
        }
    }

    public static class AccessRightManager
    {
        /// <summary>
        /// 当前用户（UserID）是否有该模块的权限
        /// </summary>
        public static bool IsHaveRight(string moduleName, string rightName)
        {
            // Each call runs its own query and returns true if any row matches.
            return DbHelper.Query("AccessRight", "SELECT 1 FROM \"AccessRight\" WHERE \"UserID\" = @p0 AND \"ModuleName\" = @p1 AND \"RightName\" = @p2",
                                  DbHelper.UserID, moduleName, rightName).Tables[0].Rows.Count > 0;
        }
    }
}
