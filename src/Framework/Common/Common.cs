/*
 * Small shared helpers: turning database values into strings and booleans, a language lookup that
 * hands back the Chinese text it is given, setting grid column captions from a field-name
 * dictionary, and taking the first row matching a DataTable filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace Torvoza.Common
{
    /// <summary>
    /// 类型转换
    /// </summary>
    public static class ConvertService
    {
        public static string ConvertToString(object value)
        {
            // Both null and DBNull become an empty string, so callers can measure the result's
            // length without a null check.
            return value == null || value == DBNull.Value ? string.Empty : value.ToString();
        }

        public static bool ConvertToBool(object value)
        {
            if (value == null || value == DBNull.Value) return false;
            if (value is bool) return (bool)value;
            string text = value.ToString().Trim();
            decimal number;
            // The text is trimmed first, so " 2 " parses as 2 and gives true, "0.5" gives true,
            // and "0" or "yes" give false.
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase) || (decimal.TryParse(text, out number) && number != 0);
        }
    }

    /// <summary>
    /// 多语言：程序只带中文文本，按原文返回
    /// </summary>
    public static class LanguageManager
    {
        public static string GetLanguage(string formName, string key, string text)
        {
            return text;
        }

        /// <summary>
        /// 设置列标题，hideOthers 为 true 时隐藏字典中没有的列
        /// </summary>
        public static void GridViewSetCaption(GridView view, string formName, Dictionary<string, string> captions, bool hideOthers)
        {
            for (int i = 0; i < view.Columns.Count; i++)
            {
                GridColumn column = view.Columns[i];
                string caption;
                // Captions are matched on the column's FieldName, not its current caption.
                if (captions.TryGetValue(column.FieldName, out caption))
                {
                    column.Caption = GetLanguage(formName, column.FieldName, caption);
                }
                else if (hideOthers)
                {
                    // Without hideOthers, columns missing from the dictionary keep their caption
                    // and visibility untouched.
                    column.Visible = false;
                }
            }
        }
    }

    public static class GenericCommon
    {
        /// <summary>
        /// 第一条符合条件的行，没有则为 null
        /// </summary>
        public static DataRow GetDataRowByDataTableSelect(DataTable table, string filter)
        {
            // Select takes a DataTable filter expression, and FirstOrDefault gives null when no
            // row matches.
            return table.Select(filter).FirstOrDefault();
        }
    }
}
