/*
 * Edits one problem archive row with four dictionary pick boxes (class, code, type, level), bound
 * to the row through DataContext, and a hosted content editor whose XAML comes from the hygiene
 * service for the chosen problem code. Choosing a class narrows the code box by PROBLEM_CLASS, and
 * choosing a code narrows the level box by BELONG_PROBLEM, then fetches that code's XAML and swaps
 * the hosted editor. The hosted editor's fields travel as an XML string in problem_content:
 * SetSickArchive loads them through SetXMLValue, and SaveArchive reads them back through
 * GetXMLValue before sending the row's table to the service. Init(DataRow) has to receive a row
 * before SaveArchive or DeleteArchive is called, since both work on the stored row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using System.Xml;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Markup;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Client.Common;
using Beltezo.Client.Proxy;
using Beltezo.Common;
using Beltezo.Solsabex.Contract;



namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// ProblemMasterFreeForm.xaml 的交互逻辑
    /// </summary>
    public partial class ProblemMasterFreeForm : CommonEditor,IArchiveContrl
    {
        /// <summary>
        /// Dictionary tables for the four pick boxes, loaded once in Init() and looked up by
        /// dictionary name.
        /// </summary>
        private DataSet _DsProblem;
        /// <summary>
        /// When true, a class or code change also selects the first entry of the narrowed dependent
        /// box; when false, only the filter changes.
        /// </summary>
        private bool _IsValidEdit;
        /// <summary>
        /// Row given to Init(DataRow); SaveArchive and DeleteArchive write to it and delete it.
        /// </summary>
        private DataRow _drArchive;

        public ProblemMasterFreeForm()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(ProblemMasterFreeForm_Loaded);
            spelt_problem_class.CodeValueChangedEvent += new Beltezo.Client.Toolkit.MySpeltBox.CodeValueChangedEventHandler(spelt_problem_class_CodeValueChangedEvent);
            spelt_problem_code.CodeValueChangedEvent += new Beltezo.Client.Toolkit.MySpeltBox.CodeValueChangedEventHandler(spelt_problem_code_CodeValueChangedEvent);
            // In the designer, the handlers are still attached but Init is skipped, so no
            // dictionaries are read through ClientCache and the login organization.
            if ((Boolean)System.ComponentModel.DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
            {
               return;
            }
            Init();
        }

        void ProblemMasterFreeForm_Loaded(object sender, RoutedEventArgs e)
        {
            // The default ProblemMasterContent is added only when nothing is hosted yet, so an
            // editor already placed by a code change is kept on load.
            if (gridContent.Children.Count <= 0)
            {
                ProblemMasterContent problemMasterContent = new ProblemMasterContent();
                gridContent.Children.Add(problemMasterContent);
            }
        }

        void spelt_problem_class_CodeValueChangedEvent(object sender, Beltezo.Client.Toolkit.MySpeltBox.CodeValueChangedEventArgs e)
        {
            String problemClass = e.NewCodeValue;
            // Single quotes are doubled so the value stays inside the filter literal; e.g. class
            // A'B gives PROBLEM_CLASS ='A''B', and a null class gives PROBLEM_CLASS =''.
            spelt_problem_code.FilterString = "PROBLEM_CLASS ='" + (problemClass ?? string.Empty).Replace("'", "''") + "'";
            if (_IsValidEdit) spelt_problem_code.SelectFirst();
        }

        void spelt_problem_code_CodeValueChangedEvent(object sender, Beltezo.Client.Toolkit.MySpeltBox.CodeValueChangedEventArgs e)
        {
            String problemCode = e.NewCodeValue;
            string xamlControl = string.Empty;
            // Only an empty string takes this branch. It clears the level filter and leaves
            // xamlControl empty, so the default ProblemMasterContentMBGXB editor is hosted; a null
            // code goes to the else branch.
            if (problemCode == string.Empty)
            {
                spelt_problem_level.FilterString = string.Empty;
            }
            else
            {
                spelt_problem_level.FilterString = "BELONG_PROBLEM='" + (problemCode ?? string.Empty).Replace("'", "''") + "'";
                // The service returns the editor XAML for this problem code; an empty result also
                // leads to the default editor.
                xamlControl = ServiceProxy<IServiceHygiene, string>.Create(x => x.GetProblemContextXAML(problemCode));
            }
            if (_IsValidEdit) spelt_problem_level.SelectFirst();
            // Runs on every code change and builds a new editor instance each time, so entries
            // typed into the previous editor are not carried over.
            CreateContentControl(xamlControl);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            _DsProblem = new DataSet();
            // The four problem boxes' dictionaries, as SetSickArchive reads them; the code and level
            // boxes are narrowed by PROBLEM_CLASS and BELONG_PROBLEM as class and code change.
            DataSet dictList = new DataSet();
            CommonFunction cfunction = new CommonFunction();
            cfunction.SetDictListInfo("HYGIENE_PROBLEM_CLASS_DICT", "1", ref dictList);
            cfunction.SetDictListInfo("HYGIENE_PROBLEM_DICT", "1", ref dictList);
            cfunction.SetDictListInfo("HYGIENE_PROBLEM_TYPE_DICT", "1", ref dictList);
            cfunction.SetDictListInfo("HYGIENE_PROBLEM_LEVEL_DICT", "1", ref dictList);
            // The cache returns the requested dictionaries for the logged-in organization, and the
            // lines below read its tables by the same dictionary names.
            _DsProblem = ClientCache.GetDictToDataSet(GlobalClass.LoginOrgID, dictList);
            spelt_problem_class.InitDataSource(_DsProblem.Tables["HYGIENE_PROBLEM_CLASS_DICT"]);
            spelt_problem_code.InitDataSource(_DsProblem.Tables["HYGIENE_PROBLEM_DICT"]);
            spelt_problem_type.InitDataSource(_DsProblem.Tables["HYGIENE_PROBLEM_TYPE_DICT"]);
            spelt_problem_level.InitDataSource(_DsProblem.Tables["HYGIENE_PROBLEM_LEVEL_DICT"]);
        }


        /// <summary>
        /// 根据XAMLcontrol动态创建档案内容悬挂容器
        /// </summary>
        /// <param name="xamlControl">xaml控件</param>
        private void CreateContentControl(string xamlControl)
        {
            UIElement outElement;
            // An empty string selects the built-in default editor. Any other string is parsed as
            // XAML, and parse errors are rethrown to the caller.
            if (xamlControl == string.Empty)
            {
                outElement = new ProblemMasterContentMBGXB();
            }
            else
            {
                try
                {
                    XmlReader xmlReader = XmlReader.Create(new StringReader(xamlControl));
                    outElement = XamlReader.Load(xmlReader) as UIElement;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            // If the XAML does not yield a UIElement, the grid is left as it was.
            if (outElement != null)
            {
                UIElementCollection uiChildren = this.gridContent.Children;
                for (int i = 0; i < uiChildren.Count; i++)
                {
                    this.gridContent.Children.Remove(uiChildren[i]);
                }
                this.gridContent.Children.Add(outElement);
            }
        }



        /// <summary>
        /// 将XML字符串设置到档案控件
        /// </summary>
        /// <param name="xmlValue">档案XML字符串</param>
        public int SetXMLValue(string xmlValue)
        {
            HygieneCommon hygieneCommon = new HygieneCommon();
            // SetXMLValue and GetXMLValue treat the first child of gridContent as the editor. If
            // the grid is empty or that child is not a UserControl, nothing is set, and the method
            // returns 0 in every case.
            if (gridContent.Children.Count > 0)
            {
                UserControl ctrlArchive = gridContent.Children[0] as UserControl;
                if (ctrlArchive == null) return 0;
                // The editor is emptied first so that no values from a previously shown record
                // remain. A null or empty XML string then applies the editor's defaults instead of
                // data.
                hygieneCommon.EmptyControlData(ctrlArchive);
                if (xmlValue == null || xmlValue == string.Empty)
                {
                    hygieneCommon.SetDefaultValue(ctrlArchive);
                }
                else
                {
                    hygieneCommon.SetControlXMLData(ctrlArchive, xmlValue);
                }
            }
            return 0;
        }

        /// <summary>
        /// 将档案组合成XML字符串
        /// </summary>
        public string GetXMLValue()
        {
            HygieneCommon hygieneCommon = new HygieneCommon();
            // This expects gridContent to have a child, which the Loaded handler or
            // CreateContentControl adds; a first child that is not a UserControl yields an empty
            // string.
            UserControl ctrlArchive = gridContent.Children[0] as UserControl;
            if (ctrlArchive == null) return string.Empty;
            return hygieneCommon.GetControlXMLData(ctrlArchive);
        }

        public bool IsValidEdit
        {
            get
            {
                return this._IsValidEdit;
            }
            set
            {
                _IsValidEdit = value;
            }
        }

        /// <summary>
        /// 设置问题类型
        /// </summary>
        /// <param name="problemClass">问题类型</param>
        public void SetProblemClass(string problemClass)
        {
            // The class box is filtered down to the entry whose code matches and that entry is
            // selected; e.g. problemClass 01 gives code ='01'. The box stays limited to that entry
            // afterwards.
            spelt_problem_class.FilterString = "code ='" + (problemClass ?? string.Empty).Replace("'", "''") + "'";
            spelt_problem_class.SelectFirst();
        }


        private void txt_archive_operator_name_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space or F8 opens the staff picker over the whole staff dictionary (null filter).
            // The name is copied only if the picker returns a non-null name.
            if (e.Key == Key.Space || e.Key == Key.F8)
            {
                string filterString = null;
                DatagridSpeltPopup cf = new DatagridSpeltPopup(GlobalClass.LoginOrgID, "CACHE_SPELT_STAFF_DICT", filterString);
                PopupControl.ShowPopup("选择人员", cf);
                if (cf._selectedItemName.IsNotNull())
                {
                    txt_archive_operator_name.Text = cf._selectedItemName;
                }
            }
        }

        /// <summary>
        /// Double-click opens the same staff picker with no key check.
        /// </summary>
        private void txt_archive_operator_name_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string filterString = null;
            DatagridSpeltPopup cf = new DatagridSpeltPopup(GlobalClass.LoginOrgID, "CACHE_SPELT_STAFF_DICT", filterString);
            PopupControl.ShowPopup("选择人员", cf);
            if (cf._selectedItemName.IsNotNull())
            {
                txt_archive_operator_name.Text = cf._selectedItemName;
            }
        }

        private void txt_diagnose_name_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space or F8 opens the diagnosis picker. A selection fills both the diagnosis name
            // and its code.
            if (e.Key == Key.Space || e.Key == Key.F8)
            {
                string filterString = null;
                DatagridSpeltPopup cf = new DatagridSpeltPopup(GlobalClass.LoginOrgID, "CACHE_SPELT_DIAGNOSE_DICT", filterString);
                PopupControl.ShowPopup("诊断字典", cf);
                if (cf._selectedItemName.IsNotNull())
                {
                    txt_diagnose_name.Text = cf._selectedItemName;
                    txt_diagnose_code.Text = cf._selectedItemCode;
                }
            }
        }

        private void txt_diagnose_name_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click opens the same diagnosis picker as the keyboard handler.
            string filterString = null;
            DatagridSpeltPopup cf = new DatagridSpeltPopup(GlobalClass.LoginOrgID, "CACHE_SPELT_DIAGNOSE_DICT", filterString);
            PopupControl.ShowPopup("诊断字典", cf);
            if (cf._selectedItemName.IsNotNull())
            {
                txt_diagnose_name.Text = cf._selectedItemName;
                txt_diagnose_code.Text = cf._selectedItemCode;
            }
        }

        #region 档案编辑器接口实现

        /// <summary>
        ///设置档案内容
        /// </summary>
        /// <param name="dr">档案数据行</param>
        public void SetSickArchive(DataRow dr)
        {
            // New rows get chained defaults that agree with the box filters: the first class, then
            // the first problem under that class, then the first level belonging to that problem.
            // Both times are set to now, and the operator is the logged-in staff name.
            if (dr.RowState == DataRowState.Added)
            {
                dr["happen_time"] = DateTime.Now;
                dr["problem_class"] = ClientCache.GetDictFirstValue(GlobalClass.LoginOrgID, "HYGIENE_PROBLEM_CLASS_DICT");
                dr["problem_code"] = ClientCache.GetDictFirstValue(GlobalClass.LoginOrgID, "HYGIENE_PROBLEM_DICT", "PROBLEM_CLASS='" + dr["problem_class"].ToString().Replace("'", "''") + "'");
                dr["problem_type"] = ClientCache.GetDictFirstValue(GlobalClass.LoginOrgID, "HYGIENE_PROBLEM_TYPE_DICT");
                dr["problem_level"] = ClientCache.GetDictFirstValue(GlobalClass.LoginOrgID, "HYGIENE_PROBLEM_LEVEL_DICT", "BELONG_PROBLEM='" + dr["problem_code"].ToString().Replace("'", "''") + "'");
                dr["archive_time"] = DateTime.Now;
                dr["archive_operator_name"] = GlobalClass.LoginStaffName;
            }
            // The row's fields reach the form through DataContext binding, while the XML in
            // problem_content is applied separately to the hosted editor.
            string content = dr["problem_content"].ToString();
            this.DataContext = dr;
            SetXMLValue(content);
        }

        /// <summary>
        /// 新增或者编辑某个档案
        /// </summary>
        public void Init(DataRow drArchive)
        {
            // The row is stored even when it is null; a null row skips loading, and the form keeps
            // its current contents.
            _drArchive = drArchive;
            if (drArchive == null) return;
            SetSickArchive(drArchive);
        }


        public int SaveArchive()
        {
            // The hosted editor's XML is written into problem_content before the row is sent.
            string content = GetXMLValue();
            _drArchive["problem_content"] = content;
            // Added rows get the CREATE_ columns and all other row states get MODIFY_; both use
            // the staff code, unlike archive_operator_name, which holds the staff name.
            if (_drArchive.RowState == DataRowState.Added)
            {
                _drArchive["CREATE_OPERATOR"] = GlobalClass.LoginStaffCode;
                _drArchive["CREATE_TIME"] = DateTime.Now;
            }
            else
            {
                _drArchive["MODIFY_OPERATOR"] = GlobalClass.LoginStaffCode;
                _drArchive["MODIFY_TIME"] = DateTime.Now;
            }
       
            // The whole table holding the row is sent under the name ProblemArchive, and the
            // service's integer result is returned.
            return ServiceProxy<IServiceHygiene, int>.Create(x => x.SaveHealthArchive("ProblemArchive", _drArchive.Table));
        }

        public int DeleteArchive()
        {
            // Returns 0 after a confirmed delete and -1 when the user declines. The row is marked
            // deleted, the table is passed to ArchiveOperate, and AcceptChanges then commits the
            // deletion locally.
            int buttonYesNo = Message.ConfirmYesNo("是否要删除该档案？", "删除档案确认");
            if (buttonYesNo == MessageButtonResult.Yes)
            {
                _drArchive.Delete();
                ArchiveOperate archiveOperate = new ArchiveOperate();
                archiveOperate.DeleteArchive(_drArchive.Table);
                _drArchive.Table.AcceptChanges();
                return 0;
            }
            return -1;
        }

        public void PrintArchive()
        {
           
        }

        #endregion
    }
}
