/*
 * Screen for querying archive upload logs and re-sending archives. A search turns the filter
 * controls into an XML string, sends it to the hygiene service and binds the returned DataSet to
 * the grid. The same DataSet drives the select-all and clear-all buttons and the resend of checked
 * rows. Both resend buttons set isAllUpload, lock the buttons and start a thread that hands
 * ThreadUpload back to the dispatcher. ThreadUpload reports the outcome in labMsg and unlocks the
 * buttons. Double-clicking a row opens that person's archive manager in a popup.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Data;
using System.Security;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Client.Toolkit;
using Beltezo.Client.Proxy;
using Beltezo.Solsabex.Contract;
using System.Threading;
using Beltezo.Client.Common;
using Beltezo.Common;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// 中医药档案上传日志
    /// </summary>
    public partial class SickArchiveRecordUploadLog : UserControl
    {
        /// <summary>
        /// 数据集
        /// </summary>
        DataSet dsMain;
        /// <summary>
        /// 控件工厂类
        /// </summary>
        UIFactory uiFactory = new UIFactory();
        /// <summary>
        /// 是否执行全部数据的重传
        /// </summary>
        bool isAllUpload = false;
        /// <summary>
        /// 补上传线程
        /// </summary>
        Thread beginInvokeThread;
        /// <summary>
        /// 委托
        /// </summary>
        private delegate void InvokeDelegate();
        /// <summary>
        /// FillData needs the ORG_ID control, so it can only run after InitializeComponent has
        /// created the controls.
        /// </summary>
        public SickArchiveRecordUploadLog()
        {
            InitializeComponent();
            FillData();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {           
        }
        /// <summary>
        /// 填充数据
        /// </summary>
        private void FillData()
        { 
            // Loads the organization dictionary for the logged-in organization, binds it to the
            // organization picker and preselects that organization, so searches are limited to it
            // unless the user changes it.
            DataSet dsOrg=new DataSet();
            dsOrg = ClientCache.GetDictToDataSet(GlobalClass.LoginOrgID,"ORG_DICT","",false);

            ORG_ID.DataSource = dsOrg.Tables[0];   
            ORG_ID.CodeValue = GlobalClass.LoginOrgID.ToString();
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            GetData();
        }
        /// <summary>
        /// 取得数据
        /// </summary>
        private void GetData()
        {
            try
            {
                // Clears any message left by an earlier resend. If the service call throws, the
                // error is shown and the grid keeps its previous rows.
                labMsg.Content = string.Empty;
                dsMain = ServiceProxy<IServiceHygiene, DataSet>.Create(x => x.GetUpLoadLog(GetSQL()));
                grdList.ItemsSource = dsMain.Tables[0].AsDataView();
            }
            catch (Exception err)
            {
                Message.Info(err.Message);
            }
        }
        /// <summary>
        /// 取得SQL
        /// </summary>
        /// <returns></returns>
        private string GetSQL()
        {  
            // Despite its name, GetSQL returns an XML filter document. Every text value goes
            // through SecurityElement.Escape, so characters such as < or & cannot break the
            // markup. A filter is left out when its text is empty after trimming. For example,
            // only a name "Li" gives
            // <root><sick_name>Li</sick_name>…<upload_status>n</upload_status></root>.
            string xml = "<root>";
            int sickNameLen = SICK_NAME.Text.Trim().Length;
            int idLen = txtID.Text.Trim().Length;

            if (sickNameLen > 0)
            {
                xml = xml + "<sick_name>" + SecurityElement.Escape(SICK_NAME.Text.Trim()) + "</sick_name>";
            }

            if (idLen > 0)
            {
                xml = xml + "<IDENTITY_CARD_NO>" + SecurityElement.Escape(txtID.Text.Trim()) + "</IDENTITY_CARD_NO>";
            }

            // Date ranges are sent only while their check box is ticked. The dates are formatted
            // with ToShortDateString, so they follow the current culture's short date format.
            if (chkArchiveTime.IsChecked==true && chkArchiveTime.IsChecked!=null)
            {
                xml = xml + "<archive_time_min>" + ARCHIVE_TIME.StartDate.ToShortDateString() + "</archive_time_min>";
                // The upper bound is the day after the chosen end date, so that records from any
                // time on the end date itself can fall inside the range.
                xml = xml + "<archive_time_max>" + ARCHIVE_TIME.EndDate.AddDays(1).ToShortDateString() + "</archive_time_max>";
            }

            if (chkUploadTime.IsChecked==true && chkUploadTime.IsChecked!=null)
            {
                xml = xml + "<upload_time_min>" + UPLOAD_TIME.StartDate.ToShortDateString() + "</upload_time_min>";
                xml = xml + "<upload_time_max>" + UPLOAD_TIME.EndDate.AddDays(1).ToShortDateString() + "</upload_time_max>";
            }

            if (ORG_ID.CodeValue.Length > 0)
            {
                xml = xml + "<org_id>" + SecurityElement.Escape(ORG_ID.CodeValue) + "</org_id>";
            }

            if (txtDoctor .Text.Trim().Length > 0)
            {
                xml = xml + "<ARCHIVE_OPERATOR_NAME>" + SecurityElement.Escape(txtDoctor.Text.Trim()) + "</ARCHIVE_OPERATOR_NAME>";
            }

            // Always sent. This is the combo box's position, not its text, so it is -1 when
            // nothing is selected.
            xml = xml + "<upload_status>" + STATUS.SelectedIndex.ToString() + "</upload_status>";   
        
            return xml + "</root>";
        }
        /// <summary>
        /// 委托方法
        /// </summary>
        private void InvokeMethod()
        {
            // Runs on the worker thread, but Dispatcher.Invoke moves ThreadUpload back onto the UI
            // thread. This is why ThreadUpload can set labels, the cursor and the buttons
            // directly.
            Dispatcher.Invoke(new InvokeDelegate(ThreadUpload));
        }
        /// <summary>
        /// 线程补上传
        /// </summary>
        private void ThreadUpload()
        {
            try {
                if (isAllUpload)
                {
                    #region 执行所有居民档案数据的补传操作
                    if (ServiceProxy<IServiceHygiene, bool>.Create(x => x.ResetUpLoadSickArchiveAll()))
                    {
                        labMsg.Content = "所有居民档案补传执行完毕！";
                    }
                    else
                    {
                        labMsg.Content = "补传时出错！";
                    }
                    #endregion
                }
                else {
                    #region 执行选定的数据补传操作
                    // Builds a comma-separated list of SICK_ID values from the checked rows, for
                    // example rows 5 and 9 give "5,9". The trailing comma is cut off only when the
                    // list is not empty.
                    string sickIdList = string.Empty;
                    DataRow[] drows = dsMain.Tables[0].Select("SELECTED=1");
                    foreach (DataRow dr in drows)
                    {
                        sickIdList = sickIdList + dr["SICK_ID"].ToString() + ",";
                    }
                    if (sickIdList.Length > 0) {
                        sickIdList = sickIdList.Substring(0, sickIdList.Length - 1);
                    }
                    if (ServiceProxy<IServiceHygiene, bool>.Create(x => x.ResetUpLoadSickArchive(sickIdList)))
	                {
                        labMsg.Content = "补上传执行完毕！";
	                }
                    else
                    {
                        labMsg.Content = "补传时出错！";
                    }
                    #endregion
                }
            }
            catch (Exception err) {
                Message.Info(err.Message);
                labMsg.Content = "补传时出错！";
            }
            // Runs after success, failure or an exception, undoing the wait cursor and button lock
            // set by upload_Click or btnUploadAll_Click.
            Cursor = Cursors.Arrow;
            upload.IsEnabled = btnSearch.IsEnabled = true;
        }
        /// <summary>
        /// 补上传
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void upload_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when the grid is empty. Otherwise at least one row must be checked, so
            // ThreadUpload never sends an empty id list from this path.
            if (grdList.Items.Count > 0)
            {
                DataRow[] drows = dsMain.Tables[0].Select("SELECTED=1");
                if (drows.Length == 0)
                {
                    Message.Info("请选择要补上传的数据！");
                    return;
                }
                isAllUpload = false;
                labMsg.Content = "正在执行补上传操作，这可能需要一点时间，请稍候.........";
                Cursor = Cursors.Wait;
                // Disables search and resend while the resend runs, so dsMain cannot be replaced
                // and a second resend cannot start.
                upload.IsEnabled = btnSearch.IsEnabled = false;
                beginInvokeThread = new Thread (new ThreadStart(InvokeMethod));
                beginInvokeThread.Start();
            }
        }
        /// <summary>
        /// 全部选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            if (dsMain == null)
                return;
            // Marks every row, including rows hidden by any grid view filter, because it walks the
            // table rather than the grid.
            foreach (DataRow dr in dsMain.Tables[0].Rows)
            {
                dr["SELECTED"] = 1;
            }
        }
        /// <summary>
        /// 全部取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNoSelectAll_Click(object sender, RoutedEventArgs e)
        {
            if (dsMain == null)
                return;
            DataRow[] drows = dsMain.Tables[0].Select("SELECTED=1");
            foreach (DataRow dr in drows)
            {
                dr["SELECTED"] = 0;
            }
        }
        /// <summary>
        /// 执行所有居民档案数据的补传操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUploadAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Asks for confirmation first, because the whole archive table is resubmitted.
                // Choosing No leaves the screen unchanged.
                if (Message.ConfirmYesNo("警告！该操作将重新提交居民档案整表的数据，是否继续？", "提示！") == MessageButtonResult.Yes)
                {
                    isAllUpload = true;
                    labMsg.Content = "正在执行所有居民档案补传操作，这可能需要很长时间，请稍候.........";
                    Cursor = Cursors.Wait;
                    upload.IsEnabled = btnSearch.IsEnabled = false;
                    beginInvokeThread = new Thread(new ThreadStart(InvokeMethod));
                    beginInvokeThread.Start();
                }
            }
            catch (Exception er)
            {
                Message.Info(er.Message);
            }
        }
        /// <summary>
        /// 随访时间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkArchiveTime_Click(object sender, RoutedEventArgs e)
        {
            // Enables the archive-time range only while its box is ticked. GetSQL checks the box
            // again, so a disabled range is never sent.
            if (chkArchiveTime.IsChecked==true && chkArchiveTime.IsChecked!=null)
            {
                if ((ARCHIVE_TIME) != null)
                {
                    ARCHIVE_TIME.IsEnabled = true;
                }
            }
            else
            {
                ARCHIVE_TIME.IsEnabled = false;
            }
        }
        /// <summary>
        /// 上次提交时间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkUploadTime_Click(object sender, RoutedEventArgs e)
        {
            // Same rule for the upload-time range.
            if (chkUploadTime.IsChecked==true && chkUploadTime.IsChecked!=null)
            {
                if ((UPLOAD_TIME) != null)
                {
                    UPLOAD_TIME.IsEnabled = true;
                }
            }
            else
            {
                UPLOAD_TIME.IsEnabled = false;
            }
        }

        private void grdList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Mouse.SetCursor(Cursors.Wait);
            if (grdList.SelectedItem == null)
                return;
            if (grdList.SelectedIndex > -1)
            {
                grdList.Focus();
                // Reads the sick_id of the double-clicked row. The archive manager gets the same
                // factory as this screen before Init loads that record, and then it is shown in a
                // popup.
                double dSickId = ((DataRowView)grdList.SelectedItem)["sick_id"].To<double>();
                SickArchiveManager sam = uiFactory.GetSickArchiveManagerUI();
                sam._UiFactory = uiFactory;
                sam.Init(dSickId);
                grdList.Focus();
                PopupControl.ShowPopup("档案管理", sam);
                
            }
            else
            {
                MessageBox.Show("请选择记录！", "出错！", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            Mouse.SetCursor(Cursors.Arrow);
        }
    }
}
