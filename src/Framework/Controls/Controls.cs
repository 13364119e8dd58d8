/*
 * Form and grid building blocks for bill-editing windows. FormBill puts a navigation bar at the
 * top and a status bar at the bottom, and holds the form's edit status. ToolbarManager is built
 * over those bars, fills the navigation bar with one button per requested item, and then enables
 * the buttons from the edit status and the rights it has recorded; InitToolbar must run before
 * GetBarItem or SetBarItemAccessRight, because both index the button dictionary it fills.
 * DevGridView starts its key handling once it is bound to a grid control: Down on the last row
 * adds a row, and Delete removes the current row.
 */
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Torvoza.Common;
using Torvoza.Core;

namespace Torvoza.Controls
{
    /// <summary>
    /// 单据窗体基类：上方工具条，下方状态条
    /// </summary>
    public class FormBill : Form
    {
        protected Bar barNavigation = new Bar { Dock = DockStyle.Top };
        protected Bar barStatus = new Bar { Dock = DockStyle.Bottom };
        protected ImageList imageList1 = new ImageList();
        protected PopupMenu popupMenuContext = new PopupMenu();

        public FormBill()
        {
            Controls.Add(barNavigation);
            Controls.Add(barStatus);
        }

        public EditStatus CurrentEditStatus { get; set; } = EditStatus.Normal;
    }

    public enum ToolbarItems
    {
        Edit,
        Save,
        Cancel,
        Close
    }

    /// <summary>
    /// 工具条按钮：一项一个按钮，按编辑状态和权限启用
    /// </summary>
    public class ToolbarManager
    {
        private static readonly Dictionary<ToolbarItems, string> Captions = new Dictionary<ToolbarItems, string>
        {
            {ToolbarItems.Edit, "编辑(&E)"},
            {ToolbarItems.Save, "保存(&S)"},
            {ToolbarItems.Cancel, "取消(&C)"},
            {ToolbarItems.Close, "关闭(&X)"}
        };
        private static readonly Dictionary<EditStatus, string> StatusCaptions = new Dictionary<EditStatus, string>
        {
            {EditStatus.Normal, "浏览"},
            {EditStatus.Edit, "编辑"},
            {EditStatus.New, "新增"}
        };
        private readonly Bar _Navigation;
        private readonly ToolStripLabel _StatusLabel = new ToolStripLabel();
        private readonly Dictionary<ToolbarItems, BarItem> _Items = new Dictionary<ToolbarItems, BarItem>();
        private readonly HashSet<ToolbarItems> _NoRightItems = new HashSet<ToolbarItems>();

        public ToolbarManager(Bar navigation, ImageList images, Bar status)
        {
            _Navigation = navigation;
            _Navigation.ImageList = images;
            status.Items.Add(_StatusLabel);
        }

        public void InitToolbar(ToolbarItems[] items, ToolbarItems[] beginGroupItems)
        {
            foreach (ToolbarItems item in items)
            {
                // A separator goes in only when the bar already holds items, so a group-start item
                // placed first gets no leading separator.
                if (_Navigation.Items.Count > 0 && beginGroupItems.Contains(item)) _Navigation.Items.Add(new ToolStripSeparator());
                var barItem = new BarItem { Caption = LanguageManager.GetLanguage("", item.ToString(), Captions[item]) };
                // Close is the only button wired here; callers attach click handlers to the other
                // buttons through GetBarItem.
                if (item == ToolbarItems.Close) barItem.ItemClick += (sender, e) => _Navigation.FindForm().Close();
                _Items[item] = barItem;
                _Navigation.Items.Add(barItem);
            }
        }

        public BarItem GetBarItem(ToolbarItems item)
        {
            // Throws KeyNotFoundException for an item that was not passed to InitToolbar.
            return _Items[item];
        }

        /// <summary>
        /// 没有权限的按钮始终不可用
        /// </summary>
        public void SetBarItemAccessRight(ToolbarItems item, bool haveRight)
        {
            if (haveRight)
            {
                _NoRightItems.Remove(item);
            }
            else
            {
                _NoRightItems.Add(item);
                // Revoking a right disables the button at once, but granting it back only clears
                // the mark, so the button comes back on the next SetBarItemStatus call.
                _Items[item].Enabled = false;
            }
        }

        /// <summary>
        /// 浏览：编辑可用，保存、取消不可用；编辑、新增时相反；关闭始终可用
        /// </summary>
        public void SetBarItemStatus(EditStatus status)
        {
            bool editing = status != EditStatus.Normal;
            foreach (KeyValuePair<ToolbarItems, BarItem> pair in _Items)
            {
                // Edit is enabled when its flag differs from editing. In Normal, Edit gives true
                // != false, which is enabled, and Save gives false != false, which is disabled. In
                // Edit or New, the results swap, and Close stays on unless it has no right.
                pair.Value.Enabled = !_NoRightItems.Contains(pair.Key) && (pair.Key == ToolbarItems.Close || (pair.Key == ToolbarItems.Edit) != editing);
            }
            _StatusLabel.Text = StatusCaptions[status];
        }
    }

    public class DevGridControl : GridControl
    {
    }

    /// <summary>
    /// 可编辑时在最后一行按↓新增一行；按 Delete 删除当前行（确认、BeforeDeleteRow 同意后）
    /// </summary>
    public class DevGridView : GridView
    {
        public delegate bool OnBeforeDeleteRowEventHander(int rowHandle);

        public event OnBeforeDeleteRowEventHander BeforeDeleteRow;

        public bool AllowAddRow { get; set; }
        public bool AllowDeleteRow { get; set; }
        public bool AllowSetEditColumnColor { get; set; }
        public bool ShowDeleteMessage { get; set; }

        public override GridControl GridControl
        {
            get { return base.GridControl; }
            set
            {
                base.GridControl = value;
                value.KeyDown += Grid_KeyDown;
            }
        }

        protected override void ApplyOptions()
        {
            base.ApplyOptions();
            // The light yellow background needs both AllowSetEditColumnColor and an editable view;
            // this is recomputed on each ApplyOptions call.
            GridControl.DefaultCellStyle.BackColor = AllowSetEditColumnColor && OptionsBehavior.Editable ? Color.LightYellow : SystemColors.Window;
        }

        /// <summary>
        /// 新增一行并触发 InitNewRow
        /// </summary>
        public void NewRow()
        {
            AddNewRow();
        }

        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            DataGridViewRow row = GridControl.CurrentRow;
            // Nothing happens while the view is read-only or when there is no current row.
            if (!OptionsBehavior.Editable || row == null) return;
            // Only the last row triggers adding. With RowCount 5, pressing Down on index 4 adds a
            // row and swallows the key.
            if (e.KeyCode == Keys.Down && AllowAddRow && row.Index == RowCount - 1)
            {
                e.Handled = true;
                NewRow();
            }
            if (e.KeyCode != Keys.Delete || !AllowDeleteRow) return;
            e.Handled = true;
            // Any answer other than Yes cancels the delete.
            if (ShowDeleteMessage && XtraMessageBox.Show("确定要删除当前行吗？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            // With no subscriber the row is deleted. With subscribers, the value the delegate
            // returns decides, which for several subscribers is the last one's. Deleting through
            // DataRowView marks the row Deleted, so it is saved later.
            if (BeforeDeleteRow == null || BeforeDeleteRow(FocusedRowHandle)) ((DataRowView)row.DataBoundItem).Delete();
        }
    }
}
