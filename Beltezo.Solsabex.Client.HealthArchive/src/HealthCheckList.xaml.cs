/*
 * Lists health checkup records in a paged grid for the login organisation, optionally narrowed to
 * one patient, and opens popups to add, edit or delete them. Searches go through RetrieveData(int,
 * bool). It packs the filter controls, patient ID and page number into an XML request, calls the
 * hygiene service, and binds the returned table to the grid. A new search from the search button,
 * a patient change or the second constructor resets the row count and pager, while page changes
 * reuse the existing totals. The patient ID field is shared state: once positive, it adds a
 * sick_id value to every request and is required before a new record can be created.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Client.Proxy;
using Beltezo.Solsabex.Contract;
using Beltezo.Common;
using Beltezo.Client.Common;


namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// HealthCheckList.xaml 的交互逻辑
    /// </summary>
    public partial class HealthCheckList : SickWorkUserControl, ISickWord
    {
        int selectIndex;
        string _sqlAdd = string.Empty;
        /// <summary>
        /// A value of zero or less means no patient is selected; only a positive ID is sent in the
        /// request and lets a new record be created.
        /// </summary>
        double _sickID = -1; //外部传如病人ID

        UIFactory uiFactory = new UIFactory();

        public HealthCheckList()
        {
            this.InitializeComponent();
            // Dictionary tables for the zone and health problem pickers are loaded before the
            // search controls are used.
            InitDataSource();
            //初始化查询条件
            dtcheckup_time.StartDate = System.DateTime.Today.AddMonths(-1);
            btnSearch.Click += new RoutedEventHandler(btnSearch_Click);

            //注册查询控件换页响应事件
            ucQueryPage.OnCurrentPageChanged += new QueryPageNew.ChangedEventHandler(ucQueryPage_OnCurrentPageChanged);
            grdList.PreviewMouseDoubleClick += grdList_PreviewMouseDoubleClick;
        }
        public HealthCheckList(bool isShowSearch)
        {
            InitializeComponent();
            InitDataSource();

            // The start date defaults to one month before today; the end date is left at the
            // control's own default.
            dtcheckup_time.StartDate = System.DateTime.Today.AddMonths(-1);
            btnSearch.Click += new RoutedEventHandler(btnSearch_Click);
            ucQueryPage.OnCurrentPageChanged += new QueryPageNew.ChangedEventHandler(ucQueryPage_OnCurrentPageChanged);
            grdList.PreviewMouseDoubleClick += grdList_PreviewMouseDoubleClick;

            // The no-argument constructor waits for a search click, while this one runs the first
            // search immediately, so the pager and row count start from it.
            this.RetrieveData(1, true);

            // Hiding the search group keeps the results of the search run above, so the grid shows
            // records for the default one-month range.
            if (!isShowSearch)
            {
                grpSearch.Visibility = System.Windows.Visibility.Collapsed;
            }

        }
        //②换页事件处理
        protected void ucQueryPage_OnCurrentPageChanged(object sender, EventArgs e)
        {
           // Reuses the totals from the last new search and only fetches the page the pager now
           // shows.
           this.RetrieveData(this.ucQueryPage.CurrentPage,false);
        }
        void ISickWord.SickRetrieve(double sickID)
        {
            // Reloading only on a changed ID means repeated calls with the same patient do not
            // query the service again.
            if (this._sickID != sickID)
            {
                this._sickID = sickID;
                this.RetrieveData(1, true);
            }
        }
        void ISickWord.SickReSet()
        {
            // Resets only when a patient is already set and differs from the global one; with no
            // patient set, the list is left unchanged. For example, _sickID 12 and
            // GlobalClass.SickID 15 reload the list for patient 15.
            if (this._sickID>0&&this._sickID != GlobalClass.SickID)
            {
                this._sickID = GlobalClass.SickID;
                this.RetrieveData(1, true);
            }
        }
        public void RetrieveData(double sickID)
        {
            if (this._sickID != sickID)
            {
                this._sickID = sickID;
                // A new patient is a new search from page 1, so the totals and the pager are
                // recomputed for that patient.
                this.RetrieveData(1, true);
            }
        }
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            Mouse.SetCursor(Cursors.Wait);

            grdList.Focus();
            selectIndex = this.grdList.SelectedIndex;
            double sickID = 0;

            // A new record needs a patient; without one the method warns and returns before the
            // popup is built.
            if (this._sickID <= 0)//判断病人号不为-1，传入参数病人id
            {
                Message.Warn("请先刷卡选择病人！");
                return;
            }
            sickID = this._sickID;
            // The table name ends with a semicolon and carries no condition, whereas the edit
            // handler appends medical_no=<number> after it.
            string tableName = "zyhygiene.hygiene_sick_medical_record;";

            SickArchiveManager sarchive = uiFactory.GetSickArchiveManagerUI();
            sarchive._UiFactory = uiFactory;
            // Passed true here and false in the edit handler, with the same table string given for
            // both table arguments.
            sarchive.Init(sickID, true, tableName, tableName);

            PopupControl.ShowPopup("体检登记", sarchive);
            Mouse.SetCursor(Cursors.Arrow);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            Mouse.SetCursor(Cursors.Wait);

            if (this.grdList.SelectedIndex > -1)
            {
                grdList.Focus();
                selectIndex = this.grdList.SelectedIndex;
                double parsSickID=0;
                double parsMedicalNO = 0;

                // Patient and checkup number come from the selected row rather than from _sickID,
                // so editing does not depend on a patient being set.
                parsSickID = ((DataRowView)(this.grdList.SelectedItem))["sick_id"].To<double>();
                parsMedicalNO = ((DataRowView)(this.grdList.SelectedItem))["medical_no"].To<double>();

                string tableName = "zyhygiene.hygiene_sick_medical_record;";
                // For example, checkup number 1001 gives
                // zyhygiene.hygiene_sick_medical_record;medical_no=1001.
                tableName = tableName + "medical_no=" + parsMedicalNO;

                SickArchiveManager sarchive = uiFactory.GetSickArchiveManagerUI();
                sarchive._UiFactory = uiFactory;
                sarchive.Init(parsSickID, false, tableName, tableName);

                PopupControl.ShowPopup("体检记录修改", sarchive);
            }
            else
            {
                MessageBox.Show("请选择记录！", "出错！", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            Mouse.SetCursor(Cursors.Arrow);
        }

        private void btnEditOld_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            Mouse.SetCursor(Cursors.Wait);
            if (this.grdList.SelectedIndex > -1)
            {
                // The delete call is keyed by the organisation ID and checkup number of the
                // selected row.
                double orgID = ((DataRowView)(this.grdList.SelectedItem))["org_id"].To<double>();
                double medicalNO = ((DataRowView)(this.grdList.SelectedItem))["medical_no"].To<double>();
                if (Message.ConfirmYesNo("是否删除选中的健康体检信息？体检号【" + medicalNO.To<string>() + "】", "提示") == MessageButtonResult.No)
                {
                    return;
                }

                //删除数据
                if (ServiceProxy<IServiceHygiene, bool>.Create(x => x.DeleteHealthCheckRecord(orgID, medicalNO)))
                {
                    Message.Info("删除健康体检信息成功！");
                    // Reloading through the page-change handler refetches the current page with
                    // newSearch false, so the row count label and page totals keep their values
                    // from the last new search.
                    this.ucQueryPage_OnCurrentPageChanged(null, null);
                }
                else
                {
                    Message.Error("删除健康体检信息失败！");
                }
            }
            else
            {
                MessageBox.Show("请选择记录！", "出错！", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            Mouse.SetCursor(Cursors.Arrow);
        }

        
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            this.RetrieveData(1, true);
        }
       //双击遍历列表以编辑状态打开窗格
        private void grdList_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with no selected row therefore shows the same select-a-record message
            // as the edit button.
            btnEdit_Click(sender,e);
        }
        #region

        protected string GetSearchInputXml(int pageIndex, bool newSearch)
        {
            string inputXml = String.Empty;
            // The request starts from the login information XML, and the input node is added under
            // its root.
            inputXml = GlobalClass.GetLoginInfo();
            MyXMLEdit xmlEdit = new MyXMLEdit();

            xmlEdit.SetXMLDoc(inputXml);

            // Every input node is created even when its control is empty, so the request always
            // carries the same set of elements.
            xmlEdit.AddChildNode("root", "input");
            xmlEdit.AddChildNode("root/input", "start_date");   //开始日期
            xmlEdit.AddChildNode("root/input", "end_date");     //结束日期
            xmlEdit.AddChildNode("root/input", "medical_no");  //体检档案号
            xmlEdit.AddChildNode("root/input", "zone_code");    //户籍地区
            xmlEdit.AddChildNode("root/input", "sick_id");      //病人ID
            xmlEdit.AddChildNode("root/input", "sick_name");    //姓名
            xmlEdit.AddChildNode("root/input", "age_start");    //年龄(起始)
            xmlEdit.AddChildNode("root/input", "age_end");      //年龄(截止)
            xmlEdit.AddChildNode("root/input", "prom_code");    //健康问题代码
            xmlEdit.AddChildNode("root/input", "manage_mode");  //数据管理模式 （0：个人隔离，1：区域分享）
            xmlEdit.AddChildNode("root/input", "page_index");   //数据翻页查询页
            xmlEdit.AddChildNode("root/input", "new_search");   //是否开始新查询

            string manageMode = ClientCache.GetParameterValue("hygiene_archive_manage_mode");
            // ToShortDateString formats both dates in the current culture's short date pattern.
            xmlEdit.SetXmlNodeValue("root/input/start_date", dtcheckup_time.StartDate.ToShortDateString());
            xmlEdit.SetXmlNodeValue("root/input/end_date", dtcheckup_time.EndDate.ToShortDateString());
            xmlEdit.SetXmlNodeValue("root/input/medical_no", txtmedical_no.Text);
            xmlEdit.SetXmlNodeValue("root/input/zone_code", txtzone_code.CodeValue);       //户籍地区
            // The sick_id node stays empty unless a positive patient ID is set.
            if (this._sickID > 0)
            {
                xmlEdit.SetXmlNodeValue("root/input/sick_id", this._sickID.To<string>());   //病人ID
            }
            xmlEdit.SetXmlNodeValue("root/input/sick_name", txtsick_name.Text);                 //病人姓名
            xmlEdit.SetXmlNodeValue("root/input/age_start", txtsick_age_start.Text);            //年龄(起始)
            xmlEdit.SetXmlNodeValue("root/input/age_end", txtsick_age_end.Text);                //年龄(截止)
            xmlEdit.SetXmlNodeValue("root/input/prom_code", txtproblem_code.CodeValue);         //健康问题代码

            xmlEdit.SetXmlNodeValue("root/input/manage_mode", manageMode);
            xmlEdit.SetXmlNodeValue("root/input/page_index", pageIndex.ToString());
            // new_search is left empty on page changes; the text newSearch marks a fresh query.
            if (newSearch)
            {
                xmlEdit.SetXmlNodeValue("root/input/new_search", "newSearch");
            }

            return xmlEdit.GetXmlDoc().InnerXml;
        }
        //生成sql
        private void GetSqlAdd()
        {
            _sqlAdd=string.Empty;
            string manageMode = ClientCache.GetParameterValue("hygiene_archive_manage_mode");
            // In mode 1, records match either the zone code prefix of the login organisation or
            // the organisation itself; in any other mode, only the login organisation. First
            // throws if ORG_DICT has no row for the login organisation.
            if (manageMode == "1")
            {
                //开放区域查询按户籍地址
                double zone_code = ClientCache.GetDictInfo("ORG_DICT").Tables[0]
                     .Select("org_id =" + GlobalClass.LoginOrgID).First()["zone_code"].To<double>();

                //true时可能出现 机构为1 户籍地点为40800的情况
                _sqlAdd += " and (zone_code like '" + zone_code + "%'  or  org_id = " + GlobalClass.LoginOrgID + ")";
            }
            else
            {
                _sqlAdd += " and org_id = " + GlobalClass.LoginOrgID;
            }

            if (_sickID > 0)
            {
                  _sqlAdd = " and sick_id='" + this._sickID.ToString() + "'";
            }
            else
            {

                // The upper bound is exclusive and one day past the chosen end date, so an end
                // date of day D gives medical_time < D+1 and includes the whole of day D.
                _sqlAdd += " and medical_time >= to_date('" + dtcheckup_time.StartDate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD') and medical_time < to_date('" + dtcheckup_time.EndDate.AddDays(1).ToString("yyyy-MM-dd") + "','YYYY-MM-DD') ";

                double medicalNo;
                // Checkup number or age text that does not parse as a number is left out of the
                // filter rather than raising an error.
                if (double.TryParse(txtmedical_no.Text.Trim(), out medicalNo))  //// 体检档案号
                {
                    _sqlAdd += " and medical_no=" + medicalNo;
                }

                //户籍地区
                if (txtzone_code.CodeValue.Trim().Length > 0)   
                {
                    // Single quotes are doubled so the text stays inside its SQL string literal.
                    _sqlAdd += " and zone_code='" + txtzone_code.CodeValue.Trim().Replace("'", "''") + "'";
                }
                //姓名
                if (txtsick_name.Text.Trim().Length > 0)  
                {
                    _sqlAdd += " and sick_name like '%" + txtsick_name.Text.Trim().Replace("'", "''") + "%'";
                }
                //年龄起始
                double ageStart;
                if (double.TryParse(txtsick_age_start.Text.Trim(), out ageStart))
                {
                    _sqlAdd += " and age >= " + ageStart;
                }
                //年龄结束
                double ageEnd;
                if (double.TryParse(txtsick_age_end.Text.Trim(), out ageEnd))
                {
                    _sqlAdd += " and age <= " + ageEnd;
                }
           }

            // Ordering is appended last, after all filters.
            _sqlAdd += " order by medical_no asc ";

        }
        //查询遍历列表

        private void RetrieveData(int pageIndex, bool newSearch)
        {
            Mouse.SetCursor(Cursors.Wait);

            string inputXML = GetSearchInputXml(pageIndex, newSearch);
            string outputXml = string.Empty;
            DataSet outputDS = null;
            // The service returns the rows as a DataSet and fills outputXml with a success flag,
            // error text and totals.
            outputDS = ServiceProxy<IServiceHygiene, DataSet>.Create(x => x.GetHealthCheckRecordInfo(inputXML, ref outputXml));
            MyXMLEdit myEdit = new MyXMLEdit();
            int tol_rows = 0;
            int tol_pages = 0;
            myEdit.SetXMLDoc(outputXml);
            // Only an explicit false stops the load; the error text is shown and the grid keeps
            // its previous contents.
            if (myEdit.GetXmlNodeValue("root/success") == "false")
            {
                Message.Info(myEdit.GetXmlNodeValue("root/error"));
                return;
            }
            // Both totals are read on every call but are only applied to the label and pager on a
            // new search.
            tol_rows = myEdit.GetXmlNodeValue("root/output/tol_rows").To<Int32>();
            tol_pages = myEdit.GetXmlNodeValue("root/output/tol_pages").To<Int32>();


            // A null or table-less result leaves the grid and pager unchanged.
            if (outputDS != null && outputDS.Tables.Count > 0)
            {
                this.grdList.ItemsSource = outputDS.Tables[0].AsDataView();
                if (newSearch)
                {
                    this.lblAccount.Content = " 共有 " + tol_rows + "份体检记录";
                    this.ucQueryPage.Init(tol_rows, tol_pages);
                }
                // Moves the pager to the requested page, for example page 1 after a new search.
                ucQueryPage.CurrentPage = pageIndex;
            }
            Mouse.SetCursor(Cursors.Arrow);
        }
        #endregion

        #region 
        private void LocalDataRow(double medicalNO)
        {
        }
        #endregion

        #region 初始化数据

        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitDataSource()
        {
            DataSet dictDs = new DataSet();
            DataSet cacheDs = new DataSet();

            CommonFunction clientComm = new CommonFunction();

            //户籍地点
            clientComm.SetDictListInfo("ZONE_DICT", "1", ref cacheDs);

            //初始化健康问题代码
            clientComm.SetDictListInfo("HYGIENE_PROBLEM_DICT", "1", ref cacheDs);

            // Both dictionary names registered above are resolved for the login organisation into
            // one DataSet, whose tables are then looked up by those names.
            dictDs = ClientCache.GetDictToDataSet(GlobalClass.LoginOrgID, cacheDs);

           

            //户籍地点zone_dict
            txtzone_code.InitDataSource(dictDs.Tables["ZONE_DICT"]);

            //健康问题代码
             txtproblem_code.InitDataSource(dictDs.Tables["HYGIENE_PROBLEM_DICT"]);

        }
        #endregion


    }
}
