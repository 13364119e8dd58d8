/*
 * Reads tables by name: a whole table, chosen quoted fields with an extra condition, or whether
 * any row holds a given field value.
 */
using System.Data;
using System.Linq;
using Torvoza.Core;

namespace Torvoza.Fgs.Agent
{
    public static class Generic
    {
        public static DataTable GetTableData(string tableName)
        {
            return DbHelper.Query(tableName, string.Format("SELECT * FROM \"{0}\"", tableName)).Tables[0];
        }

        /// <summary>
        /// 取表的指定字段（逗号分隔），条件接在 WHERE 1=1 之后
        /// </summary>
        public static DataSet GetTableData(string tableName, string fields, string condition)
        {
            // Fields are trimmed and quoted, so "Code, Name" becomes "Code", "Name" with each name
            // in double quotes.
            string columns = string.Join(", ", fields.Split(',').Select(field => "\"" + field.Trim() + "\""));
            // The condition is appended right after WHERE 1=1, so it must start with " AND …", and
            // an empty condition returns every row.
            return DbHelper.Query(tableName, string.Format("SELECT {0} FROM \"{1}\" WHERE 1=1{2}", columns, tableName, condition));
        }

        /// <summary>
        /// 表中是否有行的该字段等于 value
        /// </summary>
        public static bool CheckReferenceFieldContent(string tableName, string fieldName, string value)
        {
            // Only the value is a parameter, while table and field names are quoted into the SQL;
            // LIMIT 1 keeps the result to at most one row.
            return DbHelper.Query(tableName, string.Format("SELECT 1 FROM \"{0}\" WHERE \"{1}\" = @p0 LIMIT 1", tableName, fieldName), value).Tables[0].Rows.Count > 0;
        }
    }
}
