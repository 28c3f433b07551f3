/*
 * Builds two kinds of XML health record for a patient from Oracle tables and sends each to a
 * configured web service, then records the outcome through SetUploadLog. UpLoad asks GetUpLoadXML
 * for a person-archive document, which joins patient, archive and newest follow-up rows and maps
 * coded fields to the values sent; it then encodes that text with a key file and posts it.
 * UpLoadMedicalData turns the examination row given to the DataRow constructor into a deeply
 * nested XML document, checks it with an XML parser, Base64-encodes it and posts it. Both first
 * settle the patient's health card number, registering a new card through ICitizenHealthMethod
 * when the service finds no match, and both read the org's upload_health_Hygiene parameter for the
 * on/off switch, key path and service address. The public fields set by a constructor are the
 * state the methods share, and the *_Thread methods run an upload on a new thread that reads those
 * fields while the caller carries on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Beltezo.DAL.Archive;
using Beltezo.FrameWork;
using System.Data;
using System.Collections;
using Beltezo.FrameWork.Database;
using Beltezo.BLL.Common;
using Beltezo.IBLL.Form;
using Beltezo.IBLL.Extern.CitizenHealth;
using System.Data.OracleClient;
using Beltezo.FrameWork.Encode;
using Beltezo.FrameWork.WebService;
using System.Xml;
using System.IO;
using System.Threading;
using Microsoft.Practices.Unity;
using Beltezo.FrameWork.ContainerFactory;

namespace Beltezo.BLL.Archive
{
    /// <summary>
    /// 档案管理－上传类
    /// </summary>
    public class ArchiveUpload
    {
        #region 属性
        /// <summary>
        /// 病人ID
        /// </summary>
        public long _sick_id;
        /// <summary>
        /// 当前登录机构ID
        /// </summary>
        public long _org_id;
        /// <summary>
        /// 当前登录用户
        /// </summary>
        public long _operator_id;
        /// <summary>
        /// 居民病历主题表单：MEDICAL_NO 病历表单编号
        /// </summary>
        public string _medicalNo;
        /// <summary>
        /// 居民病历主题表单：MEDICAL_CONTENT 病历表单病历内容
        /// </summary>
        public string _medicalContent;
        /// <summary>
        /// 居民病历主题表单：MEDICAL_OPERATOR 填表人
        /// </summary>
        public string _medicalOperator;
        /// <summary>
        /// 居民病历主题表单：MEDICAL_DATE 病历填写时间
        /// </summary>
        public DateTime _medicalDate;
        /// <summary>
        /// 居民病历主题表单：_drMedical_C
        /// </summary>
        public DataRow _drMedical_C;
        /// <summary>
        /// 问题编号
        /// </summary>
        public string _problem_no;
        #endregion

        #region 构造函数
        /// <summary>
        /// 传参构造函数
        /// </summary>
        /// <param name="sick_id"></param>
        /// <param name="org_id"></param>
        /// <param name="operator_id"></param>
        /// <param name="problem_no"></param>
        public ArchiveUpload(long sick_id,long org_id,long operator_id, string problem_no)
        {
            // Keeps the identifiers that UpLoad reads later. problem_no may be null or empty;
            // UpLoad then skips the problem-code lookup, so the archive XML gets an empty icd
            // element and no follow-up vitals block. The medical fields stay unset on this path,
            // so an instance built here is meant for UpLoad, not UpLoadMedicalData.
            _sick_id = sick_id;
            _org_id = org_id;
            _operator_id = operator_id;
            _problem_no = problem_no;
        }
        /// <summary>
        /// 传参构造
        /// </summary>
        /// <param name="drMedical_C"></param>
        public ArchiveUpload(DataRow drMedical_C)
        {
            // Prepares an instance for UpLoadMedicalData from one examination row: the key columns
            // are copied into fields and the whole row is kept in _drMedical_C for the XML
            // builder. The DataRow indexer throws ArgumentException when a named column is
            // missing, so the row must come from a table that has all five columns. _problem_no
            // stays null and _operator_id stays 0 unless the caller sets the public fields, so the
            // log row written later records operator 0 in that case.
            _sick_id = drMedical_C["sick_id"].To<long>();
            _org_id = drMedical_C["org_id"].To<long>();
            _medicalDate = drMedical_C["MEDICAL_TIME"].To<DateTime>();
            _medicalNo = drMedical_C["MEDICAL_NO"].To<string>();
            // Starts empty; UpLoadMedicalData fills it with the finished XML text before sending,
            // and the value stays on the instance afterwards.
            _medicalContent = string.Empty;
            _medicalOperator = drMedical_C["MEDICAL_OPERATOR"].To<string>();
            _drMedical_C = drMedical_C;
        }
        /// <summary>
        /// 空构造
        /// </summary>
        public ArchiveUpload()
        {
        }
        #endregion
        #region 查询上传日志
        /// <summary>
        /// 查询上传日志
        /// </summary>
        /// <param name="xmlCondition"></param>
        /// <returns></returns>
        public DataTable GetUpLoadLog(string xmlCondition)
        {
            // Hands the condition text straight to the data layer without checking it, so the
            // shape it must have is whatever ArchiveUploadDAL.GetUpLoadLog expects; the result
            // table comes back unchanged.
            return new ArchiveUploadDAL().GetUpLoadLog(xmlCondition);
        }
        #endregion

        #region 多线程上传病人信息
        /// <summary>
        /// 多线程调用上传
        /// </summary>
        public void UpLoad_Thread()
        {
            // Each call starts a new thread on UpLoad and returns at once, so the caller gets no
            // result and learns the outcome only from the upload log. A new Thread is a foreground
            // thread by default, so the process stays alive until the upload ends. The thread
            // reads this instance's fields while it runs, so they should not be changed meanwhile,
            // and two calls on one instance run side by side with no locking between them.
            Thread thdd = new Thread(UpLoad);
            thdd.Start();
        }
        /// <summary>
        /// 上传
        /// </summary>
        public void UpLoad()
        {
            DB dbHelper = new ArchiveUploadDAL();
            // The outer try absorbs everything that reaches it, including an exception rethrown by
            // SetUploadLog. On a worker thread an unhandled exception would end the whole process,
            // so nothing is allowed to leave this method.
            try
            {
                // msg is the status carried through the whole method: it stays "ok" only while
                // every step succeeds, and any other text at the end is written to the log as a
                // failure. GetUpLoadXML can overwrite it through its ref parameter, and each
                // missing setting below replaces it with its own message.
                string msg = "ok";
                // Filled by the encode helper through ref and sent as the second web service
                // argument; it is also appended to the log remark when the service rejects the
                // data.
                string mResultEncode = "";
                // Receives the card number that GetUpLoadXML settles on and ends up as the log
                // remark with a card-number label in front of it, so the log shows which card the
                // attempt used even when it failed.
                string sickSSID = string.Empty;
                // Keeps the first string produced by the encode helper, because strInput is
                // overwritten by the service reply and the failure remark still needs the text
                // that was sent.
                string uploadData = string.Empty;
                try
                {
                    // The org's upload settings are one XML text stored as a system parameter
                    // under this name; every org has its own value, looked up by _org_id.
                    string xmlUpload = Common.Utility.Utility.GetSysParameterValue(_org_id, "upload_health_Hygiene");
                    
                    // A blank or whitespace-only parameter means uploads were never configured for
                    // this org and gives the matching message. Trim would throw on a null value;
                    // that exception, like any other here, is turned into a message by the catch
                    // below.
                    if (xmlUpload.Trim().Length > 0)
                    {
                        XmlDocument pXmlDoc = new XmlDocument();
                        // With no resolver the parser does not fetch external DTDs or entities
                        // named in the parameter text. LoadXml throws on malformed settings, and
                        // the catch below turns that into the failure message that gets logged.
                        pXmlDoc.XmlResolver = null;
                        pXmlDoc.LoadXml(xmlUpload);
                        // The settings are read from three elements under root: isupload, keypath
                        // and webserviceurl. They are checked in that order, and a missing or
                        // blank keypath or webserviceurl gives its own message so the log says
                        // which setting is absent.
                        XmlNode pNode = pXmlDoc.SelectSingleNode("root/isupload");
                        if (pNode != null)
                        {
                            // Trim and ToUpper let the switch accept "y", " Y" and "Y" alike; any
                            // other value stores a message naming the org as set not to upload,
                            // and nothing is built or sent.
                            if (pNode.InnerText.Trim().ToUpper() == "Y")//市民信息是否要上传
                            {
                                string KeyPath = string.Empty;
                                // XPath allows whitespace after a step name, so the trailing space
                                // in this path still selects root/keypath.
                                pNode = pXmlDoc.SelectSingleNode("root/keypath ");
                                if (pNode != null && pNode.InnerText.Trim().Length > 0)
                                {
                                    // The key path is a file path read byte for byte before
                                    // encoding; it is not checked for existence here, so a bad
                                    // path shows up as a FileStream exception that the catch below
                                    // turns into the logged message.
                                    KeyPath = pNode.InnerText;
                                    string WebServiceURL = string.Empty;
                                    pNode = pXmlDoc.SelectSingleNode("root/webserviceurl");
                                    if (pNode != null && pNode.InnerText.Trim().Length > 0)
                                    {
                                        // The configured address is a base path; the asmx file
                                        // name is appended just before the call.
                                        WebServiceURL = pNode.InnerText;
                                        string tmpXmlInFo = string.Empty;
                                        // A null or empty problem number sends empty problem code
                                        // and number, so the document gets no diagnosis code and
                                        // no follow-up vitals. Otherwise the problem's code is
                                        // looked up first; for example a number whose row holds
                                        // "MBGXY" makes GetDiagnoseCode return "I10" and pulls the
                                        // newest follow-up row for that number.
                                        if (_problem_no == null || (_problem_no != null && _problem_no.Length == 0))
                                        {
                                            // Both problem arguments are empty strings here, which
                                            // GetDiagnoseCode maps to an empty code.
                                            tmpXmlInFo = GetUpLoadXML(_sick_id, _org_id, "", "", ref msg, ref sickSSID);
                                        }
                                        else
                                        {
                                            // Looks up the problem code on its own connection; an
                                            // unknown number gives an empty code, which inside
                                            // GetUpLoadXML behaves like the branch above because
                                            // the empty icd also skips the follow-up query.
                                            string problemCode = SelectProblemCode(this._problem_no);
                                            tmpXmlInFo = GetUpLoadXML(_sick_id, _org_id, problemCode, _problem_no, ref msg, ref sickSSID);
                                        }

                                        // GetUpLoadXML returns text starting with "error" only
                                        // from its early exits (no org health code, or an
                                        // exception while creating a card). Its other failures
                                        // come back through msg while the returned XML is partial,
                                        // so both channels have to be checked before sending.
                                        if (tmpXmlInFo.StartsWith("error"))
                                        {
                                            msg = tmpXmlInFo;
                                        }
                                        // The remark is built even when the XML step failed, so
                                        // every log row names the card number that was resolved,
                                        // which is empty when no patient row was found.
                                        sickSSID = "健康卡号：" + sickSSID;
                                        // Only a clean build goes on to encoding and sending; any
                                        // message from GetUpLoadXML, including a card registration
                                        // error, stops the attempt here and is logged as a
                                        // failure.
                                        if (msg == "ok")
                                        {
                                            byte[] bKey;
                                            // Loads the whole key file into memory; its length
                                            // sets the buffer size, and Convert.ToInt32 throws for
                                            // a file longer than int.MaxValue bytes. The using
                                            // block closes the stream even if the read throws.
                                            using (FileStream fstream = new FileStream(KeyPath, FileMode.Open, FileAccess.Read))
                                            {
                                                bKey = new byte[fstream.Length];
                                                fstream.Read(bKey, 0, System.Convert.ToInt32(fstream.Length));
                                                fstream.Close();
                                            }
                                            // A fresh 16-byte key is generated for every upload by
                                            // GenerateKey128 and handed to the encode helper
                                            // together with the key file bytes, so two uploads of
                                            // the same XML are given different generated keys.
                                            byte[] btKey = new byte[16];
                                            string strInput = tmpXmlInFo;
                                            XMHealthEncode.GenerateKey128(btKey);//添加密钥数据
                                            // UnicodeEncoding.GetBytes gives UTF-16 little-endian
                                            // bytes without a byte order mark, so the helper
                                            // receives two bytes per character of the XML text.
                                            UnicodeEncoding uniEncoding = new UnicodeEncoding();
                                            // The helper takes the XML bytes and both keys and
                                            // writes its two outputs back through ref: strInput is
                                            // replaced by the first and mResultEncode receives the
                                            // second. They go to the service in that order as its
                                            // two arguments.
                                            XMHealthEncode.CDEEHelper(uniEncoding.GetBytes(strInput), btKey, bKey, ref strInput, ref mResultEncode);//转换成字符串                                            
                                            uploadData = strInput;
                                            object[] inParams = new object[] { strInput, mResultEncode };

                                            // Appends the service file name to the configured base
                                            // address, so the setting must not already end with it
                                            // or the name would appear twice.
                                            WebServiceURL += "/WCHISService.asmx";
                                            // Calls the named method on the service by name with a
                                            // positional argument array; the reply is read as a
                                            // string. strInput is reused to hold that reply, which
                                            // is why uploadData kept the sent text.
                                            InvokeWebservice oInvoke = new InvokeWebservice(WebServiceURL, "WCHISService", "WCHISService");
                                            strInput = oInvoke.GetWebserviceMethodData<string>("HealthDocProcessByXML_Back", inParams);
                                            // Only a reply beginning with the exact uppercase text
                                            // OK counts as success; any other reply becomes the
                                            // logged message as it was returned.
                                            if (strInput.StartsWith("OK"))
                                            {
                                                msg = "ok";
                                            }
                                            else
                                            {
                                                msg = strInput;
                                                // For a rejected upload the remark also carries the
                                                // submitted text and the second encoded string, so
                                                // the log row holds what was actually sent next to
                                                // the card number.
                                                sickSSID += "\n提交数据串：" + uploadData + " \n提交加密串：" + mResultEncode;
                                            }
                                        }
                                    }
                                    else
                                        msg = "没设置服务器地址！";

                                }
                                else
                                    msg = "没有设置Key文件路径！";
                            }
                            else
                                msg = "org_id：" + _org_id.ToString() + "设置为不上传！";
                        }
                    }
                    else
                        msg = "上传市民健康出错：没有配置上传的参数！";

                }
                catch (Exception ex)
                {
                    // Any exception from settings parsing, database reads, file access, encoding
                    // or the service call ends the attempt here; its message, prefixed with the
                    // citizen-health upload label, is logged as a failure instead of being thrown.
                    msg = "上传市民健康出错：" + ex.Message;
                }
                // Upload type 1 is passed for this archive path and 2 for the medical path; status
                // 0 marks failure and 1 success, and a success row always carries the fixed
                // success text rather than the service reply.
                if (msg != "ok")
                {
                    this.SetUploadLog(_org_id, _sick_id, 1, 0, _operator_id, msg, sickSSID);
                }
                else
                {
                    this.SetUploadLog(_org_id, _sick_id, 1, 1, _operator_id, "上传成功", sickSSID);
                }
            }
            catch (Exception)
            {
            }
            
        }
        /// <summary>
        /// 获取上传XML数据
        /// </summary>
        /// <param name="sick_id"></param>
        /// <param name="org_id"></param>
        /// <param name="problem_code"></param>
        /// <param name="problem_no"></param>
        /// <param name="msg">返回的信息</param>
        /// <param name="sickSSID">市民共享卡号</param>
        /// <returns></returns>
        private string GetUpLoadXML(long sick_id, long org_id, string problem_code, string problem_no, ref string msg, ref string sickSSID)
        {
            // Builds the person XML as one growing string in a fixed element order. Problems are
            // reported through msg while the return value is the text built so far; only the two
            // early returns put their failure text into the return value, and the caller checks
            // both. sickSSID is set once a patient row is found and a card number settled.
            string sick_name = string.Empty;
            string identity_card_no = string.Empty;
            string health_card = string.Empty;
            string strOrgCode = string.Empty;
            // One data object serves every query in this method except the two static helpers,
            // which open their own connections.
            ArchiveUploadDAL dalBase = new ArchiveUploadDAL();
            // The health-card service is created by type name from the Beltezo.BLL.Extern
            // assembly. The as cast yields null if the created object does not implement
            // ICitizenHealthMethod; the first call on it would then throw, and the catch at the
            // end reports that through msg.
            ICitizenHealthMethod bllMethod = ReflectionFactory.CreateClassByName("Beltezo.BLL.Extern.CitizenHealth.CitizenHealthMethod", "Beltezo.BLL.Extern") as ICitizenHealthMethod;

            // The declaration and the opening root and person elements are fixed; child elements
            // are appended in order below, and the closing tags are added only on the path where a
            // patient row exists.
            string txtXML = "<?xml version=\"1.0\" encoding=\"utf-8\"?><root><person>";

            try
            {
                //获取机构编码
                strOrgCode = dalBase.Select<string>("select health_org_code from zyuserdict.org_extend_dict where org_id=" + org_id);
                // An org with no mapped health code cannot be uploaded, so this returns at once
                // with text starting with "error", which UpLoad copies into msg and logs. A null
                // result would make Trim throw, ending up in the catch instead.
                if (strOrgCode.Trim().Length == 0)
                {
                    return "error： org_id：" + org_id + "，没有设置市民健康的机构编码！";
                }
                // 获取市民健康卡号
                DataTable dtSickInfo = dalBase.Select("select * from zysick.sick_info_record s where s.sick_id=" + sick_id);               
                // With no patient row the method sets msg and returns only the opening elements,
                // unclosed; because msg no longer reads "ok", UpLoad never sends that text.
                if (dtSickInfo != null && dtSickInfo.Rows.Count > 0)
                {
                    sick_name = dtSickInfo.Rows[0]["sick_name"].ToString();
                    identity_card_no = dtSickInfo.Rows[0]["identity_card_no"].ToString();
                    // The card number stored on the patient record is only a fallback; a match
                    // found by the health-card service below replaces it.
                    health_card = dtSickInfo.Rows[0]["health_card_no"].ToString().Trim();
                    // Matching uses the trimmed name and identity card number only; the four
                    // remaining filters are passed as null.
                    DataTable dtHealthInfo = bllMethod.GetHealthInfoMatch(org_id, sick_name.Trim(), identity_card_no.Trim(), null, null, null, null);
                    if (dtHealthInfo != null && dtHealthInfo.Rows.Count > 0)
                    {
                        // The first row wins when the service returns more than one match.
                        health_card = dtHealthInfo.Rows[0]["ssid"].ToString();
                    }
                    else//创建市民健康卡
                    {
                        try
                        {
                            // No match means the person is new to the service: a shared card
                            // number is requested first, then the patient row is registered. A
                            // result containing "error" sets msg, which later stops the send, but
                            // the XML is still built with the new card number.
                            health_card = bllMethod.GetTSIDBuild(org_id); //获取市民共享卡号
                            string strNation = dtSickInfo.Rows[0]["nation"].ToString();//民族
                            if (strNation.Trim().Length == 0) strNation = "01"; else if (strNation.Trim().Length == 1) strNation = "0" + strNation;

                            string strGXRegID = bllMethod.RegisterHealthInfo(org_id, dtSickInfo);
                            if (strGXRegID.Contains("error"))//登记失败时
                            {
                                msg = strGXRegID;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception while creating the card returns text starting with
                            // "error", and UpLoad stores it as the failure message without looking
                            // at msg.
                            return "error:" + ex.Message;
                        }
                    }
                    // Hands the chosen card number back to the caller for the log remark, whether
                    // it came from the service match, a new registration or the stored record.
                    sickSSID = health_card;
                    //市民健康卡号
                    txtXML = txtXML + "<ssid>" + health_card + "</ssid>";
                    //疾病诊断编码
                    string icd = GetDiagnoseCode(problem_code);
                    // An unrecognised or empty problem code gives an empty icd element, and the
                    // same empty value later skips the follow-up vitals block, so icd decides
                    // whether vitals are sent at all.
                    txtXML = txtXML + "<icd>" + icd + "</icd>";
                    //个人健康档案证号
                    txtXML += "<register_no></register_no>";
                    // Carries the current org's health code read at the start; register_no just
                    // above is sent empty.
                    txtXML = txtXML + "<org_code>" + strOrgCode + "</org_code>";

                    // The archive record supplies most person fields; when several rows exist only
                    // the first is used.
                    DataTable dt = dalBase.Select("select * from zyhygiene.hygiene_sick_archive_record_c where sick_id=" + sick_id);
                    // If no archive row exists, msg gets an error text but the document is still
                    // closed below, so the returned XML is well formed even though UpLoad will not
                    // send it.
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Works on an escaped copy, so text such as "A&B" in any archive column
                        // becomes "A&amp;B" and cannot break the hand-built XML; numeric and date
                        // columns keep their values.
                        DataRow viewRow = XmlEscaped(dt.Rows[0]);

                        //建卡机构
                        if (viewRow["ORG_COMPLETE"].IsNotNull())
                        {
                            // The completing org is stored as an org id and translated to its
                            // health code by the same lookup used for the current org; a null or
                            // empty result leaves the element out.
                            string orgComplete = dalBase.Select<string>("select health_org_code from zyuserdict.org_extend_dict where org_id=" + viewRow["ORG_COMPLETE"]);
                            if (orgComplete != null && orgComplete.Length > 0)
                                txtXML = txtXML + "<org_complete>" + orgComplete + "</org_complete>";
                        }
                        //转出机构
                        if (viewRow["ORG_RELEGATION"].IsNotNull())
                        {
                            // The transfer-out org is translated the same way and is also left out
                            // when it has no health code.
                            string relegation = dalBase.Select<string>("select health_org_code from zyuserdict.org_extend_dict where org_id=" + viewRow["ORG_RELEGATION"]);
                            if (relegation != null && relegation.Length > 0)
                                txtXML = txtXML + "<org_relegation>" + relegation + "</org_relegation>";
                        }
                        //档案编码
                        if (viewRow["ARCHIVE_CODE"].IsNotNull())
                        {
                            // The archive code is optional, while doctor name, zone code and
                            // archive date below are always written. ARCHIVE_TIME must parse as a
                            // date, or DateTime.Parse throws and the catch ends the build;
                            // ToShortDateString follows the thread's culture, so the date text
                            // depends on where the code runs.
                            txtXML = txtXML + "<personhcdoc_cd>" + viewRow["ARCHIVE_CODE"].ToString() + "</personhcdoc_cd>";
                        }
                        //操作医生
                        txtXML = txtXML + "<doctor_nm>" + viewRow["ARCHIVE_OPERATOR_NAME"].ToString() + "</doctor_nm>";
                        //自然村
                        txtXML = txtXML + "<x_village>" + viewRow["ZONE_CODE"].ToString() + "</x_village>";
                        //建档日期
                        txtXML = txtXML + "<start_dt>" + DateTime.Parse(viewRow["ARCHIVE_TIME"].ToString()).ToShortDateString() + "</start_dt>";

                        //联系电话
                        if (viewRow["HOME_PHONE"].IsNotNull())
                        {
                            // Phone, home address and head-of-household name are each written only
                            // when their column passes IsNotNull; otherwise the element is left
                            // out entirely.
                            txtXML += "<phone>" + viewRow["HOME_PHONE"] + "</phone>";
                        }
                        //家庭地址
                        if (viewRow["HOME_ADDRESS"].IsNotNull())
                        {
                            txtXML += "<home_addr>" + viewRow["HOME_ADDRESS"] + "</home_addr>";
                        }


                        // 户主姓名
                        if (viewRow["ORIGO"].IsNotNull())
                        {
                            txtXML += "<origo>" + viewRow["ORIGO"] + "</origo>";
                        }

                        //身高
                        txtXML += "<height/>";
                        //体重
                        txtXML += "<weight/>";
                        //婚姻状态
                        string strTemp = string.Empty;
                        // height and weight were just written as empty placeholder elements so the
                        // follow-up block can Replace them in place later. Marital state keeps
                        // only its first character and 5 is rewritten to 9; for example "51"
                        // becomes "5" and then "9", and an empty value gives an empty element.
                        strTemp = dtSickInfo.Rows[0]["MARITAL_STATE"].ToString().Trim();
                        if (strTemp.Trim().Length > 0) strTemp = strTemp.Substring(0, 1);
                        if (strTemp == "5") strTemp = "9";
                        txtXML = txtXML + "<marry_flg>" + strTemp + "</marry_flg>";
                        //文化程度
                        if (viewRow["EDUCATION"] != null && viewRow["EDUCATION"].ToString().Length > 0)
                        {
                            strTemp = viewRow["EDUCATION"].ToString();
                        }
                        // Maps the local education code to the two-digit value sent; for example
                        // "3" becomes "70" and "5" becomes "40", and anything outside "1" to "6"
                        // falls to "99".
                        switch (strTemp)
                        {
                            case "1":
                                strTemp = "90";//大学
                                break;
                            case "2":
                                strTemp = "80";//高中
                                break;
                            case "3":
                                strTemp = "70";//初中
                                break;
                            case "4":
                                strTemp = "60";//小学
                                break;
                            case "5":
                                strTemp = "40";//大专
                                break;
                            case "6":
                                strTemp = "20";//其他
                                break;
                            default:
                                strTemp = "99";//文盲及半文盲
                                break;
                        }
                        txtXML = txtXML + "<culture_grade>" + strTemp + "</culture_grade>";
                        //职业
                        if (viewRow["OCCUPATION"].IsNotNull())
                        {
                            strTemp = viewRow["OCCUPATION"].ToString();
                        }
                        // Same pattern for occupation: "1" gives "01", "8" gives "11", and both
                        // "3" and "7" give "08"; values with no case of their own, such as "6",
                        // fall to "99".
                        switch (strTemp)
                        {
                            case "1":
                                strTemp = "01";//国家公务员
                                break;
                            case "2":
                                strTemp = "09";//其他专业技术人员
                                break;
                            case "3":
                                strTemp = "08";//职员
                                break;
                            case "4":
                                strTemp = "02";//专业技术人员
                                break;
                            case "5":
                                strTemp = "99";//其他
                                break;
                            case "7":
                                strTemp = "08";//商业、服务业
                                break;
                            case "8":
                                strTemp = "11";//离退休人员
                                break;
                            default:
                                strTemp = "99";//社会公共管理机构负责人
                                break;
                        }
                        txtXML = txtXML + "<work>" + strTemp + "</work>";

                        string fee_paytype = "01";//医疗费用支付方式(01城镇职工基本医疗保险,02城乡(+新型农村合作医疗保险)+城镇居民医疗保险,03公费医疗,04商业医疗保险,05全公费,06全自费)
                        //医疗费用支付方式
                        if (viewRow["MEDICAL_EXPENSES"].IsNotNull())
                        {
                            fee_paytype = viewRow["MEDICAL_EXPENSES"].ToString();
                        }
                        // Only three outputs are possible: "8" gives "03", "1" or "2" give "02",
                        // and every other value, including a missing column that keeps the "01"
                        // default, gives "01".
                        if (fee_paytype == "8")
                        {
                            fee_paytype = "03";//公费医疗
                        }
                        else if (fee_paytype == "1" || fee_paytype == "2")
                        {
                            fee_paytype = "02";//0,新农合
                        }
                        else
                        {
                            fee_paytype = "01";//城镇职工基本医疗保险
                        }
                        txtXML = txtXML + "<fee_paytype>" + fee_paytype + "</fee_paytype>";
                        //饮酒情况
                        txtXML += "<drink_status>99</drink_status>";
                        //吸烟情况
                        txtXML += "<smoke_status>99</smoke_status>";
                        //父亲疾病史名称
                        //母亲疾病史名称
                        strTemp = string.Empty;

                        // drink_status and smoke_status were just sent with the fixed value 99.
                        // pIsChange records that the family_ill flag was already written for the
                        // father, so the mother's list does not write it a second time.
                        bool pIsChange = false;
                        strTemp = getFamilySickNames(viewRow, "FATHER");
                        if (strTemp.Length > 0)
                        {
                            // getFamilySickNames returns labels each followed by a comma; dropping
                            // the last character removes the trailing one, so "高血压,糖尿病," becomes
                            // "高血压,糖尿病".
                            strTemp = strTemp.Substring(0, strTemp.Length - 1);
                            txtXML += "<family_ill>1</family_ill>";
                            txtXML = txtXML + "<family_ill_father>" + strTemp + "</family_ill_father>";
                            pIsChange = true;
                        }

                        strTemp = getFamilySickNames(viewRow, "MOTHER");
                        if (strTemp.Length > 0)
                        {
                            strTemp = strTemp.Substring(0, strTemp.Length - 1);
                            // family_ill is written at most once, by whichever parent has the
                            // first listed illness.
                            if (!pIsChange) txtXML += "<family_ill>1</family_ill>";
                            txtXML = txtXML + "<family_ill_mother>" + strTemp + "</family_ill_mother>";
                        }
                        ///////////////////////////////////////////////////////////////////////////////
                        //过敏史
                        strTemp = string.Empty;
                        // Allergies and the groups after them follow one pattern: each column that
                        // passes IsNotNull adds a fixed label and a comma, the last comma is cut,
                        // and the element is left out when nothing was added. Only the column's
                        // presence matters; its value is never sent.
                        if (viewRow["ALLERGIC_PENICILLIN"].IsNotNull())
                        {
                            strTemp += "青霉素,";
                        }
                        if (viewRow["ALLERGIC_SULFANILAMIDE"].IsNotNull())
                        {
                            strTemp += "磺胺,";
                        }
                        if (viewRow["ALLERGIC_STREPTOMYCIN"].IsNotNull())
                        {
                            strTemp += "链霉素,";
                        }
                        if (strTemp.Length > 0)
                        {
                            strTemp = strTemp.Substring(0, strTemp.Length - 1);
                            txtXML = txtXML + "<ALLERGIC>" + strTemp + "</ALLERGIC>";
                        }
                        //既往史
                        strTemp = string.Empty;
                        // Past illnesses also carry the matching date column after a colon; with
                        // hypertension and diabetes present the element reads
                        // "高血压:<date>,糖尿病:<date>" once the final comma is removed, each date in
                        // its ToString form.
                        if (viewRow["PAST_HYPERTENSION"].IsNotNull())
                        {
                            strTemp += "高血压:" + viewRow["PAST_HYPERTENSION_DATE"].ToString() + ",";
                        }
                        if (viewRow["PAST_DIABETES"].IsNotNull())
                        {
                            strTemp += "糖尿病:" + viewRow["PAST_DIABETES_DATE"].ToString() + ",";
                        }
                        if (viewRow["PAST_CORONARY"].IsNotNull())
                        {
                            strTemp += "冠心病:" + viewRow["PAST_CORONARY_DATE"].ToString() + ",";
                        }
                        if (viewRow["PAST_SCHIZOPHRENIA"].IsNotNull())
                        {
                            strTemp += "严重精神疾病:" + viewRow["PAST_SCHIZOPHRENIA_DATE"].ToString() + ",";
                        }
                        if (viewRow["PAST_MALIGNANT"].IsNotNull())
                        {
                            strTemp += "恶性肿瘤:" + viewRow["PAST_MALIGNANT_DATE"].ToString() + ",";
                        }
                        if (viewRow["PAST_APOPLEXY"].IsNotNull())
                        {
                            strTemp += "脑卒中:" + viewRow["PAST_APOPLEXY_DATE"].ToString() + ",";
                        }
                        if (viewRow["PAST_COPD"].IsNotNull())
                        {
                            strTemp += "慢性阻塞性肺疾病:" + viewRow["PAST_COPD_DATE"].ToString() + ",";
                        }
                        if (viewRow["PAST_TB"].IsNotNull())
                        {
                            strTemp += "结核病:" + viewRow["PAST_TB_DATE"].ToString() + ",";
                        }
                        if (viewRow["PAST_HEPATITIS"].IsNotNull())
                        {
                            strTemp += "肝炎:" + viewRow["PAST_HEPATITIS_DATE"].ToString() + ",";
                        }
                        if (viewRow["PAST_OFICIALA"].IsNotNull())
                        {
                            strTemp += "其他法定传染病:" + viewRow["PAST_OFICIALA_DATE"].ToString() + ",";
                        }
                        if (viewRow["OCCUPATIONAL_DISEASE"].IsNotNull())
                        {
                            strTemp += "职业病:" + viewRow["OCCUPATIONAL_DISEASE_DATE"].ToString() + ",";
                        }
                        if (strTemp.Length > 0)
                        {
                            // The surplus comma is removed only when at least one illness was
                            // found, so Substring never runs on an empty string.
                            strTemp = strTemp.Substring(0, strTemp.Length - 1);
                            txtXML = txtXML + "<past_ill>" + strTemp + "</past_ill>";
                        }
                        ////// 手术史
                        strTemp = string.Empty;
                        // Surgery, trauma and transfusion each list up to two named entries as
                        // name:date pairs joined by commas, with the same trailing-comma trim as
                        // above.
                        if (viewRow["SURGERY_NAME1"].IsNotNull())
                        {
                            strTemp += viewRow["SURGERY_NAME1"].ToString() + ":" + viewRow["SURGERY_NAME1_DATE"] + ",";
                        }
                        if (viewRow["SURGERY_NAME2"].IsNotNull())
                        {
                            strTemp += viewRow["SURGERY_NAME2"].ToString() + ":" + viewRow["SURGERY_NAME2_DATE"] + ",";
                        }
                        if (strTemp.Length > 0)
                        {
                            strTemp = strTemp.Substring(0, strTemp.Length - 1);
                            txtXML = txtXML + "<SURGERY>" + strTemp + "</SURGERY>";
                        }
                        ////// 外伤史
                        strTemp = string.Empty;
                        if (viewRow["TRAUMA_NAME1"].IsNotNull())
                        {
                            strTemp += viewRow["TRAUMA_NAME1"].ToString() + ":" + viewRow["TRAUMA_NAME1_DATE"] + ",";
                        }
                        if (viewRow["TRAUMA_NAME2"].IsNotNull())
                        {
                            strTemp += viewRow["TRAUMA_NAME2"].ToString() + ":" + viewRow["TRAUMA_NAME2_DATE"] + ",";
                        }
                        if (strTemp.Length > 0)
                        {
                            strTemp = strTemp.Substring(0, strTemp.Length - 1);
                            txtXML = txtXML + "<TRAUMA>" + strTemp + "</TRAUMA>";
                        }
                        strTemp = string.Empty;
                        ////VBC表      输血史
                        if (viewRow["TRANSFUSION_NAME1"].IsNotNull())
                        {
                            // Only the two numbered transfusion entries are read; a third would
                            // need its own pair of columns.
                            strTemp += viewRow["TRANSFUSION_NAME1"].ToString() + ":" + viewRow["TRANSFUSION_NAME1_DATE"] + ",";
                        }
                        if (viewRow["TRANSFUSION_NAME2"].IsNotNull())
                        {
                            strTemp += viewRow["TRANSFUSION_NAME2"].ToString() + ":" + viewRow["TRANSFUSION_NAME2_DATE"] + ",";
                        }
                        if (strTemp.Length > 0)
                        {
                            strTemp = strTemp.Substring(0, strTemp.Length - 1);
                            txtXML = txtXML + "<TRANSFUSION>" + strTemp + "</TRANSFUSION>";
                        }
                        //残疾情况                        
                        strTemp = string.Empty;
                        // Each disability column adds its own label independently, so several
                        // kinds can appear in one element, e.g. "视力残疾,听力残疾".
                        if (viewRow["DISABILITY_EYES"].IsNotNull())
                        {
                            strTemp += "视力残疾,";
                        }
                        if (viewRow["DISABILITY_EAR"].IsNotNull())
                        {
                            strTemp += "听力残疾,";
                        }
                        if (viewRow["DISABILITY_SPEECH"].IsNotNull())
                        {
                            strTemp += "言语残疾,";
                        }
                        if (viewRow["DISABILITY_LIMB"].IsNotNull())
                        {
                            strTemp += "肢体残疾,";
                        }
                        if (viewRow["DISABILITY_INTELLECTUAL"].IsNotNull())
                        {
                            strTemp += "智力残疾,";
                        }
                        if (viewRow["DISABILITY_SPIRIT"].IsNotNull())
                        {
                            strTemp += "精神残疾,";
                        }
                        if (strTemp.Length > 0)
                        {
                            strTemp = strTemp.Substring(0, strTemp.Length - 1);
                            txtXML = txtXML + "<DISABILITY>" + strTemp + "</DISABILITY>";
                        }                        
                        // The disability number is sent as its own element whether or not any
                        // disability kind was listed.
                        if (viewRow["DISABILITY_NO"].IsNotNull())
                        {
                            txtXML += "<DISABILITY_NO>" + viewRow["DISABILITY_NO"] + "</DISABILITY_NO>";
                        }

                        //////////////// 厨房排风设施
                        strTemp = string.Empty;
                        // Kitchen exhaust, fuel, drinking water, toilet and livestock pen below
                        // all reuse the label-list pattern; their element names differ but their
                        // shape is identical.
                        if (viewRow["EXHAUST_RANG_HOOD"].IsNotNull())
                        {
                            strTemp += "油烟机,";
                        }
                        if (viewRow["EXHAUST_FAN"].IsNotNull())
                        {
                            strTemp += "换气扇,";
                        }
                        if (viewRow["EXHAUST_CHIMNEY"].IsNotNull())
                        {
                            strTemp += "烟囱,";
                        }
                        if (strTemp.Length > 0)
                        {
                            strTemp = strTemp.Substring(0, strTemp.Length - 1);
                            txtXML = txtXML + "<EXHAUST>" + strTemp + "</EXHAUST>";
                        }
                        ///////////////// 燃料类型
                        strTemp = string.Empty;
                        // Fuel columns are tested independently, so several fuels can be listed
                        // together, e.g. "液化气,天然气".
                        if (viewRow["FUELTYPE_LIQUEFIED_GAS"].IsNotNull())
                        {
                            strTemp += "液化气,";
                        }
                        if (viewRow["FUELTYPE_COAL"].IsNotNull())
                        {
                            strTemp += "煤气,";
                        }
                        if (viewRow["FUELTYPE_NATURAL_GAS"].IsNotNull())
                        {
                            strTemp += "天然气,";
                        }
                        if (viewRow["FUELTYPE_METHANE"].IsNotNull())
                        {
                            strTemp += "沼气,";
                        }
                        if (viewRow["FUELTYPE_FIREWOOD"].IsNotNull())
                        {
                            strTemp += "柴火,";
                        }
                        if (viewRow["FUELTYPE_ELSE"].IsNotNull())
                        {
                            strTemp += "其他,";
                        }
                        if (strTemp.Length > 0)
                        {
                            strTemp = strTemp.Substring(0, strTemp.Length - 1);
                            txtXML = txtXML + "<FUELTYPE>" + strTemp + "</FUELTYPE>";
                        }
                        /////////////////// 饮水                        
                        strTemp = string.Empty;
                        // Drinking water sources are listed in a fixed order regardless of the
                        // order in which they were recorded.
                        if (viewRow["DRINKINGWATER_TAPWATER"].IsNotNull())
                        {
                            strTemp += "自来水,";
                        }
                        if (viewRow["DRINKINGWATER_PURIFIED"].IsNotNull())
                        {
                            strTemp += "经净化过滤的水,";
                        }
                        if (viewRow["DRINKINGWATER_WELL"].IsNotNull())
                        {
                            strTemp += "井水,";
                        }
                        if (viewRow["DRINKINGWATER_RIVER"].IsNotNull())
                        {
                            strTemp += "河湖水,";
                        }
                        if (viewRow["DRINKINGWATER_POND"].IsNotNull())
                        {
                            strTemp += "塘水,";
                        }
                        if (viewRow["DRINKINGWATER_ELSE"].IsNotNull())
                        {
                            strTemp += "其他,";
                        }
                        if (strTemp.Length > 0)
                        {
                            strTemp = strTemp.Substring(0, strTemp.Length - 1);
                            txtXML = txtXML + "<DRINKINGWATER>" + strTemp + "</DRINKINGWATER>";
                        }
                        //////////////// 厕所                                               
                        strTemp = string.Empty;
                        // Toilet types follow the same independent checks, so a record can list
                        // more than one.
                        if (viewRow["TOILET_HEALTH"].IsNotNull())
                        {
                            strTemp += "卫生厕所,";
                        }
                        if (viewRow["TOILET_MODE"].IsNotNull())
                        {
                            strTemp += "一格或二格粪池式,";
                        }
                        if (viewRow["TOILET_CLOSESTOOL"].IsNotNull())
                        {
                            strTemp += "马桶,";
                        }
                        if (viewRow["TOILET_CESSPIT"].IsNotNull())
                        {
                            strTemp += "露天粪坑,";
                        }
                        if (viewRow["TOILET_SIMPLE"].IsNotNull())
                        {
                            strTemp += "简易棚厕,";
                        }
                        if (strTemp.Length > 0)
                        {
                            strTemp = strTemp.Substring(0, strTemp.Length - 1);
                            txtXML = txtXML + "<TOILET>" + strTemp + "</TOILET>";
                        }
                        ////////////////////// 禽畜栏                        
                        strTemp = string.Empty;
                        // Livestock pen placements are the last label list before the optional
                        // follow-up block.
                        if (viewRow["LIVESTOCKBAR_SINGLE"].IsNotNull())
                        {
                            strTemp += "禽畜栏单设,";
                        }
                        if (viewRow["LIVESTOCKBAR_INDOOR"].IsNotNull())
                        {
                            strTemp += "禽畜栏室内,";
                        }
                        if (viewRow["LIVESTOCKBAR_OUTDOOR"].IsNotNull())
                        {
                            strTemp += "禽畜栏室外,";
                        }
                        if (strTemp.Length > 0)
                        {
                            strTemp = strTemp.Substring(0, strTemp.Length - 1);
                            txtXML = txtXML + "<LIVESTOCKBAR>" + strTemp + "</LIVESTOCKBAR>";
                        }
                        // 血压等信息
                        if (icd.Length > 0)
                        {
                            // The vitals block is added only when the problem code mapped to a
                            // diagnosis code, so only for the six codes GetDiagnoseCode knows; it
                            // reads the newest follow-up row for the problem number.
                            DataTable dtProblemFlow = SelectLatestProblemFlow(problem_no);
                            // An empty result skips the block and leaves the height and weight
                            // placeholders as empty elements.
                            if (dtProblemFlow.Rows.Count > 0)
                            {
                                // viewRow now points at the escaped follow-up row, so every field
                                // from here to the end of the block comes from the follow-up
                                // record rather than the archive.
                                viewRow = XmlEscaped(dtProblemFlow.Rows[0]);

                                txtXML = txtXML + "<healthproblemflow>";
                                //舒张压
                                if (viewRow["BLOOD_PRESSURE_FIRST"].IsNotNull())
                                {
                                    // BLOOD_PRESSURE_FIRST is written as bp_u and
                                    // BLOOD_PRESSURE_SECOND as bp_d, each only when present.
                                    txtXML += "<bp_u>" + viewRow["BLOOD_PRESSURE_FIRST"] + "</bp_u>";
                                }
                                //收缩压
                                if (viewRow["BLOOD_PRESSURE_SECOND"].IsNotNull())
                                {
                                    txtXML += "<bp_d>" + viewRow["BLOOD_PRESSURE_SECOND"] + "</bp_d>";
                                }
                                //心律
                                if (viewRow["HEART_RHYTHM"].IsNotNull())
                                {
                                    txtXML += "<heart_rhythm>" + viewRow["HEART_RHYTHM"] + "</heart_rhythm>";
                                }
                                //心率
                                if (viewRow["HEART_RATE"].IsNotNull())
                                {
                                    txtXML += "<heart_rate>" + viewRow["HEART_RATE"] + "</heart_rate>";
                                }
                                //症状
                                if (viewRow["SYMPTOM"].IsNotNull())
                                {
                                    txtXML += "<symptom>" + viewRow["SYMPTOM"] + "</symptom>";
                                }

                                // The wrapper is closed even when none of the five fields was
                                // present, giving an empty healthproblemflow element.
                                txtXML = txtXML + "</healthproblemflow>";

                                //身高
                                if (viewRow["HEIGHT"] != null && viewRow["HEIGHT"].ToString().Length > 0)
                                {
                                    // Replace swaps the placeholder written earlier for a filled
                                    // element, so the value lands where height was first declared;
                                    // escaped field values cannot contain the placeholder text, so
                                    // the earlier one is the only match.
                                    txtXML = txtXML.Replace("<height/>", "<height>" + viewRow["HEIGHT"] + "</height>");
                                }
                                //体重
                                if (viewRow["WEIGHT"] != null && viewRow["WEIGHT"].ToString().Length > 0)
                                {
                                    // Weight is swapped in the same way, and each placeholder
                                    // stays empty when the follow-up row has no value.
                                    txtXML = txtXML.Replace("<weight/>", "<weight>" + viewRow["WEIGHT"] + "</weight>");
                                }
                            }
                        }
                    }
                    else
                    {
                        // msg gets an error text, yet execution still reaches the closing tags
                        // below; the space in the person end tag is allowed by XML.
                        msg = "error:居民档案不存在，可能已经删除！SICK_ID：" + sick_id;
                    }
                    //结束
                    txtXML = txtXML + "</person ></root>";
                }
                else
                {
                    msg = "error:找不到病人信息：sick_id：" + sick_id;
                }
            }
            catch (Exception ex)
            {
                // Any exception during the build, such as an archive date that fails to parse, is
                // reported through msg, and the partial XML is still returned.
                msg = "error:" + ex.Message;
            }
            return txtXML;
        }
        /// <summary>
        /// 按问题编号获取问题编码
        /// </summary>
        /// <param name="problemNo"></param>
        /// <returns></returns>
        private static string SelectProblemCode(string problemNo)
        {
            // Uses its own connection with a bound :problem_no parameter. ExecuteScalar gives null
            // for no row and DBNull for a null column, and both become an empty string, which
            // GetDiagnoseCode maps to no code. Running a command needs an open connection, so
            // OracleConnect.Connect must return one already open.
            using (OracleConnection conn = OracleConnect.Connect())
            using (OracleCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "select problem_code from zyhygiene.hygiene_problem_master_c where problem_no=:problem_no";
                cmd.Parameters.AddWithValue("problem_no", problemNo);
                object value = cmd.ExecuteScalar();
                return (value == null || value == DBNull.Value) ? string.Empty : value.ToString();
            }
        }
        /// <summary>
        /// 行的副本，文本值已按 XML 转义，供拼接上传 XML
        /// </summary>
        private static DataRow XmlEscaped(DataRow row)
        {
            // Clone copies the columns but no rows, and Rows.Add builds a row in that clone from
            // the converted values and returns it, so the source row and its table are left
            // untouched. SecurityElement.Escape replaces <, >, &, double and single quotes with
            // entity references; DBNull, numbers and dates pass through unchanged. The returned
            // row is indexed by the same column names as the source.
            return row.Table.Clone().Rows.Add(row.ItemArray.Select(v => v is string text ? System.Security.SecurityElement.Escape(text) : v).ToArray());
        }
        /// <summary>
        /// 按问题编号获取最新随访明细
        /// </summary>
        /// <param name="problemNo"></param>
        /// <returns></returns>
        private static DataTable SelectLatestProblemFlow(string problemNo)
        {
            using (OracleConnection conn = OracleConnect.Connect())
            using (OracleCommand cmd = conn.CreateCommand())
            {
                // Oracle assigns ROWNUM before an ORDER BY at the same level, so the sort happens
                // in the subquery and the outer filter keeps the first row of the sorted list, the
                // one with the latest ARCHIVE_TIME. The result may be empty, which the caller
                // checks.
                cmd.CommandText = "SELECT * FROM (SELECT * FROM ZYHYGIENE.HYGIENE_PROBLEM_FLOW_DETAIL_C T WHERE T.PROBLEM_NO=:problem_no ORDER BY T.ARCHIVE_TIME DESC) WHERE ROWNUM=1";
                cmd.Parameters.AddWithValue("problem_no", problemNo);
                DataTable dt = new DataTable();
                using (OracleDataAdapter da = new OracleDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
                // The table outlives both using blocks because Fill copies the rows into it; an
                // empty table means the problem has no follow-up rows.
                return dt;
            }
        }
        /// <summary>
        /// 获取家族病史
        /// </summary>
        /// <param name="rw"></param>
        /// <param name="roleName"></param>
        /// <returns></returns>
        private string getFamilySickNames(DataRow rw, string roleName)
        {
            // Builds a comma-terminated list of illness labels from columns named
            // FAMILY_<role>_<illness>; role "FATHER" starts with FAMILY_FATHER_HYPERTENSION. Every
            // label ends with a comma, which the caller strips, and an empty string means no
            // listed illness. The order of the checks fixes the order of the labels.
            StringBuilder sb = new StringBuilder();
            string fieldPrefix = "FAMILY_" + roleName + "_";
            if (rw[fieldPrefix + "HYPERTENSION"].IsNotNull())
            {
                sb.Append("高血压,");
            }
            if (rw[fieldPrefix + "DIABETES"].IsNotNull())
            {
                sb.Append("糖尿病,");
            }
            if (rw[fieldPrefix + "CORONARY"].IsNotNull())
            {
                sb.Append("冠心病,");
            }
            if (rw[fieldPrefix + "ALLERGY"].IsNotNull())
            {
                sb.Append("慢性阻塞性肺疾病,");
            }
            if (rw[fieldPrefix + "MALIGNANT"].IsNotNull())
            {
                sb.Append("恶性肿瘤,");
            }
            if (rw[fieldPrefix + "SCHIZOPHRENIA"].IsNotNull())
            {
                sb.Append("重性精神疾病,");
            }
            if (rw[fieldPrefix + "STROKE"].IsNotNull())
            {
                sb.Append("脑卒中,");
            }
            // This check passes only when the cell holds the string "1": object.Equals on a boxed
            // number such as decimal 1 returns false for "1", whereas the other checks only test
            // presence.
            if (rw[fieldPrefix + "TB"] != null && rw[fieldPrefix + "TB"].Equals("1"))
            {
                sb.Append("结核病,");
            }
            if (rw[fieldPrefix + "HEPATITIS"].IsNotNull())
            {
                sb.Append("肝炎,");
            }
            if (rw[fieldPrefix + "CONGENITAL"].IsNotNull())
            {
                sb.Append("先天畸形,");
            }
            // Returns an empty string rather than null when nothing matched, so the caller can
            // test Length safely.
            return sb.ToString();
        }
        /// <summary>
        /// 获取疾病代码
        /// </summary>
        /// <param name="problem_code"></param>
        /// <returns></returns>
        private string GetDiagnoseCode(string problem_code)
        {
            // Maps six fixed problem codes to diagnosis code strings; any other input, including
            // the empty string for a missing problem, returns empty, which the caller uses to
            // leave icd blank and skip the follow-up vitals. For example "MBTNB" returns "E10".
            string icd10 = string.Empty;
            switch (problem_code)
            {
                case "MBGXY":
                    icd10 = "I10";
                    break;
                case "MBTNB":
                    icd10 = "E10";
                    break;
                case "MBNXG":
                    icd10 = "I60";
                    break;
                case "MBMZF":
                    icd10 = "J40";
                    break;
                case "MBGXB":
                    icd10 = "I20";
                    break;
                case "MBEZL":
                    icd10 = "C00";// 机体其他和未特指部位的恶性肿瘤
                    break;
                default:
                    icd10 = string.Empty;
                    break;
            }
            return icd10;
        }
        #endregion

        #region 上传 病历资料
        /// <summary>
        /// 多线程上传病历资料
        /// </summary>
        public void UpLoadMedical_Thread()
        {
            // Same threading pattern as UpLoad_Thread, but the worker writes _medicalContent and
            // may replace _medicalOperator, so another thread reading those fields before it
            // finishes can see either the old or the new value.
            Thread thdd = new Thread(UpLoadMedicalData);
            thdd.Start();
        }
        /// <summary>
        /// 上传病历资料
        /// </summary>
        public void UpLoadMedicalData()
        {
            // Runs the org code, patient and problem dictionary queries below.
            DB dbHelper = new ArchiveUploadDAL();
            // The card service is resolved from the Unity container here, whereas GetUpLoadXML
            // creates it by type name, so the container must have a registration for
            // ICitizenHealthMethod.
            ICitizenHealthMethod bllMethod = ContainerFactory.GetContainer().Resolve<ICitizenHealthMethod>();
            try
            {
                // 获取市民健康卡号
                string health_card = string.Empty;
                // msg starts empty here, not "ok": the send is attempted only while it stays
                // empty, and afterwards only the exact value "ok" is logged as success.
                string msg = string.Empty;
                string sick_name = string.Empty;
                try
                {
                    // The org health code is read without a blank check and is passed as the
                    // second web service argument.
                    string strOrgCode = dbHelper.Select<string>("select health_org_code from zyuserdict.org_extend_dict where org_id=" + _org_id);
                    //病人信息
                    DataTable dtSickInfo = dbHelper.Select("select * from zysick.sick_info_record s where s.sick_id=" + _sick_id);
                    // When no patient row is found, health_card and sick_name stay empty and no
                    // card is registered, but the upload can still go ahead with an empty card
                    // number and an empty SICK_NAME.
                    if (dtSickInfo != null && dtSickInfo.Rows.Count > 0)
                    {
                        sick_name = dtSickInfo.Rows[0]["sick_name"].ToString();
                        string identity_card_no = dtSickInfo.Rows[0]["identity_card_no"].ToString();
                        // The card number on the patient record is the fallback; a service match
                        // replaces it.
                        health_card = dtSickInfo.Rows[0]["health_card_no"].ToString().Trim();
                       
                        // Matching uses the trimmed name and identity card number only, as in
                        // GetUpLoadXML, and the first matching row supplies the card.
                        DataTable dtHealthInfo = bllMethod.GetHealthInfoMatch(_org_id, sick_name.Trim(), identity_card_no.Trim(), null, null, null, null);
                        if (dtHealthInfo != null && dtHealthInfo.Rows.Count > 0)
                        {                            
                            health_card = dtHealthInfo.Rows[0]["ssid"].ToString();
                        }
                        else//创建市民健康卡
                        {                            
                            try
                            {
                                // A new shared card number is requested before registration; a
                                // registration result containing "error", or any exception in this
                                // block, fills msg and so blocks the send below.
                                health_card = bllMethod.GetTSIDBuild(_org_id); //获取市民共享卡号
                                string pNation = dtSickInfo.Rows[0]["nation"].ToString();//民族
                                if (pNation.Trim().Length == 0) pNation = "01"; else if (pNation.Trim().Length == 1) pNation = "0" + pNation;

                                string strGXRegID = bllMethod.RegisterHealthInfo(_org_id, dtSickInfo);
                                if (strGXRegID.Contains("error"))//登记失败时
                                {
                                    msg = strGXRegID;
                                }
                            }
                            catch (Exception ex)
                            {
                                msg = "error:" + ex.Message;
                            }
                        }
                    }

                    string xmlUpload = Common.Utility.Utility.GetSysParameterValue(_org_id, "upload_health_Hygiene");
                    // The send needs both an empty msg (no registration error) and a configured
                    // parameter. When the settings are missing or the switch is off, no message is
                    // set in this branch, so the attempt is logged with status 0 and an empty
                    // message.
                    if (msg.Length == 0 && xmlUpload.Trim().Length > 0)//登记失败时不上传
                    {
                         XmlDocument pXmlDoc = new XmlDocument();
                        // Settings are parsed as in UpLoad: no resolver, and the isupload value
                        // must read Y after trimming and upper-casing.
                        pXmlDoc.XmlResolver = null;
                        pXmlDoc.LoadXml(xmlUpload);
                        XmlNode pNode = pXmlDoc.SelectSingleNode("root/isupload");
                        if (pNode != null)
                        {
                            if (pNode.InnerText.Trim().ToUpper() == "Y")
                            {
                                string KeyPath = string.Empty;
                                pNode = pXmlDoc.SelectSingleNode("root/keypath ");
                                if (pNode != null && pNode.InnerText.Trim().Length > 0)
                                {
                                    KeyPath = pNode.InnerText;
                                    string WebServiceURL = string.Empty;
                                    pNode = pXmlDoc.SelectSingleNode("root/webserviceurl");
                                    if (pNode != null && pNode.InnerText.Trim().Length > 0)
                                    {
                                        // Here the configured address is passed to
                                        // InvokeWebservice as it stands, with nothing appended.
                                        WebServiceURL = pNode.InnerText;
                                        // The card number settled above becomes the first web
                                        // service argument.
                                        string usercard = health_card;//用户的卡号，还存需要进行动态替换
                                        StringBuilder sb = new StringBuilder();
                                        // The declaration names GB2312, but the text is parsed
                                        // from a .NET string, which ignores the declared encoding,
                                        // and is later sent as UTF-16 bytes in Base64, so the
                                        // declaration does not govern how the bytes are produced.
                                        sb.AppendLine("<?xml version=\"1.0\" encoding=\"GB2312\"?>");
                                        sb.AppendLine("<ROOT>");
                                        // The record number, operator and time come from the
                                        // constructor fields and are written as given, without the
                                        // escaping applied to the row.
                                        sb.AppendLine("<MEDICAL_NO>" + _medicalNo + "</MEDICAL_NO>");
                                        // AppendFormat adds no line break, so MEDICAL_TIME starts
                                        // on the same line; whitespace between elements does not
                                        // matter to the parser. The operator text appears both as
                                        // the VALUE attribute and as the element text.
                                        sb.AppendFormat("<MEDICAL_OPERATOR VALUE=\"{0}\">{0}</MEDICAL_OPERATOR>", _medicalOperator);
                                        // DateTime.ToString follows the thread's culture, so the
                                        // time text depends on where the code runs.
                                        sb.AppendLine("<MEDICAL_TIME>" + _medicalDate.ToString() + "</MEDICAL_TIME>");

                                        // The examination row is escaped the same way as in
                                        // GetUpLoadXML, and every value below is read from this
                                        // copy so markup characters arrive as entities.
                                        DataRow rw = XmlEscaped(_drMedical_C);
                                        // valsell holds the integer code of whichever
                                        // single-choice field is being written and is reassigned
                                        // before each use.
                                        int valsell = -1;
                                        // displayStr receives the problem name looked up for each
                                        // health-problem code near the end.
                                        string displayStr = string.Empty;

                                        // Sections are written as nested elements with fixed
                                        // Chinese names. Their open and close lines must stay
                                        // paired, because the whole text is parsed with
                                        // XDocument.Parse before sending and a mismatch makes that
                                        // parse throw.
                                        sb.AppendLine("  <一般状况>");
                                        sb.AppendLine("    <症状>");
                                        // Symptom flags are separate columns; each one equal to 1
                                        // adds its own element with VALUE 1 and a numbered label,
                                        // so several symptoms can be listed together, and a value
                                        // other than 1 adds nothing.
                                        if (rw["ASYMPTOMATIC"].IsNotNull() && rw["ASYMPTOMATIC"].To<double>() == 1)
                                            sb.AppendLine("      <症状_无症状 VALUE=\"1\">1无症状</症状_无症状>");
                                        if (rw["SYMPTOM_HEADACHE"].IsNotNull() && rw["SYMPTOM_HEADACHE"].To<double>() == 1)
                                            sb.AppendLine("      <症状_头痛 VALUE=\"1\">2头痛</症状_头痛>");
                                        if (rw["SYMPTOM_DIZZINESS"].IsNotNull() && rw["SYMPTOM_DIZZINESS"].To<double>() == 1)
                                            sb.AppendLine("      <症状_头晕 VALUE=\"1\">3头晕</症状_头晕>");
                                        if (rw["SYMPTOM_PALPITATION"].IsNotNull() && rw["SYMPTOM_PALPITATION"].To<double>() == 1)
                                            sb.AppendLine("      <症状_心悸 VALUE=\"1\">4心悸</症状_心悸>");
                                        if (rw["SYMPTOM_CHEST_STUFFINESS"].IsNotNull() && rw["SYMPTOM_CHEST_STUFFINESS"].To<double>() == 1)
                                            sb.AppendLine("      <症状_胸闷 VALUE=\"1\">5胸闷</症状_胸闷>");
                                        if (rw["SYMPTOM_CHEST_PAIN"].IsNotNull() && rw["SYMPTOM_CHEST_PAIN"].To<double>() == 1)
                                            sb.AppendLine("      <症状_胸痛 VALUE=\"1\">6胸痛</症状_胸痛>");
                                        if (rw["SYMPTOM_CHRONIC_COUGH"].IsNotNull() && rw["SYMPTOM_CHRONIC_COUGH"].To<double>() == 1)
                                            sb.AppendLine("      <症状_慢性咳嗽 VALUE=\"1\">7慢性咳嗽</症状_慢性咳嗽>");
                                        if (rw["SYMPTOM_EXPECTORATION"].IsNotNull() && rw["SYMPTOM_EXPECTORATION"].To<double>() == 1)
                                            sb.AppendLine("      <症状_咳痰 VALUE=\"1\">8咳痰</症状_咳痰>");
                                        if (rw["SYMPTOM_DYSPNEA"].IsNotNull() && rw["SYMPTOM_DYSPNEA"].To<double>() == 1)
                                            sb.AppendLine("      <症状_呼吸困难 VALUE=\"1\">9呼吸困难</症状_呼吸困难>");
                                        if (rw["SYMPTOM_POLYDIPSIA"].IsNotNull() && rw["SYMPTOM_POLYDIPSIA"].To<double>() == 1)
                                            sb.AppendLine("      <症状_多饮 VALUE=\"1\">10多饮</症状_多饮>");
                                        if (rw["SYMPTOM_POLYURIA"].IsNotNull() && rw["SYMPTOM_POLYURIA"].To<double>() == 1)
                                            sb.AppendLine("      <症状_多尿 VALUE=\"1\">11多尿</症状_多尿>");
                                        if (rw["SYMPTOM_WEIGHT_LOSS"].IsNotNull() && rw["SYMPTOM_WEIGHT_LOSS"].To<double>() == 1)
                                            sb.AppendLine("      <症状_体重下降 VALUE=\"1\">12体重下降</症状_体重下降>");
                                        if (rw["SYMPTOM_LACK_OF_POWER"].IsNotNull() && rw["SYMPTOM_LACK_OF_POWER"].To<double>() == 1)
                                            sb.AppendLine("      <症状_乏力 VALUE=\"1\">13乏力</症状_乏力>");
                                        if (rw["SYMPTOM_JOINT_GALL"].IsNotNull() && rw["SYMPTOM_JOINT_GALL"].To<double>() == 1)
                                            sb.AppendLine("      <症状_关节肿痛 VALUE=\"1\">14关节肿痛</症状_关节肿痛>");
                                        if (rw["SYMPTOM_BLURRED_VISION"].IsNotNull() && rw["SYMPTOM_BLURRED_VISION"].To<double>() == 1)
                                            sb.AppendLine("      <症状_视力模糊 VALUE=\"1\">15视力模糊</症状_视力模糊>");
                                        if (rw["SYMPTOM_HAND_FOOT_NUMBNESS"].IsNotNull() && rw["SYMPTOM_HAND_FOOT_NUMBNESS"].To<double>() == 1)
                                            sb.AppendLine("      <症状_手脚麻木 VALUE=\"1\">16手脚麻木</症状_手脚麻木>");
                                        if (rw["SYMPTOM_URINARY_URGENCY"].IsNotNull() && rw["SYMPTOM_URINARY_URGENCY"].To<double>() == 1)
                                            sb.AppendLine("      <症状_尿急 VALUE=\"1\">17尿急</症状_尿急>");
                                        if (rw["SYMPTOM_DYSURIA"].IsNotNull() && rw["SYMPTOM_DYSURIA"].To<double>() == 1)
                                            sb.AppendLine("      <症状_尿痛 VALUE=\"1\">18尿痛</症状_尿痛>");
                                        if (rw["SYMPTOM_CONSTIPATION"].IsNotNull() && rw["SYMPTOM_CONSTIPATION"].To<double>() == 1)
                                            sb.AppendLine("      <症状_便秘 VALUE=\"1\">19便秘</症状_便秘>");
                                        if (rw["SYMPTOM_DIARRHEA"].IsNotNull() && rw["SYMPTOM_DIARRHEA"].To<double>() == 1)
                                            sb.AppendLine("      <症状_腹泻 VALUE=\"1\">20腹泻</症状_腹泻>");
                                        if (rw["SYMPTOM_NAUSEA_VOMITING"].IsNotNull() && rw["SYMPTOM_NAUSEA_VOMITING"].To<double>() == 1)
                                            sb.AppendLine("      <症状_恶心呕吐 VALUE=\"1\">21恶心呕吐</症状_恶心呕吐>");
                                        if (rw["SYMPTOM_DAZZLE"].IsNotNull() && rw["SYMPTOM_DAZZLE"].To<double>() == 1)
                                            sb.AppendLine("      <症状_眼花 VALUE=\"1\">22眼花</症状_眼花>");
                                        if (rw["SYMPTOM_TINNITUS"].IsNotNull() && rw["SYMPTOM_TINNITUS"].To<double>() == 1)
                                            sb.AppendLine("      <症状_耳鸣 VALUE=\"1\">23耳鸣</症状_耳鸣>");
                                        if (rw["SYMPTOM_BREAST_BURSTING"].IsNotNull() && rw["SYMPTOM_BREAST_BURSTING"].To<double>() == 1)
                                            sb.AppendLine("      <症状_乳房胀痛 VALUE=\"1\">24乳房胀痛</症状_乳房胀痛>");
                                        if (rw["SYMPTOM_OTHER"].IsNotNull() && rw["SYMPTOM_OTHER"].To<double>() == 1)
                                            sb.AppendLine("      <症状_其他 VALUE=\"1\">25其他</症状_其他>");
                                        // The free-text symptom is sent only when it is non-empty
                                        // after conversion to a string.
                                        if (rw["SYMPTOM_OTHER_STR"].IsNotNull() && rw["SYMPTOM_OTHER_STR"].To<string>().Length > 0)
                                            sb.AppendLine("      <症状_其他内容>" + rw["SYMPTOM_OTHER_STR"].To<string>() + "</症状_其他内容>");
                                        sb.AppendLine("</症状>");

                                        // Single measurements are written as plain text elements
                                        // only when present; an absent value leaves the element
                                        // out rather than empty.
                                        if (rw["BODY_TEMPERATURE"].IsNotNull()) sb.AppendLine("<体温>" + rw["BODY_TEMPERATURE"].ToString() + "</体温>");
                                        if (rw["PULSE_FREQUENCY"].IsNotNull()) sb.AppendLine("<脉率>" + rw["PULSE_FREQUENCY"].ToString() + "</脉率>");
                                        if (rw["RESPIRATORY_RATE"].IsNotNull()) sb.AppendLine("<呼吸频率>" + rw["RESPIRATORY_RATE"].ToString() + "</呼吸频率>");

                                        // The blood pressure wrapper is written even with no
                                        // readings, giving an empty 血压 element; each side's two
                                        // readings are independent.
                                        sb.AppendLine("    <血压>");
                                        if (rw["BLOOD_PRESSURE_LEFT_D"].IsNotNull()) sb.AppendLine("<左侧舒张压>" + rw["BLOOD_PRESSURE_LEFT_D"].ToString() + "</左侧舒张压>");
                                        if (rw["BLOOD_PRESSURE_LEFT_U"].IsNotNull()) sb.AppendLine("<左侧收缩压>" + rw["BLOOD_PRESSURE_LEFT_U"].ToString() + "</左侧收缩压>");
                                        if (rw["BLOOD_PRESSURE_RIGTH_D"].IsNotNull()) sb.AppendLine("<右侧舒张压>" + rw["BLOOD_PRESSURE_RIGTH_D"].ToString() + "</右侧舒张压>");
                                        if (rw["BLOOD_PRESSURE_RIGTH_U"].IsNotNull()) sb.AppendLine("<右侧收缩压>" + rw["BLOOD_PRESSURE_RIGTH_U"].ToString() + "</右侧收缩压>");
                                        sb.AppendLine("    </血压>");

                                        // Height, weight, BMI, waist, hips and ratio are sent as
                                        // stored; none is computed from the others here.
                                        if (rw["HEIGHT"].IsNotNull()) sb.AppendLine("<身高>" + rw["HEIGHT"].ToString() + "</身高>");
                                        if (rw["WEIGHT"].IsNotNull()) sb.AppendLine("<体重>" + rw["WEIGHT"].ToString() + "</体重>");

                                        if (rw["BMI"].IsNotNull()) sb.AppendLine("<体质指数>" + rw["BMI"].ToString() + "</体质指数>");
                                        if (rw["WAIST"].IsNotNull()) sb.AppendLine("<腰围>" + rw["WAIST"].ToString() + "</腰围>");
                                        if (rw["HIPS"].IsNotNull()) sb.AppendLine("<臀围>" + rw["HIPS"].ToString() + "</臀围>");
                                        if (rw["WHR"].IsNotNull()) sb.AppendLine("<腰臀围比值>" + rw["WHR"].ToString() + "</腰臀围比值>");

                                        sb.AppendLine("  </一般状况>");

                                        sb.AppendLine("  <生活方式>");
                                        sb.AppendLine("    <体育锻炼>");
                                        if (rw["HARDENING_MODE"].IsNotNull())
                                        {
                                            sb.AppendLine("      <锻炼方式>" + rw["HARDENING_MODE"].ToString() + "</锻炼方式>");
                                        }
                                        // Exercise frequency is one code: 1 to 4 each write their
                                        // own element with the code as VALUE, e.g. 2 gives the
                                        // once-a-week element, and any other value leaves the
                                        // exercise wrapper without a frequency.
                                        valsell = rw["HARDENING_FREQUENCY"].To<int>();
                                        switch (valsell)
                                        {
                                            case 1:
                                                sb.AppendLine("      <锻炼频率_每天 VALUE=\"1\">1每天</锻炼频率_每天>");
                                                break;
                                            case 2:
                                                sb.AppendLine("      <锻炼频率_每周一次以上 VALUE=\"2\">2每周一次以上</锻炼频率_每周一次以上>");
                                                break;
                                            case 3:
                                                sb.AppendLine("      <锻炼频率_偶尔 VALUE=\"3\">3偶尔</锻炼频率_偶尔>");
                                                break;
                                            case 4:
                                                sb.AppendLine("      <锻炼频率_不锻炼 VALUE=\"4\">4不锻炼</锻炼频率_不锻炼>");
                                                break;
                                        }
                                        // Time per session and years of exercise are optional text
                                        // values inside the same wrapper.
                                        if (rw["EVERY_HARDENING_TIME"].IsNotNull())//每次锻炼时间
                                        {
                                            sb.AppendLine("      <每次锻炼时间>" + rw["EVERY_HARDENING_TIME"] + "</每次锻炼时间>");
                                        }
                                        if (rw["INSIST_HARDENING_TIME"].IsNotNull())//坚持锻炼时间
                                        {
                                            sb.AppendLine("      <坚持锻炼时间>" + rw["INSIST_HARDENING_TIME"].ToString() + "</坚持锻炼时间>");
                                        }
                                        sb.AppendLine("    </体育锻炼>");


                                        sb.AppendLine("    <饮食习惯>");
                                        // Diet habits follow the multi-flag pattern of the
                                        // symptoms: each column equal to 1 adds an element, so a
                                        // record can be both meat-based and salt-heavy.
                                        if (rw["EAT_CLITOCYBINE_EQUALIZATION"].IsNotNull() && rw["EAT_CLITOCYBINE_EQUALIZATION"].To<double>() == 1)
                                            sb.AppendLine("      <饮食习惯_荤素均衡 VALUE=\"1\">1荤素均衡</饮食习惯_荤素均衡>");
                                        if (rw["EAT_MEATDIET_FLASH"].IsNotNull() && rw["EAT_MEATDIET_FLASH"].To<double>() == 1)
                                            sb.AppendLine("      <饮食习惯_荤食为主 VALUE=\"1\">2荤食为主</饮食习惯_荤食为主>");
                                        if (rw["EAT_VEGETARIAN_FLASH"].IsNotNull() && rw["EAT_VEGETARIAN_FLASH"].To<double>() == 1)
                                            sb.AppendLine("      <饮食习惯_素食为主 VALUE=\"1\">3素食为主</饮食习惯_素食为主>");
                                        if (rw["EAT_HOBBY_SALT"].IsNotNull() && rw["EAT_HOBBY_SALT"].To<double>() == 1)
                                            sb.AppendLine("      <饮食习惯_嗜盐 VALUE=\"1\">4嗜盐</饮食习惯_嗜盐>");
                                        if (rw["EAT_HOBBY_OIL"].IsNotNull() && rw["EAT_HOBBY_OIL"].To<double>() == 1)
                                            sb.AppendLine("      <饮食习惯_嗜油 VALUE=\"1\">5嗜油</饮食习惯_嗜油>");
                                        if (rw["EAT_HOBBY_SUGAR"].IsNotNull() && rw["EAT_HOBBY_SUGAR"].To<double>() == 1)
                                            sb.AppendLine("      <饮食习惯_嗜糖 VALUE=\"1\">6嗜糖</饮食习惯_嗜糖>");
                                        if (rw["EAT_OTHER"].IsNotNull() && rw["EAT_OTHER"].To<double>() == 1)
                                            sb.AppendLine("      <饮食习惯_其他 VALUE=\"1\">7其他</饮食习惯_其他>");
                                        // The other-diet text is written whenever present,
                                        // whatever the EAT_OTHER flag says.
                                        if (rw["EAT_OTHER_STR"].IsNotNull())
                                            sb.AppendLine("      <饮食习惯_其他内容>" + rw["EAT_OTHER_STR"].ToString() + "</饮食习惯_其他内容>");
                                        sb.AppendLine("    </饮食习惯>");

                                        sb.AppendLine("    <吸烟情况>");
                                        // Smoking status is one code from 1 to 3; daily amount,
                                        // starting age and quitting age are written after it only
                                        // when present.
                                        valsell = rw["SMOKING_CIRCUMSTANCE"].To<int>();
                                        switch (valsell)
                                        {
                                            case 1:
                                                sb.AppendLine("      <吸烟状况_从不吸烟 VALUE=\"1\">1从不吸烟</吸烟状况_从不吸烟>");
                                                break;
                                            case 2:
                                                sb.AppendLine("      <吸烟状况_已戒烟 VALUE=\"2\">2已戒烟</吸烟状况_已戒烟>");
                                                break;
                                            case 3:
                                                sb.AppendLine("      <吸烟状况_吸烟 VALUE=\"3\">3吸烟</吸烟状况_吸烟>");
                                                break;
                                        }
                                        if (rw["DAILY_SMOKING_QUANTITY"].IsNotNull()) //日吸烟量
                                        {
                                            sb.AppendLine("      <日吸烟量>" + rw["DAILY_SMOKING_QUANTITY"] + "</日吸烟量>");
                                        }
                                        if (rw["BEGIN_SMOKING_AGE"].IsNotNull()) sb.AppendLine("      <开始吸烟年龄>" + rw["BEGIN_SMOKING_AGE"].ToString() + "</开始吸烟年龄>");
                                        if (rw["QUIT_SMOKING_AGE"].IsNotNull()) sb.AppendLine("      <戒烟年龄>" + rw["QUIT_SMOKING_AGE"].ToString() + "</戒烟年龄>");
                                        sb.AppendLine("    </吸烟情况>");

                                        sb.AppendLine("    <饮酒情况>");
                                        // Drinking frequency is one code from 1 to 4, written like
                                        // exercise frequency, with other values writing nothing.
                                        valsell = rw["DRINK_FREQUENCY"].To<int>();
                                        switch (valsell)
                                        {
                                            case 1:
                                                sb.AppendLine("      <饮酒频率_从不 VALUE=\"1\">1从不</饮酒频率_从不>");
                                                break;
                                            case 2:
                                                sb.AppendLine("      <饮酒频率_偶尔 VALUE=\"2\">2偶尔</饮酒频率_偶尔>");
                                                break;
                                            case 3:
                                                sb.AppendLine("      <饮酒频率_经常 VALUE=\"3\">3经常</饮酒频率_经常>");
                                                break;
                                            case 4:
                                                sb.AppendLine("      <饮酒频率_每天 VALUE=\"4\">4每天</饮酒频率_每天>");
                                                break;
                                        }
                                        if (rw["EVERY_ALCOHOL_TOLERANCE"].IsNotNull()) sb.AppendLine("      <日饮酒量>" + rw["EVERY_ALCOHOL_TOLERANCE"].ToString() + "</日饮酒量>");
                                        // Quit-drinking status: 1 writes not quit, 2 writes quit
                                        // plus the quitting age when given, and other codes write
                                        // nothing.
                                        if (rw["IS_DRY_OUT"].IsNotNull())
                                        {
                                            valsell = rw["IS_DRY_OUT"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <是否戒酒_未戒酒 VALUE=\"1\">1未戒酒</是否戒酒_未戒酒>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("      <是否戒酒_已戒酒 VALUE=\"2\">2已戒酒</是否戒酒_已戒酒>");
                                                if (rw["DRY_OUT_AGE"].IsNotNull()) sb.AppendLine("      <戒酒年龄>" + rw["DRY_OUT_AGE"].ToString() + "</戒酒年龄>");
                                            }
                                        }
                                        if (rw["BEGIN_DRINK_AGE"].IsNotNull()) sb.AppendLine("      <开始饮酒年龄>" + rw["BEGIN_DRINK_AGE"].ToString() + "</开始饮酒年龄>");
                                        // Drunk-in-the-past-year uses 1 for yes and 2 for no;
                                        // other codes are skipped.
                                        if (rw["ONE_YEAR_IS_TEMULENTIA"].IsNotNull())
                                        {
                                            valsell = rw["ONE_YEAR_IS_TEMULENTIA"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <近一年内是否曾醉酒_是 VALUE=\"1\">1是</近一年内是否曾醉酒_是>");
                                            else if (valsell == 2)
                                                sb.AppendLine("      <近一年内是否曾醉酒_否 VALUE=\"2\">2否</近一年内是否曾醉酒_否>");
                                        }
                                        sb.AppendLine("      <饮酒种类>");
                                        // Drink kinds are independent flags compared as integers,
                                        // and the other-kind text is written whenever present.
                                        if (rw["DRINK_WHITE_SPIRITS"].IsNotNull() && rw["DRINK_WHITE_SPIRITS"].To<int>() == 1)
                                            sb.AppendLine("        <饮酒种类_白酒 VALUE=\"1\">1白酒</饮酒种类_白酒>");
                                        if (rw["DRINK_BEER"].IsNotNull() && rw["DRINK_BEER"].To<int>() == 1)
                                            sb.AppendLine("        <饮酒种类_啤酒 VALUE=\"1\">2啤酒</饮酒种类_啤酒>");
                                        if (rw["DRINK_RED_WINE"].IsNotNull() && rw["DRINK_RED_WINE"].To<int>() == 1)
                                            sb.AppendLine("        <饮酒种类_红酒 VALUE=\"1\">3红酒</饮酒种类_红酒>");
                                        if (rw["DRINK_YELLOW_WINE"].IsNotNull() && rw["DRINK_YELLOW_WINE"].To<int>() == 1)
                                            sb.AppendLine("        <饮酒种类_黄酒 VALUE=\"1\">4黄酒</饮酒种类_黄酒>");
                                        if (rw["DRINK_OTHERS"].IsNotNull() && rw["DRINK_OTHERS"].To<int>() == 1)
                                            sb.AppendLine("        <饮酒种类_其他 VALUE=\"1\">5其他</饮酒种类_其他>");
                                        if (rw["DRINK_OTHERS_STR"].IsNotNull())
                                        {
                                            sb.AppendLine("        <饮酒种类_其他内容>" + rw["DRINK_OTHERS_STR"].ToString() + "</饮酒种类_其他内容>");
                                        }
                                        sb.AppendLine("      </饮酒种类>");
                                        sb.AppendLine("    </饮酒情况>");

                                        sb.AppendLine("    <职业暴露情况>");
                                        // Occupational exposure: 1 writes none; 2 writes present
                                        // followed by the job name and years in the job when
                                        // given.
                                        if (rw["OCC_EXPOSURE"].IsNotNull())
                                        {
                                            valsell = rw["OCC_EXPOSURE"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <职业暴露情况_无 VALUE=\"1\">1无</职业暴露情况_无>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("      <职业暴露情况_有 VALUE=\"2\">2有</职业暴露情况_有>");
                                                if (rw["OCC_DISEASE_TRADES"].IsNotNull()) sb.AppendLine("      <具体职业名称>" + rw["OCC_DISEASE_TRADES"] + "</具体职业名称>");
                                                if (rw["OCCUPATIONAL_DISEASE_WORK_TIME"].IsNotNull()) sb.AppendLine("      <从业时间>" + rw["OCCUPATIONAL_DISEASE_WORK_TIME"] + "</从业时间>");
                                            }
                                        }
                                        // The poison section lists three exposure kinds in turn,
                                        // each with its description and then a protection code: 1
                                        // for none, 2 for present plus the protection text when
                                        // given.
                                        sb.AppendLine("      <毒物种类>");
                                        if (rw["POISON_CHEMICAL"].IsNotNull()) sb.AppendLine("        <毒物种类_化学品>" + rw["POISON_CHEMICAL"] + "</毒物种类_化学品>");
                                        if (rw["POISON_CHEMICAL_ISPRE"].IsNotNull())
                                        {
                                            valsell = rw["POISON_CHEMICAL_ISPRE"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("        <毒物种类_化学品_防护措施_无 VALUE=\"1\">1无</毒物种类_化学品_防护措施_无>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("        <毒物种类_化学品_防护措施_有 VALUE=\"2\">2有</毒物种类_化学品_防护措施_有>");
                                                if (rw["POISON_CHEMICAL_PRE_STR"].IsNotNull()) sb.AppendLine("        <毒物种类_化学品_防护措施_内容>" + rw["POISON_CHEMICAL_PRE_STR"] + "</毒物种类_化学品_防护措施_内容>");
                                            }
                                        }

                                        if (rw["POISON_PHYSICALFACTOR"].IsNotNull()) sb.AppendLine("        <毒物种类_毒物>" + rw["POISON_PHYSICALFACTOR"] + "</毒物种类_毒物>");
                                        if (rw["POISON_PHYSICAL_ISPRE"].IsNotNull())
                                        {
                                            valsell = rw["POISON_PHYSICAL_ISPRE"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("        <毒物种类_毒物_防护措施_无 VALUE=\"1\">1无</毒物种类_毒物_防护措施_无>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("        <毒物种类_毒物_防护措施_有 VALUE=\"2\">2有</毒物种类_毒物_防护措施_有>");
                                                if (rw["POISON_PHYSICAL_PRE_STR"].IsNotNull()) sb.AppendLine("        <毒物种类_毒物_防护措施_内容>" + rw["POISON_PHYSICAL_PRE_STR"] + "</毒物种类_毒物_防护措施_内容>");
                                            }
                                        }

                                        if (rw["POISON_RADIOGEN"].IsNotNull()) sb.AppendLine("        <毒物种类_射线>" + rw["POISON_RADIOGEN"] + "</毒物种类_射线>");
                                        if (rw["POISON_RADIOGEN_ISPRE"].IsNotNull())
                                        {
                                            valsell = rw["POISON_RADIOGEN_ISPRE"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("        <毒物种类_射线_防护措施_无 VALUE=\"1\">1无</毒物种类_射线_防护措施_无>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("        <毒物种类_射线_防护措施_有 VALUE=\"2\">2有</毒物种类_射线_防护措施_有>");
                                                if (rw["POISON_RADIOGEN_PRE_STR"].IsNotNull()) sb.AppendLine("        <毒物种类_射线_防护措施_内容>" + rw["POISON_RADIOGEN_PRE_STR"] + "</毒物种类_射线_防护措施_内容>");
                                            }
                                        }
                                        sb.AppendLine("      </毒物种类>");

                                        sb.AppendLine("    </职业暴露情况>");

                                        sb.AppendLine("  </生活方式>");

                                        sb.AppendLine("  <脏器功能>");
                                        sb.AppendLine("    <口腔>");

                                        // Lips are written only when the column is present; codes
                                        // 1 to 5 pick one element and any other code leaves an
                                        // empty 口唇 wrapper.
                                        if (rw["LIPS"].IsNotNull())
                                        {
                                            sb.AppendLine("      <口唇>");
                                            valsell = rw["LIPS"].To<int>();
                                            switch (valsell)
                                            {
                                                case 1:
                                                    sb.AppendLine("        <口唇_红润 VALUE=\"1\">1红润</口唇_红润>");
                                                    break;
                                                case 2:
                                                    sb.AppendLine("        <口唇_苍白 VALUE=\"2\">2苍白</口唇_苍白>");
                                                    break;
                                                case 3:
                                                    sb.AppendLine("        <口唇_发干 VALUE=\"3\">3发干</口唇_发干>");
                                                    break;
                                                case 4:
                                                    sb.AppendLine("        <口唇_皲裂 VALUE=\"4\">4皲裂</口唇_皲裂>");
                                                    break;
                                                case 5:
                                                    sb.AppendLine("        <口唇_疱疹 VALUE=\"5\">5疱疹</口唇_疱疹>");
                                                    break;
                                            }
                                            sb.AppendLine("      </口唇>");
                                        }

                                        // Dentition and pharynx use independent flags equal to 1,
                                        // so several findings can appear, and their wrappers are
                                        // written even when empty.
                                        sb.AppendLine("      <齿列>");
                                        if (rw["DENTITIONDENTURE_NORMAL"].IsNotNull() && rw["DENTITIONDENTURE_NORMAL"].To<int>() == 1)
                                            sb.AppendLine("        <齿列_正常 VALUE=\"1\">1正常</齿列_正常>");
                                        if (rw["DENTITIONDENTURE_MISS_TEETH"].IsNotNull() && rw["DENTITIONDENTURE_MISS_TEETH"].To<int>() == 1)
                                            sb.AppendLine("        <齿列_缺齿 VALUE=\"1\">2缺齿</齿列_缺齿>");
                                        if (rw["DENTITIONDENTURE_DENTAL_CARIES"].IsNotNull() && rw["DENTITIONDENTURE_DENTAL_CARIES"].To<int>() == 1)
                                            sb.AppendLine("        <齿列_龋齿 VALUE=\"1\">3龋齿</齿列_龋齿>");
                                        if (rw["DENTITIONDENTURE_DENTURE"].IsNotNull() && rw["DENTITIONDENTURE_DENTURE"].To<int>() == 1)
                                            sb.AppendLine("        <齿列_义齿 VALUE=\"1\">4义齿(假牙)</齿列_义齿>");
                                        sb.AppendLine("      </齿列>");

                                        sb.AppendLine("      <咽部>");
                                        if (rw["PHARYNGEALPORTION_NO"].IsNotNull() && rw["PHARYNGEALPORTION_NO"].To<int>() == 1)
                                            sb.AppendLine("        <咽部_无充血 VALUE=\"1\">1无充血</咽部_无充血>");
                                        if (rw["PHARYNGEALPORTION_YES"].IsNotNull() && rw["PHARYNGEALPORTION_YES"].To<int>() == 1)
                                            sb.AppendLine("        <咽部_充血 VALUE=\"1\">2充血</咽部_充血>");
                                        if (rw["PHARYNGEALPORTION_ADD"].IsNotNull() && rw["PHARYNGEALPORTION_ADD"].To<int>() == 1)
                                            sb.AppendLine("        <咽部_淋巴滤泡增生 VALUE=\"1\">3淋巴滤泡增生</咽部_淋巴滤泡增生>");
                                        sb.AppendLine("      </咽部>");
                                        sb.AppendLine("    </口腔>");

                                        // The vision group sits inside the organ-function section
                                        // after the oral group closes; each of the four readings
                                        // is optional.
                                        sb.AppendLine("      <视力>");
                                        if (rw["VISION_LEFT_EYE"].IsNotNull()) sb.AppendLine("        <左眼>" + rw["VISION_LEFT_EYE"].ToString() + "</左眼>");
                                        if (rw["VISION_RIGHT_EYE"].IsNotNull()) sb.AppendLine("        <右眼>" + rw["VISION_RIGHT_EYE"].ToString() + "</右眼>");
                                        if (rw["STRAIGHTEN_VISION_LEFT_EYE"].IsNotNull()) sb.AppendLine("        <左眼矫正>" + rw["STRAIGHTEN_VISION_LEFT_EYE"].ToString() + "</左眼矫正>");
                                        if (rw["STRAIGHTEN_VISION_RIGHT_EYE"].IsNotNull()) sb.AppendLine("        <右眼矫正>" + rw["STRAIGHTEN_VISION_RIGHT_EYE"].ToString() + "</右眼矫正>");
                                        sb.AppendLine("      </视力>");

                                        // Hearing writes its wrapper only when present; 1 and 2
                                        // choose the element.
                                        if (rw["AUDITION"].IsNotNull())
                                        {
                                            sb.AppendLine("      <听力>");
                                            valsell = rw["AUDITION"].To<int>();
                                            switch (valsell)
                                            {
                                                case 1:
                                                    sb.AppendLine("     <听力_听见 VALUE=\"1\">1听见</听力_听见>");
                                                    break;
                                                case 2:
                                                    sb.AppendLine("     <听力_听不清或无法听见 VALUE=\"2\">2听不清或无法听见</听力_听不清或无法听见>");
                                                    break;
                                            }
                                            sb.AppendLine("      </听力>");
                                        }
                                        // Motor function follows the same two-code shape as
                                        // hearing.
                                        if (rw["MOTOR_FUNCTION"].IsNotNull())
                                        {
                                            sb.AppendLine("      <运动功能>");
                                            valsell = rw["MOTOR_FUNCTION"].To<int>();
                                            switch (valsell)
                                            {
                                                case 1:
                                                    sb.AppendLine("     <运动功能_可顺利完成 VALUE=\"1\">1可顺利完成</运动功能_可顺利完成>");
                                                    break;
                                                case 2:
                                                    sb.AppendLine("     <运动功能_无法独立完成其中任何一个动作 VALUE=\"1\">2无法独立完成其中任何一个动作</运动功能_无法独立完成其中任何一个动作>");
                                                    break;
                                            }
                                            sb.AppendLine("      </运动功能>");
                                        }
                                        sb.AppendLine("  </脏器功能>");

                                        sb.AppendLine("  <查体>");

                                        sb.AppendLine("    <眼底>");
                                        // Fundus uses codes 1 and 7: 1 writes normal, 7 writes
                                        // abnormal with the abnormal text when given, and any
                                        // other code writes nothing inside the wrapper.
                                        if (rw["EYEGROUND"].IsNotNull())
                                        {
                                            valsell = rw["EYEGROUND"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <眼底_正常1 VALUE=\"1\">1正常</眼底_正常1>");
                                            else if (valsell == 7)
                                            {
                                                sb.AppendLine("      <眼底_异常1 VALUE=\"7\">1异常</眼底_异常1>");
                                                if (rw["EYEGROUND_EXCEPTION"].IsNotNull()) sb.AppendLine("      <眼底_异常内容>" + rw["EYEGROUND_EXCEPTION"] + "</眼底_异常内容>");
                                            }
                                        }
                                        sb.AppendLine("    </眼底>");

                                        sb.AppendLine("    <皮肤>");
                                        // Skin codes 1 to 7 each pick one element, and only 7 adds
                                        // the free-text description.
                                        if (rw["SKIN"].IsNotNull())
                                        {
                                            valsell = rw["SKIN"].To<int>();
                                            switch (valsell)
                                            {
                                                case 1:
                                                    sb.AppendLine("      <皮肤_正常 VALUE=\"1\">1正常</皮肤_正常>");
                                                    break;
                                                case 2:
                                                    sb.AppendLine("      <皮肤_潮红 VALUE=\"2\">2潮红</皮肤_潮红>");
                                                    break;
                                                case 3:
                                                    sb.AppendLine("      <皮肤_苍白 VALUE=\"3\">3苍白</皮肤_苍白>");
                                                    break;
                                                case 4:
                                                    sb.AppendLine("      <皮肤_发绀 VALUE=\"4\">4发绀</皮肤_发绀>");
                                                    break;
                                                case 5:
                                                    sb.AppendLine("      <皮肤_黄染 VALUE=\"5\">5黄染</皮肤_黄染>");
                                                    break;
                                                case 6:
                                                    sb.AppendLine("      <皮肤_色素沉着 VALUE=\"6\">6色素沉着</皮肤_色素沉着>");
                                                    break;
                                                case 7:
                                                    sb.AppendLine("      <皮肤_其他 VALUE=\"7\">7其他</皮肤_其他>");
                                                    if (rw["SKIN_OTHERS"].IsNotNull()) sb.AppendLine("      <皮肤_其他内容>" + rw["SKIN_OTHERS"] + "</皮肤_其他内容>");
                                                    break;
                                            }
                                        }
                                        sb.AppendLine("    </皮肤>");

                                        sb.AppendLine("    <巩膜>");
                                        // Sclera codes 1 to 4 work the same way, with 4 adding the
                                        // other-finding text.
                                        if (rw["SCLERA"].IsNotNull())
                                        {
                                            valsell = rw["SCLERA"].To<int>();
                                            switch (valsell)
                                            {
                                                case 1:
                                                    sb.AppendLine("      <巩膜_正常 VALUE=\"1\">1正常</巩膜_正常>");
                                                    break;
                                                case 2:
                                                    sb.AppendLine("      <巩膜_黄染 VALUE=\"2\">2黄染</巩膜_黄染>");
                                                    break;
                                                case 3:
                                                    sb.AppendLine("      <巩膜_充血 VALUE=\"3\">3充血</巩膜_充血>");
                                                    break;
                                                case 4:
                                                    sb.AppendLine("      <巩膜_其他 VALUE=\"4\">4其他</巩膜_其他>");
                                                    if (rw["SCLERA_OTHERS"].IsNotNull()) sb.AppendLine("      <巩膜_其他内容>" + rw["SCLERA_OTHERS"] + "</巩膜_其他内容>");
                                                    break;
                                            }
                                        }
                                        sb.AppendLine("    </巩膜>");

                                        sb.AppendLine("      <淋巴结>");
                                        // Lymph node positions are written whenever their column
                                        // is present, without testing its value; LYMPH_NODE
                                        // present adds the other element and its text when given.
                                        if (rw["LYMPH_NODE_NOT_TOUCH"].IsNotNull()) sb.AppendLine("        <淋巴结_未触及 VALUE=\"1\">1未触及</淋巴结_未触及>");
                                        if (rw["LYMPH_NODE_CLAVICLE"].IsNotNull()) sb.AppendLine("        <淋巴结_锁骨上 VALUE=\"1\">2锁骨上</淋巴结_锁骨上>");
                                        if (rw["LYMPH_NODE_RRMPRT"].IsNotNull()) sb.AppendLine("        <淋巴结_腋窝 VALUE=\"1\">3腋窝</淋巴结_腋窝>");

                                        if (rw["LYMPH_NODE"].IsNotNull())
                                        {
                                            valsell = rw["LYMPH_NODE"].To<int>();
                                            sb.AppendLine("        <淋巴结_其他 VALUE=\"1\">4其他</淋巴结_其他>");
                                            if (rw["LYMPH_NODE_OTHERS"].IsNotNull()) sb.AppendLine("        <淋巴结_其他内容>" + rw["LYMPH_NODE_OTHERS"].ToString() + "</淋巴结_其他内容>");
                                        }
                                        sb.AppendLine("      </淋巴结>");

                                        sb.AppendLine("      <肺>");
                                        // The lung group wraps barrel chest, breath sound and
                                        // rales, each written only when its column is present.
                                        if (rw["LUNG_BARREL_CHEST"].IsNotNull())
                                        {
                                            sb.AppendLine("      <桶状胸>");
                                            valsell = rw["LUNG_BARREL_CHEST"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("        <桶状胸_否 VALUE=\"1\">1否</桶状胸_否>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("        <桶状胸_是 VALUE=\"2\">2是</桶状胸_是>");
                                            }
                                            sb.AppendLine("      </桶状胸>");
                                        }
                                        // Breath sound 2 adds the abnormal description when given.
                                        if (rw["LUNG_BREATH_SOUND"].IsNotNull())
                                        {
                                            sb.AppendLine("      <呼吸音>");
                                            valsell = rw["LUNG_BREATH_SOUND"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("        <呼吸音_正常 VALUE=\"1\">1正常</呼吸音_正常>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("        <呼吸音_异常 VALUE=\"2\">2异常</呼吸音_异常>");
                                                if (rw["LUNG_BREATH_SOUND_EXCEP"].IsNotNull()) sb.AppendLine("        <呼吸音异常内容>" + rw["LUNG_BREATH_SOUND_EXCEP"].ToString() + "</呼吸音异常内容>");
                                            }
                                            sb.AppendLine("      </呼吸音>");
                                        }
                                        // Rales codes 1 to 4 pick one element; 4 adds the
                                        // other-finding text.
                                        if (rw["LUNG_RHONCHUS"].IsNotNull())
                                        {
                                            sb.AppendLine("      <罗音>");
                                            valsell = rw["LUNG_RHONCHUS"].To<int>();
                                            switch (valsell)
                                            {
                                                case 1:
                                                    sb.AppendLine("      <罗音_无 VALUE=\"1\">1无</罗音_无>");
                                                    break;
                                                case 2:
                                                    sb.AppendLine("      <罗音_干罗音 VALUE=\"2\">2干罗音</罗音_干罗音>");
                                                    break;
                                                case 3:
                                                    sb.AppendLine("      <罗音_湿罗音 VALUE=\"3\">3湿罗音</罗音_湿罗音>");
                                                    break;
                                                case 4:
                                                    sb.AppendLine("      <罗音_其他 VALUE=\"4\">4其他</罗音_其他>");
                                                    if (rw["LUNG_RHONCHUS_EXCEPTION"].IsNotNull()) sb.AppendLine("      <罗音_其他内容>" + rw["LUNG_RHONCHUS_EXCEPTION"] + "</罗音_其他内容>");
                                                    break;
                                            }
                                            sb.AppendLine("      </罗音>");
                                        }
                                        sb.AppendLine("      </肺>");

                                        sb.AppendLine("      <心脏>");
                                        // Heart rate is plain text; rhythm codes 1 to 3 pick one
                                        // element and murmur uses 1 for none and 2 for present
                                        // with its description.
                                        if (rw["HEART_RATE"].IsNotNull()) sb.AppendLine("      <心率>" + rw["HEART_RATE"] + "</心率>");
                                        if (rw["CARDIAC_RHYTHM"].IsNotNull())
                                        {
                                            sb.AppendLine("      <心律>");
                                            valsell = rw["CARDIAC_RHYTHM"].To<int>();
                                            switch (valsell)
                                            {
                                                case 1:
                                                    sb.AppendLine("      <心律_齐 VALUE=\"1\">1齐</心律_齐>");
                                                    break;
                                                case 2:
                                                    sb.AppendLine("      <心律_不齐 VALUE=\"2\">2不齐</心律_不齐>");
                                                    break;
                                                case 3:
                                                    sb.AppendLine("      <心律_绝对不齐 VALUE=\"3\">3绝对不齐</心律_绝对不齐>");
                                                    break;
                                            }
                                            sb.AppendLine("      </心律>");
                                        }
                                        if (rw["CARDIAC_SOUFFLE"].IsNotNull())
                                        {
                                            sb.AppendLine("      <杂音>");
                                            valsell = rw["CARDIAC_SOUFFLE"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("        <杂音_无 VALUE=\"1\">1无</杂音_无>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("        <杂音_有 VALUE=\"2\">2有</杂音_有>");
                                                if (rw["CARDIAC_SOUFFLE_OTHERS"].IsNotNull()) sb.AppendLine("        <杂音内容>" + rw["CARDIAC_SOUFFLE_OTHERS"].ToString() + "</杂音内容>");
                                            }
                                            sb.AppendLine("      </杂音>");
                                        }
                                        sb.AppendLine("      </心脏>");

                                        sb.AppendLine("      <腹部>");
                                        // The five abdominal findings share one shape: the wrapper
                                        // appears only when the column is present, code 1 writes
                                        // none, code 2 writes present plus the description when
                                        // given, and other codes leave the wrapper empty.
                                        if (rw["ABDO_PRESS_PAIN"].IsNotNull())
                                        {
                                            sb.AppendLine("      <压痛>");
                                            valsell = rw["ABDO_PRESS_PAIN"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("        <压痛_无 VALUE=\"1\">1无</压痛_无>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("        <压痛_有 VALUE=\"2\">2有</压痛_有>");
                                                if (rw["ABDO_PRESS_PAIN_OTH"].IsNotNull()) sb.AppendLine("        <压痛内容>" + rw["ABDO_PRESS_PAIN_OTH"].ToString() + "</压痛内容>");
                                            }
                                            sb.AppendLine("      </压痛>");
                                        }
                                        if (rw["ABDO_MASSES"].IsNotNull())
                                        {
                                            sb.AppendLine("      <包块>");
                                            valsell = rw["ABDO_MASSES"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("        <包块_无 VALUE=\"1\">1无</包块_无>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("        <包块_有 VALUE=\"2\">2有</包块_有>");
                                                if (rw["ABDO_MASSES_OTHERS"].IsNotNull()) sb.AppendLine("        <包块内容>" + rw["ABDO_MASSES_OTHERS"].ToString() + "</包块内容>");
                                            }
                                            sb.AppendLine("      </包块>");
                                        }
                                        if (rw["ABDO_HEPATOMEGALY"].IsNotNull())
                                        {
                                            sb.AppendLine("      <肝大>");
                                            valsell = rw["ABDO_HEPATOMEGALY"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("        <肝大_无 VALUE=\"1\">1无</肝大_无>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("        <肝大_有 VALUE=\"2\">2有</肝大_有>");
                                                if (rw["ABDO_HEPATOMEGALY_OTH"].IsNotNull()) sb.AppendLine("        <肝大内容>" + rw["ABDO_HEPATOMEGALY_OTH"].ToString() + "</肝大内容>");
                                            }
                                            sb.AppendLine("      </肝大>");
                                        }
                                        if (rw["ABDO_SPLENOMEGALY"].IsNotNull())
                                        {
                                            sb.AppendLine("      <脾大>");
                                            valsell = rw["ABDO_SPLENOMEGALY"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("        <脾大_无 VALUE=\"1\">1无</脾大_无>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("        <脾大_有 VALUE=\"2\">2有</脾大_有>");
                                                if (rw["ABDO_SPLENOMEGALY_OTH"].IsNotNull()) sb.AppendLine("        <脾大内容>" + rw["ABDO_SPLENOMEGALY_OTH"].ToString() + "</脾大内容>");
                                            }
                                            sb.AppendLine("      </脾大>");
                                        }
                                        if (rw["ABDO_SHIFTING_DULL"].IsNotNull())
                                        {
                                            sb.AppendLine("      <移动性浊音>");
                                            valsell = rw["ABDO_SHIFTING_DULL"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("        <移动性浊音_无 VALUE=\"1\">1无</移动性浊音_无>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("        <移动性浊音_有 VALUE=\"2\">2有</移动性浊音_有>");
                                                if (rw["ABDO_SHIFTING_DULL_OTH"].IsNotNull()) sb.AppendLine("        <移动性浊音内容>" + rw["ABDO_SHIFTING_DULL_OTH"].ToString() + "</移动性浊音内容>");
                                            }
                                            sb.AppendLine("      </移动性浊音>");
                                        }
                                        sb.AppendLine("      </腹部>");

                                        // Lower-limb edema codes 1 to 4 each pick one element.
                                        if (rw["IMMERSION_FOOT"].IsNotNull())
                                        {
                                            sb.AppendLine("    <下肢水肿>");
                                            valsell = rw["IMMERSION_FOOT"].To<int>();
                                            switch (valsell)
                                            {
                                                case 1:
                                                    sb.AppendLine("      <下肢水肿_无 VALUE=\"1\">1无</下肢水肿_无>");
                                                    break;
                                                case 2:
                                                    sb.AppendLine("      <下肢水肿_单侧 VALUE=\"2\">2单侧</下肢水肿_单侧>");
                                                    break;
                                                case 3:
                                                    sb.AppendLine("      <下肢水肿_双侧不对称 VALUE=\"3\">3双侧不对称</下肢水肿_双侧不对称>");
                                                    break;
                                                case 4:
                                                    sb.AppendLine("      <下肢水肿_双侧对称 VALUE=\"4\">4双侧对称</下肢水肿_双侧对称>");
                                                    break;
                                            }
                                            sb.AppendLine("    </下肢水肿>");
                                        }
                                        // Foot pulse codes 1 to 4 each pick one element inside the
                                        // wrapper.
                                        if (rw["DORSUM_OF_FOOT_ARTERIOPALMUS"].IsNotNull())
                                        {
                                            sb.AppendLine("    <足背动脉搏动>");
                                            valsell = rw["DORSUM_OF_FOOT_ARTERIOPALMUS"].To<int>();
                                            switch (valsell)
                                            {
                                                case 1:
                                                    sb.AppendLine("      <足背动脉搏动_未触及 VALUE=\"1\">1未触及</足背动脉搏动_未触及>");
                                                    break;
                                                case 2:
                                                    sb.AppendLine("      <足背动脉搏动_触及双侧对称 VALUE=\"2\">2触及双侧对称</足背动脉搏动_触及双侧对称>");
                                                    break;
                                                case 3:
                                                    sb.AppendLine("      <足背动脉搏动_触及左侧弱或消失 VALUE=\"3\">3触及左侧弱或消失</足背动脉搏动_触及左侧弱或消失>");
                                                    break;
                                                case 4:
                                                    sb.AppendLine("      <足背动脉搏动_触及右侧弱或消失 VALUE=\"4\">4触及右侧弱或消失</足背动脉搏动_触及右侧弱或消失>");
                                                    break;
                                            }
                                            sb.AppendLine("    </足背动脉搏动>");
                                        }
                                        // Rectal exam codes 1 to 5; 5 adds the other-finding text
                                        // when given.
                                        if (rw["FUNDAMENT_FINGERP"].IsNotNull())
                                        {
                                            sb.AppendLine("      <肛门指诊>");
                                            valsell = rw["FUNDAMENT_FINGERP"].To<int>();
                                            switch (valsell)
                                            {
                                                case 1:
                                                    sb.AppendLine("      <肛门指诊_未及异常 VALUE=\"1\">1未及异常</肛门指诊_未及异常>");
                                                    break;
                                                case 2:
                                                    sb.AppendLine("      <肛门指诊_触痛 VALUE=\"2\">2触痛</肛门指诊_触痛>");
                                                    break;
                                                case 3:
                                                    sb.AppendLine("      <肛门指诊_包块 VALUE=\"3\">3包块</肛门指诊_包块>");
                                                    break;
                                                case 4:
                                                    sb.AppendLine("      <肛门指诊_前列腺异常 VALUE=\"4\">4前列腺异常</肛门指诊_前列腺异常>");
                                                    break;
                                                case 5:
                                                    sb.AppendLine("      <肛门指诊_其他 VALUE=\"5\">5其他</肛门指诊_其他>");
                                                    if (rw["FUNDAMENT_FINGERP_OTH"].IsNotNull()) sb.AppendLine("      <肛门指诊_其他内容>" + rw["FUNDAMENT_FINGERP_OTH"] + "</肛门指诊_其他内容>");
                                                    break;
                                            }
                                            sb.AppendLine("      </肛门指诊>");
                                        }
                                        // Breast codes 1 to 5 follow the rectal-exam shape, with 5
                                        // adding its text.
                                        if (rw["BREAST_OTHERS"].IsNotNull())
                                        {
                                            sb.AppendLine("      <乳腺>");
                                            valsell = rw["BREAST_OTHERS"].To<int>();
                                            switch (valsell)
                                            {
                                                case 1:
                                                    sb.AppendLine("      <乳腺_未见异常 VALUE=\"1\">1未见异常</乳腺_未见异常>");
                                                    break;
                                                case 2:
                                                    sb.AppendLine("      <乳腺_乳房切除 VALUE=\"2\">2乳房切除</乳腺_乳房切除>");
                                                    break;
                                                case 3:
                                                    sb.AppendLine("      <乳腺_异常泌乳 VALUE=\"3\">3异常泌乳</乳腺_异常泌乳>");
                                                    break;
                                                case 4:
                                                    sb.AppendLine("      <乳腺_乳腺包块 VALUE=\"4\">4乳腺包块</乳腺_乳腺包块>");
                                                    break;
                                                case 5:
                                                    sb.AppendLine("      <乳腺_其他 VALUE=\"5\">5其他</乳腺_其他>");
                                                    if (rw["BREAST_OTHERS_STR"].IsNotNull()) sb.AppendLine("      <乳腺_其他内容>" + rw["BREAST_OTHERS_STR"] + "</乳腺_其他内容>");
                                                    break;
                                            }
                                            sb.AppendLine("      </乳腺>");
                                        }

                                        // The gynaecology wrapper is always written; its four
                                        // findings follow the abdominal pattern, so a record with
                                        // none of them still produces an empty 妇科 element.
                                        sb.AppendLine("    <妇科>");

                                        if (rw["VULVA"].IsNotNull())
                                        {
                                            sb.AppendLine("      <外阴>");
                                            valsell = rw["VULVA"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("        <外阴_未见异常 VALUE=\"1\">1未见异常</外阴_未见异常>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("        <外阴_异常 VALUE=\"2\">2异常</外阴_异常>");
                                                if (rw["VULVA_EXCEPTION"].IsNotNull()) sb.AppendLine("        <外阴异常内容>" + rw["VULVA_EXCEPTION"].ToString() + "</外阴异常内容>");
                                            }
                                            sb.AppendLine("      </外阴>");
                                        }
                                        if (rw["VAGINA"].IsNotNull())
                                        {
                                            sb.AppendLine("      <阴道>");
                                            valsell = rw["VAGINA"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("        <阴道_未见异常 VALUE=\"1\">1未见异常</阴道_未见异常>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("        <阴道_异常 VALUE=\"2\">2有</阴道_异常>");
                                                if (rw["VAGINA_EXCEPTION"].IsNotNull()) sb.AppendLine("        <阴道异常内容>" + rw["VAGINA_EXCEPTION"].ToString() + "</阴道异常内容>");
                                            }
                                            sb.AppendLine("      </阴道>");
                                        }

                                        if (rw["CERVIX"].IsNotNull())
                                        {
                                            sb.AppendLine("      <宫颈>");
                                            valsell = rw["CERVIX"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("        <宫颈_未见异常 VALUE=\"1\">1未见异常</宫颈_未见异常>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("        <宫颈_异常 VALUE=\"2\">2异常</宫颈_异常>");
                                                if (rw["CERVIX_EXCEPTION"].IsNotNull()) sb.AppendLine("        <宫颈异常内容>" + rw["CERVIX_EXCEPTION"].ToString() + "</宫颈异常内容>");
                                            }
                                            sb.AppendLine("      </宫颈>");
                                        }
                                        if (rw["CORPUS"].IsNotNull())
                                        {
                                            sb.AppendLine("      <宫体>");
                                            valsell = rw["CORPUS"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("        <宫体_未见异常 VALUE=\"1\">1未见异常</宫体_未见异常>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("        <宫体_异常 VALUE=\"2\">2异常</宫体_异常>");
                                                if (rw["CORPUS_EXCEPTION"].IsNotNull()) sb.AppendLine("        <宫体异常内容>" + rw["CORPUS_EXCEPTION"].ToString() + "</宫体异常内容>");
                                            }
                                            sb.AppendLine("      </宫体>");
                                        }

                                        if (rw["ATTACHMENT"].IsNotNull())
                                        {
                                            sb.AppendLine("      <附件>");
                                            valsell = rw["ATTACHMENT"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("        <附件_未见异常 VALUE=\"1\">1未见异常</附件_未见异常>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("        <附件_异常 VALUE=\"2\">2异常</附件_异常>");
                                                if (rw["ATTACHMENT_EXCEPTION"].IsNotNull()) sb.AppendLine("        <附件异常内容>" + rw["ATTACHMENT_EXCEPTION"].ToString() + "</附件异常内容>");
                                            }
                                            sb.AppendLine("      </附件>");
                                        }

                                        sb.AppendLine("    </妇科>");
                                        // Other physical findings are free text closing the
                                        // examination section.
                                        if (rw["PHYSICAL_EXAMINATION_OTH"].IsNotNull()) sb.AppendLine("    <查体其他>" + rw["PHYSICAL_EXAMINATION_OTH"].ToString() + "</查体其他>");
                                        sb.AppendLine("  </查体>");

                                        // Lab results in this section are copied as text from the
                                        // row, grouped into fixed wrappers that are written even
                                        // when all their values are absent.
                                        sb.AppendLine("  <辅助检查>");

                                        sb.AppendLine("    <空腹血糖>");
                                        if (rw["FASTING_PLASMA_GLUCOSE_L"].IsNotNull()) sb.AppendLine("      <空腹血糖1>" + rw["FASTING_PLASMA_GLUCOSE_L"] + "</空腹血糖1>");
                                        if (rw["FASTING_PLASMA_GLUCOSE_DL"].IsNotNull()) sb.AppendLine("      <空腹血糖2>" + rw["FASTING_PLASMA_GLUCOSE_DL"] + "</空腹血糖2>");
                                        sb.AppendLine("    </空腹血糖>");

                                        sb.AppendLine("    <血常规>");
                                        if (rw["HEMOGLOBIN"].IsNotNull()) sb.AppendLine("      <血红蛋白>" + rw["HEMOGLOBIN"] + "</血红蛋白>");
                                        if (rw["LEUKOCYTE"].IsNotNull()) sb.AppendLine("      <白细胞>" + rw["LEUKOCYTE"] + "</白细胞>");
                                        if (rw["PLATELET"].IsNotNull()) sb.AppendLine("      <血小板>" + rw["PLATELET"] + "</血小板>");
                                        if (rw["BLOOD_ROUTINE_OTHERS"].IsNotNull()) sb.AppendLine("      <血常规其他>" + rw["BLOOD_ROUTINE_OTHERS"] + "</血常规其他>");
                                        sb.AppendLine("    </血常规>");

                                        sb.AppendLine("    <尿常规>");
                                        if (rw["PROTEINURIA"].IsNotNull()) sb.AppendLine("      <尿蛋白>" + rw["PROTEINURIA"] + "</尿蛋白>");
                                        if (rw["URINE_SUGAR"].IsNotNull()) sb.AppendLine("      <尿糖>" + rw["URINE_SUGAR"] + "</尿糖>");
                                        if (rw["KET"].IsNotNull()) sb.AppendLine("      <尿酮体>" + rw["KET"] + "</尿酮体>");
                                        if (rw["URINARY_OCCULT_BLOOD"].IsNotNull()) sb.AppendLine("      <尿潜血>" + rw["URINARY_OCCULT_BLOOD"] + "</尿潜血>");
                                        if (rw["URINE_ROUTINE_OTHERS"].IsNotNull()) sb.AppendLine("      <尿常规其他>" + rw["URINE_ROUTINE_OTHERS"] + "</尿常规其他>");
                                        sb.AppendLine("    </尿常规>");

                                        if (rw["MICROALBUMINURIA"].IsNotNull()) sb.AppendLine("    <尿微量白蛋白>" + rw["MICROALBUMINURIA"] + "</尿微量白蛋白>");
                                        // Stool occult blood uses 1 for negative and 2 for
                                        // positive; other codes leave the wrapper empty.
                                        if (rw["STOOL_OCCULT_BLOOD"].IsNotNull())
                                        {
                                            sb.AppendLine("    <大便潜血>");
                                            valsell = rw["STOOL_OCCULT_BLOOD"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <大便潜血_阴性 VALUE=\"1\">1阴性</大便潜血_阴性>");
                                            else if (valsell == 2)
                                                sb.AppendLine("      <大便潜血_阳性 VALUE=\"2\">2阳性</大便潜血_阳性>");
                                            sb.AppendLine("    </大便潜血>");
                                        }

                                        sb.AppendLine("    <肝功能>");
                                        if (rw["LIVER_FUNCTION_SALT"].IsNotNull()) sb.AppendLine("      <血清谷丙转氨酶>" + rw["LIVER_FUNCTION_SALT"] + "</血清谷丙转氨酶>");
                                        if (rw["LIVER_FUNCTION_SGOT"].IsNotNull()) sb.AppendLine("      <血清谷草转氨酶>" + rw["LIVER_FUNCTION_SGOT"] + "</血清谷草转氨酶>");
                                        if (rw["LIVER_FUNCTION_ALBUMIN"].IsNotNull()) sb.AppendLine("      <白蛋白>" + rw["LIVER_FUNCTION_ALBUMIN"] + "</白蛋白>");
                                        if (rw["LIVER_FUNCTION_TOTAL_BILIRUBIN"].IsNotNull()) sb.AppendLine("      <总胆红素>" + rw["LIVER_FUNCTION_TOTAL_BILIRUBIN"] + "</总胆红素>");
                                        if (rw["LIVER_FUNCTION_CB"].IsNotNull()) sb.AppendLine("      <结合胆红素>" + rw["LIVER_FUNCTION_CB"] + "</结合胆红素>");
                                        sb.AppendLine("    </肝功能>");

                                        sb.AppendLine("    <肾功能>");
                                        if (rw["RENAL_FUNCTION_CREATININE"].IsNotNull()) sb.AppendLine("      <血清肌酐>" + rw["RENAL_FUNCTION_CREATININE"] + "</血清肌酐>");
                                        if (rw["RENAL_FUNCTION_BUN"].IsNotNull()) sb.AppendLine("      <血尿素氮>" + rw["RENAL_FUNCTION_BUN"] + "</血尿素氮>");
                                        if (rw["RENAL_FUNCTION_BLOOD_POTASSIUM"].IsNotNull()) sb.AppendLine("      <血钾浓度>" + rw["RENAL_FUNCTION_BLOOD_POTASSIUM"] + "</血钾浓度>");
                                        if (rw["RENAL_FUNCTION_NATREMIA"].IsNotNull()) sb.AppendLine("      <血钠浓度>" + rw["RENAL_FUNCTION_NATREMIA"] + "</血钠浓度>");
                                        sb.AppendLine("    </肾功能>");

                                        sb.AppendLine("    <血脂>");
                                        if (rw["BLOOD_FAT_TC"].IsNotNull()) sb.AppendLine("      <总胆固醇>" + rw["BLOOD_FAT_TC"] + "</总胆固醇>");
                                        if (rw["BLOOD_FAT_TRIGLYCERIDE"].IsNotNull()) sb.AppendLine("      <甘油三酯>" + rw["BLOOD_FAT_TRIGLYCERIDE"] + "</甘油三酯>");
                                        if (rw["BLOOD_FAT_LDLC"].IsNotNull()) sb.AppendLine("      <血清低密度脂蛋白胆固醇>" + rw["BLOOD_FAT_LDLC"] + "</血清低密度脂蛋白胆固醇>");
                                        if (rw["BLOOD_FAT_HDLC"].IsNotNull()) sb.AppendLine("      <血清高密度脂蛋白胆固醇>" + rw["BLOOD_FAT_HDLC"] + "</血清高密度脂蛋白胆固醇>");
                                        sb.AppendLine("    </血脂>");

                                        if (rw["GLYCOLATED_HEMOGLOBIN"].IsNotNull()) sb.AppendLine("    <糖化血红蛋白>" + rw["GLYCOLATED_HEMOGLOBIN"] + "</糖化血红蛋白>");
                                        // Hepatitis B surface antigen follows the same
                                        // negative/positive shape.
                                        if (rw["HBSAG"].IsNotNull())
                                        {
                                            sb.AppendLine("    <乙型肝炎表面抗原>");
                                            valsell = rw["HBSAG"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <乙型肝炎表面抗原_阴性 VALUE=\"1\">1阴性</乙型肝炎表面抗原_阴性>");
                                            else if (valsell == 2)
                                                sb.AppendLine("      <乙型肝炎表面抗原_阳性 VALUE=\"2\">2阳性</乙型肝炎表面抗原_阳性>");
                                            sb.AppendLine("    </乙型肝炎表面抗原>");
                                        }

                                        // ECG, chest X-ray, B-ultrasound and cervical smear share
                                        // one shape: 1 normal, 2 abnormal plus the abnormal text
                                        // when given.
                                        if (rw["ELECTROCARDIOGRAM"].IsNotNull())
                                        {
                                            sb.AppendLine("    <心电图>");
                                            valsell = rw["ELECTROCARDIOGRAM"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <心电图_正常 VALUE=\"1\">1正常</心电图_正常>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("      <心电图_异常 VALUE=\"2\">2异常</心电图_异常>");
                                                if (rw["ELECTROCARDIOGRAM_EXCEP"].IsNotNull()) sb.AppendLine("      <心电图异常内容>" + rw["ELECTROCARDIOGRAM_EXCEP"] + "</心电图异常内容>");
                                            }
                                            sb.AppendLine("    </心电图>");
                                        }

                                        if (rw["CXR"].IsNotNull())
                                        {
                                            sb.AppendLine("    <胸部X线片>");
                                            valsell = rw["CXR"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <胸部X线片_正常 VALUE=\"1\">1正常</胸部X线片_正常>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("      <胸部X线片_异常 VALUE=\"2\">2异常</胸部X线片_异常>");
                                                if (rw["CXR_EXCEPTION"].IsNotNull()) sb.AppendLine("      <胸部X线片异常内容>" + rw["CXR_EXCEPTION"] + "</胸部X线片异常内容>");
                                            }
                                            sb.AppendLine("    </胸部X线片>");
                                        }

                                        if (rw["TYPE_B_ULTRASONIC"].IsNotNull())
                                        {
                                            sb.AppendLine("    <B超>");
                                            valsell = rw["TYPE_B_ULTRASONIC"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <B超_正常 VALUE=\"1\">1正常</B超_正常>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("      <B超_异常 VALUE=\"2\">2异常</B超_异常>");
                                                if (rw["TYPE_B_ULTRASONIC_EXCEP"].IsNotNull()) sb.AppendLine("      <B超异常内容>" + rw["TYPE_B_ULTRASONIC_EXCEP"] + "</B超异常内容>");
                                            }
                                            sb.AppendLine("    </B超>");
                                        }

                                        if (rw["CERVICAL_SMEAR"].IsNotNull())
                                        {
                                            sb.AppendLine("    <宫颈涂片>");
                                            valsell = rw["CERVICAL_SMEAR"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <宫颈涂片_正常 VALUE=\"1\">1正常</宫颈涂片_正常>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("      <宫颈涂片_异常 VALUE=\"2\">2异常</宫颈涂片_异常>");
                                                if (rw["CERVICAL_SMEAR_EXCEP"].IsNotNull()) sb.AppendLine("      <宫颈涂片异常内容>" + rw["CERVICAL_SMEAR_EXCEP"] + "</宫颈涂片异常内容>");
                                            }
                                            sb.AppendLine("    </宫颈涂片>");
                                        }

                                        // Other auxiliary exam text closes the section.
                                        if (rw["ASSISTANT_INVES_OTH"].IsNotNull()) sb.AppendLine("      <辅助检查其他>" + rw["ASSISTANT_INVES_OTH"] + "</辅助检查其他>");
                                        sb.AppendLine("  </辅助检查>");

                                        sb.AppendLine("  <中医体质辨识>");

                                        // Each constitution type writes its wrapper when present;
                                        // code 1 writes yes, code 2 writes the partly-yes element,
                                        // and any other code leaves the wrapper empty.
                                        if (rw["CORPOREITY_GENTLE"].IsNotNull())
                                        {
                                            sb.AppendLine("    <平和质>");
                                            valsell = rw["CORPOREITY_GENTLE"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <平和质_是 VALUE=\"1\">1是</平和质_是>");
                                            else if (valsell == 2)
                                                sb.AppendLine("      <平和质_基本是 VALUE=\"2\">2基本是</平和质_基本是>");
                                            sb.AppendLine("    </平和质>");
                                        }

                                        if (rw["CORPOREITY_QI_ASTHENIA"].IsNotNull())
                                        {
                                            sb.AppendLine("    <气虚质>");
                                            valsell = rw["CORPOREITY_QI_ASTHENIA"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <气虚质_是 VALUE=\"1\">1是</气虚质_是>");
                                            else if (valsell == 2)
                                                sb.AppendLine("      <气虚质_倾向是 VALUE=\"2\">2倾向是</气虚质_倾向是>");
                                            sb.AppendLine("    </气虚质>");
                                        }

                                        if (rw["CORPOREITY_YANG_DEFICIENCY"].IsNotNull())
                                        {
                                            sb.AppendLine("    <阳虚质>");
                                            valsell = rw["CORPOREITY_YANG_DEFICIENCY"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <阳虚质_是 VALUE=\"1\">1是</阳虚质_是>");
                                            else if (valsell == 2)
                                                sb.AppendLine("      <阳虚质_倾向是 VALUE=\"2\">2倾向是</阳虚质_倾向是>");
                                            sb.AppendLine("    </阳虚质>");
                                        }

                                        if (rw["CORPOREITY_YIN_DEFICIENCY"].IsNotNull())
                                        {
                                            sb.AppendLine("    <阴虚质>");
                                            valsell = rw["CORPOREITY_YIN_DEFICIENCY"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <阴虚质_是 VALUE=\"1\">1是</阴虚质_是>");
                                            else if (valsell == 2)
                                                sb.AppendLine("      <阴虚质_倾向是 VALUE=\"2\">2倾向是</阴虚质_倾向是>");
                                            sb.AppendLine("    </阴虚质>");
                                        }

                                        if (rw["CORPOREITY_PHLEGM_DAMP"].IsNotNull())
                                        {
                                            sb.AppendLine("    <痰湿质>");
                                            valsell = rw["CORPOREITY_PHLEGM_DAMP"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <痰湿质_是 VALUE=\"1\">1是</痰湿质_是>");
                                            else if (valsell == 2)
                                                sb.AppendLine("      <痰湿质_倾向是 VALUE=\"2\">2倾向是</痰湿质_倾向是>");
                                            sb.AppendLine("    </痰湿质>");
                                        }

                                        if (rw["CORPOREITY_DAMP_HEAT"].IsNotNull())
                                        {
                                            sb.AppendLine("    <湿热质>");
                                            valsell = rw["CORPOREITY_DAMP_HEAT"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <湿热质_是 VALUE=\"1\">1是</湿热质_是>");
                                            else if (valsell == 2)
                                                sb.AppendLine("      <湿热质_倾向是 VALUE=\"2\">2倾向是</湿热质_倾向是>");
                                            sb.AppendLine("    </湿热质>");
                                        }

                                        if (rw["CORPOREITY_HAEMOSTASIS"].IsNotNull())
                                        {
                                            sb.AppendLine("    <血瘀质>");
                                            valsell = rw["CORPOREITY_HAEMOSTASIS"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <血瘀质_是 VALUE=\"1\">1是</血瘀质_是>");
                                            else if (valsell == 2)
                                                sb.AppendLine("      <血瘀质_倾向是 VALUE=\"2\">2倾向是</血瘀质_倾向是>");
                                            sb.AppendLine("    </血瘀质>");
                                        }

                                        if (rw["CORPOREITY_QI_DEPRESSION"].IsNotNull())
                                        {
                                            sb.AppendLine("    <气郁质>");
                                            valsell = rw["CORPOREITY_QI_DEPRESSION"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <气郁质_是 VALUE=\"1\">1是</气郁质_是>");
                                            else if (valsell == 2)
                                                sb.AppendLine("      <气郁质_倾向是 VALUE=\"2\">2倾向是</气郁质_倾向是>");
                                            sb.AppendLine("    </气郁质>");
                                        }

                                        if (rw["CORPOREITY_TE_BING"].IsNotNull())
                                        {
                                            sb.AppendLine("    <特秉质>");
                                            valsell = rw["CORPOREITY_TE_BING"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <特秉质_是 VALUE=\"1\">1是</特秉质_是>");
                                            else if (valsell == 2)
                                                sb.AppendLine("      <特秉质_倾向是 VALUE=\"2\">2倾向是</特秉质_倾向是>");
                                            sb.AppendLine("    </特秉质>");
                                        }
                                        sb.AppendLine("  </中医体质辨识>");

                                        sb.AppendLine("      <主要健康问题>");
                                        sb.AppendLine("      <脑血管疾病>");
                                        // Each disease group lists flags equal to 1; its other
                                        // flag also writes the free-text description when given,
                                        // and the group wrapper is written even when empty.
                                        if (rw["CVD_UNDISCOVERED"].IsNotNull() && rw["CVD_UNDISCOVERED"].To<int>() == 1)
                                            sb.AppendLine("      <脑血管疾病_未发现 VALUE=\"1\">1未发现</脑血管疾病_未发现>");
                                        if (rw["CVD_ISCHEMIC_STROKE"].IsNotNull() && rw["CVD_ISCHEMIC_STROKE"].To<int>() == 1)
                                            sb.AppendLine("      <脑血管疾病_缺血性卒中 VALUE=\"1\">2缺血性卒中</脑血管疾病_缺血性卒中>");
                                        if (rw["CVD_CEREBRAL_HEMORRHAGE"].IsNotNull() && rw["CVD_CEREBRAL_HEMORRHAGE"].To<int>() == 1)
                                            sb.AppendLine("      <脑血管疾病_脑出血 VALUE=\"1\">3脑出血</脑血管疾病_脑出血>");
                                        if (rw["CVD_SAH"].IsNotNull() && rw["CVD_SAH"].To<int>() == 1)
                                            sb.AppendLine("      <脑血管疾病_蛛网膜下腔出血 VALUE=\"1\">4蛛网膜下腔出血</脑血管疾病_蛛网膜下腔出血>");
                                        if (rw["CVD_TIA"].IsNotNull() && rw["CVD_TIA"].To<int>() == 1)
                                            sb.AppendLine("      <脑血管疾病_短暂性脑缺血发作 VALUE=\"1\">5短暂性脑缺血发作</脑血管疾病_短暂性脑缺血发作>");
                                        if (rw["CVD_OTHERS"].IsNotNull() && rw["CVD_OTHERS"].To<int>() == 1)
                                        {
                                            sb.AppendLine("      <脑血管疾病_其他 VALUE=\"1\">6其他</脑血管疾病_其他>");
                                            if (rw["CVD_OTHERS_STR"].IsNotNull()) sb.AppendLine("      <脑血管疾病_其他内容>" + rw["CVD_OTHERS_STR"] + "</脑血管疾病_其他内容>");
                                        }

                                        sb.AppendLine("      </脑血管疾病>");

                                        sb.AppendLine("      <肾脏疾病>");
                                        // Kidney disease flags follow the cerebrovascular pattern.
                                        if (rw["RENAL_UNDISCOVERED"].IsNotNull() && rw["RENAL_UNDISCOVERED"].To<int>() == 1)
                                            sb.AppendLine("      <肾脏疾病_未发现 VALUE=\"1\">1未发现</肾脏疾病_未发现>");
                                        if (rw["RENAL_DN"].IsNotNull() && rw["RENAL_DN"].To<int>() == 1)
                                            sb.AppendLine("      <肾脏疾病_糖尿病肾病 VALUE=\"1\">2糖尿病肾病</肾脏疾病_糖尿病肾病>");
                                        if (rw["RENAL_FAILURE"].IsNotNull() && rw["RENAL_FAILURE"].To<int>() == 1)
                                            sb.AppendLine("      <肾脏疾病_肾功能衰竭 VALUE=\"1\">3肾功能衰竭</肾脏疾病_肾功能衰竭>");
                                        if (rw["RENAL_AGN"].IsNotNull() && rw["RENAL_AGN"].To<int>() == 1)
                                            sb.AppendLine("      <肾脏疾病_急性肾炎 VALUE=\"1\">4急性肾炎</肾脏疾病_急性肾炎>");
                                        if (rw["RENAL_CGN"].IsNotNull() && rw["RENAL_CGN"].To<int>() == 1)
                                            sb.AppendLine("      <肾脏疾病_慢性肾炎 VALUE=\"1\">5慢性肾炎</肾脏疾病_慢性肾炎>");
                                        if (rw["RENAL_OTHERS"].IsNotNull() && rw["RENAL_OTHERS"].To<int>() == 1)
                                        {
                                            sb.AppendLine("      <肾脏疾病_其他 VALUE=\"1\">6其他</肾脏疾病_其他>");
                                            if (rw["RENAL_OTHERS_STR"].IsNotNull()) sb.AppendLine("      <肾脏疾病_其他内容>" + rw["RENAL_OTHERS_STR"] + "</肾脏疾病_其他内容>");
                                        }
                                        sb.AppendLine("      </肾脏疾病>");

                                        sb.AppendLine("      <心脏疾病>");
                                        // Heart disease flags follow the same pattern, with seven
                                        // possible elements.
                                        if (rw["HEART_UNDISCOVERED"].IsNotNull() && rw["HEART_UNDISCOVERED"].To<int>() == 1)
                                            sb.AppendLine("      <心脏疾病_未发现 VALUE=\"1\">1未发现</心脏疾病_未发现>");
                                        if (rw["HEART_MYOCARDIAL_INFARCTION"].IsNotNull() && rw["HEART_MYOCARDIAL_INFARCTION"].To<int>() == 1)
                                            sb.AppendLine("      <心脏疾病_心肌梗死 VALUE=\"1\">2心肌梗死</心脏疾病_心肌梗死>");
                                        if (rw["HEART_ANGINA_PECTORIS"].IsNotNull() && rw["HEART_ANGINA_PECTORIS"].To<int>() == 1)
                                            sb.AppendLine("      <心脏疾病_心绞痛 VALUE=\"1\">3心绞痛</心脏疾病_心绞痛>");
                                        if (rw["HEART_CORONARY_ARTERY"].IsNotNull() && rw["HEART_CORONARY_ARTERY"].To<int>() == 1)
                                            sb.AppendLine("      <心脏疾病_冠状动脉血运重建 VALUE=\"1\">4冠状动脉血运重建</心脏疾病_冠状动脉血运重建>");
                                        if (rw["HEART_CHF"].IsNotNull() && rw["HEART_CHF"].To<int>() == 1)
                                            sb.AppendLine("      <心脏疾病_充血性心力衰竭 VALUE=\"1\">5充血性心力衰竭</心脏疾病_充血性心力衰竭>");
                                        if (rw["HEART_PRECORDIALPAIN"].IsNotNull() && rw["HEART_PRECORDIALPAIN"].To<int>() == 1)
                                            sb.AppendLine("      <心脏疾病_心前区疼痛 VALUE=\"1\">6心前区疼痛</心脏疾病_心前区疼痛>");
                                        if (rw["HEART_OTHERS"].IsNotNull() && rw["HEART_OTHERS"].To<int>() == 1)
                                        {
                                            sb.AppendLine("      <心脏疾病_其他 VALUE=\"1\">7其他</心脏疾病_其他>");
                                            if (rw["HEART_OTHERS_STR"].IsNotNull()) sb.AppendLine("      <心脏疾病_其他内容>" + rw["HEART_OTHERS_STR"] + "</心脏疾病_其他内容>");
                                        }
                                        sb.AppendLine("      </心脏疾病>");

                                        sb.AppendLine("      <血管疾病>");
                                        // Vascular disease flags follow the same pattern.
                                        if (rw["ANGIOSIS_UNDISCOVERED"].IsNotNull() && rw["ANGIOSIS_UNDISCOVERED"].To<int>() == 1)
                                            sb.AppendLine("      <血管疾病_未发现 VALUE=\"1\">1未发现</血管疾病_未发现>");
                                        if (rw["ANGIOSIS_DA"].IsNotNull() && rw["ANGIOSIS_DA"].To<int>() == 1)
                                            sb.AppendLine("      <血管疾病_夹层动脉瘤 VALUE=\"1\">2夹层动脉瘤</血管疾病_夹层动脉瘤>");
                                        if (rw["ANGIOSIS_OCCLUSION_ARTERIES"].IsNotNull() && rw["ANGIOSIS_OCCLUSION_ARTERIES"].To<int>() == 1)
                                            sb.AppendLine("      <血管疾病_动脉闭塞性疾病 VALUE=\"1\">3动脉闭塞性疾病</血管疾病_动脉闭塞性疾病>");
                                        if (rw["ANGIOSIS_OTHERS"].IsNotNull() && rw["ANGIOSIS_OTHERS"].To<int>() == 1)
                                        {
                                            sb.AppendLine("      <血管疾病_其他 VALUE=\"1\">4其他</血管疾病_其他>");
                                            if (rw["ANGIOSIS_OTHERS_STR"].IsNotNull()) sb.AppendLine("      <血管疾病_其他内容>" + rw["ANGIOSIS_OTHERS_STR"] + "</血管疾病_其他内容>");
                                        }
                                        sb.AppendLine("      </血管疾病>");

                                        sb.AppendLine("      <眼部疾病>");
                                        // Eye disease flags follow the same pattern.
                                        if (rw["EYE_DISEASE_UNDISCOVERED"].IsNotNull() && rw["EYE_DISEASE_UNDISCOVERED"].To<int>() == 1)
                                            sb.AppendLine("      <眼部疾病_未发现 VALUE=\"1\">1未发现</眼部疾病_未发现>");
                                        if (rw["RETINAL_HEMORRHAGE"].IsNotNull() && rw["RETINAL_HEMORRHAGE"].To<int>() == 1)
                                            sb.AppendLine("      <眼部疾病_视网膜出血或渗出 VALUE=\"1\">2视网膜出血或渗出</眼部疾病_视网膜出血或渗出>");
                                        if (rw["PAPILLEDEMA"].IsNotNull() && rw["PAPILLEDEMA"].To<int>() == 1)
                                            sb.AppendLine("      <眼部疾病_视乳头水肿 VALUE=\"1\">3视乳头水肿</眼部疾病_视乳头水肿>");
                                        if (rw["EYE_DISEASE_CATARACT"].IsNotNull() && rw["EYE_DISEASE_CATARACT"].To<int>() == 1)
                                            sb.AppendLine("      <眼部疾病_白内障 VALUE=\"1\">4白内障</眼部疾病_白内障>");
                                        if (rw["EYE_DISEASE_OTHERS"].IsNotNull() && rw["EYE_DISEASE_OTHERS"].To<int>() == 1)
                                        {
                                            sb.AppendLine("      <眼部疾病_其他 VALUE=\"1\">4其他</眼部疾病_其他>");
                                            if (rw["EYE_DISEASE_OTHERS_STR"].IsNotNull()) sb.AppendLine("      <眼部疾病_其他内容>" + rw["EYE_DISEASE_OTHERS_STR"] + "</眼部疾病_其他内容>");
                                        }
                                        sb.AppendLine("      </眼部疾病>");

                                        sb.AppendLine("      <神经系统疾病>");
                                        // Nervous system and other-system findings are single
                                        // codes: 1 for none found, 2 for present plus the
                                        // description when given.
                                        if (rw["NERVOUS_SYSTEM_DISEASE"].IsNotNull())
                                        {
                                            valsell = rw["NERVOUS_SYSTEM_DISEASE"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <神经系统疾病_未发现 VALUE=\"1\">1未发现</神经系统疾病_未发现>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("      <神经系统疾病_有 VALUE=\"2\">2有</神经系统疾病_有>");
                                                if (rw["NERVOUS_SYSTEM_DISEASE_STR"].IsNotNull()) sb.AppendLine("      <神经系统疾病内容>" + rw["NERVOUS_SYSTEM_DISEASE_STR"] + "</神经系统疾病内容>");
                                            }
                                        }
                                        sb.AppendLine("      </神经系统疾病>");

                                        sb.AppendLine("      <其他系统>");
                                        if (rw["OTHERS_SYSTEM_DISEASE"].IsNotNull())
                                        {
                                            valsell = rw["OTHERS_SYSTEM_DISEASE"].To<int>();
                                            if (valsell == 1)
                                                sb.AppendLine("      <其他系统_未发现 VALUE=\"1\">1未发现</其他系统_未发现>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("      <其他系统_有 VALUE=\"2\">2有</其他系统_有>");
                                                if (rw["OTHERS_SYSTEM_DISEASE_STR"].IsNotNull()) sb.AppendLine("      <其他系统_其他内容>" + rw["OTHERS_SYSTEM_DISEASE_STR"] + "</其他系统_其他内容>");
                                            }
                                        }
                                        sb.AppendLine("    </其他系统>");

                                        sb.AppendLine("  </主要健康问题>");

                                        sb.AppendLine("  <住院治疗情况>");
                                        sb.AppendLine("    <住院史>");
                                        // Dates are converted with To<DateTime> and
                                        // ToShortDateString, so their text follows the thread's
                                        // culture. The org name appears both as the VALUE
                                        // attribute and as the element text, and because it comes
                                        // from the escaped row, quotes in it become &quot; inside
                                        // the attribute.
                                        if (rw["INHOSPITAL_ADMISSIONDATE1"].IsNotNull()) sb.AppendLine("      <入出院日期1>" + rw["INHOSPITAL_ADMISSIONDATE1"].To<DateTime>().ToShortDateString() + "</入出院日期1>");
                                        if (rw["INHOSPITAL_LEAVEDATE1"].IsNotNull()) sb.AppendLine("      <入出院日期11>" + rw["INHOSPITAL_LEAVEDATE1"].To<DateTime>().ToShortDateString() + "</入出院日期11>");
                                        if (rw["INHOSPITAL_CAUSE1"].IsNotNull()) sb.AppendLine("      <入出院原因1>" + rw["INHOSPITAL_CAUSE1"] + "</入出院原因1>");
                                        if (rw["INHOSPITAL_ORG_NAME1"].IsNotNull()) sb.AppendLine("      <入出院医疗机构1 VALUE=\"" + rw["INHOSPITAL_ORG_NAME1"] + "\">" + rw["INHOSPITAL_ORG_NAME1"] + "</入出院医疗机构1>");
                                        if (rw["INHOSPITAL_PATIENT_ID1"].IsNotNull()) sb.AppendLine("      <入出院病案号1>" + rw["INHOSPITAL_PATIENT_ID1"] + "</入出院病案号1>");

                                        // The second hospital stay uses the same five fields with
                                        // suffix 2.
                                        if (rw["INHOSPITAL_ADMISSIONDATE2"].IsNotNull()) sb.AppendLine("      <入出院日期2>" + rw["INHOSPITAL_ADMISSIONDATE2"].To<DateTime>().ToShortDateString() + "</入出院日期2>");
                                        if (rw["INHOSPITAL_LEAVEDATE2"].IsNotNull()) sb.AppendLine("      <入出院日期22>" + rw["INHOSPITAL_LEAVEDATE2"].To<DateTime>().ToShortDateString() + "</入出院日期22>");
                                        if (rw["INHOSPITAL_CAUSE2"].IsNotNull()) sb.AppendLine("      <入出院原因2>" + rw["INHOSPITAL_CAUSE2"] + "</入出院原因2>");
                                        if (rw["INHOSPITAL_ORG_NAME2"].IsNotNull()) sb.AppendLine("      <入出院医疗机构2 VALUE=\"" + rw["INHOSPITAL_ORG_NAME2"] + "\">" + rw["INHOSPITAL_ORG_NAME2"] + "</入出院医疗机构2>");
                                        if (rw["INHOSPITAL_PATIENT_ID2"].IsNotNull()) sb.AppendLine("      <入出院病案号2>" + rw["INHOSPITAL_PATIENT_ID2"] + "</入出院病案号2>");

                                        // Two home-bed periods follow, written with the same shape
                                        // as the hospital stays.
                                        if (rw["FP_ESTABLISH_DATE1"].IsNotNull()) sb.AppendLine("      <建撤床日期1>" + rw["FP_ESTABLISH_DATE1"].To<DateTime>().ToShortDateString() + "</建撤床日期1>");
                                        if (rw["FP_CANCEL_DATE1"].IsNotNull()) sb.AppendLine("      <建撤床日期11>" + rw["FP_CANCEL_DATE1"].To<DateTime>().ToShortDateString() + "</建撤床日期11>");
                                        if (rw["FP_CAUSE1"].IsNotNull()) sb.AppendLine("      <建撤床原因1>" + rw["FP_CAUSE1"] + "</建撤床原因1>");
                                        if (rw["FP_ORG_NAME1"].IsNotNull()) sb.AppendLine("      <建撤床机构1 VALUE=\"" + rw["FP_ORG_NAME1"] + "\">" + rw["FP_ORG_NAME1"] + "</建撤床机构1>");
                                        if (rw["FP_PATIENT_ID1"].IsNotNull()) sb.AppendLine("      <建撤床病案号1>" + rw["FP_PATIENT_ID1"] + "</建撤床病案号1>");

                                        if (rw["FP_ESTABLISH_DATE2"].IsNotNull()) sb.AppendLine("      <建撤床日期2>" + rw["FP_ESTABLISH_DATE2"].To<DateTime>().ToShortDateString() + "</建撤床日期2>");
                                        if (rw["FP_CANCEL_DATE2"].IsNotNull()) sb.AppendLine("      <建撤床日期22>" + rw["FP_CANCEL_DATE2"].To<DateTime>().ToShortDateString() + "</建撤床日期22>");
                                        if (rw["FP_CAUSE2"].IsNotNull()) sb.AppendLine("      <建撤床原因2>" + rw["FP_CAUSE2"] + "</建撤床原因2>");
                                        if (rw["FP_ORG_NAME2"].IsNotNull()) sb.AppendLine("      <建撤床机构2 VALUE=\"" + rw["FP_ORG_NAME2"] + "\">" + rw["FP_ORG_NAME2"] + "</建撤床机构2>");
                                        if (rw["FP_PATIENT_ID2"].IsNotNull()) sb.AppendLine("      <建撤床病案号2>" + rw["FP_PATIENT_ID2"] + "</建撤床病案号2>");
                                        sb.AppendLine("    </住院史>");
                                        sb.AppendLine("  </住院治疗情况>");

                                        sb.AppendLine("  <主要用药情况>");
                                        // Medication holds up to six entries spread across five
                                        // numbered groups: names, usage, dosage, dates and
                                        // compliance, each field written only when present.
                                        if (rw["DRUG_NAME1"].IsNotNull()) sb.AppendLine("      <药物名称1>" + rw["DRUG_NAME1"] + "</药物名称1>");
                                        if (rw["DRUG_NAME2"].IsNotNull()) sb.AppendLine("      <药物名称2>" + rw["DRUG_NAME2"] + "</药物名称2>");
                                        if (rw["DRUG_NAME3"].IsNotNull()) sb.AppendLine("      <药物名称3>" + rw["DRUG_NAME3"] + "</药物名称3>");
                                        if (rw["DRUG_NAME4"].IsNotNull()) sb.AppendLine("      <药物名称4>" + rw["DRUG_NAME4"] + "</药物名称4>");
                                        if (rw["DRUG_NAME5"].IsNotNull()) sb.AppendLine("      <药物名称5>" + rw["DRUG_NAME5"] + "</药物名称5>");
                                        if (rw["DRUG_NAME6"].IsNotNull()) sb.AppendLine("      <药物名称6>" + rw["DRUG_NAME6"] + "</药物名称6>");

                                        if (rw["DRUG_USAGE1"].IsNotNull()) sb.AppendLine("      <用法1>" + rw["DRUG_USAGE1"] + "</用法1>");
                                        if (rw["DRUG_USAGE2"].IsNotNull()) sb.AppendLine("      <用法2>" + rw["DRUG_USAGE2"] + "</用法2>");
                                        if (rw["DRUG_USAGE3"].IsNotNull()) sb.AppendLine("      <用法3>" + rw["DRUG_USAGE3"] + "</用法3>");
                                        if (rw["DRUG_USAGE4"].IsNotNull()) sb.AppendLine("      <用法4>" + rw["DRUG_USAGE4"] + "</用法4>");
                                        if (rw["DRUG_USAGE5"].IsNotNull()) sb.AppendLine("      <用法5>" + rw["DRUG_USAGE5"] + "</用法5>");
                                        if (rw["DRUG_USAGE6"].IsNotNull()) sb.AppendLine("      <用法6>" + rw["DRUG_USAGE6"] + "</用法6>");

                                        if (rw["DRUG_DOSAGE1"].IsNotNull()) sb.AppendLine("      <用量1>" + rw["DRUG_DOSAGE1"] + "</用量1>");
                                        if (rw["DRUG_DOSAGE2"].IsNotNull()) sb.AppendLine("      <用量2>" + rw["DRUG_DOSAGE2"] + "</用量2>");
                                        if (rw["DRUG_DOSAGE3"].IsNotNull()) sb.AppendLine("      <用量3>" + rw["DRUG_DOSAGE3"] + "</用量3>");
                                        if (rw["DRUG_DOSAGE4"].IsNotNull()) sb.AppendLine("      <用量4>" + rw["DRUG_DOSAGE4"] + "</用量4>");
                                        if (rw["DRUG_DOSAGE5"].IsNotNull()) sb.AppendLine("      <用量5>" + rw["DRUG_DOSAGE5"] + "</用量5>");
                                        if (rw["DRUG_DOSAGE6"].IsNotNull()) sb.AppendLine("      <用量6>" + rw["DRUG_DOSAGE6"] + "</用量6>");

                                        // Medication dates are formatted with the
                                        // culture-dependent short date, like the hospital dates.
                                        if (rw["DRUG_DATE1"].IsNotNull()) sb.AppendLine("      <用药时间1>" + rw["DRUG_DATE1"].To<DateTime>().ToShortDateString() + "</用药时间1>");
                                        if (rw["DRUG_DATE2"].IsNotNull()) sb.AppendLine("      <用药时间2>" + rw["DRUG_DATE2"].To<DateTime>().ToShortDateString() + "</用药时间2>");
                                        if (rw["DRUG_DATE3"].IsNotNull()) sb.AppendLine("      <用药时间3>" + rw["DRUG_DATE3"].To<DateTime>().ToShortDateString() + "</用药时间3>");
                                        if (rw["DRUG_DATE4"].IsNotNull()) sb.AppendLine("      <用药时间4>" + rw["DRUG_DATE4"].To<DateTime>().ToShortDateString() + "</用药时间4>");
                                        if (rw["DRUG_DATE5"].IsNotNull()) sb.AppendLine("      <用药时间5>" + rw["DRUG_DATE5"].To<DateTime>().ToShortDateString() + "</用药时间5>");
                                        if (rw["DRUG_DATE6"].IsNotNull()) sb.AppendLine("      <用药时间6>" + rw["DRUG_DATE6"].To<DateTime>().ToShortDateString() + "</用药时间6>");

                                        // Compliance is sent only for values above 0, so a stored
                                        // 0 is treated like no value.
                                        if (rw["DRUG_COMPLIANCE1"].IsNotNull() && rw["DRUG_COMPLIANCE1"].To<int>() > 0) sb.AppendLine("      <服药依从性1>" + rw["DRUG_COMPLIANCE1"] + "</服药依从性1>");
                                        if (rw["DRUG_COMPLIANCE2"].IsNotNull() && rw["DRUG_COMPLIANCE2"].To<int>() > 0) sb.AppendLine("      <服药依从性2>" + rw["DRUG_COMPLIANCE2"] + "</服药依从性2>");
                                        if (rw["DRUG_COMPLIANCE3"].IsNotNull() && rw["DRUG_COMPLIANCE3"].To<int>() > 0) sb.AppendLine("      <服药依从性3>" + rw["DRUG_COMPLIANCE3"] + "</服药依从性3>");
                                        if (rw["DRUG_COMPLIANCE4"].IsNotNull() && rw["DRUG_COMPLIANCE4"].To<int>() > 0) sb.AppendLine("      <服药依从性4>" + rw["DRUG_COMPLIANCE4"] + "</服药依从性4>");
                                        if (rw["DRUG_COMPLIANCE5"].IsNotNull() && rw["DRUG_COMPLIANCE5"].To<int>() > 0) sb.AppendLine("      <服药依从性5>" + rw["DRUG_COMPLIANCE5"] + "</服药依从性5>");
                                        if (rw["DRUG_COMPLIANCE6"].IsNotNull() && rw["DRUG_COMPLIANCE6"].To<int>() > 0) sb.AppendLine("      <服药依从性6>" + rw["DRUG_COMPLIANCE6"] + "</服药依从性6>");
                                        sb.AppendLine("  </主要用药情况>");

                                        sb.AppendLine("  <非免疫规划预防接种史>");
                                        // Vaccination history holds up to three entries with name,
                                        // date and org, each field optional.
                                        if (rw["NI_VACCINATION_NAME1"].IsNotNull()) sb.AppendLine("      <接种史名称1>" + rw["NI_VACCINATION_NAME1"] + "</接种史名称1>");
                                        if (rw["NI_VACCINATION_NAME2"].IsNotNull()) sb.AppendLine("      <接种史名称2>" + rw["NI_VACCINATION_NAME2"] + "</接种史名称2>");
                                        if (rw["NI_VACCINATION_NAME3"].IsNotNull()) sb.AppendLine("      <接种史_名称3>" + rw["NI_VACCINATION_NAME3"] + "</接种史_名称3>");

                                        if (rw["NI_VACCINATION_DATE1"].IsNotNull()) sb.AppendLine("      <接种史接种日期1>" + rw["NI_VACCINATION_DATE1"].To<DateTime>().ToShortDateString() + "</接种史接种日期1>");
                                        if (rw["NI_VACCINATION_DATE2"].IsNotNull()) sb.AppendLine("      <接种史接种日期2>" + rw["NI_VACCINATION_DATE2"].To<DateTime>().ToShortDateString() + "</接种史接种日期2>");
                                        if (rw["NI_VACCINATION_DATE3"].IsNotNull()) sb.AppendLine("      <接种史_接种日期3>" + rw["NI_VACCINATION_DATE3"].To<DateTime>().ToShortDateString() + "</接种史_接种日期3>");

                                        if (rw["NI_VACCINATION_ORG1"].IsNotNull()) sb.AppendLine("      <接种史接种机构1>" + rw["NI_VACCINATION_ORG1"] + "</接种史接种机构1>");
                                        if (rw["NI_VACCINATION_ORG2"].IsNotNull()) sb.AppendLine("      <接种史接种机构2>" + rw["NI_VACCINATION_ORG2"] + "</接种史接种机构2>");
                                        if (rw["NI_VACCINATION_ORG3"].IsNotNull()) sb.AppendLine("      <接种史_接种机构3>" + rw["NI_VACCINATION_ORG3"] + "</接种史_接种机构3>");
                                        sb.AppendLine("  </非免疫规划预防接种史>");

                                        // The start tag is left open so an attribute can be added:
                                        // IS_EXAMINATION_EXCEP 2 produces the evaluation tag with
                                        // VALUE "2", then the abnormal element and up to four
                                        // abnormal texts; with no value, ">" alone closes the tag
                                        // and the element is empty.
                                        sb.Append("  <健康评价");
                                        if (rw["IS_EXAMINATION_EXCEP"].IsNotNull())
                                        {
                                            valsell = rw["IS_EXAMINATION_EXCEP"].To<int>();
                                            sb.AppendLine(" VALUE=\"" + valsell + "\">");
                                            if (valsell == 1)
                                                sb.AppendLine("    <体检_无异常 VALUE=\"1\">1无异常</体检_无异常>");
                                            else if (valsell == 2)
                                            {
                                                sb.AppendLine("    <体检_有异常 VALUE=\"2\">2有异常</体检_有异常>");
                                                if (rw["EXAMINATION_EXCEP1"].IsNotNull()) sb.AppendLine("    <异常1>" + rw["EXAMINATION_EXCEP1"] + "</异常1>");
                                                if (rw["EXAMINATION_EXCEP2"].IsNotNull()) sb.AppendLine("    <异常2>" + rw["EXAMINATION_EXCEP2"] + "</异常2>");
                                                if (rw["EXAMINATION_EXCEP3"].IsNotNull()) sb.AppendLine("    <异常3>" + rw["EXAMINATION_EXCEP3"] + "</异常3>");
                                                if (rw["EXAMINATION_EXCEP4"].IsNotNull()) sb.AppendLine("    <异常4>" + rw["EXAMINATION_EXCEP4"] + "</异常4>");
                                            }
                                        }
                                        else
                                        {
                                            sb.AppendLine(">");
                                        }
                                        // Append without a line break puts the next tag on the
                                        // same line; only element nesting matters to the parser.
                                        sb.Append("  </健康评价>");

                                        // Guidance flags count only as present or absent; their
                                        // values are not compared.
                                        sb.Append("  <健康指导 VALUE=\"1\">");
                                        if (rw["HEALTH_REGULAR_FOLLOW_UP"].IsNotNull()) sb.AppendLine("    <健康指导_定期随访 VALUE=\"1\">1定期随访</健康指导_定期随访>");
                                        if (rw["HEALTH_GUIDANCE_SLOW_DISEASE"].IsNotNull()) sb.AppendLine("    <健康指导_纳入慢性病患者健康管理 VALUE=\"1\">2纳入慢性病管理</健康指导_纳入慢性病患者健康管理>");
                                        if (rw["HEALTH_GUIDANCE_INHOSPITAL"].IsNotNull()) sb.AppendLine("    <健康指导_建议复查 VALUE=\"1\">3建议复查</健康指导_建议复查>");
                                        if (rw["HEALTH_GUIDANCE_REVIEW"].IsNotNull()) sb.AppendLine("    <健康指导_建议转诊 VALUE=\"1\">4建议转诊</健康指导_建议转诊>");

                                        // Risk control flags follow the same presence test; weight
                                        // loss adds its target, vaccination its text, and the
                                        // other flag the other-risk text.
                                        sb.AppendLine("    <危险因素控制>");
                                        if (rw["HAZARD_QUIT_SMOCKING"].IsNotNull()) sb.AppendLine("      <危险因素控制_戒烟 VALUE=\"1\">1戒烟</危险因素控制_戒烟>");
                                        if (rw["HAZARD_HEALTH_DRINK"].IsNotNull()) sb.AppendLine("      <危险因素控制_健康饮酒 VALUE=\"1\">2健康饮酒</危险因素控制_健康饮酒>");
                                        if (rw["HAZARD_FOOD"].IsNotNull()) sb.AppendLine("      <危险因素控制_注意饮食 VALUE=\"1\">3注意饮食</危险因素控制_注意饮食>");
                                        if (rw["HAZARD_HARDENING"].IsNotNull()) sb.AppendLine("      <危险因素控制_锻炼 VALUE=\"1\">4锻炼</危险因素控制_锻炼>");
                                        if (rw["HAZARD_LOSE_WEIGHT"].IsNotNull())
                                        {
                                            sb.AppendLine("      <危险因素控制_减体重 VALUE=\"1\">5减体重</危险因素控制_减体重>");
                                            if (rw["HAZARD_LOSE_WEIGHT_TARGET"].IsNotNull()) sb.AppendLine("      <减体重_目标>" + rw["HAZARD_LOSE_WEIGHT_TARGET"] + "</减体重_目标>");
                                        }
                                        if (rw["HAZARD_VACCINATION"].IsNotNull())
                                        {
                                            sb.AppendLine("      <危险因素控制_疫苗接种 VALUE=\"1\">6疫苗接种</危险因素控制_疫苗接种>");
                                            sb.AppendLine("      <危险因素控制_疫苗接种内容>" + rw["HAZARD_VACCINATION"] + "</危险因素控制_疫苗接种内容>");
                                        }
                                        if (rw["HAZARD_OTHERS"].IsNotNull())
                                        {
                                            sb.AppendLine("      <危险因素控制_其他 VALUE=\"1\">7其他</危险因素控制_其他>");
                                            sb.AppendLine("      <危险因素控制_其他内容>" + rw["HAZARD_OTHERS_STR"] + "</危险因素控制_其他内容>");
                                        }
                                        
                                        sb.Append("    </危险因素控制>");
                                        sb.Append("  </健康指导>");
                                        // The whole problem dictionary is read once so each of the
                                        // three health-problem codes can be turned into a name
                                        // with DataTable.Select. A code with no dictionary row
                                        // makes the [0] index throw, which the catch below turns
                                        // into the logged message.
                                        DataTable dtProblemName = dbHelper.Select("SELECT PROBLEM_CODE,PROBLEM_NAME FROM ZYSYSDICT.HYGIENE_PROBLEM_DICT");
                                        dtProblemName.TableName = "ZYSYSDICT.HYGIENE_PROBLEM_DICT";
                                        if (rw["HEALTH_PROBLEM_1"].IsNotNull())
                                        {
                                            // The filter puts the escaped code inside single
                                            // quotes; code "3" gives the filter PROBLEM_CODE ='3',
                                            // and the first match's name becomes the element text
                                            // with the code as VALUE.
                                            displayStr = dtProblemName.Select("PROBLEM_CODE ='" + rw["HEALTH_PROBLEM_1"] + "'")[0]["PROBLEM_NAME"].ToString();
                                            sb.AppendLine("  <健康问题 VALUE=\"" + rw["HEALTH_PROBLEM_1"] + "\">" + displayStr + "</健康问题>");
                                        }
                                        if (rw["HEALTH_PROBLEM_2"].IsNotNull())
                                        {
                                            // The second and third problems use numbered element
                                            // names but the same lookup.
                                            displayStr = dtProblemName.Select("PROBLEM_CODE ='" + rw["HEALTH_PROBLEM_2"] + "'")[0]["PROBLEM_NAME"].ToString();
                                            sb.AppendLine("  <健康问题2 VALUE=\"" + rw["HEALTH_PROBLEM_2"] + "\">" + displayStr + "</健康问题2>");
                                        }
                                        if (rw["HEALTH_PROBLEM_3"].IsNotNull())
                                        {
                                            displayStr = dtProblemName.Select("PROBLEM_CODE ='" + rw["HEALTH_PROBLEM_3"] + "'")[0]["PROBLEM_NAME"].ToString();
                                            sb.AppendLine("  <健康问题3 VALUE=\"" + rw["HEALTH_PROBLEM_3"] + "\">" + displayStr + "</健康问题3>");
                                        }
                                        sb.AppendLine("</ROOT>");
                                        // _medicalContent now holds the whole document and stays
                                        // set on the instance after the method ends.
                                        _medicalContent = sb.ToString();
                                       
                                        // Parsing checks that the hand-built text is well formed;
                                        // unpaired tags make XDocument.Parse throw XmlException
                                        // here, and the upload is logged as failed with the
                                        // parser's message.
                                        System.Xml.Linq.XDocument xmlDoc = System.Xml.Linq.XDocument.Parse(_medicalContent);
                                        IEnumerable<System.Xml.Linq.XElement> sickNameNodes =
                                            from field in xmlDoc.Descendants("SICK_NAME")
                                            select field;

                                        string uploadResult = string.Empty;
                                        // isMatch starts true and any SICK_NAME element found
                                        // anywhere in the document sets it false, so the loop
                                        // works as an existence test.
                                        bool isMatch = true;
                                        foreach (System.Xml.Linq.XElement field in sickNameNodes)
                                        {
                                            isMatch = false;
                                        }
                                        if (isMatch)
                                        {
                                            // When no SICK_NAME element exists, one holding the
                                            // patient name from the patient query is appended as
                                            // the last child of the root. Assigning Value stores
                                            // plain text that serialization escapes, so the name
                                            // needs no manual escaping; XDocument.ToString leaves
                                            // out the XML declaration and re-indents the elements.
                                            System.Xml.Linq.XElement nameNode = new System.Xml.Linq.XElement("SICK_NAME");
                                            nameNode.Value = sick_name;
                                            xmlDoc.Root.Add(nameNode);
                                            _medicalContent = xmlDoc.ToString();
                                        }

                                        // The content is sent as UTF-16 little-endian bytes
                                        // encoded as Base64, fifth in the argument list.
                                        byte[] bytes = new UnicodeEncoding().GetBytes(_medicalContent);
                                        // A blank operator is replaced by the administrator label
                                        // before sending, and the replacement stays in the field
                                        // afterwards.
                                        if (_medicalOperator.Trim().Length == 0)
                                        {
                                            _medicalOperator = "管理员";
                                        }
                                         // Argument order is card number, org health code, record
                                         // time, record number, encoded content and operator; the
                                         // service method name is fixed.
                                         object[] inParams = new object[] { usercard, strOrgCode, _medicalDate, _medicalNo, System.Convert.ToBase64String(bytes), _medicalOperator };
                                        InvokeWebservice oInvoke = new InvokeWebservice(WebServiceURL, "WCHISService", "WCHISService");
                                        uploadResult = oInvoke.GetWebserviceMethodData<string>("HealthMedicalProcess", inParams);
                                        // Success is a reply starting with OK; the service's other
                                        // replies become the logged message as returned.
                                        if (uploadResult.StartsWith("OK"))
                                        {
                                            msg = "ok";
                                        }
                                        else
                                        {
                                            msg = uploadResult;
                                        }                                       
                                    }
                                }
                            }
                        }
                    }                    
                }
                catch (Exception ex)
                {
                    // Exceptions from queries, registration, parsing, the dictionary lookup or the
                    // service call end up here; their message, without any prefix, becomes the log
                    // text.
                    msg = ex.Message;                   
                }
                // Upload type 2 is passed for this path; the remark carries the settled card
                // number with its label, empty when none was found.
                if (msg != "ok")
                {
                    this.SetUploadLog(_org_id, _sick_id, 2, 0, _operator_id, msg, "健康卡号：" + health_card);
                }
                else
                {
                    this.SetUploadLog(_org_id, _sick_id, 2, 1, _operator_id, "上传成功", "健康卡号：" + health_card);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 设置上传信息到LOG
        /// <summary>
        /// 设置上传信息到LOG
        /// </summary>
        /// <param name="orgID"></param>
        /// <param name="sickID"></param>
        /// <param name="uploadType"></param>
        /// <param name="uploadStatus"></param>
        /// <param name="operatorID"></param>
        /// <param name="msg"></param>
        /// <param name="remark"></param>
        private void SetUploadLog(long orgID, long sickID, long uploadType, long uploadStatus, long operatorID, string msg, string remark)
        {
            // Writes through ArchiveUploadLogDAL inside its own transaction on a fresh connection,
            // so the log write is independent of anything the caller did. BeginTransaction needs
            // an open connection, so Connect must return one already open.
            using (OracleConnection conn = OracleConnect.Connect())
            {
                OracleTransaction trans = conn.BeginTransaction();
                try
                {
                    ArchiveUploadLogDAL dal = new ArchiveUploadLogDAL(conn, trans);
                    dal.SetUploadLog(orgID, sickID, uploadType, uploadStatus, operatorID, msg, remark);
                    // Commits only after the DAL call returns without throwing.
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back, then rethrows as BeltezoException carrying only the original
                    // message; both upload methods catch it in their outer handlers, so a failed
                    // log write is not reported anywhere else.
                    trans.Rollback();
                    throw new BeltezoException(ex.Message);
                }
            }
        }
        #endregion
    }    
}
