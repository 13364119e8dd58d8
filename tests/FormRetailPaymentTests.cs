/*
 * Opens the payment-method form over seeded database rows, drives its grid and toolbar as a person
 * would, and checks the grid, the bound DataTable, the dialog texts and the saved rows. Each test
 * starts from cleared tables, with a timer that closes every modal dialog as it appears and
 * records its text in _Messages, so a test can click Save or Delete and then read the last
 * message. Grid gestures go through the protected DataGridView handlers by reflection, and moving
 * the current cell is what posts an edit and validates the row being left.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Torvoza.Base;
using Torvoza.Controls;
using Torvoza.Core;
using Xunit;

namespace Torvoza.Tests
{
    /// <summary>
    /// Drives the real form through its grid and toolbar against the tests' database; message boxes are answered.
    /// </summary>
    public class FormRetailPaymentTests : IDisposable
    {
        /// <summary>
        /// A WinForms timer ticks on the UI thread, so it also fires while a modal dialog runs its
        /// own message loop inside a click handler.
        /// </summary>
        private readonly Timer _Answerer = new Timer { Interval = 50 };
        private readonly List<string> _Messages = new List<string>();
        /// <summary>
        /// The answer given to a dialog that has an AcceptButton; a dialog without one always gets
        /// OK.
        /// </summary>
        private DialogResult _Answer = DialogResult.Yes;
        private FormRetailPayment _Form;
        private DevGridControl _Grid;

        public FormRetailPaymentTests()
        {
            Sql("DELETE FROM \"LogDataDetail\"; DELETE FROM \"LogData\"; DELETE FROM \"CheckPay\"; DELETE FROM \"RetailPayment\"; DELETE FROM \"AccessRight\"");
            _Answerer.Tick += (sender, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    // The text is read from a non-public msgbox_text field, so each modal form
                    // shown must declare it or the tick throws; setting DialogResult then closes
                    // the modal form with that result.
                    _Messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.DialogResult = box.AcceptButton == null ? DialogResult.OK : _Answer;
                }
            };
            _Answerer.Start();
        }

        public void Dispose()
        {
            _Answerer.Dispose();
            _Form?.Dispose();
        }

        private static object Sql(string sql)
        {
            // Each statement gets a fresh connection; ExecuteScalar returns the first column of
            // the first row, which the string_agg asserts read.
            using (var connection = DbHelper.Open())
            {
                return DbHelper.Command(connection, sql).ExecuteScalar();
            }
        }

        private void Open(string rows, bool haveRight = true)
        {
            // rows is a literal VALUES list of (PaymentID, PaymentName, SetDefault,
            // PaymentPlatformID, SortID) tuples; null seeds nothing.
            if (rows != null) Sql("INSERT INTO \"RetailPayment\" (\"PaymentID\", \"PaymentName\", \"SetDefault\", \"PaymentPlatformID\", \"SortID\") VALUES " + rows);
            if (haveRight) Sql("INSERT INTO \"AccessRight\" VALUES ('tester', 'RetailPayment', 'Modify')");
            _Form = new FormRetailPayment();
            _Form.Show();
            // DoEvents runs the messages queued while the form was shown before the grid is looked
            // up.
            Application.DoEvents();
            _Grid = _Form.Controls.OfType<DevGridControl>().Single();
        }

        /// <summary>
        /// Buttons are matched by caption prefix on the form's first Bar; Single throws if no
        /// button or more than one button matches.
        /// </summary>
        private BarItem Button(string caption) => _Form.Controls.OfType<Bar>().First().Items.OfType<BarItem>().Single(b => b.Caption.StartsWith(caption));

        private DataTable Table => (DataTable)_Grid.DataSource;

        /// <summary>
        /// The column is found by its bound field, so hidden and look-up columns are found too.
        /// </summary>
        private DataGridViewCell Cell(int row, string field) => _Grid.Rows[row].Cells[_Grid.Columns.Cast<DataGridViewColumn>().Single(c => c.DataPropertyName == field).Index];

        private void Type(int row, string field, string text, int leaveTo)
        {
            _Grid.CurrentCell = Cell(row, field);
            _Grid.BeginEdit(true);
            _Grid.EditingControl.Text = text;
            // Moving to another cell raises CellValidating, which posts the text through the view;
            // when leaveTo is another row, RowValidating runs for the row left and can keep the
            // focus there.
            _Grid.CurrentCell = Cell(leaveTo, "PaymentName");
        }

        /// <summary>A mouse click on the check box of the cell.</summary>
        private void Click(int row, string field)
        {
            _Grid.CurrentCell = Cell(row, field);
            // The handler is protected, so it is called by reflection; the view handles the
            // resulting CellContentClick for check box cells.
            Invoke("OnCellContentClick", new DataGridViewCellEventArgs(_Grid.CurrentCell.ColumnIndex, row));
        }

        private void Press(int row, Keys key)
        {
            _Grid.CurrentCell = Cell(row, "PaymentID");
            // The tests expect Keys.Down on the last row to add a row and Keys.Delete to ask
            // before deleting.
            Invoke("OnKeyDown", new KeyEventArgs(key));
        }

        private void Invoke(string method, EventArgs e)
        {
            typeof(DataGridView).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_Grid, new object[] { e });
            Application.DoEvents();
        }

        /// <summary>
        /// Values in DataTable order, not the grid's display order.
        /// </summary>
        private object[] Column(string field) => Table.Rows.Cast<DataRow>().Select(r => r[field]).ToArray();

        [Fact]
        public void OpenListsPaymentMethodsAndDisablesEditWithoutRight()
        {
            Open("('CASH', '现金', true, NULL, 2), ('DY', '抖音券', false, 317, 1)", false);

            // CASH was seeded with SortID 2 and DY with 1, yet DY comes first, so the form is
            // expected to load rows in SortID order.
            Assert.Equal(new object[] { "DY", "CASH" }, Column("PaymentID"));
            Assert.Equal("说明", Cell(0, "PaymentName").OwningColumn.HeaderText);
            Assert.False(Cell(0, "NoSPromo").OwningColumn.Visible);
            // Platform 317 is shown as the display text of the platform column's look-up.
            Assert.Equal("抖音券不计收入", Cell(0, "PaymentPlatformID").FormattedValue);
            Assert.True(_Grid.ReadOnly);
            Assert.Equal(new[] { false, false, false, true }, new[] { "编辑", "保存", "取消", "关闭" }.Select(c => Button(c).Enabled));
        }

        [Fact]
        public void EditThenCancelDiscardsChanges()
        {
            Open("('CASH', '现金', true, NULL, 1)");
            Button("编辑").PerformClick();
            Assert.False(_Grid.ReadOnly);
            Assert.True(Button("保存").Enabled && !Button("编辑").Enabled);
            Type(0, "PaymentName", "改了", 0);

            Button("取消").PerformClick();

            Assert.Equal("现金", Table.Rows[0]["PaymentName"]);
            Assert.True(_Grid.ReadOnly && Button("编辑").Enabled && !Button("保存").Enabled);
        }

        [Fact]
        public void CloseClosesTheForm()
        {
            Open(null);
            Button("关闭").PerformClick();
            Assert.True(_Form.IsDisposed);
        }

        [Fact]
        public void AddRowGetsDefaultsAndRefusesDuplicateIdEmptyNameAndLongText()
        {
            Open(null);
            Button("编辑").PerformClick();
            // With no rows, Edit is expected to start one new row with IsTokenCoil false.
            Assert.Equal(1, _Grid.Rows.Count);
            Assert.Equal(false, Table.Rows[0]["IsTokenCoil"]);
            Type(0, "PaymentID", "CASH", 0);
            Type(0, "PaymentName", "现金", 0);
            Press(0, Keys.Down);
            Assert.Equal(2, _Grid.Rows.Count);

            Type(1, "PaymentID", "CASH", 1);
            // The duplicate is refused in the editor, so the cell gets the error and the table
            // keeps DBNull; CancelEdit then drops the rejected text.
            Assert.Equal("此付款方式已存在", Cell(1, "PaymentID").ErrorText);
            Assert.Equal(DBNull.Value, Table.Rows[1]["PaymentID"]);
            _Grid.CancelEdit();
            Type(1, "PaymentID", "CARD", 0);
            Assert.Equal("CARD", Table.Rows[1]["PaymentID"]);

            Type(0, "PaymentName", "", 1);
            // An empty name fails row validation, so the move to row 1 is refused and the focus
            // stays on row 0.
            Assert.Equal(0, _Grid.CurrentCell.RowIndex);
            Assert.Equal("说明不能为空", Cell(0, "PaymentName").ErrorText);
            Type(0, "PaymentName", new string('长', 51), 1);
            Assert.Equal(0, _Grid.CurrentCell.RowIndex);
            Assert.Equal("长度不能超过50个字符", Cell(0, "PaymentName").ErrorText);
        }

        [Fact]
        public void FlagRulesKeepFlagsConsistent()
        {
            Open("('A', '甲', true, NULL, 1), ('B', '乙', false, NULL, 2), ('C', '丙', false, NULL, 3)");
            Button("编辑").PerformClick();

            Click(1, "SetDefault");
            // SetDefault is single-select: checking row 1 clears row 0.
            Assert.Equal(new object[] { false, true, false }, Column("SetDefault"));
            Click(1, "IsTokenCoil");
            Assert.Equal(new object[] { false, false, false }, Column("SetDefault"));
            Click(1, "IsIntegral");
            Click(1, "IsAddValue");
            // IsTokenCoil cleared row 1's SetDefault; after IsIntegral and then IsAddValue, only
            // IsAddValue stays set.
            Assert.Equal(new object[] { false, true, false }, new[] { "IsTokenCoil", "IsAddValue", "IsIntegral" }.Select(f => Table.Rows[1][f]));
            Click(0, "SetDefault");
            Click(1, "SetDefault");
            Assert.Equal(new object[] { true, false, false }, Column("SetDefault"));

            _Grid.CurrentCell = Cell(2, "PaymentPlatformID");
            _Grid.BeginEdit(true);
            ((ComboBox)_Grid.EditingControl).SelectedValue = 317;
            // Choosing platform 317 in the look-up is expected to set IsTokenCoil and NotInCome on
            // that row too.
            Assert.Equal(new object[] { 317, true, true }, new[] { "PaymentPlatformID", "IsTokenCoil", "NotInCome" }.Select(f => Table.Rows[2][f]));

            Click(0, "IsSubscriptionCF");
            Click(1, "IsSubscriptionCF");
            Assert.Equal(new object[] { true, false, false }, Column("IsSubscriptionCF"));
            // IsSubscriptionCF is single-select but refused rather than moved: row 0 keeps it and
            // row 1 gets an error.
            Assert.Equal("订金结转项只能单选！", Cell(1, "IsSubscriptionCF").ErrorText);
        }

        [Fact]
        public void SaveChecksThenWritesRowsAndOperateLog()
        {
            Open("('CASH', '现金', false, NULL, 1)");
            Button("编辑").PerformClick();
            Button("保存").PerformClick();
            Assert.Equal("“默认、是否找零”必须至少有一个付款方式有设置！", _Messages.Last());

            Click(0, "SetDefault");
            Type(0, "PaymentName", "人民币", 0);
            Press(0, Keys.Down);
            // A row with a name but no PaymentID is expected not to be written, so only CASH
            // remains after the save.
            Type(1, "PaymentName", "无编号", 0);
            Button("保存").PerformClick();

            Assert.Equal("保存成功！", _Messages.Last());
            Assert.True(_Grid.ReadOnly);
            Assert.Equal("CASH人民币true", Sql("SELECT string_agg(\"PaymentID\" || \"PaymentName\" || \"SetDefault\", ',') FROM \"RetailPayment\""));
            Assert.Equal("保存tester", Sql("SELECT string_agg(\"Operate\" || \"UserID\", ',') FROM \"LogData\""));
            // One log header for the save and one detail row per changed field, old value then
            // new, ordered by field name.
            Assert.Equal("PaymentName:现金>人民币,SetDefault:False>True", Sql("SELECT string_agg(\"ItemName\" || ':' || \"OldValue\" || '>' || \"NewValue\", ',' ORDER BY \"ItemName\") FROM \"LogDataDetail\" JOIN \"LogData\" USING (\"LogID\")"));
        }

        [Fact]
        public void ReferencedOrProtectedPaymentIsNeitherRenamedNorDeleted()
        {
            Open("('CASH', '现金', true, NULL, 1), ('ALIPAY_POINT', '积分', false, NULL, 2), ('CARD', '卡', false, NULL, 3)");
            Sql("INSERT INTO \"CheckPay\" VALUES ('C1', 'CASH', 10)");
            Button("编辑").PerformClick();

            Type(0, "PaymentID", "CASH2", 0);
            // Renaming a referenced id is refused when the cell is left; CancelEdit drops the
            // typed text.
            Assert.Equal("此付款方式已被引用，不能修改！", _Messages.Last());
            _Grid.CancelEdit();
            Press(0, Keys.Delete);
            Assert.Equal("该零售付款方式已被引用，不能删除！", _Messages.Last());
            Press(1, Keys.Delete);
            Assert.Equal("该零售付款方式不能删除！", _Messages.Last());
            _Answer = DialogResult.No;
            Press(2, Keys.Delete);
            // Answering No to the delete confirmation keeps all three rows.
            Assert.Equal(3, _Grid.Rows.Count);

            _Answer = DialogResult.Yes;
            Press(2, Keys.Delete);
            Assert.Equal("确定要删除当前行吗？", _Messages.Last());
            Button("保存").PerformClick();
            Assert.Equal("ALIPAY_POINT,CASH", Sql("SELECT string_agg(\"PaymentID\", ',' ORDER BY \"PaymentID\") FROM \"RetailPayment\""));
        }
    }
}
