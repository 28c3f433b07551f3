/*
 * Edits one self-care ability assessment row as a WPF user control. Init stores the DataRow and
 * fills the form through ControlFormCommon, using the row's XML content or, without it, default
 * values. Assess_Click adds up the per-item scores from the checked options into the total score
 * box. SaveArchive first writes the form back into the stored row through GetSelfAssessRecord,
 * then sends the row's whole table to the service. DeleteArchive marks the row deleted after
 * confirmation and hands the table on, so Init must run before saving or deleting.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Beltezo.Client.Toolkit;
using Beltezo.Common;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Solsabex.Contract;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// 中老年人自理能力评估表
    /// </summary>
    public partial class SelfAssessRecord : UserControl,IArchiveContrl
    {
        #region 成员
        /// <summary>
        /// Holds the form's controls once ReloadXaml has run, and every later read or write of
        /// control values goes through it.
        /// </summary>
        ControlFormCommon CFC = new ControlFormCommon();
        /// <summary>
        /// Set by Init and null until then; saving and deleting both work on this row and its
        /// table.
        /// </summary>
        DataRow _drArchive = null;
        #endregion

        #region 事件处理
        public SelfAssessRecord()
        {
            InitializeComponent();
            // In the designer the control stops here, before the form layout is loaded.
            if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
                return;
            // Loads the "SickSelfAssessInput" layout into CFC, which the GetFormControl lookups
            // below depend on.
            CFC.ReloadXaml(this, "SickSelfAssessInput");
        }

        /// <summary>
        /// 自动评估
        /// </summary>
        private void Assess_Click(object sender, RoutedEventArgs e)
        {
            // Each item starts at 0, so an item with no option checked adds nothing to the total.
            int JC = 0, SX = 0, CY = 0, RC = 0, HD = 0;
            // Options are tested in order and the first checked one wins; for this item the first
            // two options both score 0.
            if (JCDLWC.IsChecked == true || JCQDYL.IsChecked == true) JC = 0;
            else if (JCZDYL.IsChecked == true) JC = 3;
            else if (JCBNZL.IsChecked == true) JC = 5;

            if (SXDLWC.IsChecked == true) SX = 0;
            else if (SXQDYL.IsChecked == true) SX = 1;
            else if (SXZDYL.IsChecked == true) SX = 3;
            else if (SXBNZL.IsChecked == true) SX = 7;

            if (CYDLWC.IsChecked == true || CYQDYL.IsChecked == true) CY = 0;
            else if (CYZDYL.IsChecked == true) CY = 3;
            else if (CYBNZL.IsChecked == true) CY = 5;


            if (RCDLWC.IsChecked == true) RC = 0;
            else if (RCQDYL.IsChecked == true) RC = 1;
            else if (RCZDYL.IsChecked == true) RC = 5;
            else if (RCBNZL.IsChecked == true) RC = 10;

            if (HDDLWC.IsChecked == true) HD = 0;
            else if (HDQDYL.IsChecked == true) HD = 1;
            else if (HDZDYL.IsChecked == true) HD = 5;
            else if (HDBNZL.IsChecked == true) HD = 10;

            // Example: JCZDYL 3 + SXBNZL 7 + CYDLWC 0 + RCQDYL 1 + HDZDYL 5 gives 16.
            this.LRSHZLPF.Text = (JC + SX + CY + RC + HD).ToString();
        }
        #endregion enb 事件处理
        #region 方法
        /// <summary>
        ///  设置中老年人自理能力评估表赋值
        /// </summary>
        /// <param name="drArchive"></param>
        private void SetSickArchive(DataRow drArchive)
        {
            // Clears the previous row's values first, so no field carries over when a new row is
            // shown.
            CFC.EmptyControlValue();
            string assessContent = null;
            assessContent = drArchive["ASSESS_CONTENT"].To<string>();
            if (drArchive["ASSESS_NO"] != null)
            {
                string assessNo = drArchive["ASSESS_NO"].ToString();
                (CFC.GetFormControl("ASSESS_NO") as MyTextBox).Text = assessNo;
                (CFC.GetFormControl("ASSESS_OPERATOR") as MySpeltTextBox).TextValue = drArchive["ASSESS_OPERATOR"].ToString();
            }
            // Saved XML content fills the controls; a row with no content gets the form's default
            // values instead.
            if (assessContent.IsNotNull()) CFC.SetControlXMLData(assessContent);
            else CFC.SetControlDefaultValue();
        }

        /// <summary>
        /// 保存前检查数据
        /// </summary>
        /// <returns></returns>
        private bool BeforeSaveCheck()
        {
            return true;
        }

        /// <summary>
        ///  获取中老年人自理能力评估表内容
        /// </summary>
        /// <returns></returns>
        private bool GetSelfAssessRecord()
        {
            try
            {
                DataRow SickArchive = this._drArchive;
                // A missing or non-positive number counts as a new record, whose content gets the
                // row's org_id added as ORG_ID; an existing record gets a modify time and operator
                // instead.
                if (SickArchive["ASSESS_NO"] == DBNull.Value || SickArchive["ASSESS_NO"].To<double>() <= 0)
                {
                    CFC.GetControlXMLData();
                    CFC.AddXMLData("ORG_ID", null, _drArchive["org_id"].To<string>());//获取机构id
                    SickArchive["ASSESS_CONTENT"] = CFC.GetXMLDataAdded();
                }
                else
                {
                    SickArchive["MODIFY_TIME"] = System.DateTime.Now;
                    SickArchive["MODIFY_OPERATOR"] = GlobalClass.LoginStaffCode;
                    SickArchive["ASSESS_CONTENT"] = CFC.GetControlXMLData();
                }
                SickArchive["ASSESS_OPERATOR"] = (CFC.GetFormControl("ASSESS_OPERATOR") as MySpeltTextBox).TextValue;
                SickArchive["ASSESS_TIME"] = (CFC.GetFormControl("ASSESS_TIME") as MyDatePicker).ToString();
                return true;
            }
            catch (Exception ex)
            {
                // Returning false makes SaveArchive skip the service call and return -1.
                MessageBox.Show(ex.Message, "保存出错！", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// 初始化卡片
        /// </summary>
        /// <param name="drArchive"></param>
        public void Init(DataRow drArchive)
        {
            _drArchive = drArchive;
            // With no row the form is only cleared.
            if (drArchive == null)
            {
                CFC.EmptyControlValue();
                return;
            }
            SetSickArchive(drArchive);
        }

        /// <summary>
        /// 保存档案
        /// </summary>
        /// <returns></returns>
        public int SaveArchive()
        {
            // Stays -1 unless filling the row succeeds; after that it is whatever the service
            // returns.
            int Result = -1;
            try
            {
                if (GetSelfAssessRecord())
                {
                    // Sends the whole table that holds the row, not the single row.
                    Result = Beltezo.Client.Proxy.ServiceProxy<IServiceHygiene, int>.Create(x => x.UpdateSelfAssessInfo(GlobalClass.LoginStaffCode, _drArchive.Table));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "保存出错！", MessageBoxButton.OK, MessageBoxImage.Error);
                return -1;
            } return Result;
        }

        /// <summary>
        /// 删除档案
        /// </summary>
        /// <returns></returns>
        public int DeleteArchive()
        {
            // Returns 0 only when the answer is yes; any other answer leaves the row
            // untouched and returns -1.
            if (Beltezo.Client.Common.Message.ConfirmYesNo("是否要删除该档案？", "删除档案确认") == Beltezo.Client.Common.MessageButtonResult.Yes)
            {
                // Marks the row deleted before the table is passed to ArchiveOperate, so the
                // deletion is part of what it receives.
                _drArchive.Delete();
                ArchiveOperate ao = new ArchiveOperate();
                ao.DeleteArchive(_drArchive.Table);
                // Committing after the delete call removes the deleted row from the local table.
                _drArchive.Table.AcceptChanges();
                return 0;
            }
            return -1;
        }

        public void PrintArchive()
        {
            
        }
        #endregion  end 方法
    }
}
