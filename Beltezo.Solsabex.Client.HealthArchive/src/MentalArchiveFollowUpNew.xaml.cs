/*
 * Edits one follow-up record held in a DataRow, storing the form's fields as XML in its
 * FOLLOWUP_CONTENT column. Init binds the row and fills the form through the shared
 * ControlFormCommon helper. SaveArchive writes the form back into the row and sends the row's
 * whole table to the hygiene service. DeleteArchive removes the row after the user confirms.
 * NewMentalNo keeps the number from the last successful save and is cleared once no remaining row
 * carries it.
 */
#pragma warning disable 1591

namespace Beltezo.Solsabex.Client.HealthArchive {
    using System;
    using System.Data;
    using System.Windows;
    using Beltezo.Client.Common;
    using Beltezo.Common;
    using Beltezo.Solsabex.Client.Common;
    using Beltezo.Solsabex.Contract;
    
    
    /// <summary>
    /// MentalArchiveFollowUpNew.xaml 的交互逻辑
    /// </summary>
    public partial class MentalArchiveFollowUpNew : System.Windows.Controls.UserControl, IArchiveContrl, System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// The row being edited, set by Init and possibly null; save writes into it and sends its
        /// Table, delete removes it from that Table.
        /// </summary>
        private System.Data.DataRow _drArchive;
        
        /// <summary>
        /// 保存成功后返回的随访编号
        /// </summary>
        public int NewMentalNo { get; set; }
        
        /// <summary>
        /// Shared helper that loads the form layout and reads and writes control values as XML for
        /// every method here.
        /// </summary>
        private ControlFormCommon cfc = new ControlFormCommon();
        
        public MentalArchiveFollowUpNew() {
            this.InitializeComponent();

            // 前台界面初始化工作.放在此处，可以用WPF工具查看效果
            if ((bool)System.ComponentModel.DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(System.Windows.DependencyObject)).DefaultValue) {
                return;
            }
            // Loads the named input layout into this control; skipped in the designer, which shows
            // only the XAML.
            this.cfc.ReloadXaml(this, "MentalArchiveFollowUpNewInput");
        }
        
        /// <summary>
        /// 保存精神病随访记录
        /// </summary>
        /// <returns>0 成功，小于0 失败</returns>
        public int SaveMentalFollowUpRecord() {
            string xmlData = this.cfc.GetControlXMLData();

            // 将界面数据检查是否完整，如果不完整，
            // Without a row (Init was given null) there is nothing to save the form into.
            if (this.cfc.CheckNull() < 0 || this._drArchive == null) {
                return -1;
            }

            // A new (Added) row gets status 1 and the creating operator; an existing row gets the
            // modifying operator and current time instead; both get content, date and doctor.
            if (this._drArchive.RowState == DataRowState.Added) {
                this._drArchive["FOLLOWUP_STATUS"] = 1D;

                this._drArchive["CREATE_OPERATOR"] = GlobalClass.LoginStaffCode;

                this._drArchive["FOLLOWUP_CONTENT"] = xmlData;
                this._drArchive["FOLLOWUP_TIME"] = ((Microsoft.Windows.Controls.DatePicker)this.cfc.GetFormControl("FOLLOWUP_TIME")).SelectedDate;
                this._drArchive["FOLLOWUP_DOCTOR"] = ((Beltezo.Client.Toolkit.MySpeltTextBox)this.cfc.GetFormControl("FOLLOWUP_DOCTOR")).CodeValue.To<double>();
            }
            else {
                this._drArchive["FOLLOWUP_CONTENT"] = xmlData;

                this._drArchive["MODIFY_OPERATOR"] = GlobalClass.LoginStaffCode;
                this._drArchive["MODIFY_TIME"] = DateTime.Now;

                this._drArchive["FOLLOWUP_TIME"] = ((Microsoft.Windows.Controls.DatePicker)this.cfc.GetFormControl("FOLLOWUP_TIME")).SelectedDate;
                this._drArchive["FOLLOWUP_DOCTOR"] = ((Beltezo.Client.Toolkit.MySpeltTextBox)this.cfc.GetFormControl("FOLLOWUP_DOCTOR")).CodeValue.To<double>();
            }

            try 
            {
                int result = Beltezo.Client.Proxy.ServiceProxy<IServiceHygiene, int>.Create(delegate(IServiceHygiene x) {
                    // The whole table is sent, so any other pending changes in it are saved along
                    // with this row.
                    return x.SaveHealthArchive("MentalFollowUpArchive", this._drArchive.Table);
                });
                
                // Only a positive result becomes NewMentalNo (e.g. 57 sets it to 57); zero or
                // negative results are returned without changing it.
                if (result > 0) 
                {
                    this.NewMentalNo = result;
                }

                return result;
            }
            catch (Exception exc) 
            {
                // Service failures are shown to the user and reported as -1, the same code as a
                // failed check.
                System.Windows.MessageBox.Show(exc.Message, "保存出错！", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return -1;
            }
        }

        /// <summary>
        /// 界面赋值
        /// </summary>
        /// <param name="drArchive"></param>
        private void SetSickArchive(DataRow drArchive) {
            // Clearing first means nothing from a previously shown row remains before the new
            // values are loaded.
            this.cfc.EmptyControlValue();

            string xmlData = null;

            xmlData = drArchive["FOLLOWUP_CONTENT"].To<string>();

            if (xmlData.IsNotNull()) {
                this.cfc.SetControlXMLData(xmlData);
            }
            else {
                this.cfc.SetControlDefaultValue();
            }
        }

        /// <summary>
        /// 打印
        /// </summary>
        public void PrintArchive() {
        }

        /// <summary>
        /// 加载界面数据
        /// </summary>
        /// <param name="drArchive"></param>
        public void Init(DataRow drArchive) {
            // The row is kept even when null, which makes later saves and deletes return -1.
            this._drArchive = drArchive;

            if (drArchive == null) {
                this.cfc.EmptyControlValue();
            }
            else {
                this.SetSickArchive(drArchive);
            }
        }

        /// <summary>
        /// 保存信息
        /// </summary>
        /// <returns></returns>
        public int SaveArchive() {
            return this.SaveMentalFollowUpRecord();
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <returns></returns>
        public int DeleteArchive() {
            // Without a row (Init was given null) there is nothing to delete.
            if (this._drArchive != null && Message.ConfirmYesNo("是否要删除该档案？", "删除档案确认") == MessageButtonResult.Yes) {
                // The table is passed to ArchiveOperate while the row is still in it marked
                // Deleted; only then does AcceptChanges drop it.
                this._drArchive.Delete();

                ArchiveOperate operate = new ArchiveOperate();
                operate.DeleteArchive(this._drArchive.Table);

                this._drArchive.Table.AcceptChanges();

                // 删除最后一行需特殊处理
                bool isLast = true;
                // This runs after AcceptChanges because reading a row still marked Deleted would
                // throw. Example: NewMentalNo 12 with remaining numbers 10 and 11 leaves isLast
                // true, so it becomes 0.
                for (int i = 0; i < this._drArchive.Table.Rows.Count; i++) {
                    if (this.NewMentalNo == this._drArchive.Table.Rows[i]["FOLLOWUP_NO"].To<int>()) {
                        isLast = false;
                        break;
                    }
                }

                if (isLast) {
                    this.NewMentalNo = 0;
                }

                return 0;
            }
            else {
                return -1;
            }
        }
    }
}

#pragma warning restore 1591
