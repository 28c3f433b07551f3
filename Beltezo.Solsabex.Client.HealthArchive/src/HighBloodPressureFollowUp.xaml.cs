/*
 * A WPF user control for filling in a high blood pressure patient follow-up record that is stored
 * in a single DataRow. SetData binds the row and fills the form, first from the XML held in
 * FOLLOWUP_CONTENT and then from the row's own columns. When the follow-up way is set to 1 on a
 * new row, clinic data fetched through IServiceHygiene fills in the blood pressure, up to four
 * drugs and the doctor. SaveData turns the form back into XML, validates it, writes the key
 * columns and sends the row's whole table to the service. SetData must run before either handler,
 * since both read _drArchive.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Data;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Client.Proxy;
using Beltezo.Solsabex.Contract;
using Beltezo.Client.Common;
using Beltezo.Client.Toolkit;
using Beltezo.Common;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// 高血压患者随访表
    /// </summary>
    public partial class HighBloodPressureFollowUp : UserControl
    {
        /// <summary>
        /// Form helper that every clear, default, XML load and save, and validation call goes
        /// through.
        /// </summary>
        Beltezo.Solsabex.Client.Common.ControlFormCommon CFC_Main = new Beltezo.Solsabex.Client.Common.ControlFormCommon();

        /// <summary>
        /// Row being edited: assigned by SetData, read by the selection handler, written by
        /// SaveData.
        /// </summary>
        private DataRow _drArchive;

        public HighBloodPressureFollowUp()
        {
            InitializeComponent();

            // Loads the named input layout into this control, so the FOLLOWUP_WAY hookup below
            // comes after it.
            this.CFC_Main.ReloadXaml(this, "HighBloodPressureFollowUpInput");

            FOLLOWUP_WAY.SelectionChanged += new SelectionChangedEventHandler(FOLLOWUP_WAY_SelectionChanged);
        }

        void FOLLOWUP_WAY_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clinic data is only pulled for value 1 on a row not yet saved, so reopening an
            // existing record never overwrites its fields.
            if (FOLLOWUP_WAY.SelectedValue.To<double>() == 1
               && this._drArchive.RowState == DataRowState.Added)
            {
                this.SetDispClinicInfo(_drArchive["sick_id"].To<double>());
            }
        }

        public void ResetData()
        {
            this.CFC_Main.EmptyControlValue();
        }

        /// <summary>
        /// 初始化就诊记录
        /// </summary>
        /// <param name="sickID"></param>
        public void SetDispClinicInfo(double sickID)
        {
            // The returned set holds a named flow-detail table for the blood pressure and, in its
            // first table, one row per prescribed drug.
            DataSet ds = Beltezo.Client.Proxy.ServiceProxy<IServiceHygiene, DataSet>.Create(
                (x) => { return x.GetSickPhysicInfo(GlobalClass.LoginOrgID, sickID); });

            if (ds.Tables["zyhygiene.hygiene_problem_flow_detail"].Rows.Count > 0
                && ds.Tables["zyhygiene.hygiene_problem_flow_detail"].Rows[0]["FLOW_CONTENT"].IsNotNull())
            {
                // FLOW_CONTENT is XML text, read by plain string search in GetXmlNode rather than
                // by an XML parser.
                string xmlStr = ds.Tables["zyhygiene.hygiene_problem_flow_detail"].Rows[0]["FLOW_CONTENT"].ToString();
                // The first stored pressure value (systolic) goes into 收缩压 and the second
                // (diastolic) into 舒张压.
                this.收缩压.Text = GetXmlNode(xmlStr, "<BLOOD_PRESSURE_FIRST>");
                this.舒张压.Text = GetXmlNode(xmlStr, "<BLOOD_PRESSURE_SECOND>");
            }

            if (ds.Tables[0].Rows.Count > 0)
            {
                // There are only four drug slots: row i fills slot i+1, and the break after the
                // fourth ignores any further rows.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    if (i == 0)
                    {
                        this.药物名称1.Text = ds.Tables[0].Rows[i]["item_name"].ToString();
                        this.次剂量1.Text = ds.Tables[0].Rows[i]["physic_dose"].ToString();
                        this.剂量单位1.Content = ds.Tables[0].Rows[i]["physic_dose_unit"].ToString();
                        this.频次1.Text = ds.Tables[0].Rows[i]["frequency"].ToString();
                    }
                    else if (i == 1)
                    {
                        this.药物名称2.Text = ds.Tables[0].Rows[i]["item_name"].ToString();
                        this.次剂量2.Text = ds.Tables[0].Rows[i]["physic_dose"].ToString();
                        this.剂量单位2.Content = ds.Tables[0].Rows[i]["physic_dose_unit"].ToString();
                        this.频次2.Text = ds.Tables[0].Rows[i]["frequency"].ToString();
                    }
                    else if (i == 2)
                    {
                        this.药物名称3.Text = ds.Tables[0].Rows[i]["item_name"].ToString();
                        this.次剂量3.Text = ds.Tables[0].Rows[i]["physic_dose"].ToString();
                        this.剂量单位3.Content = ds.Tables[0].Rows[i]["physic_dose_unit"].ToString();
                        this.频次3.Text = ds.Tables[0].Rows[i]["frequency"].ToString();
                    }
                    else if (i == 3)
                    {
                        this.药物名称4.Text = ds.Tables[0].Rows[i]["item_name"].ToString();
                        this.次剂量4.Text = ds.Tables[0].Rows[i]["physic_dose"].ToString();
                        this.剂量单位4.Content = ds.Tables[0].Rows[i]["physic_dose_unit"].ToString();
                        this.频次4.Text = ds.Tables[0].Rows[i]["frequency"].ToString();
                        break;
                    }
                }

                // A doctor already on the form is kept; otherwise the first drug row's
                // apply_operator is used.
                if (this.FOLLOWUP_DOCTOR.CodeValue.IsNull())
                {
                    this.FOLLOWUP_DOCTOR.CodeValue = ds.Tables[0].Rows[0]["apply_operator"].ToString();
                }
            }

            // Runs even when no drug rows came back, so the logged-in staff code is the last
            // fallback.
            if (this.FOLLOWUP_DOCTOR.CodeValue.IsNull())
            {
                this.FOLLOWUP_DOCTOR.CodeValue = GlobalClass.LoginStaffCode.ToString();
            }
        }

        /// <summary>
        /// 保存前的检查
        /// </summary>
        /// <returns></returns>

        public int BeforeSaveCheck()
        {
            // Both checks must pass: the first failing one returns -1 at once.
            if (this.CFC_Main.CheckNull() < 0) return -1;

            if (this.CFC_Main.CheckTextInputNumber() < 0) return -1;

            return 0;
        }

        /// <summary>
        /// 保存信息
        /// </summary>
        /// <returns></returns>
        public int SaveData()
        {
            string strXML = string.Empty;

            // The XML is built before validation, but nothing is written to the row unless the
            // checks pass.
            strXML = CFC_Main.GetControlXMLData();
            if (BeforeSaveCheck() < 0) return -1;

            _drArchive["FOLLOWUP_CONTENT"] = strXML;
            this._drArchive["FOLLOWUP_DOCTOR"] = ((MySpeltTextBox)CFC_Main.GetFormControl("FOLLOWUP_DOCTOR")).CodeValue.To<double>();
            this._drArchive["FOLLOWUP_TIME"] = ((MyDatePicker)CFC_Main.GetFormControl("FOLLOWUP_TIME")).SelectedDate;
            this._drArchive["FOLLOWUP_WAY"] = ((MyComboBox)CFC_Main.GetFormControl("FOLLOWUP_WAY")).SelectedValue.To<double>();

            //COMPLIANCE_STATE
            this._drArchive["COMPLIANCE_STATE"] = ((MyComboBox)CFC_Main.GetFormControl("COMPLIANCE_STATE")).SelectedValue.To<double>();

            //DRUG_STATE
            this._drArchive["DRUG_STATE"] = ((MyComboBox)CFC_Main.GetFormControl("DRUG_STATE")).SelectedValue.To<double>();

            // When no next date is picked, the column keeps whatever value the row already had.
            if (((MyDatePicker)CFC_Main.GetFormControl("FOLLOWUP_NEXTTIME")).SelectedDate.IsNotNull())
            {
                this._drArchive["FOLLOWUP_NEXTTIME"] = ((MyDatePicker)CFC_Main.GetFormControl("FOLLOWUP_NEXTTIME")).SelectedDate;
            }

            // A new row records the creator and an existing row records the modifier, so only one
            // of the two columns changes per save.
            if (this._drArchive.RowState == DataRowState.Added)
            {
                this._drArchive["CREATE_OPERATOR"] = GlobalClass.LoginStaffCode;
            }
            else
            {
                this._drArchive["MODIFY_OPERATOR"] = GlobalClass.LoginStaffCode;
            }

            try
            {
                int intReturn = -1;

                //进行保存服务类

                intReturn = Beltezo.Client.Proxy.ServiceProxy<IServiceHygiene, int>.Create(
                        (x) => { return x.SaveHealthArchive("FollowUpArchive", this._drArchive.Table); });

                // The service signals failure with -1; any other value is passed back to the
                // caller.
                if (intReturn == -1)
                {
                    Message.Error("信息保存失败！");
                    return -1;
                }
                else
                {
                    return intReturn;
                }


            }
            catch (System.Exception ex)
            {
                // Any service exception is rethrown with the failure text prefixed to its message.
                throw new BeltezoException("信息保存失败！" + ex.Message);
            }

        }

        /// <summary>
        /// 档案打印
        /// </summary>
        public void PrintArchive()
        {
           
        }

        #region  设置控件的数据内容
        /// <summary>
        /// 设置控件的数据内容
        /// </summary>
        /// <param name="drArchive"></param>
        public void SetData(DataRow drArchive)
        {
            // Assigned before any control is touched, because setting FOLLOWUP_WAY below can raise
            // the selection handler, which reads this row.
            _drArchive = drArchive;
            this.CFC_Main.EmptyControlValue();
            string strData = null;
             strData = drArchive["FOLLOWUP_CONTENT"].ToString();
            if (strData.Trim().Length > 0)
            {
                // The saved form XML is applied first, and the row's columns below are layered
                // over it.
                CFC_Main.SetControlXMLData(strData);
            }
            else
            {
                this.CFC_Main.SetControlDefaultValue();
            }

            // The row's columns as XML override same-named controls, so the columns, not
            // FOLLOWUP_CONTENT, decide those fields.
            string strXml = new MyXMLEdit().CDataTableToXml(drArchive);
            if (strXml.Trim().Length > 0)
            {
                // The combo boxes and the next-date picker are set directly from the row after the
                // bulk load.
                this.CFC_Main.SetControlXMLData(strXml);
                ((MyComboBox)CFC_Main.GetFormControl("COMPLIANCE_STATE")).SelectedValue = drArchive["COMPLIANCE_STATE"];
                ((MyComboBox)CFC_Main.GetFormControl("FOLLOWUP_WAY")).SelectedValue = drArchive["FOLLOWUP_WAY"];
                // A missing next date shows today's date rather than an empty picker.
                if (drArchive["FOLLOWUP_NEXTTIME"].IsNull())
                {
                    ((MyDatePicker)CFC_Main.GetFormControl("FOLLOWUP_NEXTTIME")).SelectedDate = DateTime.Now;
                }
                else
                {
                    ((MyDatePicker)CFC_Main.GetFormControl("FOLLOWUP_NEXTTIME")).SelectedDate = DateTime.Parse(drArchive["FOLLOWUP_NEXTTIME"].ToString());
                }
                ((MyComboBox)CFC_Main.GetFormControl("DRUG_STATE")).SelectedValue = drArchive["DRUG_STATE"];

            }
            else
            {
                // Reached only when the row converts to empty XML, in which case defaults replace
                // anything loaded from FOLLOWUP_CONTENT.
                this.CFC_Main.SetControlDefaultValue();
            }
        }
        #endregion

        /// <summary>
        /// Returns the text between the first opening tag and the first matching closing tag. For
        /// example, with node "&lt;A&gt;" and "&lt;A&gt;12&lt;/A&gt;", the start is 0+3=3 and the
        /// length is 5-0-3=2, giving "12".
        /// </summary>
        private string GetXmlNode(string xmlString, string node)
        {
            // Builds the closing tag by putting "</" in front of everything after the first
            // character, so node must begin with "<".
            string endNode = "</" + node.Substring(1);
            if (xmlString.IndexOf(node) < 0)
            {
                return string.Empty;
            }
            // The closing tag must come after the opening one. If it is absent, IndexOf returns
            // -1, the length is negative and Substring throws.
            return xmlString.Substring(xmlString.IndexOf(node) + node.Length,
                   xmlString.IndexOf(endNode) - xmlString.IndexOf(node) - node.Length);
        }
    }
}
