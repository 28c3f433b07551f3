/*
 * Saves and loads patient form data whose layout comes from configuration rows, and turns that
 * data into printable HTML. SaveSickFormInfo maps a submitted XML document onto one or more
 * configured tables, can copy patient fields into the patient base record, and then appends a
 * modify-log row. GetSickFormXmlDoc works the other way: it builds a flat ROOT document from each
 * configured table's row and can add an edit-permission flag. The print methods take XML from that
 * builder, from a bill data query or from the caller, and apply the bill's XSL through
 * Utility.GetXslToHtml. Public wrappers catch exceptions and report them through errorMsg with -1,
 * null or false. Write paths open an Oracle connection, begin a transaction, call
 * CreateDBTransaction, and then commit or roll back.
 */
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Beltezo.BLL.Common;
using Beltezo.BLL.Common.ServiceCommon;
using Beltezo.DAL.Common.UtilityCommon;
using Beltezo.DAL.TrustHis.Common;
using Beltezo.FrameWork.Database;
using Beltezo.FrameWork.XML;
using Beltezo.IBLL.Archive;
using Beltezo.IBLL.Form;
using Beltezo.IBLL.TrustHis.Sick;
using Beltezo.FrameWork;

using System.Data.OracleClient;
using Newtonsoft.Json;

namespace Beltezo.BLL.Archive
{
    public partial class FormCommon : ServiceBase, IFormCommon   
    {

