// Stand-in for DevExpress.XtraGrid (not served by any registry): the grid control is a DataGridView that shows and
// edits its DataSource; the view drives it and raises the DevExpress events while a person edits.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid
{
    public class GridControl : DataGridView
    {
        public const int NewItemRowHandle = -2147483647;
        public const int InvalidRowHandle = -2147483648;

        public GridControl()
        {
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
        }

        public BaseView MainView { get; set; }

        public List<BaseView> ViewCollection { get; } = new List<BaseView>();

        /// <summary>Leaving a row first ends the cell's edit and raises RowValidating, which may keep the row.</summary>
        protected override bool SetCurrentCellAddressCore(int columnIndex, int rowIndex, bool setAnchorCellAddress, bool validateCurrentCell, bool throughMouseClick)
        {
            if (CurrentCell != null && rowIndex != CurrentCell.RowIndex)
            {
                if (IsCurrentCellInEditMode && !EndEdit()) return false;
                var e = new DataGridViewCellCancelEventArgs(CurrentCell.ColumnIndex, CurrentCell.RowIndex);
                OnRowValidating(e);
                if (e.Cancel) return false;
            }
            return base.SetCurrentCellAddressCore(columnIndex, rowIndex, setAnchorCellAddress, validateCurrentCell, throughMouseClick);
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumn
    {
        internal DataGridViewColumn Column;

        internal GridColumn(DataGridViewColumn column)
        {
            Column = column;
        }

        public string FieldName => Column.DataPropertyName;

        public string Caption
        {
            get { return Column.HeaderText; }
            set { Column.HeaderText = value; }
        }

        public bool Visible
        {
            get { return Column.Visible; }
            set { Column.Visible = value; }
        }

        public int Width
        {
            get { return Column.Width; }
            set { Column.Width = value; }
        }

        /// <summary>Setting a look-up editor turns the column into a drop-down of its DataSource.</summary>
        public RepositoryItemLookUpEdit ColumnEdit
        {
            get { return Column.Tag as RepositoryItemLookUpEdit; }
            set
            {
                // This stub swaps in a combo box column at the same index, so any GridColumn
                // obtained earlier still wraps the removed column; in DevExpress the column stays
                // and only its editor changes.
                var lookUp = new DataGridViewComboBoxColumn
                {
                    CellTemplate = new LookUpCell(),
                    DataSource = value.DataSource,
                    ValueMember = value.ValueMember,
                    DisplayMember = value.DisplayMember,
                    DataPropertyName = Column.DataPropertyName,
                    Name = Column.Name,
                    HeaderText = Column.HeaderText,
                    Width = Column.Width,
                    Visible = Column.Visible,
                    DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing,
                    Tag = value
                };
                lookUp.DefaultCellStyle.NullValue = value.NullText;
                DataGridView grid = Column.DataGridView;
                int index = Column.Index;
                grid.Columns.RemoveAt(index);
                grid.Columns.Insert(index, lookUp);
                Column = lookUp;
            }
        }
    }

    /// <summary>A drop-down cell that shows the display text of its value and parses the text back to the value.</summary>
    internal class LookUpCell : DataGridViewComboBoxCell
    {
        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            return Map(value, false) ?? "";
        }

        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
        {
            return Map(formattedValue, true) ?? DBNull.Value;
        }

        private object Map(object value, bool fromText)
        {
            var column = (DataGridViewComboBoxColumn)OwningColumn;
            string from = fromText ? column.DisplayMember : column.ValueMember;
            string to = fromText ? column.ValueMember : column.DisplayMember;
            return ((DataTable)column.DataSource).AsEnumerable().Where(r => Equals(r[from], value)).Select(r => r[to]).FirstOrDefault();
        }
    }

    public class GridColumnCollection
    {
        private readonly DataGridView grid;

        internal GridColumnCollection(DataGridView grid)
        {
            this.grid = grid;
        }

        public int Count => grid.Columns.Count;

        /// <summary>
        /// Each access builds a new wrapper, while DevExpress returns the same column object every
        /// time.
        /// </summary>
        public GridColumn this[int index] => new GridColumn(grid.Columns[index]);

        /// <summary>The column bound to that field, or null.</summary>
        public GridColumn this[string fieldName]
        {
            get
            {
                DataGridViewColumn column = grid.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.DataPropertyName == fieldName);
                return column == null ? null : new GridColumn(column);
            }
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class BaseView : Component, ISupportInitialize
    {
        public string Name { get; set; }

        public virtual GridControl GridControl { get; set; }

        public void BeginInit()
        {
        }

        public virtual void EndInit()
        {
        }
    }

    /// <summary>The flags of every Options* group of a view.</summary>
    public class ViewOptions
    {
        internal Action Changed;
        private bool editable = true;

        public bool Editable
        {
            get { return editable; }
            set
            {
                editable = value;
                Changed();
            }
        }

        public bool AllowSort { get; set; } = true;
        public bool EnterMoveNextColumn { get; set; }
        public bool InvertSelection { get; set; }
        public bool ColumnAutoWidth { get; set; } = true;
        public bool ShowFooter { get; set; }
        public bool ShowGroupPanel { get; set; } = true;
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(int rowHandle, GridColumn column, object value)
        {
            RowHandle = rowHandle;
            Column = column;
            Value = value;
        }

        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object Value { get; }
    }

    public delegate void ValidateRowEventHandler(object sender, ValidateRowEventArgs e);

    public class ValidateRowEventArgs : EventArgs
    {
        public ValidateRowEventArgs(int rowHandle)
        {
            RowHandle = rowHandle;
        }

        public int RowHandle { get; }
        public bool Valid { get; set; } = true;
    }

    public delegate void InvalidRowExceptionEventHandler(object sender, InvalidRowExceptionEventArgs e);

    public class InvalidRowExceptionEventArgs : EventArgs
    {
        public ExceptionMode ExceptionMode { get; set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public delegate void InitNewRowEventHandler(object sender, InitNewRowEventArgs e);

    public class InitNewRowEventArgs : EventArgs
    {
        public InitNewRowEventArgs(int rowHandle)
        {
            RowHandle = rowHandle;
        }

        public int RowHandle { get; }
    }

    public class GridView : BaseView
    {
        private GridControl grid;
        private bool posting;
        private DataRow newRow;
        /// <summary>
        /// All five Options* properties return this one object, so a flag set through one group
        /// shows in every other; DevExpress keeps a separate options object per group.
        /// </summary>
        private readonly ViewOptions options = new ViewOptions();

        public GridView()
        {
            options.Changed = ApplyOptions;
        }

        public event InitNewRowEventHandler InitNewRow;
        public event CellValueChangedEventHandler CellValueChanging;
        public event ValidateRowEventHandler ValidateRow;
        public event InvalidRowExceptionEventHandler InvalidRowException;
        public event BaseContainerValidateEditorEventHandler ValidatingEditor;

        public ViewOptions OptionsBehavior => options;
        public ViewOptions OptionsCustomization => options;
        public ViewOptions OptionsNavigation => options;
        public ViewOptions OptionsSelection => options;
        public ViewOptions OptionsView => options;

        public override GridControl GridControl
        {
            get { return grid; }
            set
            {
                grid = value;
                grid.CellContentClick += (sender, e) =>
                {
                    if (grid.CurrentCell is DataGridViewCheckBoxCell) OnEditorChanged();
                };
                grid.EditingControlShowing += (sender, e) =>
                {
                    var lookUp = e.Control as ComboBox;
                    if (lookUp == null) return;
                    lookUp.SelectedIndexChanged -= LookUp_SelectedIndexChanged;
                    lookUp.SelectedIndexChanged += LookUp_SelectedIndexChanged;
                };
                grid.CellValidating += (sender, e) => e.Cancel = !PostEditor();
                grid.RowValidating += (sender, e) => e.Cancel = !RaiseValidateRow(grid.Rows[e.RowIndex]);
                grid.DataError += (sender, e) =>
                {
                    grid.Rows[e.RowIndex].Cells[e.ColumnIndex].ErrorText = e.Exception.Message;
                    e.Cancel = true;
                };
                grid.ColumnAdded += (sender, e) => e.Column.SortMode = options.AllowSort ? DataGridViewColumnSortMode.Automatic : DataGridViewColumnSortMode.NotSortable;
            }
        }

        public GridColumnCollection Columns => new GridColumnCollection(grid);

        public GridColumn FocusedColumn
        {
            get { return grid.CurrentCell == null ? null : new GridColumn(grid.CurrentCell.OwningColumn); }
            set { grid.CurrentCell = grid.CurrentRow.Cells[value.Column.Index]; }
        }

        public int RowCount => grid.Rows.Count;

        public int FocusedRowHandle => grid.CurrentRow == null ? GridControl.InvalidRowHandle : IsNewItemRow(grid.CurrentRow) ? GridControl.NewItemRowHandle : grid.CurrentRow.Index;

        public bool HasColumnErrors => grid.CurrentRow != null && grid.CurrentRow.Cells.Cast<DataGridViewCell>().Any(c => !string.IsNullOrEmpty(c.ErrorText));

        public override void EndInit()
        {
            grid.AutoSizeColumnsMode = options.ColumnAutoWidth ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            ApplyOptions();
        }

        protected virtual void ApplyOptions()
        {
            // Only Editable is applied here, ColumnAutoWidth only at EndInit and AllowSort only as
            // each column is added; ShowFooter, ShowGroupPanel, InvertSelection and
            // EnterMoveNextColumn are stored but have no effect, unlike DevExpress.
            grid.ReadOnly = !options.Editable;
        }

        public void BestFitColumns()
        {
            grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
        }

        public void Focus()
        {
            grid.Focus();
        }

        /// <summary>
        /// The data source index is returned unchanged as the row handle, while DevExpress maps it
        /// through the view's sorting and filtering.
        /// </summary>
        public int GetRowHandle(int dataSourceIndex)
        {
            return dataSourceIndex;
        }

        public DataRow GetFocusedDataRow()
        {
            return GetDataRow(FocusedRowHandle);
        }

        public object GetFocusedRowCellValue(string fieldName)
        {
            return GetRowCellValue(FocusedRowHandle, fieldName);
        }

        public object GetRowCellValue(int rowHandle, string fieldName)
        {
            return GetDataRow(rowHandle)?[fieldName];
        }

        public void SetRowCellValue(int rowHandle, string fieldName, object value)
        {
            DataRow row = GetDataRow(rowHandle);
            if (row == null) return;
            row[fieldName] = value;
            grid.Invalidate();
        }

        /// <summary>The first row from startRowHandle on whose cell in column equals value.</summary>
        public int LocateByValue(int startRowHandle, GridColumn column, object value)
        {
            for (int i = startRowHandle; i < RowCount; i++)
            {
                if (Equals(GetRowCellValue(i, column.FieldName), value)) return i;
            }
            return GridControl.InvalidRowHandle;
        }

        public void SetColumnError(GridColumn column, string errorText)
        {
            grid.CurrentRow.Cells[column.Column.Index].ErrorText = errorText;
        }

        /// <summary>Raises ValidatingEditor for the changed value of the focused cell's editor and commits it when valid.</summary>
        public bool PostEditor()
        {
            if (posting || !EditorChanged()) return true;
            posting = true;
            try
            {
                var e = new BaseContainerValidateEditorEventArgs(EditorValue());
                ValidatingEditor?.Invoke(this, e);
                grid.CurrentCell.ErrorText = e.Valid ? "" : e.ErrorText;
                if (!e.Valid) return false;
                // the row takes the value as a proposed one until it is validated and left
                (grid.CurrentRow.DataBoundItem as DataRowView)?.BeginEdit();
                // A text cell commits the typed text and ignores a Value changed by a
                // ValidatingEditor handler, while DevExpress posts the handler's Value; other
                // cells do take e.Value.
                if (grid.CurrentCell is DataGridViewTextBoxCell) return grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
                grid.CurrentCell.Value = e.Value ?? DBNull.Value;
                return true;
            }
            finally
            {
                posting = false;
            }
        }

        /// <summary>Closes the focused cell's editor and drops its changed value.</summary>
        public void HideEditor()
        {
            ((IDataGridViewEditingCell)grid.CurrentCell).EditingCellFormattedValue = grid.CurrentCell.FormattedValue;
            grid.CancelEdit();
            grid.EndEdit();
        }

        /// <summary>Validates the focused row's posted values and ends its edit; an open editor keeps its value.</summary>
        public void UpdateCurrentRow()
        {
            if (grid.CurrentRow != null) RaiseValidateRow(grid.CurrentRow);
        }

        /// <summary>Adds a row to the DataTable shown, focuses it and raises InitNewRow; it is the new-item row until it is left.</summary>
        public void AddNewRow()
        {
            var table = (DataTable)grid.DataSource;
            newRow = table.NewRow();
            table.Rows.Add(newRow);
            grid.CurrentCell = grid.Rows[grid.Rows.Count - 1].Cells[grid.Columns.Cast<DataGridViewColumn>().First(c => c.Visible).Index];
            InitNewRow?.Invoke(this, new InitNewRowEventArgs(GridControl.NewItemRowHandle));
        }

        private bool IsNewItemRow(DataGridViewRow row)
        {
            return newRow != null && (row.DataBoundItem as DataRowView)?.Row == newRow;
        }

        private DataRow GetDataRow(int rowHandle)
        {
            if (rowHandle == GridControl.NewItemRowHandle) return newRow;
            return rowHandle >= 0 && rowHandle < grid.Rows.Count ? (grid.Rows[rowHandle].DataBoundItem as DataRowView)?.Row : null;
        }

        private object EditorValue()
        {
            var lookUp = grid.EditingControl as ComboBox;
            return lookUp != null ? lookUp.SelectedValue : grid.CurrentCell.EditedFormattedValue;
        }

        private bool EditorChanged()
        {
            DataGridViewCell cell = grid.CurrentCell;
            return cell != null && grid.IsCurrentCellInEditMode && !Equals(cell.EditedFormattedValue, cell.FormattedValue);
        }

        /// <summary>A check box or look-up changed: CellValueChanging before the value reaches the row, then it is posted.</summary>
        private void OnEditorChanged()
        {
            if (!EditorChanged()) return;
            CellValueChanging?.Invoke(this, new CellValueChangedEventArgs(FocusedRowHandle, FocusedColumn, EditorValue()));
            PostEditor();
        }

        private void LookUp_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnEditorChanged();
        }

        private bool RaiseValidateRow(DataGridViewRow row)
        {
            var view = row.DataBoundItem as DataRowView;
            if (!options.Editable || view == null || view.Row.RowState == DataRowState.Deleted || !view.IsEdit && view.Row.RowState == DataRowState.Unchanged) return true;
            foreach (DataGridViewCell cell in row.Cells) cell.ErrorText = "";
            var e = new ValidateRowEventArgs(IsNewItemRow(row) ? GridControl.NewItemRowHandle : row.Index);
            ValidateRow?.Invoke(this, e);
            if (e.Valid)
            {
                if (IsNewItemRow(row)) newRow = null;
                view.EndEdit();
                return true;
            }
            var exception = new InvalidRowExceptionEventArgs();
            InvalidRowException?.Invoke(this, exception);
            // This stub shows one fixed message with an OK button; DevExpress shows the event's
            // ErrorText and asks whether to correct the value.
            if (exception.ExceptionMode == ExceptionMode.DisplayError) XtraMessageBox.Show("行数据无效，请修改。", "");
            return false;
        }
    }
}
