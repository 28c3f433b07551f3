/*
 * Hosts one of two follow-up editors, chosen by a follow-up class code, inside ucFollowup. Class 1
 * shows the hypertension editor and any other class shows the diabetes editor. The constructor
 * takes the org and patient ids from GlobalClass and fills the org and class code boxes. Init
 * stores the archive row: a new row gets status 1, and an existing row supplies the class.
 * InitInterface then swaps in the matching editor and passes it the row. Picking a class in the
 * box calls InitInterface again, saving goes to the active editor's SaveData, and deleting removes
 * the row and may reset NewFollowNo.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Data;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Client.Common;
using Beltezo.Common;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// 随访记录
    /// </summary>
    public partial class FollowUpInfoNew : UserControl,IArchiveContrl
    {
        #region variable
        private double _orgID;
        public double _sickID;
        public double _visitNO;
        public double _followupClass;//随访分类
        private DataRow _drArchive;
        /// <summary>
        /// Both editors are created once and the same instances are reattached whenever
        /// InitInterface swaps the child of ucFollowup.
        /// </summary>
        private HighBloodPressureFollowUp _hbFollowup = new UIFactory().GetHighBloodPressureFollowUp();//高血压随访
        private DiabetesFollowUp _dFollowup = new UIFactory().GetDiabetesFollowUp();//糖尿病
        #endregion

        public FollowUpInfoNew()
        {
            InitializeComponent();
            _orgID = GlobalClass.LoginOrgID;
            _sickID = GlobalClass.SickID;
            InitDataSource();
        }
        /// <summary>
        /// 新随访ID
        /// </summary>
        public int NewFollowNo { get; set; }

        #region 方法
        /// <summary>
        /// 初始化字典
        /// </summary>
        public void InitDataSource()
        {
            //加载下拉数据到客户端缓存中
            CommonFunction p_Common = new CommonFunction();
            DataSet p_dsComm = new DataSet();
            string p_strFilter = "";
            // Limits the org dictionary to org 0 plus the login org; for login org 12 the filter
            // is " and org_id in (0,12)".
            p_strFilter = " and org_id in (0," + _orgID + ")";
            p_Common.SetDictListInfo("ORG_DICT", p_strFilter, "0", ref p_dsComm);
            //随访分类
            p_strFilter = " and code in(1,2)";
            // Only class codes 1 and 2 are offered, which matches the two editors this control can
            // show.
            p_Common.SetDictListInfo("FOLLOWUP_CLASS_DICT", p_strFilter, "0", ref p_dsComm);

            DataSet dsDictSource = ClientCache.GetDictToDataSet(_orgID, p_dsComm);

            FOLLOWUP_CLASS.InitDataSource(dsDictSource.Tables["followup_class_dict"]);
            ORG_ID.InitDataSource(dsDictSource.Tables["org_dict"]);
            // Preselects the login organization in the org box.
            ORG_ID.CodeValue = _orgID.ToString();
        }

        public void InitInterface()
        {
            // Any value other than 1, including the default 0 before Init or a class change, falls
            // to the diabetes branch.
            if (_followupClass == 1)//高血压
            {
                ucFollowup.Children.Clear();
                ucFollowup.Children.Add(_hbFollowup);
                FOLLOWUP_CLASS.CodeValue = "1";
                if (_drArchive != null)
                {
                    // Writes the selected class into the row before handing it over, so the editor
                    // sees the class currently chosen rather than the stored one.
                    _drArchive["FOLLOWUP_CLASS"] = _followupClass;
                    _hbFollowup.SetData(_drArchive);
                }
            }
            else//糖尿病
            {
                ucFollowup.Children.Clear();
                ucFollowup.Children.Add(_dFollowup);
                FOLLOWUP_CLASS.CodeValue = "2";
                if (_drArchive != null)
                {
                    _drArchive["FOLLOWUP_CLASS"] = _followupClass;
                    _dFollowup.SetData(_drArchive);
                }
            }
            if (_drArchive != null)
            {
                FOLLOWUP_NO.Text = _drArchive["FOLLOWUP_NO"].To<string>();
            }
        }

        private void txt_followup_class_CodeValueChangedEvent(object sender, Beltezo.Client.Toolkit.MySpeltBox.CodeValueChangedEventArgs e)
        {
            if (FOLLOWUP_CLASS.CodeValue.Length > 0)
            {
                _followupClass = Convert.ToDouble(FOLLOWUP_CLASS.CodeValue);
                InitInterface();
            }
        }

        /// <summary>
        /// 随访保存
        /// </summary>
        public int SaveFollowup()
        {
            int k = 0;
            // When the class is neither 1 nor 2, k stays 0, nothing is saved and NewFollowNo keeps
            // its value.
            if (FOLLOWUP_CLASS.CodeValue.To<double>() == 1)//高血压
            {
                k = _hbFollowup.SaveData();
            }
            else if (FOLLOWUP_CLASS.CodeValue.To<double>() == 2)//糖尿病
            {
                k = _dFollowup.SaveData();
            }
            // Only a positive result replaces NewFollowNo; 0 or a negative result leaves the
            // previous number.
            if (k > 0)
            {
                this.NewFollowNo = k;
            }
            return k;
        }

        public void PrintArchive()
        {
            if (Message.ConfirmYesNo("是否要打印病人的健康随访?", "打印确认") != MessageButtonResult.Yes)
                return;
            System.Windows.Controls.PrintDialog pd = new PrintDialog();
            // The margin offsets the printed visual by 25 left and 20 top, and it is reset
            // afterwards whether or not the dialog was accepted.
            this.gridContent.Margin = new Thickness(25, 20, 0, 0);
            if (pd.ShowDialog() == true)
            {
                pd.PageRangeSelection = PageRangeSelection.AllPages;
                pd.PrintVisual(gridContent, "打印病人的健康随访");
            }
            this.gridContent.Margin = new Thickness(0, 0, 0, 0);
        }
        #endregion

        #region 调阅
        public void SetSickArchive(DataRow drArchive)
        {
            // The editor is chosen from the current _followupClass, not from the class stored in
            // drArchive.
            if (_followupClass == 1)
            {
                _hbFollowup.SetData(drArchive);
            }
            else
            {
                _dFollowup.SetData(drArchive);
            }
        }

        /// <summary>
        /// 调用随访信息
        /// </summary>
        /// <param name="followupNO"></param>
        /// <param name="orgID"></param>
        /// <param name="sickID"></param>
        public void RetrieveFollowupInfo(double followupNO, double orgID, double sickID)
        {
        }
        #endregion

        #region 档案控件接口
        
        public void Init(DataRow drArchive)
        {
            _drArchive = drArchive;
            // A null row is still stored, but the interface is not rebuilt.
            if (drArchive == null)
                return;
            if (drArchive.RowState == DataRowState.Added)//新建
            {
                // A new row is marked with status 1 and keeps whatever _followupClass already
                // holds; only an existing row supplies its class.
                _drArchive["FOLLOWUP_STATUS"] = 1d;
            }
            else
            {
                this._followupClass = _drArchive["FOLLOWUP_CLASS"].To<double>();
            }
            InitInterface();
        }

        /// <summary>
        /// 保存一条健康档案信息
        /// </summary>
        /// <returns></returns>
        public int SaveArchive()
        {
            return SaveFollowup();
        }

        /// <summary>
        /// 新建档案
        /// </summary>
        public void NewArchive()
        {
        }

        /// <summary>
        /// 删除档案
        /// </summary>
        /// <returns></returns>
        public int DeleteArchive()
        {
            if (Message.ConfirmYesNo("是否要删除该档案？", "删除档案确认") == MessageButtonResult.Yes)
            {
                // Delete marks the row, the whole table goes to ArchiveOperate, and AcceptChanges
                // then removes deleted rows, so the loop below scans only the remaining rows.
                this._drArchive.Delete();
                ArchiveOperate o = new ArchiveOperate();
                o.DeleteArchive(this._drArchive.Table);
                this._drArchive.Table.AcceptChanges();
                // The flag stays true when no remaining row carries NewFollowNo. For example, with
                // NewFollowNo 5 and remaining numbers 3 and 4, it resets to 0.
                bool flag = true;
                for (int i = 0; i < this._drArchive.Table.Rows.Count; i++)
                {
                    if (this.NewFollowNo == this._drArchive.Table.Rows[i]["FOLLOWUP_NO"].To<int>())
                    {
                        flag = false;
                        break;
                    }
                }
                if (flag)
                {
                    this.NewFollowNo = 0;
                }
                // Returns 0 after a confirmed delete and -1 when the user declines.
                return 0;
            }
            return -1;
        }
        #endregion

    }
}
