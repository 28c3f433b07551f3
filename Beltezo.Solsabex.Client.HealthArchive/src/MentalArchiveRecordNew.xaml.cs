/*
 * Edits a mental patient archive record whose form contents are stored as XML in the
 * MENTAL_CONTENT column of a DataRow. Init must be called first: it keeps the row that save,
 * delete and print then act on, and fills the form through the shared ControlFormCommon helper.
 * Saving turns the controls back into XML, stamps creator or modifier fields by row state and
 * passes the row's table to the hygiene service.
 */
using System;
using System.Windows.Controls;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Client.Toolkit;
using Beltezo.Common;
using System.Data;
using Beltezo.Client.Proxy;
using Beltezo.Solsabex.Contract;
using Beltezo.Client.Common;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// MentalArchiveRecordNew.xaml 的交互逻辑
    /// </summary>
    public partial class MentalArchiveRecordNew : UserControl, IArchiveContrl
    {
        #region 私有变量
        /// <summary>
        /// Bound to this control by ReloadXaml; every clear, fill, check and XML call goes through
        /// it.
        /// </summary>
        private ControlFormCommon cfc = new ControlFormCommon();
        /// <summary>
        /// Set by Init; save and delete read it.
        /// </summary>
        private DataRow _drArchive = null;
        #endregion

        public MentalArchiveRecordNew()
        {
            this.InitializeComponent();
            // In the designer the constructor stops here, so the form layout is loaded only at run
            // time.
            if ((bool)System.ComponentModel.DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(System.Windows.DependencyObject)).DefaultValue)
                return;
            cfc.ReloadXaml(this, "MentalArchiveRecordInput");
        }

        #region 加载、保存
        /// <summary>
        /// 加载精神病人记录
        /// </summary>
        public void LoadMentalArchiveRecord(DataRow drMentalArchiveRecord)
        {
            // Values from an earlier record are cleared before the new record is applied.
            cfc.EmptyControlValue();

            string strMentalArchive = drMentalArchiveRecord["MENTAL_CONTENT"].ToString();
            // When the column holds no XML, the form gets its default values instead.
            if (strMentalArchive.IsNotNull())
            {
                cfc.SetControlXMLData(strMentalArchive);
            }
            else
            {
                cfc.SetControlDefaultValue();
            }
        }

        /// <summary>
        /// 保存精神病人记录
        /// </summary>
        public int SaveMentalArchiveRecord()
        {
            string strContent = cfc.GetControlXMLData();
            // The XML is read before the check; a negative result returns -1 and leaves the row
            // untouched.
            if (cfc.CheckNull() < 0)
            {
                return -1;
            }
            DataRow drArchive = _drArchive;
            // Added rows get creator fields and ARCHIVE_TIME; other rows get modifier fields only.
            if (drArchive.RowState == DataRowState.Added)
            {
                drArchive["MENTAL_CONTENT"] = strContent;
                drArchive["CREATE_OPERATOR"] = GlobalClass.LoginStaffCode;
                drArchive["CREATE_TIME"] = DateTime.Now;
                drArchive["ARCHIVE_TIME"] = DateTime.Now;
            }
            else
            {
                drArchive["MENTAL_CONTENT"] = strContent;
                drArchive["MODIFY_OPERATOR"] = GlobalClass.LoginStaffCode;
                drArchive["MODIFY_TIME"] = DateTime.Now;
            }
            try
            {
                // The row's whole DataTable is passed, and the service's result is returned.
                return ServiceProxy<IServiceHygiene, int>.Create(service => service.SaveHealthArchive("MentalArchive", _drArchive.Table));
            }
            catch (Exception ex)
            {
                // The row keeps its new values even though the save failed.
                System.Windows.MessageBox.Show(ex.Message, "保存出错！", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return -1;
            }
        }
        #endregion

        #region IArchiveContrl 成员

        public void Init(DataRow drArchive)
        {
            _drArchive = drArchive;
            // A null row only clears the form.
            if (drArchive == null)
            {
                cfc.EmptyControlValue();
                return;
            }
            LoadMentalArchiveRecord(drArchive);

        }

        public int SaveArchive()
        {
            return SaveMentalArchiveRecord();
        }

        public int DeleteArchive()
        {
            if (Message.ConfirmYesNo("是否要删除该档案？", "删除档案确认") == MessageButtonResult.Yes)
            {
                // The row is marked deleted before the table goes to ArchiveOperate; AcceptChanges
                // afterwards drops it from the table.
                _drArchive.Delete();
                ArchiveOperate dal = new ArchiveOperate();
                dal.DeleteArchive(_drArchive.Table);
                _drArchive.Table.AcceptChanges();
                return 0;
            }
            else
            {
                return -1;
            }
        }

        public void PrintArchive()
        {
            if (Message.ConfirmYesNo("是否新增精神病人记录?", "打印确认") != MessageButtonResult.Yes)
            {
                return;
            }
            System.Windows.Controls.PrintDialog dlg = new System.Windows.Controls.PrintDialog();
            // A temporary margin for the printed page, reset after the dialog whether or not
            // printing happened.
            gridContent.Margin = new System.Windows.Thickness(25, 20, 0, 0);
            if (dlg.ShowDialog() == true)
            {
                dlg.PageRangeSelection = System.Windows.Controls.PageRangeSelection.AllPages;
                dlg.PrintVisual(this.gridContent, "打印新增精神病人记录");
            }
            gridContent.Margin = new System.Windows.Thickness(0, 0, 0, 0);
        }
        #endregion
    }
}
