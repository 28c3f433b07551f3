/*
 * Edits one resident health-check record held in a DataRow, whose MEDICAL_CONTENT column carries
 * the form's field values as XML. Init loads the row into the form controls through a
 * ControlFormCommon instance, and every control is looked up through it by name. SaveData
 * validates the form, writes it back into the same row and sends the row's whole table to the
 * hygiene service, keeping a positive returned key in NewMedicalNo. Weight and hip entries fill
 * the computed BMI and waist-to-hip fields. Init must run before saving or deleting, since both
 * read the stored row.
 */
namespace Beltezo.Solsabex.Client.HealthArchive
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;
    using Beltezo.Client.Common;
    using Beltezo.Client.Proxy;
    using Beltezo.Client.Toolkit;
    using Beltezo.Common;
    using Beltezo.Solsabex.Client.Common;
    using Beltezo.Solsabex.Contract;
    using System.Xml.Linq;
    using System.Linq;

    /// <summary>
    /// 居民健康体检
    /// </summary>
    public partial class HealthCheckRecord : UserControl, IArchiveContrl
    {
        private DataSet _dsMain = new DataSet();

        /// <summary>
        /// _drArchive
        /// </summary>
        private DataRow _drArchive;

        /// <summary>
        /// _formName
        /// </summary>
        private string _formName = "HealthCheckRecordInput";

        /// <summary>
        /// CFC
        /// </summary>
        private ControlFormCommon CFC = new ControlFormCommon();

        /// <summary>
        /// 构造函数
        /// </summary>
        public HealthCheckRecord()
        {
            this.InitializeComponent();
            // In the designer the constructor stops here, so no form layout is loaded and no
            // Loaded handler is attached.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                return;
            }

            // Builds the form from the layout named by _formName; every later GetFormControl
            // lookup depends on this having run.
            this.CFC.ReloadXaml(this, this._formName);
            this.Loaded += this.UserControl_Loaded;
        }

        /// <summary>
        /// 新生成的数据库主键
        /// </summary>
        public int NewMedicalNo { get; set; }

        /// <summary>
        /// UserControl_Loaded
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ((MySpeltTextBox)this.CFC.GetFormControl("MEDICAL_OPERATOR")).Focus();
            ((MyTextBox)this.CFC.GetFormControl("体重")).TextChanged += new TextChangedEventHandler(this.Body_HW_TextChangedEvent);
            ((MyTextBox)this.CFC.GetFormControl("臀围")).TextChanged += new TextChangedEventHandler(this.Body_BW_TextChangedEvent);

            ((MyComboBox)this.CFC.GetFormControl("入出院医疗机构1")).IsEditable = true;
            ((MyComboBox)this.CFC.GetFormControl("入出院医疗机构2")).IsEditable = true;
            ((MyComboBox)this.CFC.GetFormControl("建撤床机构1")).IsEditable = true;
            ((MyComboBox)this.CFC.GetFormControl("建撤床机构2")).IsEditable = true;
        }

        /// <summary>
        /// 计算BMI
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Body_HW_TextChangedEvent(object sender, TextChangedEventArgs e)
        {
            // BMI is weight in kg divided by the square of height in metres, with height typed in
            // centimetres: 170 and 65 give 65 / 2.89, about 22.49 before DoubleRound(2). It is
            // recomputed only when the weight text changes, since only that box is hooked in
            // UserControl_Loaded.
            double height, weight;
            double bmi = 0;
            if (((MyTextBox)this.CFC.GetFormControl("体重")).Text.IsNotNull())
            {
                height = ((MyTextBox)this.CFC.GetFormControl("身高")).Text.To<double>();
                weight = ((MyTextBox)this.CFC.GetFormControl("体重")).Text.To<double>();
                // If either value is zero or negative the BMI box is cleared, and its enabled
                // state is left as it was.
                if (height > 0 && weight > 0)
                {
                    height = height / 100;
                    height = height * height;
                    bmi = weight / height;
                    bmi = bmi.DoubleRound(2);
                    ((MyTextBox)this.CFC.GetFormControl("体质指数")).Text = bmi.ToString();
                    ((MyTextBox)this.CFC.GetFormControl("体质指数")).IsEnabled = false;
                }
                else
                {
                    ((MyTextBox)this.CFC.GetFormControl("体质指数")).Text = null;
                }
            }
        }

        /// <summary>
        /// 计算腹围臀围
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Body_BW_TextChangedEvent(object sender, TextChangedEventArgs e)
        {
            // Runs only when the hip text changes, e.g. waist 80 and hip 100 give a ratio of
            // 0.8.
            double waist, hip;
            double bw = 0;
            if (((MyTextBox)this.CFC.GetFormControl("臀围")).Text.IsNotNull())
            {
                waist = ((MyTextBox)this.CFC.GetFormControl("腰围")).Text.To<double>();
                hip = ((MyTextBox)this.CFC.GetFormControl("臀围")).Text.To<double>();
                // A zero or negative waist or hip clears the ratio instead of dividing, which also
                // avoids dividing by zero.
                if (waist > 0 && hip > 0)
                {
                    bw = waist / hip;
                    bw = bw.DoubleRound(2);
                    ((MyTextBox)this.CFC.GetFormControl("腰臀围比值")).Text = bw.ToString();
                    ((MyTextBox)this.CFC.GetFormControl("腰臀围比值")).IsEnabled = false;
                }
                else
                {
                    ((MyTextBox)this.CFC.GetFormControl("腰臀围比值")).Text = null;
                }
            }
        }

        /// <summary>
        /// SetSickArchive
        /// </summary>
        /// <param name="drArchive">drArchive</param>
        private void SetSickArchive(DataRow drArchive)
        {
            // All controls are cleared first so that nothing from a previously shown record
            // carries over into this one.
            this.CFC.EmptyControlValue();

            string strContent = null;

            strContent = drArchive["MEDICAL_CONTENT"].To<string>();
            // The record key goes into the MEDICAL_NO box before the XML content fills the other
            // fields.
            if (drArchive["MEDICAL_NO"] != null)
            {
                string strNo = drArchive["MEDICAL_NO"].ToString();
                ((MyTextBox)this.CFC.GetFormControl("MEDICAL_NO")).Text = strNo;
            }

            // Stored XML fills the controls; a row without content gets the form's default values
            // instead.
            if (strContent.IsNotNull())
            {
                this.CFC.SetControlXMLData(strContent);

                // After the XML is applied, the four institution combo boxes made editable in
                // UserControl_Loaded are revisited so that names typed by hand show as text.
                this.GetNodesValues(strContent, "入出院医疗机构1");
                this.GetNodesValues(strContent, "入出院医疗机构2");
                this.GetNodesValues(strContent, "建撤床机构1");
                this.GetNodesValues(strContent, "建撤床机构2");
            }
            else
            {
                this.CFC.SetControlDefaultValue();
            }
        }

        /// <summary>
        /// 根据医疗机构特殊处理界面中原医疗机构的Combox值
        /// </summary>
        /// <param name="xmlString">xmlString</param>
        /// <param name="nodeName">nodeName</param>
        private void GetNodesValues(string xmlString, string nodeName)
        {
            // Each call parses the XML again and visits every element with the given name at any
            // depth.
            XDocument xdoc = XDocument.Parse(xmlString);
            var nodes = from field in xdoc.Descendants(nodeName)
                        select field;
            string code;
            foreach (var node in nodes)
            {
                // Elements without attributes are skipped. When IsNull treats the first
                // attribute's value as empty, the entry has no code, so the element's text goes
                // straight into the combo box. If several elements match, the last of them wins.
                if (node.HasAttributes)
                {
                    code = node.FirstAttribute.Value;
                    if (code.IsNull())
                    {
                        ((MyComboBox)this.CFC.GetFormControl(nodeName)).Text = node.Value;
                    }
                }
            }
        }

        /// <summary>
        /// GetHealthCheckRecord
        /// </summary>
        /// <returns>bool</returns>
        private bool GetHealthCheckRecord()
        {
            try
            {
                DataRow drArchive = this._drArchive;
                // A missing or non-positive MEDICAL_NO marks a record that has never been saved.
                // Its content is rebuilt with an extra ORG_ID entry taken from the row's org_id
                // column, and no modify stamp is set.
                if (drArchive["MEDICAL_NO"] == DBNull.Value || drArchive["MEDICAL_NO"].To<double>() <= 0)
                {
                    // The return value is discarded here; the stored content comes from
                    // GetXMLDataAdded after ORG_ID has been added.
                    this.CFC.GetControlXMLData();
                    this.CFC.AddXMLData("ORG_ID", null, this._drArchive["org_id"].To<string>());
                    drArchive["MEDICAL_CONTENT"] = this.CFC.GetXMLDataAdded();
                }
                else
                {
                    // An existing record gets the current time and the logged-in staff code as its
                    // modifier, and its content is replaced with the form's XML.
                    drArchive["MODIFY_TIME"] = DateTime.Now;
                    drArchive["MODIFY_OPERATOR"] = GlobalClass.LoginStaffCode;
                    drArchive["MEDICAL_CONTENT"] = this.CFC.GetControlXMLData();
                }

                // Operator and check time are written for new and existing records alike.
                drArchive["MEDICAL_OPERATOR"] = ((MySpeltTextBox)this.CFC.GetFormControl("MEDICAL_OPERATOR")).TextValue;
                drArchive["MEDICAL_TIME"] = ((MyDatePicker)this.CFC.GetFormControl("MEDICAL_TIME")).ToString();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure while filling the row is shown in a message box and becomes false,
                // so SaveData then skips the service call.
                MessageBox.Show((ex.Message), "保存出错！", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        #region interface
        /// <summary>
        /// Save Data前检查数据
        /// </summary>
        /// <returns>int</returns>
        public int BeforeSaveCheck()
        {
            // Required fields are checked before numeric formats; the first failing check returns
            // -1, and the second check is then not run.
            if (this.CFC.CheckNull() < 0)
            {
                return -1;
            }

            if (this.CFC.CheckTextInputNumber() < 0)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        /// <returns>int</returns>
        public int SaveData()
        {
            // Stays -1 when filling the row fails, so that case reaches the caller as -1.
            int result = -1;
            try
            {
                // Failed validation returns -1 before the row is touched.
                if (this.BeforeSaveCheck() < 0)
                {
                    return -1;
                }

                if (this.GetHealthCheckRecord())
                {
                    // The whole table the row belongs to goes to the service together with the
                    // logged-in staff code, and the call's int result becomes this method's
                    // result.
                    result = ServiceProxy<IServiceHygiene, int>.Create(x =>
                    {
                        return x.UpdateHealthCheckRecord(GlobalClass.LoginStaffCode, this._drArchive.Table);
                    });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show((ex.Message), "保存出错！", MessageBoxButton.OK, MessageBoxImage.Error);
                return -1;
            }

            // Only a positive result is taken as the new key; zero or a negative value is returned
            // without changing NewMedicalNo.
            if (result > 0)
            {
                this.NewMedicalNo = result;
            }

            return result;
        }

        /// <summary>
        /// 打印表格
        /// </summary>
        public void PrintArchive()
        {
            if (Message.ConfirmYesNo("是否要打印居民健康体检?", "打印确认") == MessageButtonResult.Yes)
            {
                //// 打印
                System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
                // The grid is shifted to leave a page margin while printing. It is put back
                // whether printing goes ahead or the dialog is cancelled.
                this.gridContent.Margin = new System.Windows.Thickness(25, 20, 0, 0);

                bool? objResult = printDialog.ShowDialog();
                // Printing happens only when the dialog returned true; false or null skip it.
                if (objResult != null && (bool)objResult && objResult.HasValue)
                {
                    printDialog.PageRangeSelection = PageRangeSelection.AllPages;
                    printDialog.PrintVisual(this.gridContent, "打印居民健康体检");
                }
                this.gridContent.Margin = new System.Windows.Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="drArchive">drArchive</param>
        public void Init(System.Data.DataRow drArchive)
        {
            // The row is kept even when it is null, so SaveData and DeleteArchive later work on
            // whatever was passed here.
            this._drArchive = drArchive;
            if (drArchive == null)
            {
                this.CFC.EmptyControlValue();
            }
            else
            {
                this.SetSickArchive(drArchive);
            }
        }

        /// <summary>
        /// 保存档案
        /// </summary>
        /// <returns>int</returns>
        public int SaveArchive()
        {
            // Saving the archive follows the same path as SaveData, including validation and the
            // service call.
            return this.SaveData();
        }

        /// <summary>
        /// 删除档案
        /// </summary>
        /// <returns>int</returns>
        public int DeleteArchive()
        {
            if (Message.ConfirmYesNo("是否要删除该档案？", "删除档案确认") == MessageButtonResult.Yes)
            {
                // The row is marked deleted, the table holding that change goes to ArchiveOperate,
                // and AcceptChanges then removes the deleted row from the table.
                this._drArchive.Delete();
                ArchiveOperate AO = new ArchiveOperate();
                AO.DeleteArchive(this._drArchive.Table);
                this._drArchive.Table.AcceptChanges();

                // NewMedicalNo is kept only if a remaining row still carries that key. For
                // example, with NewMedicalNo 15 and remaining keys 12 and 13, it is reset to 0.
                var isCanReset = true;
                for (int i = 0; i < this._drArchive.Table.Rows.Count; i++)
                {
                    if (this.NewMedicalNo == this._drArchive.Table.Rows[i]["MEDICAL_NO"].To<int>())
                    {
                        isCanReset = false;
                        break;
                    }
                }
                if (isCanReset)
                {
                    this.NewMedicalNo = 0;
                }

                return 0;
            }
            else
            {
                // Declining the confirmation leaves the row untouched and returns -1.
                return -1;
            }
        }
        #endregion

    }
}