        /// <summary>
        /// 保存单表节点表单信息
        /// </summary>
        /// <param name="xmlContent"></param>
        /// <returns></returns>
        public int SingleSaveFormInfo(long orgID, long sickID, string formName, string xmlContent,long saveOperator,ref long id, ref string errorMsg)
        {
            using (OracleConnection connection = OracleConnect.Connect())
            {
                // The transaction is begun before any data work and is handed to
                // CreateDBTransaction together with the connection. Commit happens only if
                // SaveSickFormInfo returns without throwing.
                OracleTransaction tran = connection.BeginTransaction();
                try
                {
                    CreateDBTransaction(connection, tran);

                    // id is passed by ref. A value of zero or less asks SaveSickFormInfo to take a
                    // new number from a sequence and write it back, so the caller gets the new
                    // document number. That assignment happens before the table writes, so on a
                    // later failure id can hold a generated number even though the transaction was
                    // rolled back.
                    SaveSickFormInfo(orgID, sickID, formName, xmlContent, saveOperator, ref id);

                    tran.Commit();
                }
                catch (Exception ex)
                {
                    // Every exception lands here, including SaveSickFormInfo's own "empty XML" and
                    // "form not configured" exceptions. The rollback runs before errorMsg is
                    // built, and the patient ID is put into the message.
                    tran.Rollback();

                    errorMsg = "保存表单信息时出错，病人ID[" + sickID + "]：" + ex.Message;

                    return -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// 获取表单信息，生成XMLDOC文档
        /// </summary>
        /// <param name="orgID"></param>
        /// <param name="id"></param>
        /// <param name="sickID"></param>
        /// <param name="formName"></param>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public int GetFormXmlDoc(long orgID, long id, long sickID, string formName,string userInfoXml,ref string xmlDoc, ref string errorMsg)
        {
            try
            {
                // A non-empty userInfoXml makes GetSickFormXmlDoc append a FORM_EDIT_FLAG element.
                // An empty string skips the permission check completely.
                xmlDoc = GetSickFormXmlDoc(orgID,id, sickID, formName,userInfoXml);
            }
            catch (Exception ex)
            {
                errorMsg = "获取表单信息生成XML文档时出错：" + ex.Message;

                return -1;
            }

            return 0;
        }

        /// <summary>
        /// 获取表单打印Html
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fromName"></param>
        /// <param name="billName"></param>
        /// <param name="printHtml"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public int GetFormPrintHtml(long orgID, long id, string formName, string billName, ref string printHtml, ref string errorMsg)
        {
            try
            {
                // Prints one stored record by its document id. GetSickFormXmlDoc does not read its
                // sickID argument, so passing 0 does not change which rows are loaded. The empty
                // userInfoXml means the XML handed to the XSL has no FORM_EDIT_FLAG element.
                Common.ServiceCommon.Utility utility = new Common.ServiceCommon.Utility();

                string formXsl = utility.GetBillXsl(orgID, billName);
                string formXmlDoc = GetSickFormXmlDoc(orgID, id, 0, formName, "");
                printHtml = utility.GetXslToHtml(formXsl, formXmlDoc);
            }
            catch (Exception ex)
            {
                errorMsg = "获取表单打印信息时出错：" + ex.Message;

                return -1;
            }

            return 0;
        }

        /// <summary>
        /// 获取表单打印Html
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="formName"></param>
        /// <param name="billName"></param>
        /// <param name="printHtml"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public int GetFormPrintHtml(long orgID, string condition, string billName, ref string printHtml, ref string errorMsg)
        {
            try
            {
                // condition must be a JSON object whose values are all strings, such as
                // {"ID":"42"}. It is passed as-is to GetBillData as the filter for the bill query.
                // JSON that is not an object, or null input, throws here and comes back as -1.
                Dictionary<string, string> con = JsonConvert.DeserializeObject<Dictionary<string, string>>(condition);
                Common.ServiceCommon.Utility utility = new Common.ServiceCommon.Utility();

                string formXsl = utility.GetBillXsl(orgID, billName);
                DataTable dtSource = utility.GetBillData(orgID, billName, con);
                // 返回多行时按数据集生成XML
                if(dtSource.Rows.Count > 1)
                {
                    // With several rows, DataSet.GetXml wraps each row in an element named after
                    // the table. Renaming the table to SQL gives NewDataSet/SQL/column paths, so
                    // the bill's XSL must match that shape and not the single-row ROOT shape
                    // below.
                    DataSet ds =new DataSet();
                    dtSource.TableName ="SQL";
                    ds.Tables.Add(dtSource);
                    printHtml = utility.GetXslToHtml(formXsl,ds.GetXml());
                }
                else
                {
                    // This branch handles one row, and also zero rows. With zero rows, Rows[0]
                    // throws at the first column, so an empty query result comes back as -1 and
                    // not as an empty page.
                    XmlDocument resultDoc = new XmlDocument();
                    // The same ROOT skeleton and declaration are used by GetSickFormXmlDoc.
                    // InnerXml keeps the declaration, so the XSL receives a full document.
                    resultDoc.LoadXml("<?xml version=\"1.0\" encoding=\"GB2312\"?><ROOT></ROOT>");
                    XmlNode rootNode = resultDoc.DocumentElement;
                    for (int i = 0; i <  dtSource.Columns.Count; i++)
                    { 
                        string columnName = dtSource.Columns[i].ColumnName;
                        string columnValue = dtSource.Rows[0][columnName].ToString();
                        // Each column name becomes an element name as-is. A column alias that is
                        // not a legal XML name makes CreateElement throw, and the caller gets -1.
                        XmlNode node = resultDoc.CreateElement(columnName);
                        node.InnerText = columnValue;
                        rootNode.AppendChild(node);
                    }
                    printHtml = utility.GetXslToHtml(formXsl, resultDoc.InnerXml);
                }
            }
            catch (Exception ex)
            {
                errorMsg = "获取表单打印信息时出错：" + ex.Message;

                return -1;
            }

            return 0;
        }



        /// <summary>
        /// Birth-certificate print. printType 1 and 3 rewrite address names, and 3 also adds
        /// English labels. Any other printType sends the stored form XML to the XSL unchanged,
        /// apart from the token replacement below.
        /// </summary>
        public int GetFormPrintHtmlForBirthCertificate(long orgID,long id, string formName, string billName, int printType, ref string printHtml, ref string errorMsg)
        {
            try
            {
                Common.ServiceCommon.Utility utility = new Common.ServiceCommon.Utility();

                string formXsl = utility.GetBillXsl(orgID, billName);
                string formXmlDoc = GetSickFormXmlDoc(orgID, id, 0, formName, "");
                formXmlDoc = formXmlDoc.Replace("[85,216,132,221]", "𥖄");

                //出生证明打印添加英文变量信息
                XmlDocument xmlDocument = new XmlDocument();
                // Parsing happens after the string replacement. Malformed stored XML throws here
                // and is reported through errorMsg.
                xmlDocument.LoadXml(formXmlDoc);

                // A second Utility instance serves the spelling and English-name lookups, while
                // utility above loads the XSL and does the transform.
                Common.ServiceCommon.Utility serverUtility = new Common.ServiceCommon.Utility();
                if (printType == 1 || printType == 3) //中文和无模具模式
                {
                    //省
                    XmlElement sickProvince = xmlDocument.SelectSingleNode("/ROOT/SICK_PROVINCE") as XmlElement;
                    if (sickProvince != null)
                    {
                        string provinceName = sickProvince.Attributes["NAME"].Value;
                        // Only one trailing character is dropped. A NAME of four characters ending
                        // in 省 becomes three characters, and a NAME without that suffix is kept
                        // whole.
                        if (provinceName.EndsWith("省")) //省去掉最后的级别，无模具模式拼音不显示省
                        {
                            provinceName = provinceName.Remove(provinceName.Length - 1);
                        }
                        // The trimmed name is written first. For printType 3 it is then
                        // overwritten with GetChineseSpellCode of the trimmed text, so the level
                        // suffix never reaches the spelling.
                        sickProvince.SetAttribute("NAME", provinceName);
                        if (printType == 3)//无模具模式，用英文
                        {
                            sickProvince.SetAttribute("NAME", serverUtility.GetChineseSpellCode(provinceName));
                        }
                    }
                    //市
                    XmlElement sickCity = xmlDocument.SelectSingleNode("/ROOT/SICK_CITY") as XmlElement;
                    if (sickCity != null)
                    {
                        string cityName = sickCity.Attributes["NAME"].Value;
                        if (cityName.EndsWith("市")) //市去掉最后的级别，无模具模式拼音不显示市
                        {
                            cityName = cityName.Remove(cityName.Length - 1);
                        }
                        sickCity.SetAttribute("NAME", cityName);
                        if (printType == 3)//无模具模式，用英文
                        {
                            sickCity.SetAttribute("NAME", serverUtility.GetChineseSpellCode(cityName));
                        }
                    }
                    //区
                    XmlElement sickCounty = xmlDocument.SelectSingleNode("/ROOT/SICK_COUNTY") as XmlElement;
                    if (sickCounty != null)
                    {
                        string countyName = sickCounty.Attributes["NAME"].Value;
                        // Either suffix is removed, and only once. A name ending in 区 loses that
                        // single character, and so does one ending in 县.
                        if (countyName.EndsWith("区") || countyName.EndsWith("县")) 
                            //区和县去掉最后的级别，无模具模式拼音不显示区和县
                        {
                            countyName = countyName.Remove(countyName.Length - 1);
                        }
                        sickCounty.SetAttribute("NAME", countyName);
                        if (printType == 3)//无模具模式，用英文
                        {
                            sickCounty.SetAttribute("NAME", serverUtility.GetChineseSpellCode(countyName));
                        }
                    }
                    // SICK_COUNTRY keeps its name in the element text, not in a NAME attribute, so
                    // InnerText is read and written here. A missing element is simply skipped.
                    XmlElement sickCountry = xmlDocument.SelectSingleNode("/ROOT/SICK_COUNTRY") as XmlElement;
                    if (sickCountry != null)
                    {
                        string countryName = sickCountry.InnerText;
                        if (countryName.EndsWith("乡")) //乡去掉最后的级别，无模具模式拼音不显示乡
                        {
                            countryName = countryName.Remove(countryName.Length - 1);
                        }
                        sickCountry.InnerText = countryName;
                        if (printType == 3)//无模具模式，用英文
                        {
                            sickCountry.InnerText = serverUtility.GetChineseSpellCode(countryName);
                        }
                    }
                    //以下内容只在无模具打印模式需要
                    if (printType == 3)
                    {
                        // Sex codes are mapped only for numeric text. 1 gives M and 2 gives F. Any
                        // other number, or non-numeric text, leaves the existing NAME attribute as
                        // it is.
                        int intResult;
                        XmlElement sex =  xmlDocument.SelectSingleNode("/ROOT/SICK_SEX") as XmlElement;//性别
                        if (sex != null && int.TryParse(sex.InnerText, out intResult))
                        {
                            if (intResult == 1)
                            {
                                sex.SetAttribute("NAME", "M");
                            }
                            if (intResult == 2)
                            {
                                sex.SetAttribute("NAME", "F");
                            }
                        }

                        // Nationality is stored as a numeric code. Its English name replaces NAME
                        // only when the lookup returns a non-empty string, otherwise the stored
                        // name stays.
                        XmlElement motherCountryName = xmlDocument.SelectSingleNode("/ROOT/MOTHER_COUNTRY") as XmlElement;//母亲国籍
                        int countryID;
                        string countryEnglishName;
                        if (motherCountryName != null && int.TryParse(motherCountryName.InnerText, out countryID))
                        {
                            countryEnglishName = serverUtility.GetCountryEnglishName(countryID);
                            if (!string.IsNullOrEmpty(countryEnglishName))
                            {
                                motherCountryName.SetAttribute("NAME", countryEnglishName);
                            }
                        }

                        // countryEnglishName is reused for the father and for the delivery
                        // organisation. Each use assigns it again before reading it, so no value
                        // carries over between elements.
                        XmlElement fatherCountryName = xmlDocument.SelectSingleNode("/ROOT/FATHER_COUNTRY") as XmlElement;//父亲国籍
                        int fatherCountryID;
                        if (fatherCountryName != null && int.TryParse(fatherCountryName.InnerText, out fatherCountryID))
                        {
                            countryEnglishName = serverUtility.GetCountryEnglishName(fatherCountryID);
                            if (!string.IsNullOrEmpty(countryEnglishName))
                            {
                                fatherCountryName.SetAttribute("NAME", countryEnglishName);
                            }
                        }

                        XmlElement birthPlaceKind = xmlDocument.SelectSingleNode("/ROOT/BIRTH_PLACE_KIND") as XmlElement;//分娩场所
                        int birthPlaceKindValue;
                        // Only codes 1, 2 and 3 get English labels. Other numeric codes keep their
                        // stored NAME.
                        if (birthPlaceKind != null && int.TryParse(birthPlaceKind.InnerText, out birthPlaceKindValue))
                        {
                            if (birthPlaceKindValue == 1)//综合医院
                            {
                                birthPlaceKind.SetAttribute("NAME", "General hospital");
                            }
                            if (birthPlaceKindValue == 2)//妇幼保健院
                            {
                                birthPlaceKind.SetAttribute("NAME", "MCH hospital");
                            }
                            if (birthPlaceKindValue == 3)//家中
                            {
                                birthPlaceKind.SetAttribute("NAME", "Home");
                            }
                        }

                        XmlElement delivererOrgID = xmlDocument.SelectSingleNode("/ROOT/DELIVER_ORG") as XmlElement;//接生机构
                        int delivererOrgIDValue;
                        // The delivery organisation's numeric ID is translated with
                        // GetOrgEnglishName. As with the nationalities, an empty result leaves
                        // NAME untouched.
                        if (delivererOrgID != null && int.TryParse(delivererOrgID.InnerText, out delivererOrgIDValue))
                        {
                            countryEnglishName = serverUtility.GetOrgEnglishName(delivererOrgIDValue);
                            if (!string.IsNullOrEmpty(countryEnglishName))
                            {
                                delivererOrgID.SetAttribute("NAME", countryEnglishName);
                            }
                        }
                    }
                }
                
                // The XSL is applied to the edited in-memory document and not to formXmlDoc, so
                // the address trimming and English labels reach the printed HTML.
                printHtml = utility.GetXslToHtml(formXsl, xmlDocument.InnerXml);
            }
            catch (Exception ex)
            {
                errorMsg = "获取表单打印信息时出错：" + ex.Message;

                return -1;
            }

            return 0;
        }

        
        
        /// <summary>
        /// 获取表单默认值的XML文档
        /// </summary>
        /// <returns></returns>
        public int GetFormDefaultValueXmlDoc(long orgID, long deptCode, long staffCode, string formName,ref XDocument xmlDoc, ref string errorMsg)
        {
            try
            {
                // The inner overload throws on missing form or configuration and returns 0
                // otherwise. Its exceptions become -1, and the plain exception message goes into
                // errorMsg.
                return GetFormDefaultValueXmlDoc(orgID, deptCode,staffCode, formName, ref xmlDoc);
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;

                return -1;
            }
        }

        /// <summary>
        /// 获取字典数据表
        /// </summary>
        /// <returns></returns>
        public int GetDict(long orgID, string dictName, ref DataTable dtDict, ref string errorMsg)
        {
            try
            {
                // DictCache's own return code is passed through unchanged. Only exceptions are
                // turned into -1.
                return DictCache.GetDict(ref dtDict,dictName,orgID);
            }
            catch (Exception exp)
            {
                errorMsg = exp.Message;

                return -1;
            }
        }

        /// <summary>
        /// 清空字典数据表
        /// </summary>
        /// <returns></returns>
        public int ClearDict(ref string errorMsg)
        {
            try
            {
                // Clears the whole dictionary cache, not one dictionary. DictCache's return code
                // is passed through.
                return DictCache.ClearDict();
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;

                return -1;
            }
        }

        /// <summary>
        /// 带条件和排序分页的获取字典
        /// </summary>
        /// <returns></returns>
        public int GetDict(long orgID, string dictName, string sqlAdd, string sortStr, int start, int limit, ref int totalCount, ref DataTable dtDict, ref string errorMsg)
        {
            try
            {
                // Paged lookup. sqlAdd and sortStr go to DictCache as given, start and limit
                // choose the page, and totalCount is filled by DictCache with the total before
                // paging.
                return DictCache.GetDict(ref dtDict, dictName, orgID, sqlAdd, sortStr, start, limit, ref totalCount);
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;

                return -1;
            }
        }


        /// <summary>
        /// 保存自定义字典,字典表里的ORG_ID都是默认0的，这边的字典表都是基础字典5级的
        /// </summary>
        /// <param name="orgID"></param>
        /// <param name="staffCode"></param>
        /// <param name="code"></param>
        /// <param name="name"></param>
        /// <param name="dictName"></param>
        /// <returns></returns>
        public int SaveCustomDict(long orgID, long staffCode, long code, string name, string dictName, ref string errorMsg)
        {
            using (OracleConnection connection = OracleConnect.Connect())
            {
                OracleTransaction tran = connection.BeginTransaction();
                try
                {
                    CreateDBTransaction(connection, tran);

                    // The same connection and transaction set-up as the form save. Any exception
                    // below, including the "not supported" one, rolls back and returns -1.
                    FormCommonDAL formCommonDAL = new FormCommonDAL();
                    
                    // The name is upper-cased and trimmed before both the base-dictionary check
                    // and the cache update, so " sex_dict " and "SEX_DICT" count as one
                    // dictionary.
                    dictName = dictName.ToUpper().Trim();
                    //如果是基本字典5级了才能进行自定义模板控制
                    if (formCommonDAL.CheckCustomDictIsBaseDict(dictName))
                    {
                        // A positive code means an existing entry to rename. Zero or a negative
                        // code adds a new entry for this staff member.
                        if (code > 0)
                        {
                            formCommonDAL.UpdateCustomDict(orgID, staffCode, code, name, dictName);
                        }
                        else
                        {
                            formCommonDAL.AddCustomDict(orgID, staffCode, name, dictName);
                        }
                        // DictCache.UpdateDict runs inside the try, after the write and before
                        // tran.Commit, with the normalised name.
                        DictCache.UpdateDict(dictName);
                    }
                    else
                    {
                        // Dictionaries that fail CheckCustomDictIsBaseDict are refused by
                        // throwing. The catch then rolls back and puts this text after the save
                        // prefix in errorMsg.
                        throw new Exception("该字典不支持自定义模版！，如需新增请联系管理员！");
                    }

                    tran.Commit();
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    errorMsg = "保存自定义字典时出错，" + ex.Message;
                    return -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// 删除自定义字典
        /// </summary>
        /// <param name="orgID"></param>
        /// <param name="code"></param>
        /// <param name="dictName"></param>
        /// <returns></returns>
        public int DelCustomDict(long orgID, long code, string dictName,ref string errorMsg)
        {
            using (OracleConnection connection = OracleConnect.Connect())
            {
                OracleTransaction tran = connection.BeginTransaction();
                try
                {
                    CreateDBTransaction(connection, tran);

                    FormCommonDAL formCommonDAL = new FormCommonDAL();
                    //如果是基本字典5级了才能进行自定义模板控制
                    if (formCommonDAL.CheckCustomDictIsBaseDict(dictName))
                    {
                        formCommonDAL.DelCustomDict(orgID, code, dictName);

                        DictCache.UpdateDict(dictName);
                    }
                    else
                    {
                        throw new Exception("该字典不支持自定义模版！，如需新增请联系管理员！");
                    }

                    tran.Commit();
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    errorMsg = "删除自定义字典时出错" + ex.Message;
                    return -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// 保存病人表单信息
        /// </summary>
        /// <param name="sickID"></param>
        /// <param name="xmlContent"></param>
        /// <param name="saveOperator"></param>
        /// <returns></returns>
        public int SaveSickFormInfo(long orgID,long sickID, string formName, string xmlContent,long saveOperator,ref long id)
        {
            long pregnancyNO=0;//非产前保健表，默认传0
            // Forms that are not linked to a pregnancy record save with pregnancy number 0.
            return  SaveSickFormInfo(orgID,sickID,pregnancyNO,formName,xmlContent,saveOperator,ref id);
        }

        /// <summary>
        /// 保存病人表单信息
        /// </summary>
        /// <param name="sickID"></param>
        /// <param name="xmlContent"></param>
        /// <param name="saveOperator"></param>
        /// <returns></returns>
        public int SaveSickFormInfo(long orgID,long sickID,long pregnancyNO, string formName, string xmlContent,long saveOperator,ref long id)
        {
            // Throws on every problem and leaves transaction handling to the caller.
            // SingleSaveFormInfo wraps it in a commit or rollback. A null xmlContent fails here on
            // Length with a null-reference exception before the explicit empty check.
            FormCommonDAL formCommonDAL = new FormCommonDAL();
            UtilityDAL utilityDAL = new UtilityDAL();

            if (xmlContent.Length == 0)
            {
                throw new Exception("表单保存生成二维表时，XML文档内容为空！");
            }

            //验证表单名称是否存在
            DataTable dtFormInfo = formCommonDAL.GetFormInfoDict(orgID,formName);
            if (dtFormInfo.Rows.Count == 0)
            {
                throw new Exception("表单[" + formName + "]没有配置！");
            }

            // Only the first form-info row is used. form_code keys the table and column
            // configuration, and SEQ_NAME picks the sequence for new document numbers.
            long formCode = dtFormInfo.Rows[0]["form_code"].To<long>();
            string sequenceName = dtFormInfo.Rows[0]["SEQ_NAME"].ToString();

            // modifyType is written to the log as MODIFY_TYPE. It is 1 when this call created the
            // document number and 2 when the caller supplied an existing id.
            int modifyType = 2;

            if (id <= 0)
            {
                //无入参id自动生成
                modifyType = 1;

                // Forms with no sequence of their own share SICK_DOCUMENT_NO_SEQ.
                if (sequenceName.IsNull())
                {
                    id = utilityDAL.GetSequenceNO("SICK_DOCUMENT_NO_SEQ");
                }
                else
                {
                    id = utilityDAL.GetSequenceNO(sequenceName);
                }
            }

            //获取表单对应的表配置信息
            IList<TableConfig> tableConfigList = new List<TableConfig>();
            // The list is filled in configuration order. With no configuration rows it stays
            // empty, the table loop does nothing, and the patient update and log row are still
            // written.
            GetFormConfigInfo(orgID,formCode, ref tableConfigList);
            // One database timestamp is taken for all tables and the log row, so they carry the
            // same create or modify time.
            DateTime sysTime=utilityDAL.GetSysTime();
            DataRow drNew = null;
            DB db = new DB();

            foreach (TableConfig tableConfig in tableConfigList)
            {
                // The existing row is looked up by the table's primary key equal to id. Whether it
                // is found decides between insert and update, independently for each configured
                // table.
                DataTable dtData = formCommonDAL.GetFromConfigTableData(orgID,id, tableConfig.TableName, tableConfig.TablePKName);
                if (dtData.Rows.Count == 0)
                {
                    //新增数据插入信息
                    drNew = dtData.NewRow();

                    drNew["org_id"] = orgID;
                    // Keys are set from the arguments and not from the XML. The pregnancy_no guard
                    // stops pregnancyNO from overwriting id in a table whose primary key is
                    // PREGNANCY_NO.
                    drNew[tableConfig.TablePKName] = id;
                    if (dtData.Columns.IndexOf("sick_id") >= 0)
                    {
                        drNew["sick_id"] = sickID;
                    }
                    if (dtData.Columns.IndexOf("pregnancy_no") >= 0 && tableConfig.TablePKName.ToUpper() != "PREGNANCY_NO")
                    {
                        drNew["pregnancy_no"] = pregnancyNO;
                    }
                    
                    // Adding the row marks it DataRowState.Added. The audit-column branch after
                    // the field loop relies on that state.
                    drNew.Table.Rows.Add(drNew);
                }
                else
                {
                    //已经存在的数据修改
                    drNew = dtData.Rows[0];
                }
                
                
                //查询字典列信息
                DataTable dtDictInfo = formCommonDAL.GetFromConfigDictTableColumn(orgID, formCode, tableConfig.TableName);
                // The whole submitted XML is parsed again for each configured table. Malformed
                // content throws before the first table is written.
                XElement xmlXel = XElement.Parse(xmlContent);

                string nodeValue=string.Empty;
                for (int i = 0; i < dtDictInfo.Rows.Count; i++)
                {
                    string ctrlName= dtDictInfo.Rows[i]["config_ctrl_name"].ToString();
                    // These key columns are already set from the arguments and are never taken
                    // from the XML. The comparison is exact and case-sensitive.
                    if(ctrlName=="ORG_ID"|| ctrlName=="SICK_ID"|| ctrlName=="ID")
                    {
                        continue;
                    }
                    //从xml文档中找出对应节点数据
                    if (GetColumnValueFromXml(xmlXel,ctrlName, ref nodeValue) < 0)
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(nodeValue))
                    {
                        string saveNullDefault= dtDictInfo.Rows[i]["save_null_default"].ToString();
                        if(saveNullDefault.Length>0)
                        {
                            // Unlike the non-empty branch below, this empty-value path does not
                            // check that the column exists. A configured name that is absent from
                            // the table throws and ends the whole save.
                            drNew[ctrlName]=saveNullDefault;
                        }
                        else
                        {
                            drNew[ctrlName] = DBNull.Value;
                        }
                    }
                    else
                    {
                        // Non-empty values for names that are not columns of this table are
                        // skipped without error. The DataRow converts the string to the column's
                        // type, and text it cannot convert throws.
                        if (drNew.Table.Columns.IndexOf(ctrlName) >= 0)
                        {
                            drNew[ctrlName] = nodeValue;
                        }
                    }
                }

                // Every configured table must have create_operator and create_time for inserts,
                // and modify_operator and modify_time for updates.
                if (drNew.RowState == DataRowState.Added)
                {
                    drNew["create_operator"] = saveOperator;
                    drNew["create_time"] = sysTime;
                }
                else
                {
                    drNew["modify_operator"] = saveOperator;
                    drNew["modify_time"] = sysTime;
                }

                // Each table is written as soon as its fields are filled, in configuration order.
                // A later failure depends on the caller's rollback.
                db.UpdateDataTable(dtData);

            }


            //修改病人基础信息
            if (dtFormInfo.Rows[0]["update_sick_info"].IsNull()||dtFormInfo.Rows[0]["update_sick_info"].ToString()=="1")
            {
                UpdateSickBasicInfo(sickID, xmlContent, saveOperator);
            }

            //增加表单修改日志
            DataTable dt = formCommonDAL.GetModifyDataLogStructure();
            DataRow dr = dt.NewRow();
            dr["ORG_ID"] = orgID;
            dr["MODIFY_LOG_NO"] = utilityDAL.GetSequenceNO("DATA_MODIFY_LOG_NO_SEQ");
            dr["MODIFY_TYPE"] = modifyType;
            dr["FORM_CODE"] = formCode;
            dr["DOCUMENT_NO"] = id;
            dr["XML"] = xmlContent;
            dr["MODIFY_TIME"] = sysTime;
            dr["MODIFY_OPERATOR"] = saveOperator;
            dt.Rows.Add(dr);
            formCommonDAL.UpdateDataTable(dt);

            return 0;
        }

        /// <summary>
        /// 获取单个表单信息文档
        /// </summary>
        /// <param name="id"></param>
        /// <param name="sickID"></param>
        /// <param name="formName"></param>
        /// <param name="userInfoXml"></param>
        /// <returns></returns>
        public string GetSickFormXmlDoc(long orgID,long id, long sickID, string formName, string userInfoXml)
        {
            // Rebuilds a form document from the configured tables for document id. When
            // userInfoXml is non-empty, it also decides whether the caller may edit the document.
            FormCommonDAL formCommonDAL = new FormCommonDAL();

            DataTable dtFormInfo = formCommonDAL.GetFormInfoDict(orgID,formName);
            if (dtFormInfo.Rows.Count == 0)
            {
                throw new Exception("生成表单XML文档时，查询不到表单信息[表单名称：" + formName + "]!");
            }
            long formCode = dtFormInfo.Rows[0]["form_code"].To<long>();

            //获取表单对应的表配置信息
            IList<TableConfig> tableConfigList = new List<TableConfig>();
            GetFormConfigInfo(orgID,formCode, ref tableConfigList);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"GB2312\"?><ROOT></ROOT>");
            XmlNode root = xmlDoc.DocumentElement;

            // An empty table name fetches the column configuration for every table of the form. It
            // is used below only to find date display formats.
            DataTable dtFromConfig = formCommonDAL.GetFromConfigDictTableColumn(orgID,formCode, "");
            // dataOrgID and operatorID come from the first configured table that has a row. They
            // feed the edit-permission rules below.
            long dataOrgID =0;//数据所在机构ID
            long operatorID = 0;//数据创建人ID
            foreach (TableConfig tableConfig in tableConfigList)
            {
                XmlNode node = null;
                DataTable dtData = formCommonDAL.GetFromConfigTableData(orgID,id, tableConfig.TableName, tableConfig.TablePKName, formCode);
                if (dtData.Rows.Count > 0)
                {
                    // dataOrgID stays 0 until set. For PregnancyEnd a null END_ORG_ID leaves it at
                    // 0, so the next table with data is tried instead.
                    if (dataOrgID <= 0)
                    {
                        //根据表单设置保存机构和开检人的对应列名,默认是ORG_ID、CREATE_OPERATOR;
                        if (formName == "PregnancyEnd")
                        {
                            if (dtData.Rows[0]["END_ORG_ID"].IsNotNull())
                            {
                                dataOrgID = Convert.ToInt64(dtData.Rows[0]["END_ORG_ID"]);
                                if (dtData.Rows[0]["END_OPERATOR"].ToString().Length > 0)
                                {
                                    operatorID = Convert.ToInt64(dtData.Rows[0]["END_OPERATOR"]);
                                }
                                else
                                {
                                    operatorID = 0;
                                }
                            }
                        }
                        else 
                        {
                            // ORG_ID must hold a value here, because Convert.ToInt64 of DBNull
                            // throws. An empty CREATE_OPERATOR gives operatorID 0.
                            dataOrgID = Convert.ToInt64(dtData.Rows[0]["ORG_ID"]);
                            if (dtData.Rows[0]["CREATE_OPERATOR"].ToString().Length > 0)
                            {
                                operatorID = Convert.ToInt64(dtData.Rows[0]["CREATE_OPERATOR"]);
                            }
                            else
                            {
                                operatorID = 0;
                            }
                            
                        }
                    }
                    for (int i = 0; i < dtData.Columns.Count; i++)
                    {
                        // Columns ending in _TSN never become elements of their own. They are
                        // attached below as the NAME attribute of their base column.
                        if (dtData.Columns[i].ColumnName.IndexOf("_TSN") >= 0)
                        {
                            continue;
                        }
                        // When two tables share a column name, the element from the earlier table
                        // is kept. Later tables cannot overwrite ORG_ID, ID or any other repeated
                        // column.
                        node = xmlDoc.SelectSingleNode("ROOT/" + dtData.Columns[i].ColumnName);
                        if (node != null)
                        {
                            continue;
                        }
                        // Null columns produce no element at all. Readers of this XML see a
                        // missing node, not an empty one.
                        if (dtData.Rows[0][i].IsNull())
                        {
                            continue;
                        }
                        node = xmlDoc.CreateElement(dtData.Columns[i].ColumnName);


                        //根据表单设置，去掉时分秒时区
                        if (dtData.Rows[0][i].GetType().FullName == ("System.DateTime"))
                        {
                            string dateFormat=string.Empty;
                            DataRow[] dr = dtFromConfig.Select("CONFIG_CTRL_NAME = '" + dtData.Columns[i].ColumnName + "'");
                            if (dr.Length <= 0)
                            {
                                //找不到转换格式，默认返回行列中原始值
                                node.InnerText = dtData.Rows[0][i].ToString();
                            }
                            else 
                            {
                                //获取日期格式
                                if (dr[0]["DIAPLAY_FORMART"].IsNull())
                                {
                                    dateFormat = "yyyy-MM-dd";
                                }
                                else
                                {
                                    dateFormat = dr[0]["DIAPLAY_FORMART"].ToString();
                                }
                                
                                node.InnerText = dtData.Rows[0][i].To<DateTime>().ToString(dateFormat);
                            }
                        }
                        else
                        {
                            node.InnerText = dtData.Rows[0][i].ToString();
                        }

                        //名称表的编码，增加一个汉字属性
                        if (dtData.Columns.IndexOf(dtData.Columns[i].ColumnName + "_TSN") >= 0)
                        {
                            XmlAttribute attr = xmlDoc.CreateAttribute("NAME");
                            attr.Value = dtData.Rows[0][dtData.Columns[i].ColumnName + "_TSN"].ToString();
                            node.Attributes.Append(attr);
                        }

                        root.AppendChild(node);
                    }
                }
            }

            // userInfoXml must not be null; callers pass "" to skip the permission check. When it
            // has content, a FORM_EDIT_FLAG element is always appended.
            if (userInfoXml.Length > 0)
            {
                bool editRight = false;
                long editFlag = 0;
                // An empty edit_flag leaves editFlag at 0, so no rule grants access here and the
                // decision falls to the Utility check below.
                if (dtFormInfo.Rows[0]["edit_flag"].ToString().Length > 0)
                {
                    editFlag = dtFormInfo.Rows[0]["edit_flag"].To<long>();
                    // edit_flag 1 lets any organisation edit. 2 requires the caller's orgID to
                    // equal the data's organisation, and 3 requires STAFF_CODE to equal the
                    // creating operator. Other values grant nothing here.
                    switch (editFlag)
                    {
                        case 1:
                            //所有机构可编辑
                            editRight = true;
                            break;
                        case 2:
                            //本机构可编辑
                            if (orgID == dataOrgID)
                            {
                                editRight = true;
                            }
                            break;
                        case 3:
                            //开检人可编辑
                            XDocument xmlUserInfo = XDocument.Parse(userInfoXml);
                            if (xmlUserInfo.GetXElementValue("STAFF_CODE").IsNotNull())
                            {
                                if (Convert.ToInt64(xmlUserInfo.GetXElementValue("STAFF_CODE")) == operatorID)
                                {
                                    editRight = true;
                                }
                            }
                            break;
                        default:
                    
                            break;
                    }
                }

                // The fallback can only grant access and never removes a grant from the switch.
                // Flag 3 asks the function-based rule, and every other flag also passes the data's
                // organisation.
                if (!editRight)
                {
                    Common.ServiceCommon.Utility utility = new Common.ServiceCommon.Utility();
                    if (editFlag == 3)
                    {
                        editRight = utility.GetDataAllowFlagByFunction(orgID, userInfoXml);
                    }
                    else
                    {
                        editRight = utility.GetDataAllowFlagByFunctionAndOrg(orgID, dataOrgID, userInfoXml);
                    }
                }
                // The flag is appended after all data columns, with 1 for editable and 0 for
                // read-only.
                XmlNode node = xmlDoc.CreateElement("FORM_EDIT_FLAG");
                node.InnerText = editRight ? "1" : "0";
                
                root.AppendChild(node);
            }
            return xmlDoc.InnerXml;
        }

        /// <summary>
        /// 获取表单默认值的XML文档
        /// </summary>
        /// <returns></returns>
        public int GetFormDefaultValueXmlDoc(long orgID,long deptCode, long staffCode, string formName,ref XDocument xmlDoc)
        {
            FormCommonDAL formCommonDAL = new FormCommonDAL();

            //获取默认值信息
            xmlDoc =  XDocument.Parse("<ROOT></ROOT>");
            DataTable dtFormInfo = formCommonDAL.GetFormInfoDict(orgID,formName);
            if (dtFormInfo.Rows.Count == 0)
            {
                throw new Exception("生成表单XML文档时，查询不到表单信息[表单名称：" + formName + "]!");
            }
            long formCode = dtFormInfo.Rows[0]["form_code"].To<long>();
            DataTable dtFromConfig = formCommonDAL.GetFromConfigDictTableColumn(orgID, formCode, "");//传空取所有，主要是为了获取所有的table_pk和table_fk信息
            // A form with no column configuration is treated as an error, not as an empty set of
            // defaults.
            if (dtFromConfig.Rows.Count == 0)
            {
                throw new Exception("生成表单XML文档时，查询不到表单配置信息[表单名称：" + formName + "]!");
            }
            foreach (DataRow dr in dtFromConfig.Rows)
            {
                // Only configuration rows with a DEFAULT_VALUE produce an element. The element
                // name is CONFIG_CTRL_NAME upper-cased, and a later row with the same name
                // replaces the earlier value through SetElementValue.
                string keyName = null;
                string keyValue = null;
                string dictName = null;
                keyName = dr["CONFIG_CTRL_NAME"].ToString().ToUpper();
                if (dr["DEFAULT_VALUE"].IsNotNull())
                {
                    keyValue = dr["DEFAULT_VALUE"].ToString();
                }
                if (dr["DICT_CONFIG"].IsNotNull())
                {
                    dictName = dr["DICT_CONFIG"].ToString();
                }
                if (keyValue.IsNotNull())
                {
                    // Placeholders are resolved per caller. A DEFAULT_VALUE of {staff_code} with
                    // staffCode 1001 becomes "1001", because ReplaceOperatorInfo upper-cases
                    // before matching.
                    keyValue = ReplaceOperatorInfo(keyValue, orgID, deptCode, staffCode);
                    xmlDoc.Element("ROOT").SetElementValue(keyName, keyValue);
                    if (dictName.IsNotNull())
                    {
                        // For dictionary-backed controls the NAME attribute holds the dictionary
                        // name of the default code, looked up after the placeholder has been
                        // replaced.
                        xmlDoc.Element("ROOT").Element(keyName).SetAttributeValue("NAME", DictCache.GetDictNameValue(dictName, keyValue));
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// 从XML文档中获取节点值
        /// </summary>
        /// <param name="xmlContent"></param>
        /// <param name="columnName"></param>
        /// <param name="nodeValue"></param>
        /// <returns></returns>
        private int GetColumnValueFromXml(XElement xmlXel, string nodeName, ref string nodeValue)
        {
            // nodeValue is cleared first, so a -1 result always leaves it empty.
            nodeValue = string.Empty;

            //查询所有包含ctrlName的节点
            var fields = from field in xmlXel.Descendants(nodeName) select field;

            if (fields.Count() <= 0)
            {
                return -1;
            }

            foreach (var field in fields)
            {
                // XElement.Value joins all descendant text. A node <A><B>x</B><C>y</C></A> gives
                // "xy".
                nodeValue = field.Value;
            }

            return 0;
        }

        /// <summary>
        /// 替换操作符信息
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string ReplaceOperatorInfo(string value, long orgid,long deptCode,long staffCode)
        {
            //不含占位符就不替换
            if (value.IndexOf('{') < 0)
            {
                return value;
            }
            //文件所有的大小写转为全大写
            string val = value.ToUpper();
            UtilityDAL utilityDAL = new UtilityDAL();
        switch (val)
            {
                case ("{ORG_ID}"):
                    return orgid.ToString();
                case ("{ORG_NAME}"):
                    return DictCache.GetDictNameValue("ORG_DICT", orgid.ToString());
                case ("{STAFF_CODE}"):
                    return staffCode.ToString();
                case ("{STAFF_NAME}"):
                    return DictCache.GetDictNameValue("STAFF_DICT", staffCode.ToString());
                case ("{DEPT_CODE}"):
                    return deptCode.ToString();
                case ("{SYSDATE}"):
                    // Both date placeholders use the database clock from GetSysTime, not the local
                    // machine time. SYSDATE drops the time of day.
                    return utilityDAL.GetSysTime().ToString("yyyy-MM-dd");
                case ("{SYSDATETIME}"):
                    return utilityDAL.GetSysTime().ToString("yyyy-MM-dd HH:mm:ss");
                default:
                    // Unknown placeholders return the original value, not the upper-cased copy
                    // used for matching.
                    return value;
            }
        }

        /// <summary>
        /// 修改病人基础信息
        /// </summary>
        /// <param name="sickID"></param>
        /// <param name="xmlContent"></param>
        /// <returns></returns>
        private int UpdateSickBasicInfo(long sickID, string xmlContent,double saveOperator)
        {
            // Runs inside the caller's save and throws on failure. GetSickBaseInfo must return a
            // row, because Rows[0] is used unguarded below.
            XElement xmlXel = XElement.Parse(xmlContent);
            string nodeValue = string.Empty;
            FormCommonDAL formCommonDAL = new FormCommonDAL();
            UtilityDAL utilityDAL = new UtilityDAL();

            DataTable dtSickInfo = formCommonDAL.GetSickBaseInfo(sickID);

            // Each listed field is copied only when its node exists and is non-empty. Unlike the
            // form tables, an empty node never clears a patient base field.
            SetSickInfoNewValue(dtSickInfo, "SICK_NAME", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "SICK_SEX", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "BIRTHDAY", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "IDENTITY_TYPE", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "IDENTITY_CARD_NO", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "SICK_PHONE", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "SICK_ADDRESS", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "SICK_POSTALCODE", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "SICK_PROVINCE", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "SICK_CITY", xmlXel);

            SetSickInfoNewValue(dtSickInfo, "SICK_COUNTY", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "SICK_COUNTRY", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "SICK_VILLAGE", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "HOME_NUMBER", xmlXel);

            SetSickInfoNewValue(dtSickInfo, "SICK_HOUSEHOLD_PROVINCE", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "SICK_HOUSEHOLD_CITY", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "SICK_HOUSEHOLD_COUNTY", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "SICK_HOUSEHOLD_COUNTRY", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "SICK_HOUSEHOLD_VILLAGE", xmlXel);

            SetSickInfoNewValue(dtSickInfo, "HYGIENE_PROFESSION", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "EDUCATION", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "SICK_WORK_COMPANY", xmlXel);

            SetSickInfoNewValue(dtSickInfo, "COUNTRY", xmlXel);
            SetSickInfoNewValue(dtSickInfo, "NATION", xmlXel);

            DB db = new DB();
            // The modify operator and time are set even when no listed field changed. saveOperator
            // arrives as a double, converted from the caller's long.
            dtSickInfo.Rows[0]["modify_operator"] = saveOperator;
            dtSickInfo.Rows[0]["modify_time"] = utilityDAL.GetSysTime();
            db.UpdateDataTable(dtSickInfo);
         
            return 0;
        }

        /// <summary>
        /// 从XML文档中获取节点值
        /// </summary>
        /// <param name="xmlContent"></param>
        /// <param name="columnName"></param>
        /// <param name="nodeValue"></param>
        /// <returns></returns>
        private void SetSickInfoNewValue(DataTable dtSickInfo, string columnName, XElement xmlEle)
        {
           
            string nodeValue = string.Empty;

            // A missing node leaves the column as it was. A non-empty value for a column that
            // dtSickInfo lacks throws.
            if (GetColumnValueFromXml(xmlEle, columnName, ref nodeValue) < 0)
            {
                return;
            }

            if (!string.IsNullOrEmpty(nodeValue))
            {
                dtSickInfo.Rows[0][columnName] = nodeValue;
            }
        }

        /// <summary>
        /// 表示表单对应的表配置信息
        /// </summary>
        public class TableConfig
        {
            public string TableName
            {
                get;
                set;
            }

            public string TablePKName
            {
                get;
                set;
            }

            public TableConfig(string tableName, string tablePKName)
            {
                this.TableName = tableName;
                this.TablePKName = tablePKName;
            }
        }

        /// <summary>
        /// 获取表单对应的配置信息
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="list"></param>
        private void GetFormConfigInfo(long orgID,long formCode, ref IList<TableConfig> list)
        {
            // Appends to the caller's list without clearing it. Configuration rows are read in
            // order, so list order sets the save order and the first-table-wins rule when reading.
            FormCommonDAL formCommonDAL = new FormCommonDAL();

            DataTable dtFromConfig = formCommonDAL.GetFromConfigDictTableName(orgID,formCode);

            if (dtFromConfig.Rows.Count == 0)
            {
                return;
            }
            //支持多实体情况
            for (int i = 0; i < dtFromConfig.Rows.Count; i++)
            {
                // table_name and table_pk_name are semicolon lists paired by position. "A;B" with
                // "A_NO" gives (A, A_NO) and (B, id), because missing key entries fall back to
                // "id".
                string[] tableList = dtFromConfig.Rows[i]["table_name"].ToString().Split(';');
                string[] pkList = dtFromConfig.Rows[i]["table_pk_name"].ToString().Split(';');
                for (int j = 0; j < tableList.Length; j++)
                {
                    string tableName = tableList[j];
                    string pkName="id";//默认主键
                    if (pkList.Length > j)
                    {
                        if (pkList[j].IsNotNull())
                        {
                            pkName = pkList[j];
                        }
                    }
                    
                    TableConfig tableConfig = new TableConfig(tableName,pkName);
                    
                    list.Add(tableConfig);
                }

            }
        }

        /// <summary>
        /// 获取表单打印HTML代码
        /// </summary>
        /// <param name="orgID"></param>
        /// <param name="xml"></param>
        /// <param name="billName"></param>
        /// <param name="printHtml"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public int GetPrintHtml(long orgID, string xml, string billName, ref string printHtml, ref string errorMsg)
        {
            try
            {
                // Unlike the other print methods, the caller supplies the data XML here, and it
                // goes to the transform unchanged.
                Common.ServiceCommon.Utility utility = new Common.ServiceCommon.Utility();

                string formXsl = utility.GetBillXsl(orgID, billName);
                printHtml = utility.GetXslToHtml(formXsl, xml);
            }
            catch (Exception ex)
            {
                errorMsg = "获取表单打印信息时出错：" + ex.Message;

                return -1;
            }

            return 0;
        }

        /// <summary>
        /// 将Table行数据转成XML文档，如果多行则可设置Max参数，放几行数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="parentName"></param>
        /// <param name="isRemoveRoot"></param>
        /// <param name="Max"></param>
        /// <returns></returns>
        public string GetRowsXml(DataTable dt, string parentName, bool isRemoveRoot = true, int Max = -1)
        {
            // Each row becomes an element named parentName with one child per column. DateTime
            // values keep only the date, and DBNull becomes an empty string.
            XDocument xDoc = XDocument.Parse("<?xml version=\"1.0\" encoding=\"GB2312\"?><ROOT></ROOT>");

            if (dt.Rows.Count > 0)
            {
                int rowsCount = dt.Rows.Count;
                for (int rows = 0; rows < rowsCount; rows++)
                {
                    XElement row = new XElement(parentName, "");

                    foreach (var col in dt.Columns)
                    {
                        string colName = col.ToString();
                        string colValue = string.Empty;

                        var colVal = dt.Rows[rows][colName];//因为存在时间类型，故用变量colVal处理

                        if (colVal.GetType() == typeof(DateTime))
                        {
                            colValue = ((DateTime)dt.Rows[rows][colName]).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            colValue = colVal.ToString();
                        }

                        row.Add(new XElement(colName, colValue));
                    }

                    xDoc.Element("ROOT").Add(row);
                }
            }

            // Max pads with empty parentName elements up to Max in total. Two rows with Max 5 add
            // three empty ones. When rows already reach Max, the negative or zero count adds
            // nothing and no rows are cut.
            if (Max > 0)
            {
                int xmlCount = Max - dt.Rows.Count;

                for (int rows = 0; rows < xmlCount; rows++)
                {
                    XElement row = new XElement(parentName, "");
                    xDoc.Element("ROOT").Add(row);
                }
            }




            if (isRemoveRoot)
            {
                // Removing the ROOT tags as text leaves a fragment of sibling row elements with no
                // single root.
                return xDoc.ToString().Replace("<?xml version=\"1.0\" encoding=\"GB2312\"?>", "").Replace("<ROOT>", "").Replace("</ROOT>", "");
            }
            else
            {
                return xDoc.ToString();
            }
        }

        public DataTable GetFormPrintConfig(long orgID, long customCode, string computerName,ref string errorMsg)
        {
            // An empty computerName falls back to the upper-cased host name of the machine running
            // this code.
            if (string.IsNullOrEmpty(computerName))
            {
                computerName = System.Net.Dns.GetHostName().ToUpper(); 
            }
            try
            {
                FormCommonDAL dal = new FormCommonDAL();
                return dal.GetFormPrintConfig(orgID, customCode, computerName);
            } 
            catch(Exception ex)
            {
                errorMsg = "获取表单打印配置出错：" + ex.Message;
 
                // Errors return null and not an empty table, so callers must check for null before
                // reading rows.
                return null; 
            }
             
        }


        /// <summary>
        /// 设置单个表单打印配置
        /// </summary>
        /// <param name="orgID"></param>
        /// <param name="customCode"></param>
        /// <param name="computerName"></param>
        /// <param name="configXml"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public bool SetFormPrintConfig(long orgID, long customCode, string computerName, string configXml, ref string errorMsg)
        {
            //用当前计算机名避免为空
            if (string.IsNullOrEmpty(computerName))
            {
                computerName = System.Net.Dns.GetHostName().ToUpper();
            }

            // The same commit-or-rollback pattern as the form save. Success returns true, and any
            // exception rolls back and returns false.
            using (OracleConnection connection = OracleConnect.Connect())
            {
                OracleTransaction tran = connection.BeginTransaction();
                try
                {
                    CreateDBTransaction(connection, tran);
                    FormCommonDAL dal = new FormCommonDAL(); 
                    dal.SetFormPrintConfig(orgID, customCode, computerName, configXml); 
                    tran.Commit();
                    return true;
 
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    errorMsg = "打印配置保存失败:" + ex.Message;
                    return false;
                }
            }
        }



        /// <summary>
        /// 将Table行数据转成XML文档，结果为只有第一行数据
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public string GetOneRowXml(DataTable dt, bool isRemoveRoot=true)
        {
            // Only the first row is used, and extra rows are ignored. With no rows the result is
            // the bare ROOT, or an empty string once the root is removed.
            XDocument xDoc = XDocument.Parse("<?xml version=\"1.0\" encoding=\"GB2312\"?><ROOT></ROOT>");

            if (dt.Rows.Count > 0)
            {
                foreach (var col in dt.Columns)
                {
                    string colName = col.ToString();
                    string colValue = dt.Rows[0][colName].ToString();

                    var colVal = dt.Rows[0][colName];//因为存在时间类型，故用变量colVal处理

                    // DateTime values are cut to yyyy-MM-dd, as in GetRowsXml.
                    if (colVal.GetType() == typeof(DateTime))
                    {
                        colValue = ((DateTime)colVal).ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        colValue = colVal.ToString();
                    }
                       

                    xDoc.SetXElementValue(colName, colValue);
                }
            }

            if (isRemoveRoot)
            {
                return xDoc.ToString().Replace("<?xml version=\"1.0\" encoding=\"GB2312\"?>", "").Replace("<ROOT>", "").Replace("</ROOT>", "");
            }
            else
            {
                return xDoc.ToString();
            }
        }

        /// <summary>
        /// 获取产前筛查记录列表
        /// </summary>
        /// <param name="documentNO"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="totalCount"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public DataTable GetModifyDataLog(long documentNO, int start, int limit, ref int totalCount, ref string errorMsg)
        {
            try
            {
                FormCommonDAL formCommonDAL = new FormCommonDAL();
                // On error this returns null and totalCount is left as it was.
                return formCommonDAL.GetModifyDataLog(documentNO, start, limit, ref totalCount);
            }
            catch (Exception ex)
            {
                errorMsg = "获取产前筛查记录列表出错：" + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 获取修改记录的表单XML
        /// </summary>
        /// <param name="modify_log_no"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public string GetModifyFormXML(long modify_log_no, ref string errorMsg)
        {
            try
            {
                FormCommonDAL formCommonDAL = new FormCommonDAL();
                return formCommonDAL.GetModifyFormXML(modify_log_no);
            }
            catch (Exception ex)
            {
                errorMsg = "获取产前筛查记录列表出错：" + ex.Message;
                // An error returns an empty string. Callers see no XML rather than an exception.
                return "";
            }
        }

        /// <summary>
        /// 赋值DataTable一行的值根据XElement
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="dt"></param>
        /// <param name="dr"></param>
        public void SetRowValueByXml(XDocument doc, DataTable dt, ref DataRow dr)
        {
            // Only direct children of ROOT are read. Columns with no matching element keep their
            // current values, and a document without ROOT throws.
            var fields = doc.Element("ROOT").Elements();
            foreach (var field in fields)
            {
                string columnName = field.Name.ToString();
                //赋值对应列
                if (dt.Columns.Contains(columnName))
                {
                    if (field.Value.IsNotNull())
                    {
                        dr[columnName] = field.Value;
                    }
                    else
                    {
                        dr[columnName] = DBNull.Value;
                    }
                }

            }
        }

        /// <summary>
        /// 增加单项打印次数
        /// </summary>
        /// <param name="id"></param>
        /// <param name="tableName"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public int AddPrintCount(long id, string tableName, ref string errorMsg)
        {
            // Success returns 1 here, unlike the 0 used by the other int-returning methods in this
            // class. Failures roll back and return -1.
            using (OracleConnection connection = OracleConnect.Connect())
            {
                OracleTransaction tran = connection.BeginTransaction();
                try
                {
                    CreateDBTransaction(connection, tran);
                    FormCommonDAL dal = new FormCommonDAL();
                    dal.AddPrintCount(id, tableName);
                    tran.Commit();
                    return 1;

                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    errorMsg = "增加打印次数失败:" + ex.Message;
                    return -1;
                }
            }

        }

    }
}
