/*
 * Lists resident health archives in a paged grid, filtered by the query controls, and lets the
 * operator create, edit, delete and export them. The constructor wires the events, shows or hides
 * the edit buttons by permission and loads the dictionary sources. Each search goes through
 * QueryArchive, which builds an XML request with GetInputXml and sends it to the hygiene service's
 * GetSickArchiveListRecord. It then reads the totals and the page and row position from the reply
 * XML and binds the first returned table to grdList. After a popup save, SetArchiveRecordBySickID
 * fetches that one record and patches it into the bound table instead of searching again.
 * QueryArchive keeps its last request in _InputXmlTmp, and ExportList builds its batch requests
 * from it, so an export depends on an earlier search.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Windows.Controls;
using System.Data;

using Beltezo.Common;
using Beltezo.Client.Proxy;
using Beltezo.Client.Common;
using Beltezo.Solsabex.Contract;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Client.Toolkit;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    public partial class SickArchiveList : SickWorkUserControl, ISickWord
    {
        #region  私有变量
        /// <summary>
        /// GetQueryCondition rebuilds this from scratch on each call; it holds a SQL condition
        /// fragment in which every clause begins with "and".
        /// </summary>
        private StringBuilder _SQLAdd = null;
        /// <summary>
        /// Total page count from the server's tol_pages node, updated only when a reply reports
        /// success.
        /// </summary>
        private int _PageTotal = 0;        //总页数
        /// <summary>
        /// Total matching rows from the last successful QueryArchive; ExportList divides it by the
        /// export limit to get its batch count.
        /// </summary>
        private int _RowsCount = 0;
        /// <summary>
        /// Set once in the constructor; it only decides which buttons show. Deleting checks a
        /// separate permission again at click time.
        /// </summary>
        private bool _userPurview = false; //具有付写权限 Yes ；否则 No

        /// <summary>
        /// Last request XML sent by QueryArchive. ExportList rewrites its paging nodes and stores
        /// the result back here, so after an export it holds the last batch's paging values until
        /// the next search.
        /// </summary>
        private string _InputXmlTmp;       //入参，以便导出EXCEL

        /// <summary>
        /// One factory shared by every SickArchiveManager popup this control opens; it is also
        /// handed to each popup through _UiFactory.
        /// </summary>
        private UIFactory uiFactory = new UIFactory();
        /// <summary>
        /// Last id passed to SickRetrieve, used only to skip repeated searches; the query itself
        /// reads GlobalClass.SickID instead.
        /// </summary>
        private double _SickID = 0;        //登记选择病人

        /// <summary>
        /// Id of the archive last saved through btnNew_Click; GetInputXml sends it as row_sick_id
        /// when called with rowIndex -1.
        /// </summary>
        private double rowSickID = 0;
        #endregion

        #region "构造"

        public SickArchiveList()
        {
            // InitializeComponent creates the named controls, so it must run before any of the
            // event wiring below.
            InitializeComponent();

            this.btnSearch.Click += new RoutedEventHandler(btnSearch_Click);
            this.btnExport.Click += new RoutedEventHandler(btnExport_Click);
            this.epOtherQuery.Expanded += new RoutedEventHandler(epOtherQuery_Expanded);
            this.grdList.PreviewMouseDoubleClick += new MouseButtonEventHandler(grdList_PreviewMouseDoubleClick);
            this.grdList.SelectionChanged += new SelectionChangedEventHandler(grdList_SelectionChanged);
            this.btnNew.Click += new RoutedEventHandler(btnNew_Click);
            this.btnEdit.Click += new RoutedEventHandler(btnEdit_Click);
            this.btnDelete.Click += new RoutedEventHandler(btnDelete_Click);
            ucQueryPage.OnCurrentPageChanged += new Common.QueryPageNew.ChangedEventHandler(ucQueryPage_OnCurrentPageChanged);
            chkCheckUpTime.Click += new RoutedEventHandler(chkCheckUpTime_Click);
            chkCreateTime.Click += new RoutedEventHandler(chkCreateTime_Click);

            //检查该操作员是否具有权限
            _userPurview = UserPurview.CheckUserAppPurview("增删改健康档案");

            // Without the permission, New and Delete are hidden (Hidden keeps their layout space),
            // and Edit is relabelled as view-only but still opens the same editor through
            // EditArchive.
            if (_userPurview == true)
            {
                this.btnNew.Visibility = System.Windows.Visibility.Visible;
                this.btnDelete.Visibility = System.Windows.Visibility.Visible;
                this.btnEdit.Content = "修改";
            }
            else
            {
                this.btnNew.Visibility = System.Windows.Visibility.Hidden;
                this.btnDelete.Visibility = System.Windows.Visibility.Hidden;
                this.btnEdit.Content = "查看";
            }

            // Runs last, after the buttons are set up; it fills the dictionary-backed query
            // controls, so it must run before the first search reads them.
            InitDataSource();
        }

        /// <summary>
        /// 初始化数据(数据字典)源.
        /// </summary>
        private void InitDataSource()
        {
            // dsTemp only collects the names of the wanted dictionaries; ds receives the actual
            // tables from the client cache, one table per dictionary name.
            DataSet dsTemp = new DataSet();
            DataSet ds = new DataSet();
            CommonFunction commonFunc = new CommonFunction();

            //行政
            commonFunc.SetDictListInfo("ZONE_DICT", "1", ref dsTemp);
            //单位
            commonFunc.SetDictListInfo("ORG_DICT", "1", ref dsTemp);
            //电子字典
            commonFunc.SetDictListInfo("V_SPELT_STAFF_DICT_BY_NAME", "1", ref dsTemp);
            //健康问题名称
            commonFunc.SetDictListInfo("HYGIENE_PROBLEM_DICT", "1", ref dsTemp);

            commonFunc.SetDictListInfo("QUALIFIED_FLAG_DICT", "1", ref dsTemp);
            commonFunc.SetDictListInfo("YES_NO_FLAG_DICT", "1", ref dsTemp);
            // Resolves every requested dictionary for the login organisation; the tables below are
            // looked up by those same names.
            ds = ClientCache.GetDictToDataSet(GlobalClass.LoginOrgID, dsTemp);

            //查询条件
            txtzone_code.InitDataSource(ds.Tables["ZONE_DICT"]);
            // The country and zone pickers share ZONE_DICT; GetInputXml sends them as separate
            // nodes, and GetQueryCondition uses the zone code ahead of the country code.
            this.txtcountry_code.InitDataSource(ds.Tables["ZONE_DICT"]);
            // Finds the login organisation's own row. If none matches, drs[0] throws
            // IndexOutOfRangeException and the control cannot be built.
            DataRow[] drs = ds.Tables["ORG_DICT"].Select("org_id = " + GlobalClass.LoginOrgID);
            // Pre-fills the country filter with the login organisation's zone, so a first search
            // is already limited to that zone unless the user changes it.
            this.txtcountry_code.CodeValue = drs[0]["ZONE_CODE"].ToString();
            this.txt_archive_operator.InitDataSource(ds.Tables["V_SPELT_STAFF_DICT_BY_NAME"]);
            cbo_is_info.SetItemsSource(ds.Tables["QUALIFIED_FLAG_DICT"].AsDataView());
            cbo_is_medical.SetItemsSource(ds.Tables["QUALIFIED_FLAG_DICT"].AsDataView());
            txtproblem_code.InitDataSource(ds.Tables["HYGIENE_PROBLEM_DICT"]);
            // Both flag combos share QUALIFIED_FLAG_DICT. An unselected combo leaves SelectedValue
            // null, which GetInputXml sends as the full_info and full_medical values.
            cbo_is_info.IsEditable = true;
            cbo_is_medical.IsEditable = true;
        }

        #endregion
        #region "自定义方法"
        /// <summary>
        /// 查询归档案主要列表。
        /// </summary>
        /// <param name="newSearch">是否新查询（true：新查询；false：‘上一页’或者‘下一页’的查询）</param>
        /// <param name="pageIndex"></param>
        private void QueryArchive(bool newSearch, int pageIndex, int rowIndex)
        {
            // rowIndex 0 selects the first row of the page. A value of -1 or -2 makes GetInputXml
            // send a row_sick_id, and the server's reply then sets the page and row to show. For
            // example, a reply of page_index 3 and row_index 5 overrides the arguments before the
            // pager and selection are set.
            Mouse.SetCursor(Cursors.Wait);

            // Pages hold 14 rows; the pager and totals come from the server's reply, not from this
            // number.
            string inputXml = GetInputXml(newSearch, pageIndex, rowIndex, 14);

            string outputXml = string.Empty;
            // Saved before the call so that ExportList can replay the same filters later with its
            // own paging values.
            _InputXmlTmp = inputXml;
            DataSet ds = ServiceProxy<IServiceHygiene, DataSet>.Create(
                x => x.GetSickArchiveListRecord(inputXml, ref outputXml));
            // An empty reply or a success value of "false" ends the method early; the grid, the
            // counters and the pager keep their previous values.
            if (outputXml == null || outputXml.Length == 0)
            {
                return;
            }
            else
            {
                MyXMLEdit xml = new MyXMLEdit();
                xml.SetXMLDoc(outputXml);
                if (xml.GetXmlNodeValue("root/success") == "false")
                {
                    return;
                }
                else
                {
                    // These four values replace the local arguments, so the server can move to
                    // another page or row, such as the page holding a given row_sick_id.
                    _RowsCount = xml.GetXmlNodeValue("root/output/tol_rows").To<int>();
                    _PageTotal = xml.GetXmlNodeValue("root/output/tol_pages").To<int>();
                    rowIndex = xml.GetXmlNodeValue("root/output/row_index").To<int>();
                    pageIndex = xml.GetXmlNodeValue("root/output/page_index").To<int>();
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        grdList.ItemsSource = ds.Tables[0].AsDataView();
                        // Only a new search resets the count label, the pager and the export
                        // button, so paging through results keeps the pager's own state.
                        if (newSearch == true)
                        {
                            lblRowCount.Content = " 共有 " + _RowsCount + "份档案";
                            // The pager is initialised with the total rows, the total pages and
                            // the page index the server returned.
                            ucQueryPage.Init(_RowsCount, _PageTotal, pageIndex);
                            if (_RowsCount > 0)
                            {
                                btnExport.IsEnabled = true;
                            }
                            else
                            {
                                btnExport.IsEnabled = false;
                            }
                        }
                        // The server's row index is clamped to the page. For example, a row_index
                        // of 20 on a page of 14 rows becomes 0, so the first row is selected.
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            var dataView = grdList.ItemsSource as DataView;
                            if (rowIndex >= dataView.Table.Rows.Count)
                            {
                                rowIndex = 0;
                            }
                            grdList.SelectedIndex = rowIndex;

                            var item = grdList.SelectedItem;
                            grdList.ScrollIntoView(item);
                        }
                    }
                    else
                    {
                        // When the reply carries no table, the grid is cleared and the pager is
                        // reset to zero rows and pages.
                        grdList.ItemsSource = null;
                        lblRowCount.Content = " 共有 0份档案";
                        ucQueryPage.Init(0, 0, 0);
                    }
                }
            }

            Mouse.SetCursor(Cursors.Arrow);
        }

        /// <summary>
        /// 通过sickID更新档案信息
        /// </summary>
        /// <param name="sickID"></param>
        private void SetArchiveRecordBySickID(double sickID, bool isNew)
        {
            // Requests only the archive for sickID, with no screen filters and with page 1 and row
            // 0. The returned row is then merged into the bound table, so the other rows, the
            // pager and the totals stay as they are.
            string inputXml = GlobalClass.GetLoginInfo();
            MyXMLEdit xml = new MyXMLEdit();
            xml.SetXMLDoc(inputXml);
            xml.AddChildNode("root", "input");
            xml.AddChildNode("root/input", "sick_id");
            xml.SetXmlNodeValue("root/input/sick_id", sickID.To<string>());
            xml.AddChildNode("root/input", "page_index");
            xml.SetXmlNodeValue("root/input/page_index", "1");
            xml.AddChildNode("root/input", "row_index");
            xml.SetXmlNodeValue("root/input/row_index", "0");
            inputXml = xml.GetXmlDoc().InnerXml;
            string outputXml = string.Empty;

            DataSet ds = ServiceProxy<IServiceHygiene, DataSet>.Create(
                x => x.GetSickArchiveListRecord(inputXml, ref outputXml));
            if (outputXml == null || outputXml.Length == 0)
            {
                return;
            }
            else
            {
                xml = new MyXMLEdit();
                xml.SetXMLDoc(outputXml);
                if (xml.GetXmlNodeValue("root/success") == "false")
                {
                    return;
                }
                else
                {
                    // Nothing changes unless the service returned at least one row; only the first
                    // returned row is used.
                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        // When the grid is empty, the returned table is bound as it is and no row
                        // is selected.
                        if (grdList.ItemsSource == null || (grdList.ItemsSource as DataView).Table == null || (grdList.ItemsSource as DataView).Table.Rows.Count == 0)
                        {
                            grdList.ItemsSource = ds.Tables[0].DefaultView;
                            return;
                        }

                        var dt = (grdList.ItemsSource as DataView).Table;
                        var selectRow = 0;
                        if (isNew)
                        {
                            // The index is taken before the add, so it points at the new row. For
                            // example, with 14 rows the new one is added at index 14 and selected,
                            // and the page then shows 15 rows.
                            selectRow = dt.Rows.Count;
                            var dr = dt.NewRow();
                            // Copies by column position, so the returned table must have the same
                            // column order as the bound table; the loop bound comes from the bound
                            // table's first row.
                            for (int i = 0; i < dt.Rows[0].ItemArray.Length; i++)
                            {
                                dr[i] = ds.Tables[0].Rows[0][i];
                            }
                            dt.Rows.Add(dr);
                        }
                        else
                        {
                            // The edit path overwrites the selected row in place. It needs a
                            // selected row, which EditArchive used to open the popup, and it
                            // throws if the selection is null.
                            selectRow = dt.Rows.IndexOf((grdList.SelectedItem as DataRowView).Row);
                            for (int i = 0; i < dt.Rows[0].ItemArray.Length; i++)
                            {
                                dt.Rows[selectRow][i] = ds.Tables[0].Rows[0][i];
                            }
                        }
                        // Rebinding the view refreshes the grid before the index is set and the
                        // row is scrolled into view.
                        grdList.ItemsSource = dt.DefaultView;
                        grdList.SelectedIndex = selectRow;

                        var item = grdList.SelectedItem;
                        grdList.ScrollIntoView(item);
                    }
                }
            }
        }

        /// <summary>
        /// 取查询档案查询主要SQL的查询参数
        /// </summary>
        /// <param name="newSearch">是否新查询（true：新查询；false：‘上一页’或者‘下一页’的查询）</param>
        /// <param name="pageIndex">当前页数</param>
        /// <param name="maxRows">每页最大显示记录数</param>
        /// <returns>条件字符串</returns>
        private string GetInputXml(bool newSearch, int pageIndex, int rowIndex, int maxRows)
        {
            // Starts from the login-info XML and adds every input node first, so any node left
            // unset below is still sent, with an empty value.
            string inputXml = GlobalClass.GetLoginInfo();
            MyXMLEdit xml = new MyXMLEdit();
            xml.SetXMLDoc(inputXml);
            xml.AddChildNode("root", "input");
            xml.AddChildNode("root/input", "row_sick_id");
            xml.AddChildNode("root/input", "start_date");
            xml.AddChildNode("root/input", "end_date");
            xml.AddChildNode("root/input", "start_date2");
            xml.AddChildNode("root/input", "end_date2");
            xml.AddChildNode("root/input", "build_name");
            xml.AddChildNode("root/input", "sick_id");
            xml.AddChildNode("root/input", "sick_name");
            xml.AddChildNode("root/input", "country_code");
            xml.AddChildNode("root/input", "zone_code");
            xml.AddChildNode("root/input", "default_zone_code");
            xml.AddChildNode("root/input", "archive_code");
            xml.AddChildNode("root/input", "id_no");
            xml.AddChildNode("root/input", "sick_addr");
            xml.AddChildNode("root/input", "page_index");
            xml.AddChildNode("root/input", "new_search");
            xml.AddChildNode("root/input", "start_age");
            xml.AddChildNode("root/input", "end_age");
            xml.AddChildNode("root/input", "prom_code");
            xml.AddChildNode("root/input", "follow_time");
            xml.AddChildNode("root/input", "mental_time");
            xml.AddChildNode("root/input", "full_info");
            xml.AddChildNode("root/input", "full_medical");
            xml.AddChildNode("root/input", "disability_no");
            xml.AddChildNode("root/input", "is_disability");
            xml.AddChildNode("root/input", "status_non");
            xml.AddChildNode("root/input", "status_dead");
            xml.AddChildNode("root/input", "status_normal");
            xml.AddChildNode("root/input", "status_danger");
            xml.AddChildNode("root/input", "row_size");

            // -1 sends the id kept from the last new archive, and -2 sends the selected row's
            // SICK_ID. Any other value leaves row_sick_id empty, so the server uses page_index.
            if (rowIndex == -1)
            {
                xml.SetXmlNodeValue("root/input/row_sick_id", rowSickID.To<string>());
            }
            else if (rowIndex == -2 && grdList.SelectedIndex != -1)
            {
                var selectedItem = grdList.SelectedItem as DataRowView;
                xml.SetXmlNodeValue("root/input/row_sick_id", selectedItem["SICK_ID"].ToString());
            }
            // The check-up range is keyed on its picker's IsEnabled and the create-time range on
            // its checkbox; chkCheckUpTime_Click and chkCreateTime_Click keep each picker in step
            // with its checkbox.
            if (dtcheckup_time.IsEnabled)
            {
                // ToShortDateString formats the dates with the current culture's short date
                // pattern.
                xml.SetXmlNodeValue("root/input/start_date", dtcheckup_time.StartDate.ToShortDateString());
                xml.SetXmlNodeValue("root/input/end_date", dtcheckup_time.EndDate.ToShortDateString());
            }
            if (chkCreateTime.IsChecked == true)
            {
                xml.SetXmlNodeValue("root/input/start_date2", dtCreateTime.StartDate.ToShortDateString());
                xml.SetXmlNodeValue("root/input/end_date2", dtCreateTime.EndDate.ToShortDateString());
            }
            xml.SetXmlNodeValue("root/input/build_name", txt_archive_operator.TextValue);
            // When a person is chosen globally, the typed name and ID fields are ignored. Name and
            // ID card number are sent only when that person's IDENTITY_CARD_NO is not null;
            // otherwise only sick_id is sent.
            if (GlobalClass.SickID > 0)
            {
                xml.SetXmlNodeValue("root/input/sick_id", GlobalClass.SickID.To<string>());
                if (GlobalClass.tbSickInfo.Rows[0]["IDENTITY_CARD_NO"].IsNotNull())
                {
                    xml.SetXmlNodeValue("root/input/sick_name", GlobalClass.DispSickInfo.SickName);
                    xml.SetXmlNodeValue("root/input/id_no", GlobalClass.tbSickInfo.Rows[0]["IDENTITY_CARD_NO"].ToString());
                }
            }
            else
            {
                xml.SetXmlNodeValue("root/input/sick_name", txtsick_name.Text);
                xml.SetXmlNodeValue("root/input/id_no", txtidentity_card_no.Text);
            }

            xml.SetXmlNodeValue("root/input/country_code", txtcountry_code.CodeValue);
            xml.SetXmlNodeValue("root/input/zone_code", txtzone_code.CodeValue);
            // Looked up again on each call from the cached ORG_DICT; First throws
            // InvalidOperationException if the login organisation has no row.
            xml.SetXmlNodeValue("root/input/default_zone_code", ClientCache.GetDictInfo("ORG_DICT").Tables[0].Select("org_id =" + GlobalClass.LoginOrgID).First()["zone_code"].To<string>());
            xml.SetXmlNodeValue("root/input/archive_code", txtarchive_code.Text);
            xml.SetXmlNodeValue("root/input/sick_addr", txtsick_address.Text);
            xml.SetXmlNodeValue("root/input/page_index", pageIndex.To<string>());
            // new_search is sent as "1" or "0"; QueryArchive uses the same flag locally to decide
            // whether to reset the pager.
            xml.SetXmlNodeValue("root/input/new_search", newSearch ? "1" : "0");

            xml.SetXmlNodeValue("root/input/start_age", txtsick_age_start.Text);
            xml.SetXmlNodeValue("root/input/end_age", txtsick_age_end.Text);
            xml.SetXmlNodeValue("root/input/prom_code", txtproblem_code.CodeValue);

            xml.SetXmlNodeValue("root/input/follow_time", txtfollow_count.Text);
            xml.SetXmlNodeValue("root/input/mental_time", txtmental_count.Text);
            xml.SetXmlNodeValue("root/input/full_info", cbo_is_info.SelectedValue.To<string>());
            xml.SetXmlNodeValue("root/input/full_medical", cbo_is_medical.SelectedValue.To<string>());
            xml.SetXmlNodeValue("root/input/disability_no", txtdisability_no.Text);

            // Each checkbox is sent as "1" only when IsChecked is true; unchecked and
            // indeterminate both give "0".
            xml.SetXmlNodeValue("root/input/is_disability", (cbIsDisability.IsChecked == true) ? "1" : "0");
            xml.SetXmlNodeValue("root/input/status_non", (cbStatusNon.IsChecked == true) ? "1" : "0");
            xml.SetXmlNodeValue("root/input/status_dead", (cbStatusDead.IsChecked == true) ? "1" : "0");
            xml.SetXmlNodeValue("root/input/status_normal", (cbStatusNormal.IsChecked == true) ? "1" : "0");
            xml.SetXmlNodeValue("root/input/status_danger", (cbStatusDanger.IsChecked == true) ? "1" : "0");
            xml.SetXmlNodeValue("root/input/row_size", maxRows.To<string>());

            return xml.GetXmlDoc().InnerXml;
        }

        /// <summary>
        /// 取页面查询条件
        /// </summary>
        private void GetQueryCondition()
        {
            // Builds a SQL condition for a table aliased "a", which the problem-code subquery
            // refers to. Parameter value "1" allows the login zone's code prefix or the own
            // organisation; any other value restricts results to the own organisation.
            _SQLAdd = new StringBuilder();
            string archive_mode = ClientCache.GetParameterValue("hygiene_archive_manage_mode");
            double zone_code;
            if (archive_mode == "1")//不根据登记机构所在区域限制档案查询单位
            {
                zone_code = ClientCache.GetDictInfo("ORG_DICT").Tables[0].Select("org_id =" + GlobalClass.LoginOrgID).First()["zone_code"].To<double>();
                _SQLAdd.Append(" and (zone_code like '" + zone_code + "%'  or  org_id = " + GlobalClass.LoginOrgID + ")");
            }
            else
            {
                _SQLAdd.Append(" and org_id = " + GlobalClass.LoginOrgID);
            }

            // A chosen person matches by sick_id, or by name and ID card together when the card
            // number is present. Both branches close the opening parenthesis.
            if (GlobalClass.SickID > 0)
            {
                _SQLAdd.Append(" and (sick_id =" + GlobalClass.SickID);
                if (GlobalClass.tbSickInfo.Rows[0]["IDENTITY_CARD_NO"].IsNotNull())
                {
                    _SQLAdd.Append(" or (sick_name = '" + GlobalClass.DispSickInfo.SickName + "' and IDENTITY_CARD_NO ='" + GlobalClass.tbSickInfo.Rows[0]["IDENTITY_CARD_NO"] + "'))");
                }
                else
                {
                    _SQLAdd.Append(")");
                }

            }
            else
            {
                // Any identifying field switches to OR matching, and every other filter below is
                // skipped. "1=2" lets each clause start with "or". For example, name X and ID Y
                // give "( 1=2 or sick_name = 'X' or identity_card_no = 'Y')".
                if (txtarchive_code.Text.Trim().Length > 0 || txtsick_name.Text.Trim().Length > 0 || txtdisability_no.Text.Trim().Length > 0 || txtidentity_card_no.Text.Trim().Length > 0)
                {
                    _SQLAdd.Append("and ( 1=2 ");
                    if (txtarchive_code.Text.Trim().Length > 0)
                    {
                        _SQLAdd.Append(" or archive_code='" + txtarchive_code.Text.Trim() + "'");
                    }
                    if (txtsick_name.Text.Trim().Length > 0)
                    {

                        _SQLAdd.Append(" or sick_name = '" + txtsick_name.Text.Trim() + "'");
                    }
                    if (txtdisability_no.Text.Trim().Length > 0)
                    {
                        _SQLAdd.Append(" or disability_no = '" + txtdisability_no.Text.Trim() + "'");
                    }
                    if (txtidentity_card_no.Text.Trim().Length > 0)
                    {
                        _SQLAdd.Append(" or identity_card_no = '" + txtidentity_card_no.Text.Trim() + "'");
                    }
                    _SQLAdd.Append(")");
                }
                else
                {
                    //调查日期 yyyy-mm-dd
                    if (dtcheckup_time.IsEnabled)
                    {
                        // The end date plus one day, compared with "<", takes in every time of day
                        // on the chosen end date.
                        _SQLAdd.Append(" and ( archive_time >= to_date('" + dtcheckup_time.StartDate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD') and archive_time < to_date('" + dtcheckup_time.EndDate.AddDays(1).ToString("yyyy-MM-dd") + "','YYYY-MM-DD')) ");
                    }
                    //建档日期
                    if (dtCreateTime.IsEnabled)
                    {
                        _SQLAdd.Append(" and (create_time >= to_date('" + dtCreateTime.StartDate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD') and create_time < to_date('" + dtCreateTime.EndDate.AddDays(1).ToString("yyyy-MM-dd") + "','YYYY-MM-DD')) ");
                    }

                    if (txtsick_address.Text.Trim().Length > 0)
                    {
                        _SQLAdd.Append(" and sick_address like '%" + txtsick_address.Text.Trim() + "%'");
                    }
                    //调查人
                    if (txt_archive_operator.TextValue.Trim().Length > 0)
                    {
                        // Emptiness is tested on TextValue, but the clause compares NameValue.
                        _SQLAdd.Append(" and archive_operator_name = '" + txt_archive_operator.NameValue.Trim() + "'");
                    }
                    if (txtsick_age_start.Text.Trim().Length > 0)
                    {
                        _SQLAdd.Append(" and age >= " + txtsick_age_start.Text.Trim());
                    }
                    if (txtsick_age_end.Text.Trim().Length > 0)
                    {
                        _SQLAdd.Append(" and age <= " + txtsick_age_end.Text.Trim());
                    }
                    if (txtproblem_code.CodeValue.Trim().Length > 0)
                    {
                        _SQLAdd.Append(" and exists ( select 1 from  ZYHYGIENE.HYGIENE_PROBLEM_MASTER b WHERE a.sick_id = b.sick_id  and b.PROBLEM_CODE = '" + txtproblem_code.CodeValue.Trim() + "')");
                    }
                    if (cbIsDisability.IsChecked == true)
                    {
                        _SQLAdd.Append(" and is_disability_flag = 1");
                    }

                    if (cbo_is_info.SelectedValue.IsNotNull())
                    {
                        _SQLAdd.Append(" and info_flag =" + cbo_is_info.SelectedValue);
                    }
                    if (cbo_is_medical.SelectedValue.IsNotNull())
                    {
                        _SQLAdd.Append(" and medical_flag =" + cbo_is_medical.SelectedValue);
                    }


                    if (txtfollow_count.Text.Trim().Length > 0)
                    {
                        _SQLAdd.Append(" and follow_count <= " + txtfollow_count.Text.Trim());
                    }
                    if (txtmental_count.Text.Trim().Length > 0)
                    {
                        _SQLAdd.Append(" and mental_count <= " + txtmental_count.Text.Trim());
                    }
                    // The checked codes are joined with a trailing "0" that closes the comma list.
                    // For example, Non and Normal give "in (1,3,0)". Rows with a null status match
                    // whenever any status is checked.
                    if (cbStatusNon.IsChecked == true || cbStatusDead.IsChecked == true || cbStatusNormal.IsChecked == true || cbStatusDanger.IsChecked == true)
                    {
                        string status = string.Empty;
                        if (cbStatusNon.IsChecked == true)
                        {
                            status = "1,";
                        }
                        if (cbStatusDead.IsChecked == true)
                        {
                            status += "2,";
                        }
                        if (cbStatusNormal.IsChecked == true)
                        {
                            status += "3,";
                        }
                        if (cbStatusDanger.IsChecked == true)
                        {
                            status += "4,";
                        }
                        status += "0";
                        _SQLAdd.Append(" and ( archive_status is null or archive_status in (" + status + "))");
                    }

                    // The zone filter takes precedence; the country code is used only when no zone
                    // is chosen.
                    if (txtzone_code.CodeValue.Trim().Length > 0)
                    {
                        _SQLAdd.Append(" and zone_code like'" + txtzone_code.CodeValue.Trim() + "%'");
                    }
                    else if (txtcountry_code.CodeValue.Trim().Length > 0)
                    {
                        _SQLAdd.Append(" and zone_code like'" + txtcountry_code.CodeValue.Trim() + "%'");
                    }
                    // The ordering is appended only in this general branch, so the
                    // identifying-field and chosen-person branches end without one.
                    _SQLAdd.Append(" order by archive_code desc");
                }
            }
        }

        /// <summary>
        /// 编辑归档案信息
        /// </summary>
        private void EditArchive()
        {
            // Does nothing when no row is selected. The popup edits the selected archive, and
            // IsSaved is read right after ShowPopup returns.
            if (grdList.SelectedItem != null)
            {
                double sickID = ((DataRowView)grdList.SelectedItem)["sick_id"].To<double>();

                SickArchiveManager sick_arc = uiFactory.GetSickArchiveManagerUI();

                sick_arc._UiFactory = uiFactory;
                // btnNew_Click calls Init with true and a table-name string, where this call
                // passes false and empty strings.
                sick_arc.Init(sickID, false, string.Empty, string.Empty);

                grdList.Focus();
                PopupControl.ShowPopup("档案管理", sick_arc);
                if (sick_arc.IsSaved == true)
                {
                    // Patches only the edited row; see SetArchiveRecordBySickID for its use of the
                    // current selection.
                    SetArchiveRecordBySickID(sick_arc.SickID, false);
                }
            }
        }

        private void ExportList()
        {
            // A null parameter becomes an empty string. A value that fails TryParse, or one that
            // is zero or less, leaves exportMaxLimit at 0 and selects the plain export.
            var value = ClientCache.GetParameterValue("hygiene_archive_export_max_limit", GlobalClass.LoginOrgID, 1d) ?? "";

            int exportMaxLimit = 0;
            int.TryParse(value, out exportMaxLimit);

            // The plain export writes only what grdList currently shows, which is the current
            // page.
            if (exportMaxLimit <= 0)
            {
                //执行普通导出
                ExportData.ExpToExcel_DataGrid("居民健康档案查询", "", grdList);
                return;
            }

            int exportCount = 0;
            // The batch count is the rows divided by the limit, rounded up. For example, 95 rows
            // with a limit of 30 give 4 batches. With 0 rows it is 0, and the loop below writes
            // nothing.
            int.TryParse(Math.Ceiling((double)_RowsCount / exportMaxLimit).ToString(), out exportCount);

            // The user is asked to confirm only when more than one batch is needed; any result of
            // 0 or less ends the export.
            if (exportCount > 1)
            {
                var result = Message.ConfirmYesNo(string.Format("查询结果共有[{0}]条记录，将分[{1}]次导出，每次最多导出[{2}]条记录，是否继续?",
                    _RowsCount, exportCount, exportMaxLimit), "提示");
                if (result <= 0)
                {
                    return;
                }
            }

            //参考DiseaseDirectory的批量功能导出方式，执行多次查询导出。
            string outputXml = string.Empty;
            for (int j = 0; j < exportCount; j++)
            {
                //每次导出前，重新刷新参数
                MyXMLEdit xml = new MyXMLEdit();
                // Each batch starts from the last search request, with row_size set to the limit
                // and page_index set to the batch number. row_sick_id is cleared so that the
                // server does not jump to a selected row's page.
                xml.SetXMLDoc(_InputXmlTmp);               
                xml.SetXmlNodeValue("root/input/row_size", exportMaxLimit.To<string>());
                xml.SetXmlNodeValue("root/input/page_index", (j + 1).To<string>());
                xml.SetXmlNodeValue("root/input/row_sick_id", "");
                _InputXmlTmp = xml.GetXmlDoc().InnerXml;

                var ds = ServiceProxy<IServiceHygiene, DataSet>.Create(
                    x => x.GetSickArchiveListRecord(_InputXmlTmp, ref outputXml));

                try
                {
                    // A success value of "false" shows the server's error text and stops. Any
                    // exception, such as a null DataSet, shows a generic error and stops. Batches
                    // written earlier are not undone.
                    xml.SetXMLDoc(outputXml);
                    if (xml.GetXmlNodeValue("root/success") == "false")
                    {
                        Message.Info(xml.GetXmlNodeValue("root/error"));
                        break;
                    }
                    // Each file title carries the batch count and the batch number, for example
                    // the base title followed by "4-2" for the second of four.
                    ExportData.ExpToExcel_DataGrid("居民健康档案查询" + exportCount.ToString() + "-" + (j + 1).ToString(), "", grdList, ds.Tables[0]);
                }
                catch
                {
                    Message.Error("导出有误。");
                    break;
                }
            }
        }
        #endregion

        #region 事件
        /// <summary>
        /// "建档日期"查询条件是否启用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void chkCreateTime_Click(object sender, RoutedEventArgs e)
        {
            // GetInputXml reads this checkbox, and GetQueryCondition reads the picker's IsEnabled,
            // so the two must stay in step.
            if (chkCreateTime.IsChecked == true)
            {
                dtCreateTime.IsEnabled = true;
            }
            else
            {
                dtCreateTime.IsEnabled = false;
            }
        }

        /// <summary>
        /// "调查日期"查询条件是否启用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void chkCheckUpTime_Click(object sender, RoutedEventArgs e)
        {
            // GetInputXml and GetQueryCondition both read dtcheckup_time.IsEnabled, not the
            // checkbox.
            if (chkCheckUpTime.IsChecked == true)
            {
                dtcheckup_time.IsEnabled = true;
            }
            else
            {
                dtcheckup_time.IsEnabled = false;
            }
        }

        /// <summary>
        /// 查询按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // A fresh search starts on page 1 with the first row selected and resets the pager and
            // totals.
            QueryArchive(true, 1, 0);
        }

        /// <summary>
        /// 导出按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            ExportList();
        }

        #region 其他query

        private void epOtherQuery_Expanded(object sender, RoutedEventArgs e)
        {

        }

        #endregion

        #region startpage endpage

        void grdList_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Fires for a double click anywhere in the grid; EditArchive acts on whatever row is
            // selected at the time.
            EditArchive();
        }

        /// <summary>
        /// 选择项变化处理事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void grdList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// 新建档案
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // The new-archive popup opens for GlobalClass.SickID. On save, the new id is kept in
            // rowSickID and the new row is added to the end of the grid.
            SickArchiveManager sick_arc = uiFactory.GetSickArchiveManagerUI();
            string phStr = "zyhygiene.hygiene_sick_archive_record;";
            sick_arc._UiFactory = uiFactory;
            sick_arc.Init(GlobalClass.SickID, true, string.Empty, phStr);

            grdList.Focus();
            PopupControl.ShowPopup("新建档案", sick_arc);
            if (sick_arc.IsSaved == true)
            {
                rowSickID = sick_arc.SickID;
                SetArchiveRecordBySickID(sick_arc.SickID, true);
            }
        }

        void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            EditArchive();
        }

        /// <summary>
        /// "删除"按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            //检查该操作员是否具有权限
            if (UserPurview.CheckUserAppPurview("删除居民健康档案") == false)
            {
                // This permission is checked on each click, separately from _userPurview, which
                // only decides whether the button is visible.
                Message.Warn("您没有权限删除档案信息！");
                return;
            }

            Mouse.SetCursor(Cursors.Wait);
            if (grdList.SelectedIndex > -1)
            {
                if (Message.ConfirmYesNo("是否删除选中的健康档案信息？", "提示") == MessageButtonResult.No)
                {
                    return;
                }

                double orgID = ((DataRowView)grdList.SelectedItem)["org_id"].To<double>();
                double sickID = ((DataRowView)grdList.SelectedItem)["sick_id"].To<double>();

                // The service reports success as a bool. On success, the search reruns as a new
                // search on the pager's current page, so the totals and pager are rebuilt from the
                // server's reply.
                if (ServiceProxy<IServiceHygiene, bool>.Create(x =>
                    x.DeleteSickArchiveRecord(orgID, sickID)))
                {
                    Message.Info("删除档案信息成功！");

                    QueryArchive(true, ucQueryPage.CurrentPage, 0);
                }
                else
                {
                    Message.Error("删除档案信息失败！");
                }
            }
            else
            {
                MessageBox.Show("请选择记录！", "出错！", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            Mouse.SetCursor(Cursors.Arrow);
        }

        /// <summary>
        /// 翻页查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ucQueryPage_OnCurrentPageChanged(object sender, EventArgs e)
        {
            // A page change keeps the pager's state and selects the first row of the new page.
            QueryArchive(false, ucQueryPage.CurrentPage, 0);
        }
        #endregion

        #endregion

        /// <summary>
        /// The search reruns only when the id changes, and always from page 1; the query filters by
        /// GlobalClass.SickID.
        /// </summary>
        public void SickRetrieve(double sickID)
        {
            if (_SickID != sickID)
            {
                _SickID = sickID;
                QueryArchive(true, 1, 0);
            }
        }

        public void SickReSet()
        {
            // Searches again only if a person was previously set through SickRetrieve, then clears
            // the kept id.
            if (_SickID > 0)
            {
                _SickID = 0;
                QueryArchive(true, 1, 0);
            }
        }
    }
}
