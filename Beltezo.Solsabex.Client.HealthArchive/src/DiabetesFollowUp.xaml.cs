/*
 * Backs a WPF form for one diabetes follow-up record. CFC_Main loads the controls from the
 * "DiabetesFollowUpInput" layout and moves their values to and from XML. SetData has to run first,
 * because it stores the row that the follow-up-way handler and SaveData use; it fills the form
 * from the row's FOLLOWUP_CONTENT XML and from the row's own columns. When a new row's follow-up
 * way is switched to 1, SetDispClinicInfo fetches the patient's readings and drugs from the
 * hygiene service to prefill fields. SaveData validates the form, writes the XML and chosen values
 * into the row and sends the row's table to the service.
 */
using System;
using System.Data;
using System.Windows.Controls;
using Beltezo.Common;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Solsabex.Contract;
using Beltezo.Client.Common;
using Beltezo.Client.Proxy;
using Beltezo.Client.Toolkit;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// DiabetesFollowUp.xaml 的交互逻辑
    /// </summary>
    public partial class DiabetesFollowUp : UserControl
    {
        /// <summary>
        /// Shared by every method here: it holds the controls loaded by ReloadXaml, finds them by
        /// name, runs the null and numeric checks, and reads and writes the form XML.
        /// </summary>
        ControlFormCommon CFC_Main = new ControlFormCommon();
        /// <summary>
        /// Set by SetData and null until then, so the selection handler and SaveData depend on
        /// SetData having run.
        /// </summary>
        private DataRow _drArchive;

        public DiabetesFollowUp()
        {
            InitializeComponent();
            CFC_Main.ReloadXaml(this, "DiabetesFollowUpInput");

            this.FOLLOWUP_WAY.SelectionChanged += FOLLOWUP_WAY_SelectionChanged;
        }

        private void FOLLOWUP_WAY_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Prefill runs only for value 1 on a row still in the Added state, so changing the way
            // on an already saved follow-up never overwrites its fields with service data.
            if (this.FOLLOWUP_WAY.SelectedValue.To<double>() == 1 &&
                _drArchive.RowState == DataRowState.Added)
            {
                this.SetDispClinicInfo(_drArchive["sick_id"].To<double>());
            }
        }
        /// <summary>
        /// Readings come from row 0 of the problem-flow table's FLOW_CONTENT, and the doctor and up
        /// to four drugs come from table 0 of the same data set.
        /// </summary>
        public void SetDispClinicInfo(double sickID)
        {
            DataSet dsUser = new DataSet();
            double dItemCode = 0;
            // The returned data set is expected to hold a table named
            // zyhygiene.hygiene_problem_flow_detail and a table at index 0.
            dsUser = ServiceProxy<IServiceHygiene, DataSet>.Create(x => x.GetSickPhysicInfo(GlobalClass.LoginOrgID, sickID));
            if (dsUser.Tables["zyhygiene.hygiene_problem_flow_detail"].Rows.Count > 0 && dsUser.Tables["zyhygiene.hygiene_problem_flow_detail"].Rows[0]["FLOW_CONTENT"].IsNotNull())
            {
                string strFLOW_CONTENT = dsUser.Tables["zyhygiene.hygiene_problem_flow_detail"].Rows[0]["FLOW_CONTENT"].ToString();
                // The FIRST (systolic) reading goes to 收缩压 and the SECOND (diastolic) to 舒张压.
                this.收缩压.Text = GetXmlNode(strFLOW_CONTENT, "<BLOOD_PRESSURE_FIRST>");
                this.舒张压.Text = GetXmlNode(strFLOW_CONTENT, "<BLOOD_PRESSURE_SECOND>");
                // GetXmlNode returns an empty string when a tag is absent, so a missing reading
                // empties its field instead of keeping the old text.
                this.空腹血糖值.Text = GetXmlNode(strFLOW_CONTENT, "<BS_FPG>");
            }            
            //取提交后的药物，有胰岛素显示在胰岛素栏位，没有显示在药物名称1，2，3的第一个，没有则显示3个
            if (dsUser.Tables[0].Rows.Count > 0)
            {                
               
                // The doctor is taken from the first drug row; if that gives nothing, the check at
                // the end falls back to the logged-in staff code.
                FOLLOWUP_DOCTOR.CodeValue = dsUser.Tables[0].Rows[0]["apply_operator"].ToString();
                for (int cuIndex = 0; cuIndex < dsUser.Tables[0].Rows.Count; cuIndex ++)
                {
                    // Only the first row whose class_name contains 胰岛素 fills slot 4; its item_code
                    // is kept so that this row is left out of slots 1 to 3.
                    if (dsUser.Tables[0].Rows[cuIndex]["class_name"].ToString().IndexOf("胰岛素") > -1)
                    {                        
                        this.药物名称4.Text = dsUser.Tables[0].Rows[cuIndex]["item_name"].ToString();
                        this.次剂量4.Text = dsUser.Tables[0].Rows[cuIndex]["physic_dose"].ToString();
                        this.剂量单位4.Content = dsUser.Tables[0].Rows[cuIndex]["physic_dose_unit"].ToString();
                        this.频次4.Text = dsUser.Tables[0].Rows[cuIndex]["frequency"].ToString();
                        dItemCode = dsUser.Tables[0].Rows[cuIndex]["item_code"].To<double>();
                        break;
                    }
                }
                // dItemCode stays 0 when no row matched, or when the matched code converts to 0;
                // in both cases all rows go to slots 1 to 3.
                if (dItemCode > 0)
                {
                    // The filter works on item_code, so other rows sharing that code are dropped
                    // too. Example: codes 5 (matched), 7, 9, 11, 13 give drs 7, 9, 11, 13; slots 1
                    // to 3 get 7, 9, 11, and 13 is not shown because of the break.
                    DataRow[] drs = dsUser.Tables[0].Select("item_code <> " + dItemCode);
                    for (int dritem = 0; dritem < drs.Length; dritem++)
                    {
                        if (dritem == 0)
                        {
                            this.药物名称1.Text = drs[dritem]["item_name"].ToString();
                            this.次剂量1.Text = drs[dritem]["physic_dose"].ToString();
                            this.剂量单位1.Content = drs[dritem]["physic_dose_unit"].ToString();
                            this.频次1.Text = drs[dritem]["frequency"].ToString();
                        }
                        else if (dritem == 1)
                        {
                            this.药物名称2.Text = drs[dritem]["item_name"].ToString();
                            this.次剂量2.Text = drs[dritem]["physic_dose"].ToString();
                            this.剂量单位2.Content = drs[dritem]["physic_dose_unit"].ToString();
                            this.频次2.Text = drs[dritem]["frequency"].ToString();
                        }
                        else if (dritem == 2)
                        {
                            this.药物名称3.Text = drs[dritem]["item_name"].ToString();
                            this.次剂量3.Text = drs[dritem]["physic_dose"].ToString();
                            this.剂量单位3.Content = drs[dritem]["physic_dose_unit"].ToString();
                            this.频次3.Text = drs[dritem]["frequency"].ToString();
                            break;
                        }
                    }
                }
                else
                {
                    // With no matched row, the first three rows in table order fill slots 1 to 3,
                    // any further rows are not shown, and slot 4 keeps whatever it held.
                    for (int drcount = 0; drcount < dsUser.Tables[0].Rows.Count; drcount++)
                    {
                        if (drcount == 0)
                        {
                            this.药物名称1.Text = dsUser.Tables[0].Rows[drcount]["item_name"].ToString();
                            this.次剂量1.Text = dsUser.Tables[0].Rows[drcount]["physic_dose"].ToString();
                            this.剂量单位1.Content = dsUser.Tables[0].Rows[drcount]["physic_dose_unit"].ToString();
                            this.频次1.Text = dsUser.Tables[0].Rows[drcount]["frequency"].ToString();
                        }
                        else if (drcount == 1)
                        {
                            this.药物名称2.Text = dsUser.Tables[0].Rows[drcount]["item_name"].ToString();
                            this.次剂量2.Text = dsUser.Tables[0].Rows[drcount]["physic_dose"].ToString();
                            this.剂量单位2.Content = dsUser.Tables[0].Rows[drcount]["physic_dose_unit"].ToString();
                            this.频次2.Text = dsUser.Tables[0].Rows[drcount]["frequency"].ToString();
                        }
                        else if (drcount == 2)
                        {
                            this.药物名称3.Text = dsUser.Tables[0].Rows[drcount]["item_name"].ToString();
                            this.次剂量3.Text = dsUser.Tables[0].Rows[drcount]["physic_dose"].ToString();
                            this.剂量单位3.Content = dsUser.Tables[0].Rows[drcount]["physic_dose_unit"].ToString();
                            this.频次3.Text = dsUser.Tables[0].Rows[drcount]["frequency"].ToString();
                            break;
                        }
                    }
                }                
            }
            // This runs even when the service returned no drug rows, so the doctor field then gets
            // the logged-in staff code.
            if (FOLLOWUP_DOCTOR.CodeValue.IsNull())
            {
                FOLLOWUP_DOCTOR.CodeValue = GlobalClass.LoginStaffCode.ToString();
            }
        }

        /// <summary>
        /// Returns the text between the first occurrence of node and the first occurrence of its
        /// closing tag. For "&lt;BS_FPG&gt;6.1&lt;/BS_FPG&gt;" the tag is at 0 with length 8 and
        /// the closing tag is at 11, which gives Substring(8, 3) = "6.1".
        /// </summary>
        private string GetXmlNode(string xmlString, string node)
        {

            // Substring(1) drops the leading '<', so "<BS_FPG>" becomes "</BS_FPG>".
            string endnode = "</" + node.Substring(1);

            if (xmlString.IndexOf(node) < 0)
            {
                return string.Empty;
            }
            return xmlString.Substring(xmlString.IndexOf(node) + (node.Length), xmlString.IndexOf(endnode) - xmlString.IndexOf(node) - (node.Length));
        }

        /// <summary>
        /// 保存前检查
        /// </summary>
        /// <returns></returns>
        public int BeforeSaveCheck()
        {
            // Returns -1 at the first failing check, so the numeric check runs only after the
            // required fields pass.
            if (CFC_Main.CheckNull() < 0)
            {
                return -1;
            }
            if (CFC_Main.CheckTextInputNumber() < 0)
            {
                return -1;
            }
            return 0;
        }
        /// <summary>
        /// 保存数据
        /// </summary>
        /// <returns></returns>
        public int SaveData()
        {
            string strFollowUpContent;
            strFollowUpContent = string.Empty;
            // The form XML is read before validation, but it is written into the row only after
            // both checks pass.
            strFollowUpContent = CFC_Main.GetControlXMLData();
            if (BeforeSaveCheck() < 0)
            {
                return -1;
            }
            // Besides the full XML, some values are also copied into their own columns, converted
            // to double, so they can be stored apart from the XML.
            _drArchive["FOLLOWUP_CONTENT"] = strFollowUpContent;
            _drArchive["FOLLOWUP_DOCTOR"] = (((MySpeltTextBox)CFC_Main.GetFormControl("FOLLOWUP_DOCTOR")).CodeValue).To<double>();
            _drArchive["FOLLOWUP_TIME"] = ((MyDatePicker)CFC_Main.GetFormControl("FOLLOWUP_TIME")).SelectedDate;
            _drArchive["COMPLIANCE_STATE"] = ((MyComboBox)CFC_Main.GetFormControl("COMPLIANCE_STATE")).SelectedValue.To<double>();
            _drArchive["DRUG_STATE"] = ((MyComboBox)CFC_Main.GetFormControl("DRUG_STATE")).SelectedValue.To<double>();
             _drArchive["FOLLOWUP_WAY"] = ((MyComboBox)CFC_Main.GetFormControl("FOLLOWUP_WAY")).SelectedValue.To<double>();
            // FOLLOWUP_NEXTTIME is written only when a date is chosen; otherwise the row keeps its
            // previous value.
            if (((MyDatePicker)CFC_Main.GetFormControl("FOLLOWUP_NEXTTIME")).SelectedDate.IsNotNull()) 
                _drArchive["FOLLOWUP_NEXTTIME"] = ((MyDatePicker)CFC_Main.GetFormControl("FOLLOWUP_NEXTTIME")).SelectedDate;
            // RowState separates a new record from an edited one, so only the matching operator
            // column is stamped with the staff code.
            if (_drArchive.RowState == DataRowState.Added)
            {
                _drArchive["CREATE_OPERATOR"] = GlobalClass.LoginStaffCode;
            }
            else
            {
                _drArchive["MODIFY_OPERATOR"] = GlobalClass.LoginStaffCode;
            }

            try
            {
                int iReturn = -1;
                // The whole table that owns the row is sent under the key "FollowUpArchive", not
                // just this one row.
                iReturn = ServiceProxy<IServiceHygiene, int>.Create(x => x.SaveHealthArchive("FollowUpArchive", this._drArchive.Table));

                // A -1 from the service shows an error and is returned; any other value goes
                // straight to the caller.
                if (iReturn == -1)
                {
                    Message.Error("信息保存失败！");
                    return -1;
                }
                else
                {
                    return iReturn;
                }
            }
            catch (Exception e)
            {
                // Service exceptions are rethrown as the project's own exception type with the
                // original message appended, so callers see them as exceptions, not as a -1
                // return.
                throw new BeltezoException("信息保存失败！" + e.Message);
            }
        }
        /// <summary>
        /// 重置数据
        /// </summary>
        public void ReSetData()
        {
            // Clears only the controls; the stored row and its values stay unchanged.
            CFC_Main.EmptyControlValue();

        }
        /// <summary>
        /// 设置数据
        /// </summary>
        /// <param name="drArchive"></param>
        public void SetData(DataRow drArchive)
        {
            // Stored before any control is set, because setting FOLLOWUP_WAY below can raise
            // SelectionChanged, and the handler reads this row.
            _drArchive = drArchive;
            CFC_Main.EmptyControlValue();
            string strXMLData = null;
            strXMLData = drArchive["FOLLOWUP_CONTENT"].ToString();
            // Saved content is preferred; an empty or whitespace-only FOLLOWUP_CONTENT falls back
            // to the form's default values.
            if (strXMLData.Trim().Length > 0)
            {
                CFC_Main.SetControlXMLData(strXMLData);
            }
            else
            {
                CFC_Main.SetControlDefaultValue();
            }
            // The row's own columns are turned into XML and applied after FOLLOWUP_CONTENT, and
            // then the combo boxes and next date are set directly from the row.
            string strCXmlData = new MyXMLEdit().CDataTableToXml(drArchive);
            if (strCXmlData.Trim().Length > 0)
            {
                CFC_Main.SetControlXMLData(strCXmlData);
                ((MyComboBox)CFC_Main.GetFormControl("COMPLIANCE_STATE")).SelectedValue = drArchive["COMPLIANCE_STATE"];
                ((MyComboBox)CFC_Main.GetFormControl("FOLLOWUP_WAY")).SelectedValue = drArchive["FOLLOWUP_WAY"];
                // A null next date shows the current date rather than leaving the picker blank.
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
                // Defaults are applied here when the row yields no XML, even if FOLLOWUP_CONTENT
                // was loaded above.
                CFC_Main.SetControlDefaultValue();
            }
        }
        /// <summary>
        /// 打印
        /// </summary>
        public void PrintArchive()
        {
        }
    }
}
