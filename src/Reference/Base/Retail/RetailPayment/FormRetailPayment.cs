/*
 * Maintains the retail payment-method table in one editable grid whose bound DataTable is the
 * state every handler reads and writes. On load it fetches all rows through
 * RetailPayment.SelectAll, turns null boolean cells into false, sets captions, hides some columns
 * and attaches a payment-platform lookup editor. Edit makes the grid editable, and grid events
 * then keep the row flags consistent as cells change, reject duplicate or referenced IDs and
 * conflicting choices, and require a description. Save commits the open edit, runs
 * CheckBeforeSave, drops rows with no PaymentID, builds a per-field change log from the table's
 * pending changes, passes the DataSet to RetailPayment.Save, accepts the changes and records the
 * operation log. Cancel rejects every pending change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using Torvoza.Common;
using Torvoza.Controls;
using Torvoza.Core;
using Torvoza.Eip;
using Torvoza.Fgs.Agent;
using Torvoza.Vip.Agent;

namespace Torvoza.Base
{
    /// <summary>
    /// 零售付款方式
    /// </summary>
    public class FormRetailPayment : FormBill
    {
        #region " Private variable "

        /// <summary>
        /// Used as the form caption and as the module name in every operation-log call.
        /// </summary>
        private const string ModuleName = "零售付款方式";

        /// <summary>
        /// Passed as the file name with each operation-log record written on save.
        /// </summary>
        private const string FileName = "Torvoza.Base.RetailPayment.dll";
        private DevGridControl dgvPayment;
        private DevGridView gvPayment;
        // 私有属性
        DataSet _DsMain = new DataSet();
        /// <summary>
        /// Created in ToolbarSetting and used by SetControlStatus, so ToolbarSetting must run
        /// before the first SetControlStatus call, as the Load handler does.
        /// </summary>
        ToolbarManager _BarManager = null;
        private System.ComponentModel.IContainer components = null;

        #endregion

        #region " Constructor "

        public FormRetailPayment()
        {
            InitializeComponent();
        }

        #endregion

        #region "工具条按钮设置"

        private void ToolbarSetting()
        {
            _BarManager = new ToolbarManager(barNavigation, imageList1, barStatus);
            _BarManager.InitToolbar(new ToolbarItems[]{ToolbarItems.Edit,
                                                        ToolbarItems.Save,
                                                        ToolbarItems.Cancel,
                                                        ToolbarItems.Close}, new[] { ToolbarItems.Save, ToolbarItems.Close });
            _BarManager.GetBarItem(ToolbarItems.Save).ItemClick   += ToolbarSave_Click;
            _BarManager.GetBarItem(ToolbarItems.Cancel).ItemClick += ToolbarCancel_Click;
            _BarManager.GetBarItem(ToolbarItems.Edit).ItemClick += ToolbarEdit_Click;
            _BarManager.GetBarItem(ToolbarItems.Edit).Caption = LanguageManager.GetLanguage("", "Eidt", "编辑(&E)");
            // Edit is enabled only when the current user holds the "Modify" right on
            // "RetailPayment"; Save and Cancel are handled through the edit-status switching in
            // SetControlStatus.
            _BarManager.SetBarItemAccessRight(ToolbarItems.Edit, AccessRightManager.IsHaveRight("RetailPayment", "Modify"));
        }
        #endregion


        #region " Button click event handler"
        /// <summary>
        /// Returns to read-only mode. RejectChanges restores every row to its last accepted state:
        /// added rows vanish, deleted rows come back and edited cells revert.
        /// </summary>
        private void ToolbarCancel_Click(object sender, ItemClickEventArgs e)
        {
            CurrentEditStatus = EditStatus.Normal;
            SetControlStatus(CurrentEditStatus);
            ((DataTable)dgvPayment.DataSource).RejectChanges();
        }

        private void ToolbarSave_Click(object sender, ItemClickEventArgs e)
        {

            // Pushes the value still in the open cell editor and the focused row into the
            // DataTable, so the checks and GetChanges below see the latest input.
            gvPayment.PostEditor();
            gvPayment.UpdateCurrentRow();
            if (!CheckBeforeSave()) return;
            // Column errors are set by gvPayment_ValidateRow, for example an empty description.
            if (gvPayment.HasColumnErrors) return;
            DataTable mainTable = (DataTable)dgvPayment.DataSource;
            DataSet saveDataSet = null;
            DataRow row = null;
            DataTable dtPaymentData = null;

            if (mainTable != null)
            {
                // Runs backwards because Delete on a newly added row removes it from Rows, which
                // would shift the indexes of a forward loop.
                for (int i = mainTable.Rows.Count - 1; i >= 0; i--)
                {
                    row = mainTable.Rows[i];
                    if (row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached) continue;
                    string strID = ConvertService.ConvertToString(row["PaymentID"]);
                    // A row without PaymentID is treated as blank. A new row is removed outright,
                    // while a previously saved row is marked Deleted and so is deleted on save.
                    if (string.IsNullOrEmpty(strID)) row.Delete();
                }
                if (saveDataSet == null)
                {
                    // The whole DataSet that owns the grid table is what RetailPayment.Save
                    // receives.
                    saveDataSet = mainTable.DataSet;
                }
                else
                {
                    saveDataSet.Tables.Add(mainTable);
                }

            }

            if (saveDataSet != null)
            {
                // The change log must be built before AcceptChanges below, because GetChanges only
                // returns rows that are still pending.
                dtPaymentData = GetOperateLogDetail(mainTable);
                RetailPayment.Save(saveDataSet);
                XtraMessageBox.Show(LanguageManager.GetLanguage("", "SaveSucceed", "保存成功！"), "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            // Makes the saved values the new baseline, so a later Cancel cannot revert them.
            saveDataSet.AcceptChanges();
            CurrentEditStatus = EditStatus.Normal;
            SetControlStatus(CurrentEditStatus);

            // A detailed log is written when at least one field value changed, otherwise only a
            // plain "保存" entry.
            if (dtPaymentData != null && dtPaymentData.Rows.Count > 0)
            {
                Torvoza.Eip.BusinessCommon.RecordOperateLogData(0, FileName, ModuleName, "保存", "", "", dtPaymentData);
            }
            else
            {
                Eip.BusinessCommon.RecordOperateLogData(0, FileName, ModuleName, "保存", "", "");
            }

        }

        /// <summary>
        /// 保存前检查
        /// </summary>
        /// <returns></returns>
        private bool CheckBeforeSave()
        {
            // An empty grid cannot be saved; the user is sent back to the grid.
            if (gvPayment.RowCount == 0)
            {
                XtraMessageBox.Show(LanguageManager.GetLanguage("", "InputPayWay", "请输入付款方式！"), "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                gvPayment.Focus();
                return false;
            }
            DataTable tab = (DataTable)dgvPayment.DataSource;
            if (tab != null && tab.Rows.Count > 0)
            {
                #region 验证必有一个设置
                // At least one row must be a default or give change. If every row has
                // SetDefault=false and ReturnChange=false, the select returns 0 rows and the save
                // stops. DBNull flags were already turned into false by ShowData and
                // gvPayment_InitNewRow.
                DataRow[] rows = tab.Select("SetDefault=true OR ReturnChange=true");
                if (rows.Length == 0)
                {
                    Eip.BusinessCommon.ShowMessage("“默认、是否找零”必须至少有一个付款方式有设置！", "提示");
                    gvPayment.Focus();
                    return false;
                }
                #endregion

                #region 抖音券计收入
                // Any row on platform 316 must have IsTokenCoil ticked and NotInCome unticked. For
                // example IsTokenCoil=true with NotInCome=true fails. A DBNull platform gives ""
                // from ToString and matches none of these rules.
                bool invalidDouyinIncome = tab.Select().Any(p => p["PaymentPlatformID"].ToString() == "316" && (!ConvertService.ConvertToBool(p["IsTokenCoil"]) || ConvertService.ConvertToBool(p["NotInCome"])));
                if (invalidDouyinIncome)
                {
                    Eip.BusinessCommon.ShowMessage("“抖音券计收入”付款方式必须勾选“代用券”，不允许勾选“不计收入”", "提示");
                    return false;
                }
                #endregion

                #region 抖音券不计收入
                // Any row on platform 317 must have both IsTokenCoil and NotInCome ticked; ticking
                // only one of them fails.
                bool invalidDouyinNoIncome = tab.Select().Any(p => p["PaymentPlatformID"].ToString() == "317" && (!ConvertService.ConvertToBool(p["IsTokenCoil"]) || !ConvertService.ConvertToBool(p["NotInCome"])));
                if (invalidDouyinNoIncome)
                {
                    Eip.BusinessCommon.ShowMessage("“抖音券不计收入”付款方式必须勾选“代用券、不计收入”", "提示");
                    return false;
                }
                #endregion

                #region 品牌代用券
                // Any row on platform 107 must have IsTokenCoil ticked.
                bool invalidBrandCoupon = tab.Select().Any(p => p["PaymentPlatformID"].ToString() == "107" && !ConvertService.ConvertToBool(p["IsTokenCoil"]));
                if (invalidBrandCoupon)
                {
                    Eip.BusinessCommon.ShowMessage("“Fabrikam代用券”付款方式必须勾选“代用券”", "提示");
                    return false;
                }
                #endregion
            }

            return true;
        }

        /// <summary>
        /// Switches to editable mode. On an empty grid it calls NewRow so editing can start
        /// straight away.
        /// </summary>
        private void ToolbarEdit_Click(object sender, ItemClickEventArgs e)
        {
            CurrentEditStatus = EditStatus.Edit;

            SetControlStatus(CurrentEditStatus);

            if (gvPayment.RowCount == 0) gvPayment.NewRow();
        }
        #endregion

        #region " Change Controls Status "

        /// <summary>
        /// 根据当前的编辑状态设置工具条上的按钮状态及界面大部份的控制在此设置其是编辑状态和浏览状态
        /// </summary>
        /// <param name="currentEditStatus">当前变异状态</param>
        private void SetControlStatus(EditStatus currentEditStatus)
        {
            // Normal makes the grid read-only, and Edit and New make it editable. Any other status
            // leaves Editable as it is, but the toolbar state is still updated.
            switch (currentEditStatus)
            {
                case EditStatus.Normal:
                    //未有单据需要入力
                    gvPayment.OptionsBehavior.Editable = false;
                    break;
                case EditStatus.Edit:
                case EditStatus.New:
                    //单据为入力状态
                    gvPayment.OptionsBehavior.Editable = true;
                    break;
            }

            _BarManager.SetBarItemStatus(currentEditStatus);
        }
        #endregion

        #region " Private Method "
        private void ShowData()
        {

            // Empties the previously bound table before the freshly loaded one replaces it as
            // DataSource.
            if (dgvPayment.DataSource != null) ((DataTable)dgvPayment.DataSource).Rows.Clear();
            DataTable tab = RetailPayment.SelectAll();
            foreach (DataRow row in tab.Rows)
            {
                for (int i = 0; i < tab.Columns.Count; i++)
                {
                    // Replaces DBNull in every boolean column with false, so check boxes show a
                    // definite state and later filters such as "SetDefault=true" and ConvertToBool
                    // compare real values.
                    if (tab.Columns[i].DataType == typeof(bool) && row[i].Equals(DBNull.Value))
                    {
                        row[i] = false;
                    }
                }
            }
            dgvPayment.DataSource = tab;
            var captionDic = new Dictionary<string, string>
            {
                {"PaymentID", "编号"},
                {"PaymentName", "说明"},
                {"SetDefault", "默认"},
                {"NotInCome", "不计收入"},
                {"ReturnChange", "是否找零"},
                {"ExchangeRate", "汇率"},
                {"NoIntegral", "不积分"},
                {"NoSPromo", "不参与促销"}, 
                { "IsTokenCoil", "代用券"},
                {"IsAddValue", "是否抵减金额"},
                {"IsIntegral", "是否抵减积分"},
                {"IsRestoreDpPrice", "还原吊牌价"},
                {"BankCard", "银行卡"},
                {"IsSubscriptionCF", "订金结转"},
                {"PaymentPlatformID", "支付平台"},
                {"SortID", "序号"}             
            };
            LanguageManager.GridViewSetCaption(gvPayment, "", captionDic, true);
            // These columns are hidden only if the loaded table contains them; the null checks
            // avoid indexing a missing column.
            if (gvPayment.Columns["HandlingCharge"] != null)
            {
                gvPayment.Columns["HandlingCharge"].Visible = false;
            }
            if (gvPayment.Columns["IsNotCalIncome"] != null)
            {
                gvPayment.Columns["IsNotCalIncome"].Visible = false;
            }
            if (gvPayment.Columns["NoSPromo"] != null)
            {
                gvPayment.Columns["NoSPromo"].Visible = false;
            }
            gvPayment.BestFitColumns();
            // After best-fit sizing, the first two columns are fixed at 120 pixels.
            if (gvPayment.Columns.Count > 0)
            {
                gvPayment.Columns[0].Width = 120;
                gvPayment.Columns[1].Width = 120;
            }
        }


        private void SetEditor()
        {
            // The lookup stores PaymentPlatformID in the cell and shows PaymentPlatformName. The
            // grid column must already exist, so this runs after ShowData has bound the table.
            DataTable dtPaymentPlatform = Generic.GetTableData("DictPaymentPlatform");
            var repositoryItemLookUpEdit = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit
                                         {
                                             ShowFooter = false,
                                             ShowHeader = false,
                                             NullText = "",
                                             DataSource = dtPaymentPlatform,
                                             ValueMember = "PaymentPlatformID",
                                             DisplayMember = "PaymentPlatformName"
                                         };
            // PopulateColumns creates the dropdown columns from the data source, so the ID column
            // can then be hidden and only the name is shown.
            repositoryItemLookUpEdit.PopulateColumns();
            repositoryItemLookUpEdit.Columns["PaymentPlatformID"].Visible = false;
            gvPayment.Columns["PaymentPlatformID"].ColumnEdit = repositoryItemLookUpEdit;
        }



        #endregion

        #region " Form event handler "

        private void FormRetailPayment_Load(object sender, EventArgs e)
        {
            // The order matters: the toolbar must exist before SetControlStatus, and the data must
            // be bound before SetEditor looks up the PaymentPlatformID column.
            ToolbarSetting(); //工具条按钮
            SetControlStatus(CurrentEditStatus);
            // Forces read-only display on load, whatever status the form starts in.
            gvPayment.OptionsBehavior.Editable = false;
            ShowData(); //加载数据
            SetEditor(); //获取下拉框数据
        }

        /// <summary>
        /// Gives a new row explicit false flags and an empty description so it never holds DBNull,
        /// matching what ShowData does for loaded rows. Focus moves to PaymentID so the ID is typed
        /// first.
        /// </summary>
        private void gvPayment_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            gvPayment.FocusedColumn = gvPayment.Columns["PaymentID"];
            gvPayment.SetRowCellValue(e.RowHandle, "PaymentName", "");
            gvPayment.SetRowCellValue(e.RowHandle, "ReturnChange", false);
            gvPayment.SetRowCellValue(e.RowHandle, "SetDefault", false);
            gvPayment.SetRowCellValue(e.RowHandle, "NoIntegral", false);
            gvPayment.SetRowCellValue(e.RowHandle, "NoSPromo", false);
            gvPayment.SetRowCellValue(e.RowHandle, "IsTokenCoil", false);
            gvPayment.SetRowCellValue(e.RowHandle, "IsAddValue", false);
            gvPayment.SetRowCellValue(e.RowHandle, "IsIntegral", false);
            gvPayment.SetRowCellValue(e.RowHandle, "IsRestoreDpPrice", false);
            gvPayment.SetRowCellValue(e.RowHandle, "NotInCome", false);
        }

        //检查付款方式代码是否存在
        private bool IsPaymentIDExist(string id)
        {
            // Finds a row whose PaymentID equals id, with single quotes doubled for the filter
            // expression. It reports a duplicate only when that row is not the focused one. For
            // example, with rows A and B, typing "A" into B finds row 0, whose handle differs from
            // the focused row, so the result is true; retyping "B" into B finds B itself and gives
            // false.
            DataTable tab = ((DataTable)dgvPayment.DataSource);
            DataRow row = GenericCommon.GetDataRowByDataTableSelect(tab, "PaymentID = '" + (id ?? string.Empty).Replace("'", "''") + "'");
            if (row != null)
            {
                int index = tab.Rows.IndexOf(row);
                if (gvPayment.GetRowHandle(index) == gvPayment.FocusedRowHandle) return false;
                return true;
            }

            return false;
        }

        private bool IsPaymentIDBeUse(string paymentId)
        {
            // Reads the focused row's stored PaymentID, which is the value before the edit being
            // validated.
            var focusedRow = gvPayment.GetFocusedDataRow();

            var contentValue = ConvertService.ConvertToString(focusedRow["PaymentID"]);

            // Only a rename matters here: the stored ID must be non-empty and differ from the new
            // value, and the old ID must be referenced in "CheckPay". New rows with no ID yet skip
            // the check.
            if (!string.IsNullOrEmpty(contentValue) && paymentId != contentValue)
            {
                if (Generic.CheckReferenceFieldContent("CheckPay", "PaymentID", contentValue))
                {
                    return true;
                }
            }
            return false;
        }

        private void gvPayment_ValidatingEditor(object sender, DevExpress.XtraEditors.Controls.BaseContainerValidateEditorEventArgs e)
        {
            // For PaymentID, the "already referenced" rule is checked before the duplicate rule,
            // so only one message appears.
            if (gvPayment.FocusedColumn.FieldName == "PaymentID")
            {
                string id = ConvertService.ConvertToString(e.Value);
                bool existFlag = IsPaymentIDExist(id);
                bool referFlag = IsPaymentIDBeUse(id);
                if (referFlag)
                {
                    XtraMessageBox.Show("此付款方式已被引用，不能修改！", "");
                    e.Valid = false;
                    e.ErrorText = "此付款方式已被引用，不能修改";
                }
                else if (existFlag)
                {
                    XtraMessageBox.Show(LanguageManager.GetLanguage("", "ExistsPayWay", "此付款方式已存在！"), "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    e.Valid = false;
                    e.ErrorText = "此付款方式已存在";
                }
            }
            else if (gvPayment.FocusedColumn.FieldName == "IsAddValue")
            {
                // IsAddValue and IsIntegral cannot both be true on one row; ticking one while the
                // other is ticked is rejected here.
                if (ConvertService.ConvertToBool(e.Value))
                {
                    if (ConvertService.ConvertToBool(gvPayment.GetFocusedRowCellValue("IsIntegral")))
                    {
                        XtraMessageBox.Show("抵减金额已选择，不能同时选择两种操作！", "");
                        e.Valid = false;
                        e.ErrorText = "不能同时选择抵减金额与抵减积分两种操作！";
                    }
                }
            }
            else if (gvPayment.FocusedColumn.FieldName == "IsIntegral")
            {
                if (ConvertService.ConvertToBool(e.Value))
                {
                    if (ConvertService.ConvertToBool(gvPayment.GetFocusedRowCellValue("IsAddValue")))
                    {
                        XtraMessageBox.Show("抵减积分已选择，不能同时选择两种操作！", "");
                        e.Valid = false;
                        e.ErrorText = "不能同时选择抵减金额与抵减积分两种操作！";
                    }
                }
            }
            else if (gvPayment.FocusedColumn.FieldName == "IsSubscriptionCF")
            {
                var flag = ConvertService.ConvertToBool(e.Value);
                if (flag)
                {
                    // Searches from row 0 for any row whose IsSubscriptionCF is already true. If
                    // one is found, the new tick is rejected, so at most one row carries this
                    // flag.
                    int index = gvPayment.LocateByValue(0, gvPayment.Columns["IsSubscriptionCF"], true);
                    if (index >= 0)
                    {
                        e.Value = true;
                        e.Valid = false;
                        e.ErrorText = "订金结转项只能单选！";
                    }
                }
            }
        }

        private void gvPayment_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {
            // NoAction suppresses the grid's default invalid-row dialog and keeps the row focused;
            // the column error set in ValidateRow stays visible instead.
            e.ExceptionMode = DevExpress.XtraEditors.Controls.ExceptionMode.NoAction;
        }

        private void gvPayment_ValidateRow(object sender, ValidateRowEventArgs e)
        {
            // The description is required on every row except the new-item row. When it is
            // present, the row must also pass the maximum-length check of BusinessCommon.
            string strValue = ConvertService.ConvertToString(gvPayment.GetRowCellValue(e.RowHandle, "PaymentName")).Trim();
            if (!e.RowHandle.Equals(DevExpress.XtraGrid.GridControl.NewItemRowHandle) && string.IsNullOrEmpty(strValue))
            {
                gvPayment.SetColumnError(gvPayment.Columns["PaymentName"], LanguageManager.GetLanguage("", "", "说明不能为空"));
                e.Valid = false;
            }
            else
                e.Valid = BusinessCommon.CheckMaxLengthGridView(gvPayment, e.RowHandle);
        }

        private bool gvPayment_BeforeDeleteRow(int rowHandle)
        {
            // Returning false cancels the delete. A row is kept if its ID is referenced in
            // "CheckPay" or is one of ten fixed built-in IDs.
            string id = ConvertService.ConvertToString(gvPayment.GetFocusedRowCellValue("PaymentID"));
            if (Generic.CheckReferenceFieldContent("CheckPay", "PaymentID", id))
            {
                BusinessCommon.ShowMessage("该零售付款方式已被引用，不能删除！", "提示");
                return false;
            }
            //ALIPAY_COUPON,ALIPAY_DISCOUNT,ALIPAY_MCARD,ALIPAY_MCOUPON,ALIPAY_MDISCOUNT,ALIPAY_PCARD,ALIPAY_PCREDIT,ALIPAY_POINT,WEIXIN_COUPON,WEIXIN_COUPONINCOME
            if (id == "ALIPAY_COUPON" || id == "ALIPAY_DISCOUNT" || id == "ALIPAY_MCARD" ||
                id == "ALIPAY_MCOUPON" || id == "ALIPAY_MDISCOUNT" || id == "ALIPAY_PCARD" ||
                id == "ALIPAY_PCREDIT" || id == "ALIPAY_POINT" || id == "WEIXIN_COUPON" ||
                id == "WEIXIN_COUPONINCOME")
            {
                BusinessCommon.ShowMessage("该零售付款方式不能删除！", "提示");
                return false;
            }
            return true;
        }

        private void gvPayment_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            // Runs while a cell is being edited, before the value is committed, so e.Value is the
            // new value while the DataRow still holds the old one.
            string field = e.Column.FieldName;
            #region 默认
            // SetDefault and ReturnChange cannot be changed on a row that is a token coupon,
            // deducts amount or points, is a bank card, or has a platform other than blank or "0".
            // HideEditor closes the editor and drops the attempted change.
            if (field == "SetDefault" || field == "ReturnChange")
            {
                var focusedRow = gvPayment.GetFocusedDataRow();
                if (focusedRow != null &&
                    (ConvertService.ConvertToBool(focusedRow["IsTokenCoil"]) ||
                     ConvertService.ConvertToBool(focusedRow["IsAddValue"]) ||
                     ConvertService.ConvertToBool(focusedRow["IsIntegral"]) ||
                     (!string.IsNullOrEmpty(ConvertService.ConvertToString(focusedRow["PaymentPlatformID"]).Trim()) && ConvertService.ConvertToString(focusedRow["PaymentPlatformID"]) != "0") ||
                     (ConvertService.ConvertToBool(focusedRow["BankCard"]))))
                {
                    gvPayment.HideEditor();
                    return;
                }
            }

            // Keeps a single default: when a row is ticked as default, every row currently marked
            // default is cleared, and the edited row then receives true as its edit commits.
            if (field == "SetDefault")
            {
                if (ConvertService.ConvertToBool(e.Value))
                {
                    //如果被设置为默认，则把其他行的默认取消掉
                    DataRow[] rows = ((DataTable)dgvPayment.DataSource).Select(string.Format("SetDefault = {0}", true));
                    foreach (DataRow row in rows)
                    {
                        row["SetDefault"] = false;
                    }
                }
            }
            #endregion

            #region 是否抵减金额、积分
            // This is the mirror of the rule above. Ticking any of these flags, or choosing a
            // platform other than blank or "0", clears SetDefault and ReturnChange on the row.
            if (field == "IsTokenCoil" || field == "IsAddValue" || field == "IsIntegral" ||field == "PaymentPlatformID" || field == "BankCard")
            {
                if (ConvertService.ConvertToBool(e.Value) || (field== "PaymentPlatformID" && !string.IsNullOrEmpty(ConvertService.ConvertToString(e.Value).Trim()) && ConvertService.ConvertToString(e.Value) != "0"))
                {
                    var row = gvPayment.GetFocusedDataRow();
                    if (row != null)
                    {
                        // Commits the row's pending edits to the DataRow before its fields are
                        // written directly.
                        gvPayment.UpdateCurrentRow();
                        row["SetDefault"] = false;
                        row["ReturnChange"] = false;
                    }
                }
            }
            #endregion

            // IsTokenCoil, IsAddValue and IsIntegral are exclusive: all three are cleared and the
            // edited one is set. For example, with IsAddValue ticked, ticking IsTokenCoil leaves
            // only IsTokenCoil true.
            if (field == "IsTokenCoil" || field == "IsAddValue" || field == "IsIntegral")
            {
                if (ConvertService.ConvertToBool(e.Value))
                {
                    var row = gvPayment.GetFocusedDataRow();
                    if (row != null)
                    {
                        gvPayment.UpdateCurrentRow();
                        row["IsTokenCoil"] = false;
                        row["IsAddValue"] = false;
                        row["IsIntegral"] = false;
                        row[field] = true;
                    }
                }
            }
            else if (field == "PaymentPlatformID")
            {
                // Choosing platform 316 or 107 ticks IsTokenCoil, and 317 ticks both IsTokenCoil
                // and NotInCome, matching the save rules in CheckBeforeSave. NotInCome is not
                // cleared for 316, so that case is still caught at save time.
                var value = ConvertService.ConvertToString(e.Value);

               
                if (value == "316")
                {
                    var row = gvPayment.GetFocusedDataRow();
                    if (row != null)
                    {
                        gvPayment.UpdateCurrentRow();
                        //抖音券计收入
                        row["IsTokenCoil"] = true;
                    }
                }
                else if (value == "317")
                {
                    var row = gvPayment.GetFocusedDataRow();

                    if (row != null)
                    {
                        gvPayment.UpdateCurrentRow();
                        //抖音券不计收入
                        row["IsTokenCoil"] = true;
                        row["NotInCome"] = true;
                    }
                }
                else if (value == "107")
                {
                    var row = gvPayment.GetFocusedDataRow();
                    if (row != null)
                    {
                        gvPayment.UpdateCurrentRow();
                        //品牌代用券
                        row["IsTokenCoil"] = true;
                    }
                }
            }
        }

        /// <summary>
        /// 获取变更操作日志
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private static DataTable GetOperateLogDetail(DataTable dt)
        {
            // Returns null when the table has no pending changes. Otherwise it returns a table of
            // one log row for each changed column of each changed row.
            DataTable tab = null;
            DataTable tempdt = dt.GetChanges();
            if (tempdt != null && tempdt.Rows.Count > 0)
            {
                if (tempdt.Rows.Count > 0)
                {
                    // The " AND 1<>1" condition matches no rows, so only the LogDataDetail schema
                    // is loaded, ready to be filled.
                    tab = Generic.GetTableData("LogDataDetail", "TableName,BillNo,ItemName,OldValue,NewValue", " AND 1<>1").Tables[0];
                    foreach (DataRow row in tempdt.Rows)
                    {
                        foreach (DataColumn column in tempdt.Columns)
                        {
                            // UpdateTimestamp is never logged.
                            if (new[] { "UpdateTimestamp" }.Contains(column.ColumnName)) continue;
                            string billNo = string.Empty; //单据号
                            string old = string.Empty;
                            string newValue = string.Empty;
                            // Added rows supply only current values, deleted rows only original
                            // values (their current version cannot be read), and modified rows
                            // both. A modified row therefore takes its BillNo from the original
                            // PaymentID.
                            if (!row.RowState.Equals(DataRowState.Deleted)) //新增的取新值
                            {
                                billNo = ConvertService.ConvertToString(row["PaymentID", DataRowVersion.Current]).Trim();
                                newValue = ConvertService.ConvertToString(row[column.ColumnName, DataRowVersion.Current]).Trim();
                            }
                            if (!row.RowState.Equals(DataRowState.Added))
                            {
                                billNo = ConvertService.ConvertToString(row["PaymentID", DataRowVersion.Original]).Trim();
                                old = ConvertService.ConvertToString(row[column.ColumnName, DataRowVersion.Original]).Trim();
                            }
                            // Unchanged values are skipped, compared as trimmed text. For example,
                            // a modified row with only PaymentName changed yields one log row. An
                            // added row logs each non-empty column with an empty old value, and a
                            // deleted row logs each one with an empty new value.
                            if (newValue.Equals(old))
                            {
                                continue;
                            }

                            DataRow rowLogDataDetail = tab.NewRow();
                            rowLogDataDetail["TableName"] = "RetailPayment";
                            rowLogDataDetail["BillNo"] = billNo;
                            rowLogDataDetail["ItemName"] = column.ColumnName;
                            rowLogDataDetail["OldValue"] = old;
                            rowLogDataDetail["NewValue"] = newValue;

                            tab.Rows.Add(rowLogDataDetail);
                        }
                    }

                }
            }
            return tab;
        }


        #endregion

        #region " Designer "

        /// <summary>
        /// Disposes the designer component container before the base form cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the grid and wires all grid event handlers and the Load handler;
        /// FormRetailPayment_Load is where data loading starts.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormRetailPayment));
            this.dgvPayment = new Torvoza.Controls.DevGridControl();
            this.gvPayment = new Torvoza.Controls.DevGridView();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuContext)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvPayment)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvPayment)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvPayment
            // 
            this.dgvPayment.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvPayment.Location = new System.Drawing.Point(0, 31);
            this.dgvPayment.MainView = this.gvPayment;
            this.dgvPayment.Name = "dgvPayment";
            this.dgvPayment.Size = new System.Drawing.Size(759, 291);
            this.dgvPayment.TabIndex = 4;
            this.dgvPayment.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvPayment});
            // 
            // gvPayment
            // 
            this.gvPayment.AllowAddRow = true;
            this.gvPayment.AllowDeleteRow = true;
            this.gvPayment.AllowSetEditColumnColor = true;
            this.gvPayment.GridControl = this.dgvPayment;
            this.gvPayment.Name = "gvPayment";
            this.gvPayment.OptionsCustomization.AllowSort = false;
            this.gvPayment.OptionsNavigation.EnterMoveNextColumn = true;
            this.gvPayment.OptionsSelection.InvertSelection = true;
            this.gvPayment.OptionsView.ColumnAutoWidth = false;
            this.gvPayment.OptionsView.ShowFooter = true;
            this.gvPayment.OptionsView.ShowGroupPanel = false;
            this.gvPayment.ShowDeleteMessage = true;
            this.gvPayment.BeforeDeleteRow += new Torvoza.Controls.DevGridView.OnBeforeDeleteRowEventHander(this.gvPayment_BeforeDeleteRow);
            this.gvPayment.InitNewRow += new DevExpress.XtraGrid.Views.Grid.InitNewRowEventHandler(this.gvPayment_InitNewRow);
            this.gvPayment.CellValueChanging += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gvPayment_CellValueChanging);
            this.gvPayment.InvalidRowException += new DevExpress.XtraGrid.Views.Base.InvalidRowExceptionEventHandler(this.gvPayment_InvalidRowException);
            this.gvPayment.ValidateRow += new DevExpress.XtraGrid.Views.Base.ValidateRowEventHandler(this.gvPayment_ValidateRow);
            this.gvPayment.ValidatingEditor += new DevExpress.XtraEditors.Controls.BaseContainerValidateEditorEventHandler(this.gvPayment_ValidatingEditor);
            // 
            // FormRetailPayment
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(759, 349);
            this.Controls.Add(this.dgvPayment);
            this.Name = "FormRetailPayment";
            this.Text = ModuleName;
            this.Load += new System.EventHandler(this.FormRetailPayment_Load);
            this.Controls.SetChildIndex(this.dgvPayment, 0);
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuContext)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvPayment)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvPayment)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion


    }
}
