/*
 * Shows a paged, filterable list of patients' health problem records and can export it to Excel.
 * The constructor loads the problem-code and organisation dictionaries into the filter controls
 * and attaches the pager handler. RetrieveData asks GetInputXmlStr for an XML request built from
 * the login info and every filter, then calls GetProblemListInfo. It reads success, error, page
 * total and row total from the returned XML and binds the first table to the grid. The request is
 * kept in _InputXmlTmp, so an export later repeats the same filters in chunks sized by a cached
 * parameter. The ISickWord methods re-query only when the patient id changes, and the query button
 * opens the archive manager for the selected row's problem.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using Beltezo.Client.Common;
using Beltezo.Client.Proxy;
using Beltezo.Common;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Solsabex.Contract;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// SickProblemRecordList.xaml 的交互逻辑
    /// </summary>
    public partial class SickProblemRecordList : SickWorkUserControl, ISickWord
    {
        /// <summary>
        /// A value of -1 means no patient has been retrieved yet. SickReSet tests _sickID &gt; 0,
        /// so it does nothing until SickRetrieve has set an id.
        /// </summary>
        private double _sickID = -1;
        /// <summary>
        /// This is the number of rows per screen page and is sent as row_size. An export overrides
        /// row_size with its own limit.
        /// </summary>
        private const int PAGE_SIZE = 14;
        /// <summary>
        /// These totals come from the last successful query. They feed the pager and the count
        /// label on a new search, and the export uses them to decide how many chunks to make.
        /// </summary>
        private int _pageCount;
        private int _rowsCount;
        /// <summary>
        /// GetDataSource appends the archive_code ordering to this condition text before the paged
        /// query.
        /// </summary>
        private string _sqlAdd = string.Empty;
        private UIFactory uiFactory = new UIFactory ();
        /// <summary>
        /// This holds the request XML of the most recent grid query, and btnExport_Click rewrites
        /// its paging values.
        /// </summary>
        private  string _InputXmlTmp = "";
        public SickProblemRecordList()
        {
            InitializeComponent();
           

            InitDataSource();

            // Page changes re-query with newSearch false, so the pager and count label keep their
            // state.
            ucQueryPage.OnCurrentPageChanged  +=  new QueryPageNew.ChangedEventHandler(ucQueryPage_OnCurrentPageChanged);
          
        }


        #region ISickWord 成员

        void ISickWord.SickRetrieve(double sickID)
        {
            // Repeating the current patient id makes no service call. A different id starts again
            // at page 1.
            if (_sickID != sickID)
            {
                _sickID = sickID;
                RetrieveData(true, 1);
            }
        }

        void ISickWord.SickReSet()
        {
            // A re-query happens only when a patient was retrieved before and the global SickID
            // has changed since then.
            if (_sickID > 0 && _sickID != GlobalClass.SickID)
            {
                _sickID = GlobalClass.SickID;
                RetrieveData(true, 1);
            }
        }

        #endregion
        private void QueryProblem_Click(object sender, RoutedEventArgs e)
        {
            // An empty grid and a missing selection both end with the same prompt.
            if (grdList.Items.Count > 0)
            {
                if (grdList.SelectedIndex < 0)
                {
                    Message.Info("请先选择要查询病人！");
                    return;
                }
                double sickID = Convert.ToDouble(((DataRowView)grdList.SelectedItem)["sick_id"]);
                double problemNo = ((DataRowView)grdList.SelectedItem)["Problem_no"].To<double>();
                SickArchiveManager popupArchiveManager = uiFactory.GetSickArchiveManagerUI();
                popupArchiveManager._UiFactory = uiFactory;
                // The table name and the condition are joined by ';'. For example, problem 12
                // gives "zyhygiene.hygiene_problem_master;problem_no=12".
                string searchSql = "zyhygiene.hygiene_problem_master;problem_no=" + problemNo.ToString();
                popupArchiveManager.Init(sickID, false, searchSql);
                grdList.Focus();
                PopupControl.ShowPopup("档案管理", popupArchiveManager);
            }
            else
            {
                Message.Info("请先选择要查询病人！");
                return;
            }
        }

      

       

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RetrieveData(true, 1);
        }
      
        private void grdList_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btnEdit_Click(sender, e);
        }

        /// <summary>
        /// Both dictionary requests are collected in dicinfo and fetched in a single ClientCache
        /// call, and the result tables are then picked by dictionary name. The organisation list
        /// keeps rows whose org_type is null or not 9, and the picker starts on the login
        /// organisation.
        /// </summary>
        private void InitDataSource()
        {
           DataSet _dsItem =new DataSet ();
           DataSet dicinfo = new DataSet();

            CommonFunction cfunction = new CommonFunction();
            cfunction.SetDictListInfo("HYGIENE_PROBLEM_DICT", "1", ref dicinfo);//问题代码字典
            cfunction.SetDictListInfo("ORG_DICT", " and (A.org_type is null or A.org_type <> 9) ", "1", ref dicinfo);
            _dsItem = ClientCache.GetDictToDataSet(GlobalClass.LoginOrgID, dicinfo);
            

            txtproblem_code.InitDataSource(_dsItem.Tables["HYGIENE_PROBLEM_DICT"]);
            ORG_ID.DataSource = _dsItem.Tables["ORG_DICT"];
            ORG_ID.CodeValue = GlobalClass.LoginOrgID.ToString();
        }

        /// <summary>
        /// Fetches one page from v_hygiene_sick_problem_record ordered by archive_code, and the
        /// service also sets _pageCount and _rowsCount through ref. A copy of the returned table is
        /// handed back.
        /// </summary>
        private DataTable GetDataSource(int pageIndex, int pageSize)
        {
            DataTable dt;
            Mouse.SetCursor(System.Windows.Input.Cursors.Wait);

            string sqlAdd = _sqlAdd;
            sqlAdd += " order by archive_code asc ";

            dt = null;
               
            dt = ServiceProxy<IServiceUtility,DataTable>.Create(x => x.GetDBTableDataByPageNew("zysys.v_hygiene_sick_problem_record", sqlAdd, pageIndex, pageSize, ref _pageCount, ref _rowsCount));

            Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);
            return dt.Copy();

        }

        private void ucQueryPage_OnCurrentPageChanged(object sender, EventArgs e)
        {
            RetrieveData(false, ucQueryPage.CurrentPage);
        }


        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="newSearch"></param>
        /// <param name="pageIndex"></param>
        private void RetrieveData(bool newSearch, int pageIndex)
        { 
            string outputXml = string.Empty;
            string InputXmlStr = GetInputXmlStr(newSearch, pageIndex);
            _InputXmlTmp = InputXmlStr;
            // outputXml carries the status and the totals, while the DataSet carries the rows.
            DataSet _lstProblems = ServiceProxy<IServiceHygiene, DataSet>.Create(x => x.GetProblemListInfo(InputXmlStr, out outputXml));

            MyXMLEdit updXMLParse = new MyXMLEdit();
       
            updXMLParse.SetXMLDoc(outputXml);
            string strMessage = updXMLParse.GetXmlNodeValue("root/success");
            // Only the exact string "false" counts as failure. The error text is then shown, and
            // the grid, totals and export button stay as they were.
            if (strMessage == "false")
            {
                Message.Info(updXMLParse.GetXmlNodeValue("root/error"));
                return;
            }
            else
            {
                _pageCount = updXMLParse.GetXmlNodeValue("root/output/tol_pages").To<int>();
                _rowsCount = updXMLParse.GetXmlNodeValue("root/output/tol_rows").To<int >();
            }
            // When there is no DataSet or it has no tables, the grid keeps its previous rows and
            // only the export button is disabled.
            if (_lstProblems != null && _lstProblems.Tables.Count > 0)
            {
                grdList.ItemsSource = _lstProblems.Tables[0].AsDataView();
               
                // The count label and pager are reset on every new search, including one that
                // returned no rows. Page changes keep the pager's state.
                if (newSearch)
                {
                    lblCount.Content = _rowsCount.To<string>();
                    ucQueryPage.Init(_rowsCount,
                                                _pageCount,
                                                pageIndex);
                }
                // Export is enabled only when the bound table has at least one row.
                if (_lstProblems.Tables[0].Rows.Count > 0)
                    btnExport.IsEnabled = true;
                else
                    btnExport.IsEnabled = false;
            }else
            btnExport.IsEnabled = false;

            }

        /// <summary>
        /// An input element is added under the login-info root, with one child per filter, and each
        /// child is then filled. new_search is sent as "1" or "0", and page_index and row_size
        /// select the page.
        /// </summary>
        private string  GetInputXmlStr(bool newSearch, int pageIndex)
        {
             string inputXml = GlobalClass.GetLoginInfo();
             MyXMLEdit updXMLParse = new MyXMLEdit();
              updXMLParse.SetXMLDoc(inputXml);
              updXMLParse.AddChildNode("root", "input");
              updXMLParse.AddChildNode("root/input", "sick_id");
              updXMLParse.AddChildNode("root/input", "start_date");
              updXMLParse.AddChildNode("root/input", "end_date");
              updXMLParse.AddChildNode("root/input", "archive_code");
              updXMLParse.AddChildNode("root/input", "zone_code");
              updXMLParse.AddChildNode("root/input", "sick_name");
              updXMLParse.AddChildNode("root/input", "problem_code");
              updXMLParse.AddChildNode("root/input", "diagnose_code");
              updXMLParse.AddChildNode("root/input", "start_age");
              updXMLParse.AddChildNode("root/input", "end_age");
              updXMLParse.AddChildNode("root/input", "default_zone_code");
              updXMLParse.AddChildNode("root/input", "sick_org_id");
              updXMLParse.AddChildNode("root/input", "page_index");
              updXMLParse.AddChildNode("root/input", "new_search");
              updXMLParse.AddChildNode("root/input", "row_size");



              updXMLParse.SetXmlNodeValue("root/input/sick_id", _sickID.To<string>());
                // The dates are written with ToShortDateString, so their text follows the current
                // culture's short date format.
                updXMLParse.SetXmlNodeValue("root/input/start_date", dtcheckup_time.StartDate.ToShortDateString());
                updXMLParse.SetXmlNodeValue("root/input/end_date", dtcheckup_time.EndDate.ToShortDateString());
                updXMLParse.SetXmlNodeValue("root/input/archive_code", txtarchive_code.Text.Trim());
                updXMLParse.SetXmlNodeValue("root/input/zone_code", txtzone_code.CodeValue);
                updXMLParse.SetXmlNodeValue("root/input/sick_name", txtsick_name.Text.Trim() );
                updXMLParse.SetXmlNodeValue("root/input/problem_code", txtproblem_code.CodeValue);
                updXMLParse.SetXmlNodeValue("root/input/diagnose_code", txtdiagnose_code.CodeValue);
                updXMLParse.SetXmlNodeValue("root/input/start_age", txtsick_age_start.Text.Trim());
                updXMLParse.SetXmlNodeValue("root/input/end_age", txtsick_age_end.Text.Trim());
                // The default zone is read from the cached ORG_DICT row for the login
                // organisation. First() throws if that organisation is not in the cache.
                updXMLParse.SetXmlNodeValue("root/input/default_zone_code", ClientCache.GetDictInfo("ORG_DICT").Tables[0].Select("org_id =" + GlobalClass.LoginOrgID).First()["zone_code"].To<string>());
                updXMLParse.SetXmlNodeValue("root/input/sick_org_id", ORG_ID.CodeValue);
                updXMLParse.SetXmlNodeValue("root/input/page_index", pageIndex.To<string>());
                updXMLParse.SetXmlNodeValue("root/input/new_search", newSearch ? "1" : "0");
                updXMLParse.SetXmlNodeValue("root/input/row_size", PAGE_SIZE.To<string>());
              return updXMLParse.GetXmlDoc().InnerXml;
        }

        private void LocalDataRow(double sickID)
        {
        }

        /// <summary>
        /// If the limit parameter is zero, negative or not a number, the grid is exported exactly
        /// as shown. Otherwise the number of exports is ceil(_rowsCount / limit). For example, 250
        /// rows with a limit of 100 gives 3 workbooks named with "3-1", "3-2" and "3-3".
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string maxRowsLimit = string.Empty;
            maxRowsLimit = ClientCache.GetParameterValue("hygiene_archive_export_max_limit",GlobalClass.LoginOrgID, 1);
            int rowCount = 0;
            if (!int.TryParse(maxRowsLimit, out rowCount))
                rowCount = 0;
            if (rowCount <= 0)
            {
                ExportData.ExpToExcel_DataGrid("病人健康问题查询", "", grdList);
            }
            else
            {
                int splitCount;
                if (!int.TryParse(Math.Ceiling((double)_rowsCount / rowCount).ToString(), out splitCount))
                {
                    return; 
                   
                }
                if (splitCount > 1)
                {
                    // The user is asked to confirm only when more than one chunk is needed, and a
                    // return of 0 or less cancels the export.
                    int nowChoice = Message.ConfirmYesNo(string.Format("查询结果共有[{0}]条记录，将分[{1}]次导出，每次最多导出[{2}]条记录，是否继续?", _rowsCount, splitCount, rowCount),"提示");
                    if (nowChoice <= 0)
                        return; 
                   
                }
                // Each pass rewrites row_size to the limit and page_index to i + 1 in the saved
                // request, so pass i fetches the (i+1)th block of limit rows. _InputXmlTmp keeps
                // the last rewritten values after the loop.
                for (int i = 0; i < splitCount; i++)
                {
                    MyXMLEdit updXMLParse = new MyXMLEdit();
                    updXMLParse.SetXMLDoc(_InputXmlTmp);
                    updXMLParse.SetXmlNodeValue("root/input/row_size", rowCount.To<string>());
                    updXMLParse.SetXmlNodeValue("root/input/page_index", (i + 1).To<string>());
                    _InputXmlTmp = updXMLParse.GetXmlDoc().InnerXml;

                    string outputXml = string.Empty;
                    DataSet _lstProblems = null;

                    try
                    {
                         // A "false" status or an exception ends the whole export. Chunks exported
                         // before that point are not undone.
                         _lstProblems = ServiceProxy<IServiceHygiene, DataSet>.Create(x => x.GetProblemListInfo(_InputXmlTmp, out outputXml));
                         updXMLParse.SetXMLDoc(outputXml);
                         string strMessage = updXMLParse.GetXmlNodeValue("root/success");
                         if (strMessage == "false")
                         {
                             Message.Info(updXMLParse.GetXmlNodeValue("root/error"));
                             return;
                         }

                         // The fetched table goes to the exporter together with grdList, rather
                         // than the rows currently shown in the grid.
                         ExportData.ExpToExcel_DataGrid("病人健康问题查询" + splitCount.ToString() + "-" + (i + 1).ToString(), "", grdList, _lstProblems.Tables[0]);
                    }
                    catch (Exception e3)
                    {
                        Message.Error("导出有误。" + Environment.NewLine + e3.Message);
                        return;
                    }

                 

                  
                    
                }
            }
        }

        private void txtdiagnose_code_GotFocus(object sender, RoutedEventArgs e)
        {
            // The diagnosis list is loaded the first time the box gets focus, and is left as it is
            // on later focus events.
            if (txtdiagnose_code.DataSource == null)
            {
               
          
                SpeltPopGetDataSource.GetDataSource(txtdiagnose_code);
            }
        }

        private void txtzone_code_GotFocus(object sender, RoutedEventArgs e)
        {
            // The zone dictionary is fetched from ClientCache and bound only when the box has no
            // data source yet.
            if (txtzone_code.DataSource == null)
            {
                DataSet _dsItem = ClientCache.GetDictToDataSet(GlobalClass.LoginOrgID, "ZONE_DICT");
                txtzone_code.InitDataSource(_dsItem.Tables[0]);
            }
        }

        /// <summary>
        /// Pairs a DataView with a page count. Both are set in the constructor and can be replaced
        /// through the public setters.
        /// </summary>
        private class BakStatus
        {
            public BakStatus(DataView dv, int pageCount)
            {
                BakDv = dv;
                PageCount = pageCount;
            }

            public DataView BakDv { get; set; }

            public int PageCount { get; set; }
        }
    }
}
