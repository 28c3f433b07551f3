/*
 * Shows one health archive row as a form and writes it back. Init stores the row and fills the
 * controls through SetSickArchive, from the XML saved in ARCHIVE_CONTENT or from defaults plus the
 * linked person record. SaveArchive copies the controls into the row and asks the service for an
 * archive code when none is set. It then runs BeforeSaveCheck, stamps the create or modify fields
 * and sends the row's whole table to the hygiene service. CheckIdentityCardNo runs on save and
 * whenever the name or ID box loses focus: it takes the birthday from the ID and looks up people
 * with the same name and ID. _drArchive is the shared state, and only Init sets it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using Microsoft.Windows.Controls;

using Beltezo.Client.Common;
using Beltezo.Client.Proxy;
using Beltezo.Client.Toolkit;
using Beltezo.Common;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Solsabex.Contract;
namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// SickArchiveRecordNew.xaml 的交互逻辑
    /// </summary>
    public partial class SickArchiveRecordNew : UserControl, IArchiveContrl
    {
        #region 变量
        /// <summary>
        /// The ID lengths, after trimming, from which CheckIdentityCardNo reads a birth date; an ID
        /// of any other length leaves the birthday control unchanged.
        /// </summary>
        private const int NEW_ID = 18;
        private const int OLD_ID = 15;

        public double _sickID = 0;
        /// <summary>
        /// Set at the end of the first Loaded event, so the handlers are attached and the zone list
        /// is loaded once, even though WPF can raise Loaded again.
        /// </summary>
        private bool _loaded = false;

        /// <summary>
        /// UserControlLoaded puts this value into the BIRTHDAY box on first load. Init resets it to
        /// now, and SetSickArchive or SetBaseInfo replace it with the stored value or the person's
        /// value, which may be null.
        /// </summary>
        private DateTime? _dtBirthday = new DateTime();
        /// <summary>
        /// The archive row being edited. Save, cancel, delete and the ID check all read and write
        /// it or its table.
        /// </summary>
        private DataRow _drArchive;


        /// <summary>
        /// While false, CheckIdentityCardNo skips the duplicate lookup. Either text box changing
        /// sets it, and so does reaching the end of SetSickArchive.
        /// </summary>
        private bool _isEditNameOrIDNo = false;

        private string oldSickInfoData = string.Empty;
        private string _formName = "SickArchiveRecordInput";
        #endregion

        #region 自定义控件变量
        /// <summary>
        /// The constructor binds this helper to the control. Every control lookup by field name,
        /// and every default, clear and XML conversion below, goes through it.
        /// </summary>
        private ControlFormCommon CFC = new ControlFormCommon();
        #endregion

        /// <summary>
        /// Carries the id of the person found by the duplicate lookup to the SickChanged
        /// subscribers.
        /// </summary>
        public class SickChangeArgs : EventArgs
        {
            public double sickID;
        }

        public delegate void SickChangedEventHandler(object sender, SickChangeArgs e);

        /// <summary>
        /// Raised only from CheckIdentityCardNo, when an archive with no sick_id matches an
        /// existing person and the user chooses to take that person's data.
        /// </summary>
        public event SickChangedEventHandler SickChanged;

        public SickArchiveRecordNew()
        {
            InitializeComponent();

            // In the designer, stop after InitializeComponent, so the form reload and the event
            // wiring run only at run time.
            if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue) return;


            // Binds the helper before anything uses it; every later GetFormControl call depends on
            // this.
            CFC.ReloadXaml(this, _formName);

            this.Loaded += new RoutedEventHandler(UserControlLoaded);
            this.SICK_NAME.TextChanged += new TextChangedEventHandler(SICK_NAME_TextChanged);
            this.IDENTITY_CARD_NO.TextChanged += new TextChangedEventHandler(IDENTITY_CARD_NO_TextChanged);
        } 

        /// <summary>
        /// Does nothing until Init has given a row. The question defaults to No.
        /// </summary>
        public void CancelModify()
        {
            if (_drArchive == null) return;

            if (MessageBox.Show("您确定要取消修改吗？", "取消提示！", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // RejectChanges puts the row back to its last accepted values before the form is
                // filled again from it. A row never accepted has no such values, and rejecting it
                // would take it out of its table, so it is kept as it is.
                if (_drArchive.RowState != DataRowState.Added) _drArchive.RejectChanges();
                SetSickArchive(_drArchive);
                // After the refill, a session with no current person id (null or 0) also gets the
                // form defaults applied again.
                if (GlobalClass.SickID.IsNull() || GlobalClass.SickID == 0) CFC.SetControlDefaultValue();
            }
        }

        /// <summary>
        /// Returns the service's result after a save, 0 when the form could not be copied into the
        /// row, and -1 when a check fails or any step throws, after showing the message.
        /// </summary>
        public int SaveSickArchiveRecord()
        {
            try
            {


                // The form is copied into _drArchive first, so the code assignment and the checks
                // below see the current input.
                if (this.GetSickArchiveRecord())
                {
                    //新建档案情况下，生成新的档案编号；保存情况下，不生成新的档案编号；
                    if (_drArchive["archive_code"].IsNull())
                    {
                        // The zone goes to the service together with the login org.
                        // GetSickArchiveRecord writes ZONE_CODE only from a non-blank zone box, so
                        // otherwise the row's earlier zone is used.
                        double zoneCode = _drArchive["ZONE_CODE"].To<double>();
                        string strArchiveNO = ServiceProxy<IServiceHygiene, string>.Create(x => x.GetSickArchiveNO(GlobalClass.LoginOrgID,zoneCode));
                        _drArchive["archive_code"] = strArchiveNO;
                    }

                    // A failed check returns -1 without saving, but the row keeps the values and
                    // any archive code already written into it.
                    if (this.BeforeSaveCheck() < 0) return -1;

                    // Added rows get creation stamps. Other rows get modify stamps, which
                    // GetSickArchiveRecord has also just written.
                    if(_drArchive.RowState == DataRowState.Added)
                    {
                        _drArchive["CREATE_TIME"] = DateTime.Now;
                        _drArchive["CREATE_OPERATOR"] = GlobalClass.LoginStaffCode;
                    }
                    else
                    {
                        _drArchive["MODIFY_TIME"] = DateTime.Now;
                        _drArchive["MODIFY_OPERATOR"] = GlobalClass.LoginStaffCode;
                    }

                    // The whole table is sent, so rows marked deleted by DeleteArchive, and other
                    // changed rows in it, go in the same call.
                    return ServiceProxy<IServiceHygiene, int>.Create(x => x.SaveHealthArchive("BaseArchive", _drArchive.Table));
                    
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "保存出错！", MessageBoxButton.OK, MessageBoxImage.Error);
                return -1;
            }
        }

        /// <summary>
        /// Stops at the first failure: the helper's two checks first, then the ID check. Returns 0
        /// only when all three pass.
        /// </summary>
        public int BeforeSaveCheck()
        {
            if (this.CFC.CheckNull() < 0) return -1;
            if (this.CFC.CheckTextInputNumber() < 0) return -1;

            if (CheckIdentityCardNo() < 0) return -1;
            return 0;
        }

        /// <summary>
        /// Clears the controls and sets the archive fields. It then loads the saved XML and
        /// returns, or applies defaults and person data and turns on the duplicate lookup.
        /// </summary>
        public void SetSickArchive(DataRow rw)
        {
            this.CFC.EmptyControlValue();

            double sickID = rw["sick_id"].To<double>();
            //人员信息DataSet
            DataSet dsSickInfo = new DataSet();
            // Person data is fetched only for a row that already points at a person. For sick_id 0
            // the set stays empty, and the code below reads it only under the same condition.
            if (sickID > 0)
            {
                dsSickInfo = ServiceProxy<IServiceSick, DataSet>.Create(x => x.GetSickInfo(GlobalClass.LoginOrgID, sickID));
            }


            ((MyTextBox)this.CFC.GetFormControl("ARCHIVE_CODE")).Text = rw["ARCHIVE_CODE"].ToString();

            // A new row with no zone clears the zone box, rather than setting an empty code.
            if ((rw.RowState == DataRowState.Added) && (rw["ZONE_CODE"].ToString().Length == 0))
            {
                ((MySpeltTextBox)this.CFC.GetFormControl("ZONE_CODE")).CodeValue = null;
            }
            else
            {
                ((MySpeltTextBox)this.CFC.GetFormControl("ZONE_CODE")).CodeValue = rw["ZONE_CODE"].ToString();
            }

            // Fills the operator name only when the box is empty; text already there is kept.
            if (((MySpeltTextBox)this.CFC.GetFormControl("ARCHIVE_OPERATOR_NAME")).TextValue == "")
            {
                ((MySpeltTextBox)this.CFC.GetFormControl("ARCHIVE_OPERATOR_NAME")).TextValue = rw["ARCHIVE_OPERATOR_NAME"].ToString();
            }

            // A missing archive time falls back to the date part of the utility service's
            // GetSysTime.
            if (!string.IsNullOrEmpty(rw["ARCHIVE_TIME"].ToString().Trim()))
            {
                ((MyDatePicker)this.CFC.GetFormControl("ARCHIVE_TIME")).SelectedDate = DateTime.Parse(rw["ARCHIVE_TIME"].ToString());
            }
            else
            {
                ((MyDatePicker)this.CFC.GetFormControl("ARCHIVE_TIME")).SelectedDate = ServiceProxy<IServiceUtility, DateTime>.Create(x => x.GetSysTime()).Date;
            }

            // A row with no status starts with status code "3".
            if (rw["ARCHIVE_STATUS"].IsNull())
            {
                ((MySpeltTextBox)this.CFC.GetFormControl("ARCHIVE_STATUS")).CodeValue = "3";
            }
            else
            {
                ((MySpeltTextBox)this.CFC.GetFormControl("ARCHIVE_STATUS")).CodeValue = rw["ARCHIVE_STATUS"].ToString();
            }

            string strArchiveContent = rw["ARCHIVE_CONTENT"].ToString();
            // Content that is blank or only whitespace counts as none and takes the defaults path.
            if (strArchiveContent.Trim().Length > 0)
            {
                // The stored XML is loaded first, and SetBaseInfo then overwrites the identity
                // fields with the person record, when the row has one. The person table is
                // therefore the source for name, sex, birthday, ID and contact details.
                this.CFC.SetControlXMLData(strArchiveContent);
                
                // Keeps _dtBirthday in step with the stored birthday, or now when the XML had
                // none, for UserControlLoaded to apply.
                if(((MyDatePicker)this.CFC.GetFormControl("BIRTHDAY")).SelectedDate.IsNotNull())
                {
                    _dtBirthday = ((MyDatePicker)this.CFC.GetFormControl("BIRTHDAY")).SelectedDate.Value;
                }
                else
                {
                    _dtBirthday = DateTime.Now;
                }

                if (sickID > 0) SetBaseInfo(dsSickInfo.Tables[0].Rows[0]);

                // This return skips the defaults, the occupation mapping and the flag at the end,
                // so _isEditNameOrIDNo keeps its earlier value.
                return;
            }


            // No stored content: start from the defaults with blood type unknown, then lay the
            // person data over them.
            this.CFC.SetControlDefaultValue();

            ((MyRadioButton)this.CFC.GetFormControl("BLOOD_UNKNOWN")).IsChecked = true;

            if (sickID > 0)
            {
                DataRow drSickRecord = dsSickInfo.Tables[0].Rows[0];
                SetBaseInfo(drSickRecord);


                // Several profession codes select the same button: "1" and "8" staff, "2", "9" and
                // "10" other, "4" and "5" chief. Any other code leaves the defaults.
                switch (drSickRecord["HYGIENE_PROFESSION"].ToString())
                {
                    case "1":
                        ((MyRadioButton)this.CFC.GetFormControl("OCCUPATION_STAFF")).IsChecked = true;
                        break;
                    case "2":
                        ((MyRadioButton)this.CFC.GetFormControl("OCCUPATION_OTHER")).IsChecked = true;
                        break;
                    case "3":
                        ((MyRadioButton)this.CFC.GetFormControl("OCCUPATION_HOME")).IsChecked = true;
                        break;
                    case "4":
                        ((MyRadioButton)this.CFC.GetFormControl("OCCUPATION_CHIEF")).IsChecked = true;
                        break;
                    case "5":
                        ((MyRadioButton)this.CFC.GetFormControl("OCCUPATION_CHIEF")).IsChecked = true;
                        break;
                    case "6":
                        ((MyRadioButton)this.CFC.GetFormControl("OCCUPATION_TEACHERS")).IsChecked = true;
                        break;
                    case "7":
                        ((MyRadioButton)this.CFC.GetFormControl("OCCUPATION_WORKERS")).IsChecked = true;
                        break;
                    case "8":
                        ((MyRadioButton)this.CFC.GetFormControl("OCCUPATION_STAFF")).IsChecked = true;
                        break;
                    case "9":
                        ((MyRadioButton)this.CFC.GetFormControl("OCCUPATION_OTHER")).IsChecked = true;
                        break;
                    case "10":
                        ((MyRadioButton)this.CFC.GetFormControl("OCCUPATION_OTHER")).IsChecked = true;
                        break;
                    default:
                        break;
                }
            }
            // Reached only on the defaults path; from here on, CheckIdentityCardNo does the
            // duplicate lookup.
            _isEditNameOrIDNo = true;
        }

        /// <summary>
        /// Writes the person's identity and contact fields over what the form holds. Sex "1" checks
        /// the man button, and any other value, even empty, checks woman. Some columns map to
        /// fields with other names: SICK_PHONE to HOME_PHONE, SICK_ADDRESS to HOME_ADDRESS, NATION
        /// to NATIONAL.
        /// </summary>
        private void SetBaseInfo(DataRow dr)
        {
            //姓名
            ((MyTextBox)this.CFC.GetFormControl("SICK_NAME")).Text = dr["SICK_NAME"].ToString();

            //性别
            if (dr["SICK_SEX"].ToString() == "1")
            {
                ((MyRadioButton)this.CFC.GetFormControl("SEX_MAN")).IsChecked = true;
            }
            else
            {
                ((MyRadioButton)this.CFC.GetFormControl("SEX_WOMAN")).IsChecked = true;
            }

            // A person with no birthday leaves the box empty rather than showing 0001-01-01.
            _dtBirthday = dr["BIRTHDAY"].To<DateTime?>();
            ((MyDatePicker)this.CFC.GetFormControl("BIRTHDAY")).SelectedDate = dr["BIRTHDAY"].To<DateTime?>();

            //身份证号
            ((MyTextBox)this.CFC.GetFormControl("IDENTITY_CARD_NO")).Text = dr["IDENTITY_CARD_NO"].ToString();
            //保险号
            ((MyTextBox)this.CFC.GetFormControl("INSUR_CARD_NO")).Text = dr["INSUR_CARD_NO"].ToString();
            //工作单位
            ((MyTextBox)this.CFC.GetFormControl("SICK_WORK_COMPANY")).Text = dr["SICK_WORK_COMPANY"].ToString();
            //电话
            ((MyTextBox)this.CFC.GetFormControl("HOME_PHONE")).Text = dr["SICK_PHONE"].ToString();
            //家庭地址
            ((MyTextBox)this.CFC.GetFormControl("HOME_ADDRESS")).Text = dr["SICK_ADDRESS"].ToString();

            //民族
            ((MySpeltTextBox)this.CFC.GetFormControl("NATIONAL")).CodeValue = dr["NATION"].ToString();
            // When NATION gives no code, a non-null SICK_HOUSEHOLD_VILLAGE is used as the NATIONAL
            // code.
            if ((((MySpeltTextBox)this.CFC.GetFormControl("NATIONAL")).CodeValue.IsNull()) && (dr["SICK_HOUSEHOLD_VILLAGE"].IsNotNull()))
            {
                ((MySpeltTextBox)this.CFC.GetFormControl("NATIONAL")).CodeValue = dr["SICK_HOUSEHOLD_VILLAGE"].ToString();
            }

            // Marital codes "10", "20", "30", "40" and "90" each check one button; other values
            // leave the buttons as they are.
            switch (dr["MARITAL_STATE"].ToString())
            {
                case "10":
                    ((MyRadioButton)this.CFC.GetFormControl("MARRIAGE_UNMARRIED")).IsChecked = true;
                    break;
                case "20":
                    ((MyRadioButton)this.CFC.GetFormControl("MARRIAGE_MARRIED")).IsChecked = true;
                    break;
                case "30":
                    ((MyRadioButton)this.CFC.GetFormControl("MARRIAGE_WIDOWED")).IsChecked = true;
                    break;
                case "40":
                    ((MyRadioButton)this.CFC.GetFormControl("MARRIAGE_DIVORCE")).IsChecked = true;
                    break;
                case "90":
                    ((MyRadioButton)this.CFC.GetFormControl("MARRIAGE_SEPARATION")).IsChecked = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns true once all columns are written. On an exception it shows the message and
        /// returns false, and columns written before the failure stay changed.
        /// </summary>
        private bool GetSickArchiveRecord()
        {
            try
            {
                DataRow rw = _drArchive;

                rw["ARCHIVE_CODE"] = ((MyTextBox)this.CFC.GetFormControl("ARCHIVE_CODE")).Text;
                rw["CUSTOM_CODE"] = ((MyTextBox)this.CFC.GetFormControl("CUSTOM_CODE")).Text;
                // A blank zone box leaves the row's ZONE_CODE as it was.
                if (((MySpeltTextBox)this.CFC.GetFormControl("ZONE_CODE")).CodeValue.Trim().Length > 0)
                {
                    rw["ZONE_CODE"] = ((MySpeltTextBox)this.CFC.GetFormControl("ZONE_CODE")).CodeValue;
                }

                // The name is read, trimmed, from the speller's inner text box, not from the
                // TextValue that SetSickArchive writes.
                rw["ARCHIVE_OPERATOR_NAME"] = ((MySpeltTextBox)this.CFC.GetFormControl("ARCHIVE_OPERATOR_NAME"))._txtSpell.Text.Trim();
                rw["ARCHIVE_TIME"] = ((MyDatePicker)this.CFC.GetFormControl("ARCHIVE_TIME")).SelectedDate;
                string strXml = string.Empty;
                strXml = this.CFC.GetControlXMLData();
                // SetSickArchive reads this content back through SetControlXMLData.
                rw["ARCHIVE_CONTENT"] = strXml;
                rw["MODIFY_TIME"] = DateTime.Now;
                rw["MODIFY_OPERATOR"] = GlobalClass.LoginStaffCode;
                rw["ARCHIVE_STATUS"] = ((MySpeltTextBox)this.CFC.GetFormControl("ARCHIVE_STATUS")).CodeValue;

                // Name and ID are also stored as plain columns, beside their copies inside the
                // XML.
                rw["SICK_NAME"] = ((MyTextBox)this.CFC.GetFormControl("SICK_NAME")).Text;
                rw["IDENTITY_CARD_NO"] = ((MyTextBox)this.CFC.GetFormControl("IDENTITY_CARD_NO")).Text;

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "保存出错！", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Prints from the current controls rather than the saved row, so unsaved edits appear.
        /// Empty XML shows nothing.
        /// </summary>
        public void PrintArchive()
        {
            string strTitle = null;
            string strXmlData = this.CFC.GetControlXMLData();
            if (strXmlData.Trim().Length > 0)
            {
                System.Data.DataTable dtXml = new System.Data.DataTable();
                System.Data.DataSet dsReportData = new System.Data.DataSet();


                System.Xml.XmlDocument xmldoc = new XmlDocument();
                // With no resolver, external resources named in the XML are not fetched while it
                // loads.
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(strXmlData);

                xmldoc.CXmlToDataTable(ref dtXml);
                // The table name matches the report name given to RDLCBillViewer below.
                dtXml.TableName = "sick_archive_record";

                // In debug mode, a query that names every XML column with an empty value is copied
                // to the clipboard. For example, columns A and B give: select '' A,''
                // B,'sick_archive_record' form_name from dual.
                if (GlobalClass.IsDebug)
                {
                    string strSql = "select ";
                    for (int i = 0; i < dtXml.Columns.Count; i++)
                    {
                        strSql += @"'' " + dtXml.Columns[i].ColumnName + @",";
                    }
                    strSql += "'sick_archive_record' form_name from dual";
                    System.Windows.Clipboard.SetText(strSql);
                }


                dsReportData.Tables.Clear();
                dsReportData.Tables.Add(dtXml);

                RDLCBillViewer rdlc = new RDLCBillViewer("sick_archive_record", dsReportData, (Hashtable)null, true);

                if (strTitle.IsNull())
                {
                    strTitle = "居民健康档案打印";
                }

                PopupControl.ShowPopup(strTitle, rdlc);
            }
        }

        public void SetControlDefaultValue()
        {
            this.CFC.SetControlDefaultValue();
        }

        /// <summary>
        /// Zones for the login org, sorted by zone_org_sort, then sort_no, then zone_code. ToTable
        /// returns a new table in that order.
        /// </summary>
        private DataTable GetZoneDictByOrg()
        {
            DataTable dtZoneDict = new DataTable();
            dtZoneDict = ClientCache.GetDictInfo(GlobalClass.LoginOrgID, "v_zone_dict").Tables[0];

            DataView dv = dtZoneDict.AsDataView();
            dv.Sort = "zone_org_sort,sort_no,zone_code";
            return dv.ToTable();
        }

        /// <summary>
        /// Returns 0 to pass and -1 to block. It first sets the birthday from the ID, then, when
        /// name and ID are both present and the flag is set, asks the service whether that pair
        /// already exists.
        /// </summary>
        private int CheckIdentityCardNo()
        {
            string sickName = ((MyTextBox)this.CFC.GetFormControl("SICK_NAME")).Text.Trim();
            string identityCardNo = ((MyTextBox)this.CFC.GetFormControl("IDENTITY_CARD_NO")).Text.Trim();

            // When the ID is neither 18 nor 15 characters long, it gives no birth date, so the
            // birthday already in the BIRTHDAY control is written back unchanged below.
            DateTime? birthday = ((MyDatePicker)this.CFC.GetFormControl("BIRTHDAY")).SelectedDate;

            if (identityCardNo.Length == NEW_ID)
            {
                // Characters 7 to 14 are read as yyyyMMdd, so "20010203" gives 3 February 2001. A
                // date that does not parse warns and blocks.
                string birth = identityCardNo.Substring(6, 8);
                try
                {
                    birthday = DateTime.ParseExact(birth, "yyyyMMdd", new CultureInfo("zh-CN", false));
                }
                catch
                {
                    Message.Warn("身份证号输入有误！");
                    return -1;
                }
            }
            else if (identityCardNo.Length == OLD_ID)
            {
                // Characters 7 to 12 get the century "19" in front, so "850612" becomes 12 June
                // 1985.
                string birth = "19" + identityCardNo.Substring(6, 6);
                try
                {
                    birthday = DateTime.ParseExact(birth, "yyyyMMdd", new CultureInfo("zh-CN", false));
                }
                catch
                {
                    Message.Warn("身份证号输入有误！");
                    return -1;
                }
            }

            ((MyDatePicker)this.CFC.GetFormControl("BIRTHDAY")).SelectedDate = birthday;


            // Without both a name and an ID there is nothing to look up, so the check passes. A
            // standard-length ID has already set the birthday by this point.
            if (sickName.IsNull() || identityCardNo.IsNull()) return 0;

            double oldSickID = 0;

            double sickID = 0;

            // sickID starts as the row's person id and is passed by ref, so the service can return
            // the matching person's id in it. oldSickID keeps the first value, so 0 marks an
            // archive with no person yet.
            if (_drArchive["sick_id"].To<double>() > 0)
            {
                oldSickID = sickID = _drArchive["sick_id"].To<double>();
            }

            // The birthday is written before this exit, so it changes even when the lookup is
            // skipped.
            if (_isEditNameOrIDNo == false) return 0;


            bool isExists = false;

            isExists = ServiceProxy<IServiceHygiene, bool>.Create(x => x.CheckIdentityCardNo(GlobalClass.LoginOrgID, sickName, identityCardNo, ref sickID));
            if (isExists)
            {
                Message.Warn("相同姓名和身份证号的病人已经建立过档案了，这里不允许重复建立，请核查！");
                // With no person yet, the user either clears the ID or takes the found person
                // through SickChanged; with no subscriber, nothing happens. An archive already
                // tied to a person only has its ID cleared. Every match returns -1.
                if (oldSickID == 0)
                {
                    if (Message.ConfirmYesNo("是否获取已存在的人员信息进行新增？[是]获取; [否]重输身份证号码", "提示") == MessageButtonResult.No)
                    {
                        ((MyTextBox)this.CFC.GetFormControl("IDENTITY_CARD_NO")).Text = null;
                    }
                    else if (SickChanged != null)
                    {
                        SickChangeArgs changeArgs = new SickChangeArgs();
                        changeArgs.sickID = sickID;
                        SickChanged( this, changeArgs);
                    }
                }
                else
                {
                    ((MyTextBox)this.CFC.GetFormControl("IDENTITY_CARD_NO")).Text = null;
                }
                return -1;
            }
            else
            {
                return 0;
            }
        }
        #region  事件
        /// <summary>
        /// The first load puts back the birthday, attaches the lost-focus checks, focuses the
        /// archive code box and loads the zone list.
        /// </summary>
        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            if (_loaded) return;

            ((MyDatePicker)this.CFC.GetFormControl("BIRTHDAY")).SelectedDate = _dtBirthday;

            ((MyTextBox)this.CFC.GetFormControl("SICK_NAME")).LostFocus += new RoutedEventHandler(ControlLostFocus);
            ((MyTextBox)this.CFC.GetFormControl("IDENTITY_CARD_NO")).LostFocus += new RoutedEventHandler(ControlLostFocus);
            ((MyTextBox)this.CFC.GetFormControl("ARCHIVE_CODE")).Focus();

            ((MySpeltTextBox)this.CFC.GetFormControl("ZONE_CODE")).InitDataSource(this.GetZoneDictByOrg());



            _loaded = true;
        }

        /// <summary>
        /// Runs the full check whenever the name or ID box loses focus, so warnings and the
        /// SickChanged prompt can appear before a save. The result is ignored here.
        /// </summary>
        private void ControlLostFocus(object sender, RoutedEventArgs e)
        {
            this.CheckIdentityCardNo();
        }

        /// <summary>
        /// Any text change, including one made by code, turns the duplicate lookup on.
        /// </summary>
        private void IDENTITY_CARD_NO_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isEditNameOrIDNo == false) _isEditNameOrIDNo = true;
        }

        private void SICK_NAME_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isEditNameOrIDNo == false) _isEditNameOrIDNo = true;
        }
        #endregion

        /// <summary>
        /// Must run before save, cancel or delete, which all use _drArchive. A null row is stored
        /// as null and leaves the form unchanged.
        /// </summary>
        public void Init(DataRow drArchive)
        {
            _drArchive = drArchive;
            _dtBirthday = DateTime.Now;
            if (drArchive == null) return;
            this.SetSickArchive(drArchive);
        }

        public int SaveArchive()
        {
            return this.SaveSickArchiveRecord();
        }

        public void NewArchive()
        {
        }

        /// <summary>
        /// Only marks the row deleted; the deletion reaches the service at the next save of the
        /// table. With fewer than two rows it returns -1 silently. Rows.Count still counts rows
        /// marked deleted, so with 3 rows of which 2 are deleted, 3 - 2 = 1 and the delete is
        /// refused.
        /// </summary>
        public int DeleteArchive()
        {
            if (_drArchive.Table.Rows.Count > 1)
            {
                if ((_drArchive.Table.GetChanges(DataRowState.Deleted) != null) && (_drArchive.Table.Rows.Count - _drArchive.Table.GetChanges(DataRowState.Deleted).Rows.Count == 1))
                {
                    Message.Warn("档案不允许全部删除！");
                    return -1;
                }

                if (Message.ConfirmYesNo("是否要删除该档案？", "删除档案确认") == MessageButtonResult.Yes)
                {
                    _drArchive.Delete();
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            return -1;
        }
    }
}
