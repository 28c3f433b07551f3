/*
 * Lets the user filter follow-up warning records by date range, follow-up class, zone, doctor,
 * patient name, identity card and the current patient, and shows them one page at a time in a
 * grid. The filters are packed into an XML request built on the login info and sent through the
 * hygiene service, whose reply XML gives a success flag, an error text and the row and page
 * totals. The last request is kept so that Excel export can replay it in batches. The host changes
 * the patient through SickRetrieve and SickReSet, and a selected row opens a follow-up editor
 * popup.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Beltezo.Client.Toolkit;
using Beltezo.Solsabex.Client.Common;
using System.Data;
using Beltezo.Common;
using Beltezo.Client.Common;
using Beltezo.Client.Proxy;
using Beltezo.Solsabex.Contract;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// 随访预警查询
    /// </summary>
    public partial class FollowUpWarn : UserControl, ISickWord
    {
        #region Field
        /// <summary>
        /// This factory is handed to the archive manager popup before that popup is initialised.
        /// </summary>
        private UIFactory uiFactory = new UIFactory();
        /// <summary>
        /// Current patient filter, where 0 means no patient. It is always sent as sick_id in the
        /// request XML, but the SQL builders add a sick_id clause only when it is above 0.
        /// </summary>
        private double _SickID = 0.0;
        /// <summary>
        /// Total pages from the latest reply; the pager receives it only on a new search.
        /// </summary>
        private int _PageTotal = 0;
        /// <summary>
        /// Total matching rows from the latest reply. It drives the row-count label, whether export
        /// is enabled and how many export batches are needed.
        /// </summary>
        private int _RowsCount = 0;
        /// <summary>
        /// Request XML from the last query. The export loop rewrites its row_size and page_index
        /// and stores the result back here; the next query overwrites it from the on-screen
        /// filters.
        /// </summary>
        private string _InputXmlTmp;
        /// <summary>
        /// True only while the follow-up class code is "4". It only chooses the title of exported
        /// workbooks.
        /// </summary>
        private bool _MentalFlag = false;
        #endregion

        #region Constructor
        /// <summary>
        /// 构造函数
        /// </summary>
        public FollowUpWarn()
        {
            InitializeComponent();
            this.txtDiag.CodeValueChangedEvent += new MySpeltTextBox.CodeValueChangedEventHandler(txtDiag_CodeValueChangedEvent);
            // Init subscribes the button and pager handlers, so calling it again would make each
            // click run twice.
            Init();
        }
        #endregion

        #region public method
        /// <summary>
        /// 初始化各个控件事件
        /// </summary>
        public void Init( )
        {
            this.btnQuery.Click += new RoutedEventHandler(btnQuery_Click);
            this.btnEdit.Click += new RoutedEventHandler(btnEdit_Click);
            this.btnExpExcel.Click += new RoutedEventHandler(btnExpExcel_Click);
            this.ucQueryPage.OnCurrentPageChanged += new QueryPageNew.ChangedEventHandler(ucQueryPage_OnCurrentPageChanged);
            // 取得控件数据源
            DataSet resultDataSet = new DataSet();
            DataSet allDictDataSet = new DataSet();
            CommonFunction commonFunction = new CommonFunction();
            // Each call adds a dictionary name to resultDataSet. GetDictToDataSet then returns the
            // filled tables for the login organisation under the same names.
            commonFunction.SetDictListInfo("FOLLOWUP_CLASS_DICT", "1", ref resultDataSet);
            commonFunction.SetDictListInfo("V_SPELT_STAFF_DICT", "1", ref resultDataSet);
            commonFunction.SetDictListInfo("ZONE_DICT", "1", ref resultDataSet);
            allDictDataSet = ClientCache.GetDictToDataSet(GlobalClass.LoginOrgID, resultDataSet);

            this.txtDiag.InitDataSource(allDictDataSet.Tables["FOLLOWUP_CLASS_DICT"]);
            this.txtZoneCode.InitDataSource(allDictDataSet.Tables["ZONE_DICT"]);
            DataTable dataTableTemp = new DataTable();
            // Clone copies only the schema, giving an empty table with the same columns to receive
            // the filtered rows.
            dataTableTemp = allDictDataSet.Tables["V_SPELT_STAFF_DICT"].Clone();
            // Only staff rows with work_type 3 are offered in the doctor picker.
            allDictDataSet.Tables["V_SPELT_STAFF_DICT"].Select("work_type =3").CopyToDataTable(dataTableTemp, LoadOption.PreserveChanges);
            this.txtDoctor.InitDataSource(dataTableTemp);
        }
        #endregion

        #region 事件

        void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // The query button always starts a new search at page 1, so the totals, label and
            // pager are rebuilt.
            QueryArchive(1, true);
        }

        /// <summary>
        /// 按页查询
        /// </summary>
        protected void ucQueryPage_OnCurrentPageChanged(object sender, EventArgs e)
        {
            // Page changes reuse the current on-screen filters but leave new_search empty, so the
            // totals and pager stay as the last new search set them.
            QueryArchive(this.ucQueryPage.CurrentPage, false);
        }
        private void QueryArchive(int pageIndex, bool newSearch)
        {
            Mouse.SetCursor(Cursors.Wait);
            //取得查询条件
            string inputXml = GetSearchInputXml(pageIndex, newSearch, 14);
            _InputXmlTmp = inputXml;
            string outputXml = string.Empty;
            // The service returns the page's rows as a DataSet and writes its status XML into
            // outputXml through the ref parameter.
            DataSet resultDataSet = ServiceProxy<IServiceHygiene, DataSet>.Create(delegate(IServiceHygiene proxy)
            {
                return proxy.GetFollowUpWarnNew(inputXml, ref outputXml);
            });
            //解析返回文档
            MyXMLEdit xml = new MyXMLEdit();
            xml.SetXMLDoc(outputXml);
            // On a "false" success flag the error text is shown and the grid, label and pager are
            // left unchanged.
            if (xml.GetXmlNodeValue("root/success") == "false")
            {
                Message.Info(xml.GetXmlNodeValue("root/error"));
                return;
            }
            // Both totals are stored even when no table comes back.
            _RowsCount = xml.GetXmlNodeValue("root/output/tol_rows").To<int>();
            _PageTotal = xml.GetXmlNodeValue("root/output/tol_pages").To<int>();

            // With a null or table-less DataSet, the grid, label and pager keep their previous
            // contents.
            if (resultDataSet != null && resultDataSet.Tables.Count > 0)
            {
                this.dgFollowInfo.ItemsSource = resultDataSet.Tables[0].AsDataView();
                if (newSearch)
                {
                    this.lblRowCount.Content = " 共有 " + _RowsCount + "份档案";
                    // The pager is reinitialised only on a new search, using the server totals,
                    // for example 30 rows and 3 pages at 14 per page.
                    ucQueryPage.Init( _RowsCount,  _PageTotal);

                    // Export is enabled only when the search found at least one row.
                    if (_RowsCount > 0)
                    {
                        this.btnExpExcel.IsEnabled = true;
                    }
                    else
                    {
                        this.btnExpExcel.IsEnabled = false;
                    }
                    
                }
                // Keeps the pager's current page in step with the page just loaded.
                ucQueryPage.CurrentPage = pageIndex;
            }
            Mouse.SetCursor(Cursors.Arrow);
        }

        /// <summary>
        /// 组装查询输入xml文档
        /// </summary>
        /// <returns>查询条件输入xml文档</returns>
        private string GetSearchInputXml(int pageIndex, bool newSearch,int rowSize)
        {
            // The login info XML is the base document, so it must already contain a root element,
            // because every node below is added under "root".
            string inputXml = GlobalClass.GetLoginInfo();
            MyXMLEdit xmlDoc = new MyXMLEdit();
            xmlDoc.SetXMLDoc(inputXml);

            // All input nodes are created first and then filled by path below.
            xmlDoc.AddChildNode("root", "input");
            xmlDoc.AddChildNode("root/input", "start_date");
            xmlDoc.AddChildNode("root/input", "end_date");
            xmlDoc.AddChildNode("root/input", "prom_code");
            xmlDoc.AddChildNode("root/input", "zone_code");
            xmlDoc.AddChildNode("root/input", "default_zone");
            xmlDoc.AddChildNode("root/input", "sick_id");
            xmlDoc.AddChildNode("root/input", "sick_name");
            xmlDoc.AddChildNode("root/input", "doctor_id");
            xmlDoc.AddChildNode("root/input", "identity_card");
            xmlDoc.AddChildNode("root/input", "manage_mode");
            //page条件
            xmlDoc.AddChildNode("root/input", "page_index");
            xmlDoc.AddChildNode("root/input", "new_search");
            xmlDoc.AddChildNode("root/input", "row_size");
            //取得模式
            string manageMode = ClientCache.GetParameterValue("hygiene_archive_manage_mode");

            //默认区域
            double defaultZoneCode = ClientCache.GetDictInfo("ORG_DICT").Tables[0].Select("org_id =" + GlobalClass.LoginOrgID).First()["zone_code"].To<double>();

            // Only the date part of each picker is sent, in the current culture's short date
            // format.
            xmlDoc.SetXmlNodeValue("root/input/start_date", this.dpFollowUpTime.StartDate.ToShortDateString());
            xmlDoc.SetXmlNodeValue("root/input/end_date", this.dpFollowUpTime.EndDate.ToShortDateString());
            xmlDoc.SetXmlNodeValue("root/input/prom_code", this.txtDiag.CodeValue);
            xmlDoc.SetXmlNodeValue("root/input/zone_code", this.txtZoneCode.CodeValue);
            xmlDoc.SetXmlNodeValue("root/input/default_zone", defaultZoneCode.To<string>());
            xmlDoc.SetXmlNodeValue("root/input/sick_id", this._SickID.ToString());
            xmlDoc.SetXmlNodeValue("root/input/sick_name", this.txtSickName.Text);
            xmlDoc.SetXmlNodeValue("root/input/doctor_id", this.txtDoctor.CodeValue);
            xmlDoc.SetXmlNodeValue("root/input/identity_card", this.txtIdentityCardNo.Text);
            xmlDoc.SetXmlNodeValue("root/input/manage_mode", manageMode);
            xmlDoc.SetXmlNodeValue("root/input/page_index", pageIndex.ToString());
            xmlDoc.SetXmlNodeValue("root/input/row_size", rowSize.To<string>());
            
            // new_search stays empty on page changes; the text "newSearch" marks a fresh search.
            if (newSearch)
            {
                xmlDoc.SetXmlNodeValue("root/input/new_search", "newSearch");
            }
            return xmlDoc.GetXmlDoc().InnerXml;
        }

        /// <summary>
        /// 重置查询条件
        /// </summary>
        private void ResetQuery()
        {
            // Clears the class, doctor, name, identity card and zone filters and empties the grid.
            // The date range and _SickID are kept.
            txtDiag.NameValue = null;
            txtDoctor.NameValue = null;
            this.txtSickName.Text = null;
            dgFollowInfo.ItemsSource = null;
            txtIdentityCardNo.Text = null;
            txtZoneCode.CodeValue=null;
        }

        /// <summary>
        /// 随访情况
        /// </summary>
        private void txtDiag_CodeValueChangedEvent(object sender, MySpeltTextBox.CodeValueChangedEventArgs e)
        {
            // A cleared class is not the mental class either.
            _MentalFlag = false;
            // The flag becomes true only when a class name is shown and its code is "4".
            if (this.txtDiag.NameValue != null)
            {
                if (this.txtDiag.NameValue.Length > 0)
                {
                    string flag = this.txtDiag.CodeValue;
                    if (flag == "4")
                    {
                        _MentalFlag = true;
                    }
                    else
                    {
                        _MentalFlag = false;
                    }
                }
            }
        }

        #region 查询数据

        /// <summary>
        /// 精神病档案查询
        /// </summary>
        private void QueryMentalInfo()
        {
            // Builds " and ..." SQL clauses and sends them, with the login organisation, to
            // GetMentalFollowUpWarn. The grid then shows the first returned table.
            string sqlAdd = "";
            DateTime _followUpStartDate = this.dpFollowUpTime.StartDate;
            // Adding a day and comparing with "<" takes in the whole end day: an end day D gives
            // an upper bound at midnight starting D+1.
            DateTime _followUpEndDate = this.dpFollowUpTime.EndDate.AddDays(1);
            // The dates go in using DateTime's default string form, and the server parses them
            // with the 'yyyy-mm-dd hh24:mi:ss' mask.
            sqlAdd = sqlAdd + " and A.followup_nexttime >= to_date('" + _followUpStartDate + "','yyyy-mm-dd hh24:mi:ss')"
                      + " and A.followup_nexttime <  to_date('" + _followUpEndDate + "','yyyy-mm-dd hh24:mi:ss')"
                      + " and length(A.followup_nexttime) > 0";

            // NameValue must not be null here. The doctor code is inserted without quotes.
            if (this.txtDoctor.NameValue.Length > 0)
            {
                sqlAdd = sqlAdd + " and A.followup_doctor =" + this.txtDoctor.CodeValue;
            }

            if (this.txtSickName.Text.Length > 0)
            {
                // Single quotes are doubled so the text stays inside the SQL literal; the name is
                // matched as a prefix.
                sqlAdd = sqlAdd + " and B.sick_name like '" + this.txtSickName.Text.Replace("'", "''") + "%'";
            }

            if (this._SickID > 0)
            {
                sqlAdd = sqlAdd + " and A.sick_id =" + this._SickID;
            }

            if (this.txtIdentityCardNo.Text.Trim().Length > 0)
            {
                // Here the identity card is matched as a prefix, while the chronic query matches
                // it anywhere.
                sqlAdd = sqlAdd + " and C.IDENTITY_CARD_NO like '" + this.txtIdentityCardNo.Text.Trim().Replace("'", "''") + "%'";
            }

            if (this.txtZoneCode.CodeValue.Trim().Length > 0)
            {
                sqlAdd = sqlAdd + " and C.ZONE_CODE='" + this.txtZoneCode.CodeValue.Trim().Replace("'", "''") + "'";
            }
            string manageMode = ClientCache.GetParameterValue("hygiene_archive_manage_mode");
            // Mode "1" admits patients whose zone code starts with the organisation's zone, for
            // example zone 3301 matching 330101, or who belong to the organisation. Any other mode
            // admits only the organisation's own patients.
            if (manageMode == "1")
            {
                double defaultZoneCode = ClientCache.GetDictInfo("ORG_DICT").Tables[0].Select("org_id =" + GlobalClass.LoginOrgID).First()["zone_code"].To<double>();
                sqlAdd = sqlAdd + " and (b.zone_code like '" + defaultZoneCode + "%'  or  b.org_id = " + GlobalClass.LoginOrgID + ")";
            }
            else
            {
                sqlAdd = sqlAdd + " and b.org_id = " + GlobalClass.LoginOrgID;
            }

            DataSet resultDataSet = new DataSet();
            resultDataSet = ServiceProxy<IServiceHygiene, DataSet>.Create(delegate(IServiceHygiene proxy)
            {
                return proxy.GetMentalFollowUpWarn(GlobalClass.LoginOrgID, sqlAdd);
            });

            // Tables[0] is read without a check, so a DataSet with no tables throws here.
            this.dgFollowInfo.ItemsSource = resultDataSet.Tables[0].AsDataView();
        }

        /// <summary>
        /// 慢病档案查询
        /// </summary>
        private void QueryFollowUpInfo()
        {
            string sqlAdd = "";
            DateTime _followUpStartDate = this.dpFollowUpTime.StartDate;
            DateTime _followUpEndDate = this.dpFollowUpTime.EndDate.AddDays(1);
            sqlAdd = sqlAdd + " and A.followup_nexttime >= to_date('" + _followUpStartDate + "','yyyy-mm-dd hh24:mi:ss')"
                      + " and A.followup_nexttime <  to_date('" + _followUpEndDate + "','yyyy-mm-dd hh24:mi:ss')";

            // Unlike the mental query, this one filters on follow-up class, inserting the code
            // without quotes.
            if (this.txtDiag.NameValue.Length > 0)
            {
                sqlAdd = sqlAdd + " and A.followup_class =" + this.txtDiag.CodeValue;
            }

            if (this.txtDoctor.NameValue.Length > 0)
            {
                sqlAdd = sqlAdd + " and A.followup_doctor =" + this.txtDoctor.CodeValue;
            }

            if (this.txtSickName.Text.Length > 0)
            {
                sqlAdd = sqlAdd + " and B.sick_name like '" + this.txtSickName.Text.Replace("'", "''") + "%'";
            }

            if (this._SickID > 0)
            {
                sqlAdd = sqlAdd + " and A.sick_id =" + this._SickID;
            }

            if (this.txtIdentityCardNo.Text.Trim().Length > 0)
            {
                // A '%' on both sides matches the number anywhere in the field.
                sqlAdd = sqlAdd + " and C.IDENTITY_CARD_NO like '%" + this.txtIdentityCardNo.Text.Trim().Replace("'", "''") + "%'";
            }
            if (this.txtZoneCode.CodeValue.Trim().Length > 0)
            {
                sqlAdd = sqlAdd + " and C.ZONE_CODE='" + this.txtZoneCode.CodeValue.Trim().Replace("'", "''") + "'";
            }
            string manageMode = ClientCache.GetParameterValue("hygiene_archive_manage_mode");
            if (manageMode == "1")
            {
                double defaultZoneCode = ClientCache.GetDictInfo("ORG_DICT").Tables[0].Select("org_id =" + GlobalClass.LoginOrgID).First()["zone_code"].To<double>();
                // In mode "1", a patient also qualifies through any archive record whose zone
                // starts with the organisation's zone. Here org_id is checked on table A rather
                // than B.
                sqlAdd = sqlAdd + " and (b.zone_code like '" + defaultZoneCode + "%'  or  a.org_id = " + GlobalClass.LoginOrgID + " or exists (select 1 from zyhygiene.HYGIENE_SICK_ARCHIVE_RECORD t where t.sick_id = b.sick_id and t.zone_code like '" + defaultZoneCode + "%' )) ";
            }
            else
            {
                sqlAdd = sqlAdd + " and a.org_id = " + GlobalClass.LoginOrgID;
            }

            DataSet resultDataSet = new DataSet();
            resultDataSet = ServiceProxy<IServiceHygiene, DataSet>.Create(delegate(IServiceHygiene proxy)
            {
                return proxy.GetFollowUpWarn(GlobalClass.LoginOrgID, sqlAdd);
            });

            this.dgFollowInfo.ItemsSource = resultDataSet.Tables[0].AsDataView();
        }

        private void btnExpExcel_Click(object sender, RoutedEventArgs e)
        {
            string sMaxLimit = string.Empty;
            // Row limit for each export batch, read for the login organisation.
            sMaxLimit = ClientCache.GetParameterValue("hygiene_archive_export_max_limit", GlobalClass.LoginOrgID, 1);
            int iSingleCount = 0;
            int.TryParse(sMaxLimit, out iSingleCount);
            // A missing, unparsable or non-positive limit exports only what the grid shows now, as
            // a single workbook.
            if (iSingleCount <= 0)
            {
                if (_MentalFlag)
                {
                    ExportData.ExpToExcel_DataGrid("精神病随访预警", "", this.dgFollowInfo);
                }
                else
                {
                    ExportData.ExpToExcel_DataGrid("慢病随访预警", "", this.dgFollowInfo);
                }
                return;
            }

            int iCount = 0;
            // The batch count is the row total divided by the limit, rounded up: 250 rows with a
            // limit of 100 gives 3. With 0 rows the count is 0 and nothing is exported.
            int.TryParse(Math.Ceiling(this._RowsCount / (double)iSingleCount).ToString(), out   iCount);
            // Confirmation is asked only when more than one batch is needed; any result of 0 or
            // less cancels.
            if (iCount > 1)
            {
                if (Message.ConfirmYesNo(string.Format("查询结果共有[{0}]条记录，将分[{1}]次导出，每次最多导出[{2}]条记录，是否继续?", _RowsCount, iCount, iSingleCount), "提示") <= 0)
                    return;
            }

            //先修改节点属性值
            string outputXml = string.Empty;
            // Each batch requests page index+1 with the limit as page size, replaying the filters
            // of the last query.
            for (int index = 0; index < iCount; index++)
            {
                Beltezo.Common.MyXMLEdit xmlDoc = new Beltezo.Common.MyXMLEdit();
                xmlDoc.SetXMLDoc(_InputXmlTmp);
                xmlDoc.SetXmlNodeValue("root/input/row_size", iSingleCount.To<string>());
                xmlDoc.SetXmlNodeValue("root/input/page_index", (index + 1).To<string>());
                // The edited request is saved back, so after an export _InputXmlTmp carries the
                // export row_size and the last page index.
                _InputXmlTmp = xmlDoc.GetXmlDoc().InnerXml;
                DataSet dsInfo = ServiceProxy<IServiceHygiene, DataSet>.Create(delegate(IServiceHygiene proxy)
                {
                    return proxy.GetFollowUpWarnNew(_InputXmlTmp, ref  outputXml);
                });
                try
                {
                    // outputXml is shared across batches and refilled by each service call through
                    // ref.
                    xmlDoc.SetXMLDoc(outputXml);
                    if (xmlDoc.GetXmlNodeValue("root/success") == "false")
                    {
                        Message.Info(xmlDoc.GetXmlNodeValue("root/error"));
                        break;
                    }
                    if (_MentalFlag)
                    {
                        // The title carries the batch count and batch number, such as 3-1, 3-2 and
                        // 3-3. The rows come from the returned table, which is passed together
                        // with the grid.
                        ExportData.ExpToExcel_DataGrid("精神病随访预警" + iCount + "-" + (index + 1), "", this.dgFollowInfo, dsInfo.Tables[0]);
                    }
                    else
                    {
                        ExportData.ExpToExcel_DataGrid("慢病随访预警" + iCount + "-" + (index + 1), "", this.dgFollowInfo, dsInfo.Tables[0]);
                    }
                }
                catch
                {
                    // Any exception while reading the reply or exporting shows one error and skips
                    // the remaining batches.
                    Message.Error("导出有误。");
                    break;
                }
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// 档案初始化
        /// </summary>
        /// <param name="sickID"></param>
        public void SickRetrieve(double sickID)
        {
            // Only a different patient id triggers a reset; retrieving the same id again keeps the
            // filters and results.
            if (_SickID != sickID)
            {
                _SickID = sickID;
                // Filters are cleared first, so the new patient is searched with only the date
                // range and the id.
                ResetQuery();
                QueryArchive(1, true);
            }
        }

        /// <summary>
        /// 档案重置
        /// </summary>
        public void SickReSet()
        {
            // Nothing happens when no patient is set. Otherwise the patient filter is dropped and
            // a new search runs with the remaining on-screen filters.
            if (_SickID > 0)
            {
                _SickID = 0;
                QueryArchive(1, true);
            }
        }
        private void dgFollowInfo_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            PopupFollowInfo();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            PopupFollowInfo();
        }

        private void PopupFollowInfo()
        {
            // With no selected row, neither the edit button nor a double-click does anything.
            if (dgFollowInfo.SelectedItem == null)
            {
                return;
            }
            // The cast relies on the grid being bound to a DataView, as QueryArchive sets it. The
            // row must have sick_id and FOLLOWUP_NO columns.
            double sickID = ((DataRowView)(dgFollowInfo.SelectedItem))["sick_id"].To<double>();
            dgFollowInfo.Focus();
            // The table name and key are joined as "table;column=value" and passed as both table
            // arguments of Init.
            string tableInfo = "zyhygiene.hygiene_sick_followup_record;followup_no=" + ((DataRowView)(dgFollowInfo.SelectedItem))["FOLLOWUP_NO"].To<string>();

            // The manager receives this control's factory before Init, then is shown as a popup.
            SickArchiveManager followupManager = uiFactory.GetSickArchiveManagerUI();
            followupManager._UiFactory = uiFactory;
            followupManager.Init(sickID, false, tableInfo, tableInfo);
            PopupControl.ShowPopup("慢病随访登记", followupManager);
        }
    }
}
