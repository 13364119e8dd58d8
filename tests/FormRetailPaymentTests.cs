using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Torvoza.Base;
using Torvoza.Controls;
using Torvoza.Core;
using Xunit;

namespace Torvoza.Tests
{
    public class FormRetailPaymentTests : IDisposable
    {
        private FormRetailPayment form;
        private DevGridControl grid;
        private readonly List<string> messages = new List<string>();

        public FormRetailPaymentTests()
        {
            Sql("DELETE FROM \"LogDataDetail\"; DELETE FROM \"LogData\"; DELETE FROM \"CheckPay\"; DELETE FROM \"RetailPayment\"; DELETE FROM \"AccessRight\"");
        }

        public void Dispose()
        {
            form?.Dispose();
        }

        private static object Sql(string sql)
        {
            using (var connection = DbHelper.Open())
            {
                return DbHelper.Command(connection, sql).ExecuteScalar();
            }
        }

        private void Open(bool haveRight = true)
        {
            if (haveRight) Sql("INSERT INTO \"AccessRight\" VALUES ('tester', 'RetailPayment', 'Modify')");
            form = new FormRetailPayment();
            form.Show();
            Application.DoEvents();
            grid = form.Controls.OfType<DevGridControl>().Single();
        }

        private BarItem Button(string caption) => form.Controls.OfType<Bar>().First().Items.OfType<BarItem>().Single(b => b.Caption.StartsWith(caption));

        private DataTable Table => (DataTable)grid.DataSource;

        private DataGridViewCell Cell(int row, string field) => grid.Rows[row].Cells[grid.Columns.Cast<DataGridViewColumn>().First(c => c.DataPropertyName == field).Index];

        /// <summary>Runs the action, answering each message box it shows with answer and keeping its text.</summary>
        private void Answering(Action action, DialogResult answer = DialogResult.OK)
        {
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        messages.Add((string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box));
                        box.DialogResult = answer;
                    }
                };
                timer.Start();
                action();
                Application.DoEvents();
            }
        }

        private void Type(int row, string field, string text)
        {
            grid.CurrentCell = Cell(row, field);
            grid.BeginEdit(true);
            grid.EditingControl.Text = text;
        }

        /// <summary>Clicks the check box of the cell, as the mouse does.</summary>
        private void Click(int row, string field)
        {
            grid.CurrentCell = Cell(row, field);
            Invoke("OnCellContentClick", new DataGridViewCellEventArgs(grid.CurrentCell.ColumnIndex, row));
        }

        private void Press(Keys key)
        {
            Invoke("OnKeyDown", new KeyEventArgs(key));
        }

        private void Invoke(string method, EventArgs e)
        {
            typeof(DataGridView).GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(grid, new object[] { e });
        }

        [Fact]
        public void Probe()
        {
            Sql("INSERT INTO \"RetailPayment\" (\"PaymentID\", \"PaymentName\", \"SetDefault\", \"SortID\") VALUES ('CASH', '现金', true, 1), ('CARD', '卡', false, 2)");
            Open();
            Button("编辑").PerformClick();
            Console.WriteLine("rows " + grid.Rows.Count + " ro " + grid.ReadOnly);
            Answering(() => Click(1, "SetDefault"));
            Console.WriteLine("default " + string.Join(",", Table.Rows.Cast<DataRow>().Select(r => r["SetDefault"])) + " msgs " + string.Join("|", messages) + " edit " + grid.IsCurrentCellInEditMode);
            Answering(() => Type(0, "PaymentID", "CARD"));
            Answering(() => grid.CurrentCell = Cell(1, "PaymentID"));
            Console.WriteLine("dup " + Table.Rows[0]["PaymentID"] + " cur " + grid.CurrentCell.RowIndex + " err " + Cell(0, "PaymentID").ErrorText + " msgs " + string.Join("|", messages));
            Answering(() => Type(0, "PaymentID", "CASH"));
            grid.CurrentCell = Cell(1, "PaymentID");
            Press(Keys.Down);
            Console.WriteLine("new row: rows " + grid.Rows.Count + " cur " + grid.CurrentCell.RowIndex + " tablerows " + Table.Rows.Count);
            Type(2, "PaymentID", "NEW");
            Console.WriteLine("after type: rows " + grid.Rows.Count + " handle " + ((DevGridView)grid.MainView).FocusedRowHandle + " name=" + Cell(2, "PaymentName").Value + " td " + Cell(2, "IsTokenCoil").Value);
            grid.CurrentCell = Cell(0, "PaymentID");
            Console.WriteLine("after leave: rows " + grid.Rows.Count + " tablerows " + Table.Rows.Count + " " + Table.Rows[2]["PaymentID"] + " " + Table.Rows[2]["IsTokenCoil"]);
            Type(1, "PaymentName", "");
            grid.CurrentCell = Cell(0, "PaymentID");
            Console.WriteLine("empty name: cur " + grid.CurrentCell.RowIndex + " err " + Cell(1, "PaymentName").ErrorText);
        }
    }
}
