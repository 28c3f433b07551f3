/*
 * Editor for one problem-flow record whose body is a content control hosted in gridContent. That
 * control is either the default ProblemFlowDetailContent or one built from a XAML string. Field
 * values move between the control and the row's FLOW_CONTENT column as XML through HygieneCommon,
 * always on the first child of gridContent. CreateContentControl, or the Loaded fallback, must put
 * a control in the grid before Init fills it, since SetXMLValue does nothing on an empty grid.
 * Init keeps the DataRow that SaveArchive and DeleteArchive later send, as part of its whole
 * table, through the service proxy and ArchiveOperate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Data;
using Beltezo.Client.Proxy;
using System.Data.SqlClient;
using Beltezo.Client.Common;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Solsabex.Contract;
using Beltezo.Common;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    public partial class ProblemFlowDetailFreeForm : CommonEditor, IArchiveContrl
    {
        /// <summary>
        /// Row given to Init. SaveArchive and DeleteArchive dereference it, so Init must first be
        /// called with a non-null row.
        /// </summary>
        private DataRow _drArchive;

        public ProblemFlowDetailFreeForm()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(ProblemFlowDetailFreeForm_Loaded);
        }

        /// <summary>
        /// Adds the default content only when the grid is empty, so a control set by
        /// CreateContentControl before loading is kept.
        /// </summary>
        void ProblemFlowDetailFreeForm_Loaded(object sender, RoutedEventArgs e)
        {
            if (gridContent.Children.Count <= 0)
            {
                ProblemFlowDetailContent pc = new ProblemFlowDetailContent();
                gridContent.Children.Add(pc);
            }
        }

        /// <summary>
        /// 根据XAML字符串创建控件
        /// </summary>
        /// <param name="xamlControl"></param>
        public void CreateContentControl(string xamlControl)
        {
            UIElement ui;
            // A null or empty string falls back to the same default content that the Loaded
            // handler uses.
            if (xamlControl == string.Empty || xamlControl == null)
            {
                ui = new ProblemFlowDetailContent();
            }
            else
            {
                try
                {
                    // Malformed XAML makes the reader throw, and the exception reaches the caller.
                    // A root that is not a UIElement gives null, which leaves the grid as it is.
                    System.Xml.XmlReader xr = System.Xml.XmlReader.Create(new System.IO.StringReader(xamlControl));
                    ui = XamlReader.Load(xr) as UIElement;
                }
                catch (Exception err)
                {
                    throw err;
                }
            }

            if (ui != null)
            {
                UIElementCollection c = this.gridContent.Children;
                for (int i = 0; i < c.Count; i++)
                {
                    this.gridContent.Children.Remove(c[i]);
                }

                // SetXMLValue and GetXMLValue read Children[0], so they work on whatever control
                // sits first in the grid.
                this.gridContent.Children.Add(ui);
            }
        }

        public int SetXMLValue(string xmlValue)
        {
            // Always returns 0, including when the first child is not a UserControl and nothing is
            // filled.
            HygieneCommon common = new HygieneCommon();
            if (gridContent.Children.Count > 0)
            {
                UserControl uc = this.gridContent.Children[0] as UserControl;
                if (uc == null)
                {
                    return 0;
                }
                // Emptying first keeps values of a previously shown record out of fields the new
                // XML does not set. With no XML, defaults are applied instead.
                common.EmptyControlData(uc);
                if (xmlValue == null || xmlValue == string.Empty)
                {
                    common.SetDefaultValue(uc);
                }
                else
                {
                    common.SetControlXMLData(uc, xmlValue);
                }
            }

            return 0;
        }

        public string GetXMLValue()
        {
            HygieneCommon common = new HygieneCommon();
            // Needs at least one child in the grid, since an empty grid makes the indexer throw. A
            // child that is not a UserControl yields an empty string.
            UserControl uc = this.gridContent.Children[0] as UserControl;
            if (uc == null)
            {
                return string.Empty;
            }
            else
            {
                return common.GetControlXMLData(uc);
            }
        }
        
        private void txt_archive_operator_name_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space or F8 opens the staff picker. The box's text changes only when the popup
            // leaves a selected name, so closing without choosing keeps the old text.
            if (e.Key == Key.Space || e.Key == Key.F8)
            {
                string spelt = null;
                DatagridSpeltPopup dsp = new DatagridSpeltPopup(GlobalClass.LoginOrgID, "CACHE_SPELT_STAFF_DICT", spelt);
                PopupControl.ShowPopup("选择人员", dsp);

                if (dsp._selectedItemName.IsNotNull())
                {
                    this.txt_archive_operator_name.Text = dsp._selectedItemName;
                }
            }
        }

        private void txt_archive_operator_name_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click opens the same staff picker as the key handler and copies the chosen
            // name the same way.
            string spelt = null;
            DatagridSpeltPopup dsp = new DatagridSpeltPopup(GlobalClass.LoginOrgID, "CACHE_SPELT_STAFF_DICT", spelt);
            PopupControl.ShowPopup("选择人员", dsp);

            if (dsp._selectedItemName.IsNotNull())
            {
                this.txt_archive_operator_name.Text = dsp._selectedItemName;
            }
        }

        /// <summary>
        /// 设置专项档案数据
        /// </summary>
        /// <param name="dr"></param>
        public void SetSickArchive(DataRow dr)
        {
            // The row's XML is loaded into the content control before the row becomes the
            // DataContext.
            string strXMLValue = dr["FLOW_CONTENT"].ToString();
          
            SetXMLValue(strXMLValue);
            
            if (dr.RowState == DataRowState.Added)
            {
                // Only a row not yet saved gets these defaults. DataTable column lookup ignores
                // case when the name is unambiguous, so SaveArchive later writes the create fields
                // again with the save time.
                dr["archive_time"] = DateTime.Now;
                dr["archive_operator_name"] = GlobalClass.LoginStaffName;

                dr["create_time"] = DateTime.Now;
                dr["create_operator"] = GlobalClass.LoginStaffCode;
            }

            // Set after the defaults: a DataRow tells its bindings of no change, so the header
            // reads the row once, here.
            this.DataContext = dr;
        }

        #region IArchiveContrl 成员

        public void Init(DataRow drArchive)
        {
            // The row is stored even when null; the null case only skips filling the form.
            this._drArchive = drArchive;

            if (drArchive == null)
            {
                return;
            }

            SetSickArchive(drArchive);
        }

        public int SaveArchive()
        {
            // The form's current XML is written back first, so the saved row carries the latest
            // edits whichever branch follows.
            _drArchive["FLOW_CONTENT"] = GetXMLValue();

            if (_drArchive.RowState == DataRowState.Added)
            {
                // The sub number is one more than the highest sub number among the rows in the
                // table with the same problem_no, so the first entry for a problem gets 1 and an
                // entry added after a deletion never repeats a number still in use. The filter puts
                // the value in unquoted, so it only works for a numeric problem_no.
                _drArchive["FLOW_SUB_NO"] = _drArchive.Table.Compute("MAX(FLOW_SUB_NO)", "problem_no =" + _drArchive["problem_no"]).To<int>() + 1;
                _drArchive["CREATE_OPERATOR"] = GlobalClass.LoginStaffCode;
                _drArchive["CREATE_TIME"] = DateTime.Now;
            }
            else
            {
                _drArchive["MODIFY_OPERATOR"] = GlobalClass.LoginStaffCode;
                _drArchive["MODIFY_TIME"] = DateTime.Now;
            }

            // The whole table is sent, so any other pending changes in it go with this row.
            // Service errors reach the caller unwrapped, and the service's result is returned.
            return ServiceProxy<IServiceHygiene, int>.Create(x => x.SaveHealthArchive("ProblemDetailArchive",
                _drArchive.Table));
        }

        public int DeleteArchive()
        {
            if (Message.ConfirmYesNo("是否要删除该档案？", "删除档案确认") == MessageButtonResult.Yes)
            {
                // For a row already saved, Delete only marks it, so the table still holds it in a
                // deleted state when it goes to the service.
                _drArchive.Delete();
                ArchiveOperate archiveoperate = new ArchiveOperate();

                archiveoperate.DeleteArchive(_drArchive.Table);
                // Accepting after the service call removes the deleted row from the table and
                // clears the row states. It is skipped when the delete call throws.
                _drArchive.Table.AcceptChanges();//数据提交
                return 0;
            }
            // -1 means the user declined and the row is unchanged; 0 means the delete went
            // through.
            return -1;
        }

        public void PrintArchive()
        {
        }
        #endregion
    }
}
