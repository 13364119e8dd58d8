/*
 * Database access for PostgreSQL through Npgsql: the edit-status enum, the connection opened from
 * the "Torvoza" connection string, commands with numbered parameters, and queries filled into
 * disconnected DataSets. The user id is read from appSettings on each access.
 */
using System;
using System.Configuration;
using System.Data;
using Npgsql;

namespace Torvoza.Core
{
    public enum EditStatus
    {
        Normal,
        Edit,
        New
    }

    /// <summary>
    /// 数据库访问：连接串 Torvoza，当前用户 appSettings 的 UserID
    /// </summary>
    public static class DbHelper
    {
        public static string UserID => ConfigurationManager.AppSettings["UserID"];

        public static NpgsqlConnection Open()
        {
            var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["Torvoza"].ConnectionString);
            // The connection is returned open, and the caller owns it and must dispose it.
            connection.Open();
            return connection;
        }

        /// <summary>
        /// 命令，参数依次为 @p0、@p1…
        /// </summary>
        public static NpgsqlCommand Command(NpgsqlConnection connection, string sql, params object[] values)
        {
            var command = new NpgsqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
            {
                // Parameter i is named p{i} to match @p{i} in the SQL, and null values are sent as
                // DBNull.
                command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }

        /// <summary>
        /// 查询结果连同主键和字段长度，放在 DataSet 的 tableName 表中
        /// </summary>
        public static DataSet Query(string tableName, string sql, params object[] values)
        {
            var dataSet = new DataSet();
            using (NpgsqlConnection connection = Open())
            using (var adapter = new NpgsqlDataAdapter(Command(connection, sql, values)))
            {
                // AddWithKey also loads primary keys and column MaxLength, which the length check
                // in the grid depends on.
                adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                adapter.Fill(dataSet, tableName);
            }
            return dataSet;
        }
    }
}
