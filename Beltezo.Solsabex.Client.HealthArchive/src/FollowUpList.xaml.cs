/*
 * Shows a paged grid of follow-up records, for one sick person or for none, with filters, add,
 * edit, void or restore, and Excel export. The ISickWord callbacks change _SickID and rerun the
 * search. Init fills the diagnosis and doctor pickers from cached dictionaries and hooks up the
 * pager. QueryFollowUpInfo sends the XML built by GetInputXml to the hygiene service, reads totals
 * and the page and row index back from the output XML, binds the first table and selects a row.
 * After a popup save, _FollowUpNo holds the record and a query with page and row -1 sends it as
 * row_follow_id.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

using Beltezo.Client.Common;
using Beltezo.Client.Proxy;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Solsabex.Contract;
using Beltezo.Common;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// FollowUpList.xaml 的交互逻辑
    /// </summary>
    public partial class FollowUpList : SickWorkUserControl,ISickWord
    {
        /// <summary>
        /// Current sick person. A value of 0 or below means none: sick_id is left empty in queries
        /// and adding a record is refused.
        /// </summary>
        private double _SickID;
        /// <summary>
        /// Number of the record last edited or saved. It is sent as row_follow_id only when a query
        /// passes -1 for the page or row index.
        /// </summary>
        private double _FollowUpNo;
        private UIFactory uiFactory = new UIFactory();
        public FollowUpList()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// Acts only when the ID changes. It clears the filters and the grid, then runs a new
        /// search from page 1. Passing the same ID again does nothing.
        /// </summary>
        void ISickWord.SickRetrieve(double sickID)
        {
            if (this._SickID != sickID)
            {
                this._SickID = sickID;
                ResetQuery();
                QueryFollowUpInfo(true, 1, 0);
            }
        }

        /// <summary>
        /// Acts only if a person is set. It drops the person filter and reloads the list without
        /// sick_id.
        /// </summary>
        void ISickWord.SickReSet()
        {
            if (this._SickID > 0)
            {
                this._SickID = 0;
                ResetQuery();
                QueryFollowUpInfo(true, 1, 0);
            }
        }

        public void Init()
        {
            DataSet dictFormXml = new DataSet();
            DataSet dictInfoSet = new DataSet();
            CommonFunction commFunction = new CommonFunction();
            ucQueryPage.OnCurrentPageChanged += new QueryPageNew.ChangedEventHandler(ucQueryPage_OnCurrentPageChanged);

            // Both dictionaries are requested in one cache call for the login organisation, and
            // each comes back as a table under its own name.
            commFunction.SetDictListInfo("FOLLOWUP_CLASS_DICT", "1", ref dictFormXml);
            commFunction.SetDictListInfo("STAFF_DICT", "1", ref dictFormXml);
            dictInfoSet = ClientCache.GetDictToDataSet(GlobalClass.LoginOrgID, dictFormXml);
            this.txtDiag.InitDataSource(dictInfoSet.Tables["FOLLOWUP_CLASS_DICT"]);
            DataTable dtDoctor = new DataTable();
            // Clone copies only the schema. The Select keeps STAFF_DICT rows with work_type 3 and
            // copies them into that empty table, so the doctor picker lists only those staff.
            dtDoctor = dictInfoSet.Tables["STAFF_DICT"].Clone();
            dictInfoSet.Tables["STAFF_DICT"].Select("work_type =3").CopyToDataTable(dtDoctor, LoadOption.PreserveChanges);
            this.txtDoctor.InitDataSource(dtDoctor);            
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            QueryFollowUpInfo(true, 1, 0);
        }

        private void ResetQuery()
        {
            this.txtDiag.NameValue = null;
            this.txtDoctor.NameValue = null;
            this.txtSickName.Text = null;
            this.dgFollowInfo.ItemsSource = null;
        }

        private void QueryFollowUpInfo( bool newSearch, int pageIndex, int rowIndex)
        {            
            System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Wait);
                        
            string searchInputXml = GetInputXml(newSearch,pageIndex,rowIndex);

            string outputXml = string.Empty;            

            // The returned DataSet holds the rows. outputXml is filled by ref with the success
            // flag, the error text and the paging figures.
            DataSet result = ServiceProxy<IServiceHygiene, DataSet>.Create(x => x.GetFollowUpInfoNew( searchInputXml, ref outputXml));

            MyXMLEdit myXML = new MyXMLEdit();
            int tolrows = 0;
            int tolpages = 0;
            myXML.SetXMLDoc(outputXml);
            // On failure the server's error text is shown and the method returns before the grid
            // or pager is touched.
            if (myXML.GetXmlNodeValue("root/success") == "false")
            {
                Message.Info(myXML.GetXmlNodeValue("root/error"));
                return;
            }
            tolrows = myXML.GetXmlNodeValue("root/output/tol_rows").To<int>();
            tolpages = myXML.GetXmlNodeValue("root/output/tol_pages").To<int>();
            // The row and page index are replaced by the values in the output XML, so the row
            // selected below is the one the server reports, not the one requested.
            rowIndex = myXML.GetXmlNodeValue("root/output/row_index").To<int>();
            pageIndex = myXML.GetXmlNodeValue("root/output/page_index").To<int>();

            if (result != null && result.Tables.Count > 0)
            {
                this.dgFollowInfo.ItemsSource = result.Tables[0].AsDataView();

                // The count label and pager are set up again only for a new search. Pager-driven
                // page changes pass false, so the pager keeps its own state.
                if (newSearch)
                {                    
                    this.lblRowCount.Content = " 共有 " + tolrows + "份随访记录";
                    ucQueryPage.Init(tolrows, tolpages,pageIndex);   
                }
                if (result.Tables[0].Rows.Count > 0)
                {
                    DataView dv = this.dgFollowInfo.ItemsSource as DataView;
                    // Guards against an index past the page's end. Example: the server reports row
                    // 25 on a page of 20 rows, so row 0 is selected instead.
                    if (rowIndex >= dv.Table.Rows.Count)
                    {
                        rowIndex = 0;
                    }
                    this.dgFollowInfo.SelectedIndex = rowIndex;
                    object objItem = this.dgFollowInfo.SelectedItem;

                    this.dgFollowInfo.ScrollIntoView(objItem);
                }
            }
            System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);
        }

        private string GetInputXml(bool newSearch, int pageIndex, int rowIndex)
        {
            string login_info = Beltezo.Solsabex.Client.Common.GlobalClass.GetLoginInfo();

            MyXMLEdit myXML = new MyXMLEdit();

            myXML.SetXMLDoc(login_info);

            // The input fields are added under root/input of the login-info XML, and every node
            // exists even when left empty.
            myXML.AddChildNode("root", "input");
            myXML.AddChildNode("root/input", "row_follow_id");
            myXML.AddChildNode("root/input", "start_date");
            myXML.AddChildNode("root/input", "end_date");
            myXML.AddChildNode("root/input", "sick_id");
            myXML.AddChildNode("root/input", "sick_name");           
            myXML.AddChildNode("root/input", "prom_code");
            myXML.AddChildNode("root/input", "doctor_id");
            myXML.AddChildNode("root/input", "zone_code");
            myXML.AddChildNode("root/input", "new_search");
            myXML.AddChildNode("root/input", "row_index");
            myXML.AddChildNode("root/input", "page_index");

            myXML.SetXmlNodeValue("root/input/start_date", this.drFollowUpTime.StartDate.ToString());
            myXML.SetXmlNodeValue("root/input/end_date", this.drFollowUpTime.EndDate.ToString());
            if (this._SickID > 0)
            {
                myXML.SetXmlNodeValue("root/input/sick_id", this._SickID.To<string>());
            }
            myXML.SetXmlNodeValue("root/input/sick_name", this.txtSickName.Text);           
            myXML.SetXmlNodeValue("root/input/prom_code", this.txtDiag.CodeValue);
            myXML.SetXmlNodeValue("root/input/doctor_id", this.txtDoctor.CodeValue);
            // A -1 in either index asks for the record held in _FollowUpNo, sent as row_follow_id.
            if (pageIndex == -1 || rowIndex == -1)
            {
                myXML.SetXmlNodeValue("root/input/row_follow_id", this._FollowUpNo.To<string>());
            }
            double zone_code;

            // Only when this parameter is "1" is the login organisation's zone_code from ORG_DICT
            // sent. First throws if no row matches the org_id.
            string zone_manage_mode_flag = ClientCache.GetParameterValue("hygiene_archive_manage_mode");
            if (zone_manage_mode_flag == "1")
            {
                zone_code = ClientCache.GetDictInfo("ORG_DICT").Tables[0].Select("org_id =" + GlobalClass.LoginOrgID).First()["zone_code"].To<double>();
                myXML.SetXmlNodeValue("root/input/zone_code", zone_code.To<string>());
            }
         
            myXML.SetXmlNodeValue("root/input/new_search", newSearch ? "1" : "0");
            myXML.SetXmlNodeValue("root/input/row_index", rowIndex.ToString());
            myXML.SetXmlNodeValue("root/input/page_index", pageIndex.ToString());

            return myXML.GetXmlDoc().InnerXml;
        }

        private void btnExpExcel_Click(object sender, RoutedEventArgs e)
        {
            ExportData.ExpToExcel_DataGrid("慢病随访", "", this.dgFollowInfo);
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            AddFollowInfo();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            ModifyFollowInfo();
        }

        private void AddFollowInfo()
        {
            // Adding needs a selected person, because the new record is tied to _SickID.
            if (this._SickID <= 0)
            {
                Message.Warn("请先刷卡或选择病人再增加随访记录！");
                return;
            }
            this.dgFollowInfo.Focus();
            // In add mode the same string goes to Init twice, with no followup_no part, unlike the
            // edit path.
            string sqlStr = "zyhygiene.hygiene_sick_followup_record;";
            SickArchiveManager sickArchives = uiFactory.GetSickArchiveManagerUI() as SickArchiveManager;
            sickArchives._UiFactory = uiFactory;
            sickArchives.Init(this._SickID, true, sqlStr, sqlStr);

            PopupControl.ShowPopup("新增随访登记", sickArchives);

            // IsSaved is read once ShowPopup returns. The list reloads only if something was
            // saved.
            if (sickArchives.IsSaved)
            {
                // A NewFollowNo of 0 leaves _FollowUpNo as it was before the popup.
                if (sickArchives.NewFollowNo != 0)
                {
                    this._FollowUpNo = sickArchives.NewFollowNo;
                }
                QueryFollowUpInfo(true, -1, -1);
            }

        }

        private void ModifyFollowInfo()
        { 
            if (this.dgFollowInfo.SelectedItem == null)
            {
                Message.Warn("请先选择一条随访记录！");
                return;
            }
            double followup_status = ((DataRowView)(this.dgFollowInfo.SelectedItem))["FOLLOWUP_STATUS"].To<double>();
            // Status 9 is the voided state that btnValid_Click sets, so a voided record cannot be
            // edited and no message is shown.
            if (followup_status == 9)
            {
                return;
            }
            this._FollowUpNo = ((DataRowView)(this.dgFollowInfo.SelectedItem))["FOLLOWUP_NO"].To<double>();
            // Editing uses the row's own SICK_ID, not _SickID, so it also works when no person is
            // selected.
            double sick_id = ((DataRowView)(this.dgFollowInfo.SelectedItem))["SICK_ID"].To<double>();
            this.dgFollowInfo.Focus();
            // The followup_no part of the string picks the existing record to load into the
            // editor.
            string sqlStr = "zyhygiene.hygiene_sick_followup_record;followup_no=" + this._FollowUpNo.ToString();
            SickArchiveManager sickArchives = uiFactory.GetSickArchiveManagerUI() as SickArchiveManager;
            sickArchives._UiFactory = uiFactory;
            sickArchives.Init(sick_id, false, sqlStr, sqlStr);

            PopupControl.ShowPopup("修改随访登记", sickArchives);

            if (sickArchives.IsSaved)
            {
                if (sickArchives.NewFollowNo != 0)
                {
                    this._FollowUpNo = sickArchives.NewFollowNo;
                }
                QueryFollowUpInfo(true, -1, -1);
            }

        }
        /// <summary>
        /// A double-click takes the same path as the Edit button, including the silent skip for
        /// voided rows.
        /// </summary>
        private void dgFollowInfo_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ModifyFollowInfo();
        }

        private void btnValid_Click(object sender, RoutedEventArgs e)
        {            
            if (this.dgFollowInfo.SelectedItem == null)
            {
                Message.Warn("请先选择一条随访记录！");
                return;
            }
            double followupNo = ((DataRowView)(this.dgFollowInfo.SelectedItem))["FOLLOWUP_NO"].To<double>();
            double followupStatus = ((DataRowView)(this.dgFollowInfo.SelectedItem))["FOLLOWUP_STATUS"].To<double>();
            // Toggles the status: 9 becomes 1 (restore), and any other value becomes 9 (void).
            // Each change needs a Yes to the confirmation first.
            double followupStatusNew = 9;
            if (followupStatus == 9)
            {
                if (Message.ConfirmYesNo("是否恢复选中的随访登记记录？", "提示") == MessageButtonResult.No)
                {
                    return;
                }
                followupStatusNew = 1;

            }
            else
            {
                if (Message.ConfirmYesNo("是否作废选中的随访登记记录？", "作废") == MessageButtonResult.No)
                {
                    return;
                }
                followupStatusNew = 9;
            }
            int result = ServiceProxy<IServiceHygiene, Int32>.Create(x => x.UpdateFollowUpInfo(Beltezo.Solsabex.Client.Common.GlobalClass.LoginOrgID, followupNo, followupStatusNew));
            // The success message appears only for a result of 0. The list reloads in every case
            // on the pager's current page, with row 0 selected.
            if (result == 0)
            {
                Message.Info("提交成功！");
            }
            QueryFollowUpInfo(true, ucQueryPage.CurrentPage, 0);
        }   
    
        #region  翻页控件相关事件

        /// <summary>
        /// A page change is not a new search, so the row count label and the pager's totals are
        /// left as they are.
        /// </summary>
        private void ucQueryPage_OnCurrentPageChanged(object sender, EventArgs e)
        {
            QueryFollowUpInfo(false, ucQueryPage.CurrentPage, 0);
        }

        #endregion


    }
}
