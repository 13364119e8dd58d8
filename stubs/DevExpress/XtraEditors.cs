// Stand-in for DevExpress.XtraEditors (not served by any registry): message boxes, editor validation, the look-up editor.
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public static class XtraMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            // This stub shows the plain WinForms message box, not the skinned dialog of the real
            // XtraMessageBox.
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum ExceptionMode
    {
        DisplayError,
        NoAction
    }

    public delegate void BaseContainerValidateEditorEventHandler(object sender, BaseContainerValidateEditorEventArgs e);

    public class BaseContainerValidateEditorEventArgs : EventArgs
    {
        public BaseContainerValidateEditorEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; set; }
        public bool Valid { get; set; } = true;
        public string ErrorText { get; set; }
    }

    public class LookUpColumnInfo
    {
        public bool Visible { get; set; } = true;
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>A column's drop-down: stores ValueMember, shows DisplayMember (a DataGridViewComboBoxColumn).</summary>
    public class RepositoryItemLookUpEdit
    {
        public object DataSource { get; set; }
        public string ValueMember { get; set; }
        public string DisplayMember { get; set; }
        public string NullText { get; set; }
        public bool ShowHeader { get; set; }
        public bool ShowFooter { get; set; }
        public Dictionary<string, Controls.LookUpColumnInfo> Columns { get; } = new Dictionary<string, Controls.LookUpColumnInfo>();

        public void PopulateColumns()
        {
            Columns.Clear();
            // Only a DataTable source works here; the real method reads the fields of any bound
            // list.
            foreach (DataColumn column in ((DataTable)DataSource).Columns)
            {
                Columns[column.ColumnName] = new Controls.LookUpColumnInfo();
            }
        }
    }
}
