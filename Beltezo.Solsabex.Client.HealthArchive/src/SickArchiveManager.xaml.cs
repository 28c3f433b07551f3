/*
 * Shows and edits one patient's health archive. It loads the patient's archive DataSet, builds the
 * archive tree from it, and places an editor control in headPanel. The editor is chosen by the
 * selected node's "table;filter" tag and bound to the matching row. Save, delete and print are
 * passed to the IArchiveContrl in headPanel. After a save, the window reloads through the
 * four-argument Init using the stored _CtrlPara and _IndexPara, so the saved record is selected
 * again. _UiFactory must be assigned, and an Init overload must run, before any tree selection,
 * New or Save, because those paths read _UiFactory and _dsSickArchive.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Beltezo.Client.Common;
using Beltezo.Client.Toolkit;
using Beltezo.Client.Proxy;
using Beltezo.Common;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Solsabex.Contract;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    public partial class SickArchiveManager
    {
        /// <summary>
        /// Control parameter kept only by the four-argument Init. btnSave_Click passes it back in
        /// when it reloads, so the tree is rebuilt the same way.
        /// </summary>
        private string _CtrlPara = string.Empty;
        /// <summary>
        /// Holds "table;filter" for the record shown, or just the table name while a new record is
        /// being entered. LoadArchiveContrl rebuilds it, and btnSave_Click appends the new key to
        /// it so the reload selects the saved row.
        /// </summary>
        private string _IndexPara = string.Empty;
        /// <summary>
        /// LoadArchiveContrl calls this factory for every editor it creates, so it must be set by
        /// the host before the first Init.
        /// </summary>
        public UIFactory _UiFactory;
        /// <summary>
        /// Patient id. It changes on Init, when the base record control raises SickChanged, and
        /// when a base record save returns a positive id.
        /// </summary>
        private double _sickID;
        /// <summary>
        /// These three numbers are copied back from the matching editor after a save or delete, and
        /// their setters forward new values to that editor.
        /// </summary>
        private int _newFollowNo = 0;//新建随访单号
        private int _newMedicalNo = 0;//新建体检单号
        private int _newMentalNo = 0;//新建精神随访单号

        /// <summary>
        /// Init resets this to false. DeleteArchive sets it to true, and so does a save that
        /// reloads the window, so a host can tell that archive data may have changed.
        /// </summary>
        public bool IsSaved = false;

        /// <summary>
        /// Wires the buttons and the tree selection event. New and Save are shown only when the
        /// user has the archive add/delete/modify purview. Hidden keeps their layout space.
        /// </summary>
        public SickArchiveManager()
        {
            InitializeComponent();
            this.btnSave.Click += new RoutedEventHandler(btnSave_Click);
            this.btnClose.Click += new RoutedEventHandler(btnClose_Click);
            this.btnNew.Click += new RoutedEventHandler(btnNew_Click);
            this.btnDel.Click += new RoutedEventHandler(btnDel_Click);
            this.btnPrint.Click += new RoutedEventHandler(btnPrint_Click);
            this.ucTree.OnSelectedChanged += new ArchiveTree.ChangedEventHandler(ucTree_OnSelectedChanged);                        

            bool isHasPurview= UserPurview.CheckUserAppPurview("增删改健康档案");
            if (isHasPurview == true)
            {
                this.btnNew.Visibility = Visibility.Visible;
                this.btnSave.Visibility = Visibility.Visible;                
            }
            else
            {
                this.btnNew.Visibility = Visibility.Hidden;
                this.btnSave.Visibility = Visibility.Hidden;                                
            }
        }

        /// <summary>
        /// Printing is passed to the current editor. With no editor in headPanel, only the cursor
        /// changes.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            Mouse.SetCursor(Cursors.Wait);
            if (headPanel.Content is IArchiveContrl)
            {
                IArchiveContrl baseArchive = headPanel.Content as IArchiveContrl;
                baseArchive.PrintArchive();                
            }            
            Mouse.SetCursor(Cursors.Arrow);
        }

        void SickArchiveRecordNew_OnSickChangedEvent(object sender, SickArchiveRecordNew.SickChangeArgs e)
        {
        }
        #region"Properties"

        public double SickID
        {
            get { return _sickID; }          
        }

        /// <summary>
        /// Always stores the value. It is passed on only when the editor on screen is a
        /// FollowUpInfoNew; other editors ignore it.
        /// </summary>
        public int NewFollowNo
        {
            get { return _newFollowNo; }
            set
            {
                _newFollowNo = value;
                IArchiveContrl ctrl = headPanel.Content as IArchiveContrl;
                if (ctrl is FollowUpInfoNew)
                {
                    (ctrl as FollowUpInfoNew).NewFollowNo = _newFollowNo;
                }                
            }
        }

        /// <summary>
        /// Same pattern as NewFollowNo, but only a HealthCheckRecord editor receives the value.
        /// </summary>
        public int NewMedicalNo {
            get { return _newMedicalNo; }
            set
            {
                _newMedicalNo = value;
                IArchiveContrl ctrl = headPanel.Content as IArchiveContrl;
                if (ctrl is HealthCheckRecord)
                {
                    (ctrl as HealthCheckRecord).NewMedicalNo = _newMedicalNo;
                }
            }
        }

        /// <summary>
        /// Same pattern again, forwarded only to a MentalArchiveFollowUpNew editor.
        /// </summary>
        public int NewMentalNo
        {
            get { return _newMentalNo; }
            set
            {
            _newMentalNo = value;
            IArchiveContrl ctrl = headPanel.Content as IArchiveContrl;
            if (ctrl is MentalArchiveFollowUpNew)
            {
                (ctrl as MentalArchiveFollowUpNew).NewMentalNo = _newMentalNo;
            }
                
            }
        }

        #endregion

        #region"Common Methods"

        /// <summary>
        /// Calling with an empty parameter makes the three-argument overload select the patient's
        /// base record when one exists.
        /// </summary>
        public void Init(double sickID)
        {
            this.Init(sickID, false, string.Empty);
        }

        /// <summary>
        /// ctrlPara is "table;filter". When the patient has no base record row, the tree is forced
        /// into new mode on the base record table and a blank base record is started. Otherwise the
        /// tree uses the caller's parameters, and existing data is bound only if sickID is positive
        /// and isNew is false.
        /// </summary>
        public void Init(double sickID, bool isNew, string ctrlPara)
        {            

            // Splitting an empty string yields one empty element, so indexParas[0] always exists
            // even when ctrlPara is empty.
            string[] indexParas = ctrlPara.Split(';');
            _IndexPara = ctrlPara;
            _sickID = sickID;
            GetSickArchive(sickID);
            this.IsSaved = false;
            if (this._dsSickArchive.Tables["zyhygiene.hygiene_sick_archive_record"].Rows.Count > 0)
            {
                ucTree.Init(this._dsSickArchive, isNew, ctrlPara);
            }
            else
            {
                // Without a base record, the base record editor is loaded whatever table was asked
                // for.
                indexParas[0] = "zyhygiene.hygiene_sick_archive_record";
                ucTree.Init(this._dsSickArchive, true, "zyhygiene.hygiene_sick_archive_record");
            }

            // With no parameter, the first base record row is chosen. For sick_id 1024 this gives
            // ["zyhygiene.hygiene_sick_archive_record", "sick_id=1024"].
            if (ctrlPara == string.Empty && this._dsSickArchive.Tables["zyhygiene.hygiene_sick_archive_record"].Rows.Count > 0)
            {                
                indexParas[0] = "zyhygiene.hygiene_sick_archive_record";
                if (indexParas.Length == 1)
                {
                    indexParas = new string[2] { indexParas[0], string.Empty };
                    indexParas[1] = "sick_id=" + this._dsSickArchive.Tables[indexParas[0]].Rows[0]["sick_id"].ToString();
                }
            }
            LoadArchiveContrl(indexParas);
            // The else branch calls InitNewArchive, which depends on the tree already having a
            // selected node; the ucTree.Init calls above run first.
            if (sickID > 0 && this._dsSickArchive.Tables["zyhygiene.hygiene_sick_archive_record"].Rows.Count > 0 && !isNew)
            {
                SetArchiveData(indexParas);
            }
            else
            {
                InitNewArchive();
            }
        }

        /// <summary>
        /// Works like the three-argument Init, but defaultPara picks the record to show while
        /// ctrlPara is kept in _CtrlPara and passed to the tree. btnSave_Click reloads through this
        /// overload.
        /// </summary>
        public void Init(double sickID,  bool isNew, string ctrlPara, string defaultPara)//初始化档案   
        {
            string[] indexParas = defaultPara.Split(';');
            _IndexPara = defaultPara;
            _CtrlPara = ctrlPara;
            _sickID = sickID;
            GetSickArchive(sickID);
            this.IsSaved = false;
            if (this._dsSickArchive.Tables["zyhygiene.hygiene_sick_archive_record"].Rows.Count > 0)
            {
                ucTree.Init(this._dsSickArchive, isNew, ctrlPara, defaultPara);
            }
            else
            {
                indexParas[0] = "zyhygiene.hygiene_sick_archive_record";
                ucTree.Init(this._dsSickArchive, true, "zyhygiene.hygiene_sick_archive_record", defaultPara);
            }

            // This case differs from the three-argument overload: it depends on defaultPara being
            // empty, not ctrlPara.
            if (defaultPara == string.Empty && this._dsSickArchive.Tables["zyhygiene.hygiene_sick_archive_record"].Rows.Count > 0)
            {
                indexParas[0] = "zyhygiene.hygiene_sick_archive_record";
                if (indexParas.Length == 1)
                {
                    indexParas = new string[2] { indexParas[0], string.Empty };
                    indexParas[1] = "sick_id=" + this._dsSickArchive.Tables[indexParas[0]].Rows[0]["sick_id"].ToString();
                }
            }
            LoadArchiveContrl(indexParas);
            if (sickID > 0 && this._dsSickArchive.Tables["zyhygiene.hygiene_sick_archive_record"].Rows.Count > 0 && !isNew )
            {
                SetArchiveData(indexParas);               
            }
            else
            {
                InitNewArchive();
            }            
        }

        /// <summary>
        /// The Close button is only useful when the window is hosted as a popup, because
        /// btnClose_Click closes it through PopupControl.
        /// </summary>
        public void SetButtonStatus(bool isPopup)
        {
            if (isPopup)
            {
                this.btnClose.Visibility = Visibility.Visible;
            }
            else
            {
                this.btnClose.Visibility = Visibility.Hidden;
            }
        }

        #endregion"Common Methods"

        /// <summary>
        /// Every GetSickArchive call replaces this with whatever ArchiveOperate.GetArchive returns.
        /// Every table lookup in this class reads from it.
        /// </summary>
        private DataSet _dsSickArchive = null;

        private void GetSickArchive(double sickID)
        {
            ArchiveOperate archive = new ArchiveOperate();
            this._dsSickArchive = archive.GetArchive(sickID);
        }

        /// <summary>
        /// e.TableName is the selected node's [table, filter]. The prescription view is read-only,
        /// so all four buttons are disabled for it. Enabling does not change the visibility set
        /// from the purview in the constructor.
        /// </summary>
        private void ucTree_OnSelectedChanged(object sender, ArchiveTree.TreeSelectedArgs e)
        {
            #region"处方预览不能操作"

            if (e.TableName[0] == "zydisp.all_recipe_view")
            {                
                this.btnDel.IsEnabled = false;
                this.btnNew.IsEnabled = false;
                this.btnSave.IsEnabled = false;
                this.btnPrint.IsEnabled = false;
                
            }
            else
            {                
                this.btnDel.IsEnabled = true;
                this.btnNew.IsEnabled = true;
                this.btnSave.IsEnabled = true;
                this.btnPrint.IsEnabled = true;
            }

            #endregion

            // Nodes with an empty filter are category nodes, so the editor is cleared. A node with
            // a filter loads its editor and binds the matching row.
            if (e.TableName[1].Length > 0)
            {
                LoadArchiveContrl(e.TableName);
                SetArchiveData(e.TableName);
            }
            else
            {
                this.headPanel.Content = null;
            }
        }

        /// <summary>
        /// Chooses the editor by table name and records the selection in _IndexPara. Problem flow
        /// details need a problem code, and follow-ups need a follow-up class, so those two tables
        /// get their own factory calls.
        /// </summary>
        private void LoadArchiveContrl(string[] treeArgs)//建立档案UI
        {
            if (treeArgs.Length > 1)
            {
                // For example, the tag ["zyhygiene.hygiene_sick_followup_record", "followup_no=5"]
                // becomes "zyhygiene.hygiene_sick_followup_record;followup_no=5".
                _IndexPara = treeArgs[0] + ";" + treeArgs[1];
            }
            else
            {
                _IndexPara = treeArgs[0];
            }

            IArchiveContrl ctrl;
            if (treeArgs[0] == "zyhygiene.hygiene_problem_flow_detail")//问题流水帐
            {                
                string problemCode = string.Empty;
                if (treeArgs.Length > 1 && treeArgs[1].Length > 0)
                {
                    // Uses the filter to find the detail row, then its problem_no to find the
                    // master row, then reads problem_code. First throws if either Select matches
                    // nothing.
                    problemCode = this._dsSickArchive.Tables["zyhygiene.hygiene_problem_master"].Select("problem_no =" + this._dsSickArchive.Tables[treeArgs[0]].Select(treeArgs[1]).First()["problem_no"]).First()["problem_code"].ToString();                    
                }
                else
                {                    
                    // A new flow entry has no filter of its own. The selected node's parent is the
                    // problem node, and the second part of that node's tag filters the problem
                    // master table.
                    TreeViewItem tviFlag = this.ucTree.treeView.SelectedItem as TreeViewItem;
                    TreeViewItem tviProblem = tviFlag.Parent as TreeViewItem;
                    string[] parentTags = tviProblem.Tag.ToString().Split(';');
                    problemCode = this._dsSickArchive.Tables["zyhygiene.hygiene_problem_master"].Select(parentTags[1]).First()["problem_code"].ToString();
                }
                ctrl = this._UiFactory.GetProblemFlowDetailFreeForm(problemCode);
            }
            else if (treeArgs[0] == "zyhygiene.hygiene_sick_followup_record")//随访记录
            {
                // For a new follow-up, the selected node's header text is matched against
                // followup_class_name. When no existing row has that name, the generic factory
                // control is used instead.
                if (treeArgs.Length == 1 || treeArgs[1].Length == 0)//新建随访
                {
                    TreeViewItem tvi = this.ucTree.treeView.SelectedItem as TreeViewItem;
                    DataRow[] drs = this._dsSickArchive.Tables[treeArgs[0]].Select("followup_class_name = '" + tvi.Header.ToString() + "'");
                    if (drs.Length > 0)
                    {
                        ctrl = this._UiFactory.GetFollowUpInfoNew(drs.First()["followup_class"].To<double>());
                    }
                    else
                    {
                        ctrl = this._UiFactory.GetArchiveContrl(treeArgs[0]);
                    }
                    
                }
                else
                {
                    ctrl = this._UiFactory.GetFollowUpInfoNew(this._dsSickArchive.Tables[treeArgs[0]].Select(treeArgs[1]).First()["followup_class"].To<double>());
                }
            }
            else
            {
                ctrl = this._UiFactory.GetArchiveContrl(treeArgs[0]);
            }
            headPanel.Content = ctrl;
            if (ctrl is SickArchiveRecordNew)
            {
                SickArchiveRecordNew baseArchive = ctrl as SickArchiveRecordNew;
                // Unsubscribing before subscribing keeps one handler even when the factory hands
                // back a control that was already wired.
                baseArchive.SickChanged -= new SickArchiveRecordNew.SickChangedEventHandler(baseArchive_SickChanged);
                baseArchive.SickChanged += new SickArchiveRecordNew.SickChangedEventHandler(baseArchive_SickChanged);
            }
            
        }

        /// <summary>
        /// When the base record editor reports a different patient, the whole window reloads for
        /// that id. The empty parameter makes Init show the new patient's base record.
        /// </summary>
        private void baseArchive_SickChanged(object sender, SickArchiveRecordNew.SickChangeArgs e)
        {
            if (_sickID != e.sickID)
            {
                _sickID = e.sickID;
                Init(_sickID, false, string.Empty);
            }
        }

        /// <summary>
        /// Binds data only when the tag has a filter. First throws if the filter matches no row. If
        /// the table is empty, a new record is started instead.
        /// </summary>
        private void SetArchiveData(string[] treeArgs)//选中树时根据获取节点信息
        {
            if (headPanel.Content == null)
            {
                return;
            }
            if (headPanel.Content is IArchiveContrl)
            {
                IArchiveContrl baseArchive = headPanel.Content as IArchiveContrl;
                if (treeArgs.Length > 1 && treeArgs[1].Length > 0)
                {
                    if (this._dsSickArchive.Tables[treeArgs[0]].Rows.Count > 0)
                    {
                        baseArchive.Init(this._dsSickArchive.Tables[treeArgs[0]].Select(treeArgs[1]).First());
                    }
                    else
                    {
                        this.InitNewArchive();
                    }
                }
            }
        }

        /// <summary>
        /// Expands recursively, but only items whose containers are already generated.
        /// ContainerFromItem returns null for the others, so they are skipped.
        /// </summary>
        private void ExpandAllItems(ItemsControl control)//展开树
        {
            if (control == null)
            {
                return;
            }

            TreeViewItem childItem;
            foreach (object item in control.Items)
            {
                childItem = control.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (childItem != null && childItem.HasItems)
                {
                    childItem.IsExpanded = true;
                    this.ExpandAllItems(childItem);
                }
            }
        }

        /// <summary>
        /// The tree node selected before this runs decides which table the new record goes into.
        /// Without a selected node, the user is warned and nothing changes.
        /// </summary>
        private void InitNewArchive()//创建新在档案
        {
            TreeViewItem tviNodeFlag = this.ucTree.treeView.SelectedItem as TreeViewItem;//节点标志
            if (tviNodeFlag == null)
            {
                Message.Warn("请您先选择要添加的类型。");
                return;
            }
            string[] treeTags = tviNodeFlag.Tag.ToString().Split(';');
            // When the record already exists, this returns and leaves the current editor and data
            // as they are.
            if ((treeTags[0] == "zyhygiene.hygiene_sick_archive_record" && this._dsSickArchive.Tables["zyhygiene.hygiene_sick_archive_record"].Rows.Count > 0) ||
                (treeTags[0] == "zyhygiene.hygiene_sick_mental_record" && this._dsSickArchive.Tables["zyhygiene.hygiene_sick_mental_record"].Rows.Count > 0))//基本档案与精神病档案只能存在一个,否则合并
            {
                return;
            }
            headPanel.Content = null;
            this.LoadArchiveContrl(treeTags);            
            DataRow dr;

            // If the table already holds an added, unsaved row, that row is used instead of adding
            // another, so pressing New again does not stack blank rows.
            DataTable dtChanges = this._dsSickArchive.Tables[treeTags[0]].GetChanges(DataRowState.Added);
            if (dtChanges != null && dtChanges.Rows.Count > 0)
            {
                dr = dtChanges.Rows[0];
            }
            else
            {
                dr = this._dsSickArchive.Tables[treeTags[0]].NewRow();
                this._dsSickArchive.Tables[treeTags[0]].Rows.Add(dr);
            }
            this.SetDefaultValue(dr);
            // A bare table name marks a new record. After saving, btnSave_Click appends the new
            // key to it.
            _IndexPara = treeTags[0];
            if (headPanel.Content is IArchiveContrl)
            {
                IArchiveContrl ctrl = headPanel.Content as IArchiveContrl;
                ctrl.Init(dr);
            }            
        }

        /// <summary>
        /// Sets org_id to the logged-in organisation. sick_id is set only when IndexOf returns
        /// above zero and a patient id is known. Problem entries also get problem_no, and SOAP
        /// entries get prefilled outpatient medication text.
        /// </summary>
        private void SetDefaultValue(DataRow drNew)//设置档案默认值
        {
            drNew["org_id"] = GlobalClass.LoginOrgID;
            if (drNew.Table.Columns.IndexOf("sick_id") > 0 && _sickID > 0)
            {
                drNew["sick_id"] = _sickID;
            }

            TreeViewItem tviNodeFlag = this.ucTree.treeView.SelectedItem as TreeViewItem;//节点标志
            string[] flagTags= tviNodeFlag.Tag.ToString().Split(';');
            // problem_no comes from the row picked by the node's own filter. A new entry has no
            // filter, so it comes from the parent problem node's row instead.
            if (flagTags[0] == "zyhygiene.hygiene_problem_soap_detail" || flagTags[0] == "zyhygiene.hygiene_problem_flow_detail")
            {
                if (flagTags[1].Length > 0)
                {
                    drNew["problem_no"] = this._dsSickArchive.Tables[flagTags[0]].Select(flagTags[1]).First()["problem_no"];
                }
                else
                {
                    TreeViewItem tviFlag = this.ucTree.treeView.SelectedItem as TreeViewItem;
                    TreeViewItem tviProblem = tviFlag.Parent as TreeViewItem;
                    string[] parentTags = tviProblem.Tag.ToString().Split(';');
                    drNew["problem_no"] = this._dsSickArchive.Tables[parentTags[0]].Select(parentTags[1]).First()["problem_no"];
                }

                if (flagTags[0] == "zyhygiene.hygiene_problem_soap_detail")//问题记录
                {
                    // The service is called with the organisation, patient and visit number, plus
                    // a literal 1. The first returned table is turned into numbered lines, one per
                    // medicine.
                    ServiceProxy<IServiceHygiene, DataSet>.ProxyCallback callback = x => x.GetSickPhysicUsedInfo(GlobalClass.LoginOrgID, _sickID, GlobalClass.VisitNo, 1);
                    DataSet ds = ServiceProxy<IServiceHygiene, DataSet>.Create(callback);
                    string mediUseInfo = null;
                    if (ds.Tables.Count > 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            // The check runs before each append, so rows 0 to 50 are used: at most
                            // 51 lines.
                            if (i > 50)
                            {
                                break;
                            }
                            mediUseInfo += (i + 1).ToString() + ".药品名称:" + ds.Tables[0].Rows[i]["ITEM_NAME"].To<string>() +
                                "  规格:" + ds.Tables[0].Rows[i]["ITEM_SPEC"].To<string>() +
                                "  数量:" + ds.Tables[0].Rows[i]["ITEM_QUANTITY"].To<string>() +
                                ds.Tables[0].Rows[i]["ITEM_UNIT_NAME"].To<string>() +
                                "  频次:" + ds.Tables[0].Rows[i]["FREQUENCY_NAME"].To<string>() +
                                "  天数:" + ds.Tables[0].Rows[i]["DAY_COUNT"].To<string>() +
                                "天  用法:" + ds.Tables[0].Rows[i]["USAGE_NAME"].To<string>() + "\r\n";
                        }
                        if (mediUseInfo.IsNotNull())
                        {
                            mediUseInfo = "门诊用药记录：\r\n" + mediUseInfo;
                        }
                        // The 4000-character cut includes the heading. When there are no rows,
                        // mediUseInfo stays null and the column is set to DBNull.
                        if (mediUseInfo != null && mediUseInfo.Length > 4000)
                        {
                            drNew["describe_p"] = mediUseInfo.Substring(0, 4000);
                        }
                        else
                        {
                            drNew["describe_p"] = (object)mediUseInfo ?? DBNull.Value;
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Deletion is passed to the editor, and a result of zero or more counts as success. The
        /// node is then removed and the first sibling is selected, or the parent if none remain,
        /// which moves the tree selection. IsSaved is set true whatever the result.
        /// </summary>
        private void DeleteArchive()
        {
            Mouse.SetCursor(Cursors.Wait);
            if (headPanel.Content is IArchiveContrl)
            {
                IArchiveContrl ctrl = headPanel.Content as IArchiveContrl;
                int rtn = ctrl.DeleteArchive();
                if (ctrl is FollowUpInfoNew)
                {
                    _newFollowNo = (ctrl as FollowUpInfoNew).NewFollowNo;
                }
                if (rtn >= 0)
                {
                    TreeViewItem tviTree = this.ucTree.treeView.SelectedItem as TreeViewItem;
                    // Expects the selected node to sit under a parent TreeViewItem.
                    TreeViewItem tviParent = tviTree.Parent as TreeViewItem;
                    tviParent.Items.Remove(tviTree);
                    if (tviParent.Items.Count > 0)
                    {
                        TreeViewItem tvi = tviParent.Items[0] as TreeViewItem;
                        tvi.IsSelected = true;
                    }
                    else
                    {
                        tviParent.IsSelected = true;
                    }
                }
            }
            this.IsSaved = true;
            Mouse.SetCursor(Cursors.Arrow);
        }

        #region"Events"

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            this.InitNewArchive();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            PopupControl.ClosePopup(this);
        }

        /// <summary>
        /// A base record is saved through SickArchiveRecordNew, and a positive result becomes the
        /// patient id. This is refused while the tree's base archive node lists more than one
        /// record. Other editors save through IArchiveContrl and report back the new number they
        /// assigned.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Mouse.SetCursor(Cursors.Wait);
            int rtn = -1;
            if (headPanel.Content is IArchiveContrl)
            {
                if (headPanel.Content is SickArchiveRecordNew)
                {
                    if (this.ucTree.tviBaseArchive.Items.Count>1)
                    {
                        Message.Warn("存在用同名且身份证号相同的档案，请从左边的基本档案列表中进行确认并在右下角删除多余档案，其余慢病随访等会自动合一");
                        return;
                    }
                    SickArchiveRecordNew baseArchive = headPanel.Content as SickArchiveRecordNew;
                    
                    rtn = baseArchive.SaveArchive();
                    if (rtn > 0)
                    {
                        this._sickID = rtn;
                    }
                }
                else
                {
                    IArchiveContrl ctrl = headPanel.Content as IArchiveContrl;
                    rtn = ctrl.SaveArchive();
                    if (ctrl is FollowUpInfoNew)
                    {
                        _newFollowNo = (ctrl as FollowUpInfoNew).NewFollowNo;
                        // Only a bare table name, meaning a new record, gets the key appended. A
                        // follow-up saved as number 12 becomes
                        // "zyhygiene.hygiene_sick_followup_record;followup_no=12", so the reload
                        // selects it.
                        if (_IndexPara == "zyhygiene.hygiene_sick_followup_record")
                        {
                            _IndexPara = "zyhygiene.hygiene_sick_followup_record" + ";followup_no=" + _newFollowNo;
                        }
                    }
                    if (ctrl is HealthCheckRecord)
                    {
                        _newMedicalNo = (ctrl as HealthCheckRecord).NewMedicalNo;
                        if (_IndexPara == "zyhygiene.hygiene_sick_medical_record")
                        {
                            _IndexPara = "zyhygiene.hygiene_sick_medical_record" + ";medical_no=" + _newMedicalNo;
                        }
                    }
                    if (ctrl is MentalArchiveFollowUpNew)
                    {
                        _newMentalNo = (ctrl as MentalArchiveFollowUpNew).NewMentalNo;
                        // Mental follow-ups also use the followup_no column, but take their number
                        // from NewMentalNo.
                        if (_IndexPara == "zyhygiene.hygiene_mental_followup_record")
                        {
                            _IndexPara = "zyhygiene.hygiene_mental_followup_record" + ";followup_no=" + _newMentalNo;
                        }
                    }
                }
            }
            // The reload needs a known patient and a non-negative result. rtn stays -1 when no
            // IArchiveContrl is shown, so nothing reloads then. The reload re-fetches the DataSet
            // and rebuilds the tree from the stored parameters.
            if (_sickID > 0 && rtn >= 0)
            {
                this.Init(_sickID, false, _CtrlPara, _IndexPara);
                this.IsSaved = true;
            }
            Mouse.SetCursor(Cursors.Arrow);
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            this.DeleteArchive();
        }
        #endregion"Events"
    }
}
