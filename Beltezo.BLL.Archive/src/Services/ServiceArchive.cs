/*
 * Exposes the health-archive operations. It builds lazy-loaded tree nodes for a patient's archive.
 * It reads and writes the basic archive and outpatient forms through the form helper. It lists
 * follow-up, mental follow-up, recipe and assessment records, and saves or deletes all of these
 * except recipes through their own classes. Read methods call a data access object directly. Every
 * write opens an Oracle connection, begins a transaction, passes both to CreateDBTransaction and
 * runs its work, then commits, or rolls back and rethrows on any exception. After a basic archive
 * save commits, an ArchiveUpload is started for that patient, and UploadArchive starts a batch
 * upload for a list of patients.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using System.Xml.Linq;
using Microsoft.Practices.Unity;
using Beltezo.BLL.Common;
using Beltezo.BLL.Common.Utility;
using Beltezo.DAL.Archive;
using Beltezo.FrameWork;
using Beltezo.FrameWork.ContainerFactory;
using Beltezo.FrameWork.Database;
using Beltezo.FrameWork.Extension;
using Beltezo.IBLL.Archive.Services;
using Beltezo.IBLL.Form;

namespace Beltezo.BLL.Archive.Services
{
    /// <summary>
    ///     档案服务——对外服务
    /// </summary>
    public class ServiceArchive : ServiceBase, IServiceArchive
    {
        /// <summary>
        /// Resolved from the container once per ServiceArchive instance. Both form-reading methods
        /// and SaveSickMedicalXmlDoc go through it.
        /// </summary>
        private IFormHelper _formHelper = ContainerFactory.GetContainer().Resolve<IFormHelper>();
        /// <summary>
        /// Used by GetArchiveTreePList for every tree-node query. GetSickArchiveXmlDoc creates its
        /// own ArchiveCommonDAL instead of using this field.
        /// </summary>
        private ArchiveCommonDAL _commonDAL = new ArchiveCommonDAL();

        /// <summary>
        ///     家医档案数结构填充
        /// </summary>
        /// <returns></returns>
        public DataTable GetArchiveTreePList(string id)
        {
            // Stays an empty table with no columns when the node type is unknown or its key is not
            // positive. The caller then gets no child nodes rather than an error.
            var dt = new DataTable();
            // A node id has the form Type_payload, and only the first two pieces are read. An id
            // with no underscore makes supTemp1[1] throw. For example "Medical_42" gives type
            // Medical and payload 42.
            var supTemp1 = id.Split('_');

            var sType = supTemp1[0];
            var supTemp = supTemp1[1];
            var nID = 0L;

            switch (sType)
            {
                case "Root":
                    // A Root payload holds two numbers separated by a semicolon: the first is the
                    // key passed to the query, and the second only decides whether the query runs.
                    // For "Root_15;3", nID is 15 and, because 3 > 0, the children are loaded;
                    // "Root_15;0" returns the empty table.
                    var tempId = supTemp.Split(';');
                    nID = tempId[0].To<long>();
                    if (tempId[1].To<long>() > 0) dt = _commonDAL.GetArchiveTreeChildrenNodes(nID, id);
                    break;
                case "Medical":
                    // This and every later node type carries a single numeric key and loads
                    // children only when that key is positive. The full node id is passed to the
                    // DAL along with the key.
                    nID = supTemp.To<long>();
                    if (nID > 0) dt = _commonDAL.GetMedicalTreeChildrenNodes(nID, id);
                    break;
                case "Problem":
                    nID = supTemp.To<long>();
                    if (nID > 0) dt = _commonDAL.GetProblemTreeChildrenNodes(nID, id);
                    break;
                case "ChroFollowup":
                    nID = supTemp.To<long>();
                    if (nID > 0) dt = _commonDAL.GetChroFollowupTreeChildrenNodes(nID, id);
                    break;
                case "Mental":
                    nID = supTemp.To<long>();
                    if (nID > 0) dt = _commonDAL.GetMentalTreeChildrenNodes(nID, id);
                    break;
                case "Recipe":
                    nID = supTemp.To<long>();
                    if (nID > 0) dt = _commonDAL.GetRecipeTreeChildrenNodes(nID, id);
                    break;
                case "Assess":
                    nID = supTemp.To<long>();
                    if (nID > 0) dt = _commonDAL.GetAssessTreeChildrenNodes(nID, id);
                    break;
                case "MentalFollowup":
                    nID = supTemp.To<long>();
                    if (nID > 0) dt = _commonDAL.GetMentalFollowupTreeChildrenNodes(nID, id);
                    break;
                default:
                    break;
            }

            return dt;
        }

        /// <summary>
        ///     根据SickID获得档案主键ID
        /// </summary>
        /// <param name="sickId"></param>
        /// <returns></returns>
        public long GetSickArchiveKey(long sickId)
        {
            // Each call creates a fresh SickArchiveRecordDAL. ServiceArchiveComposite treats a
            // returned value above zero as an existing archive and passes it on as archiveId.
            return new SickArchiveRecordDAL().GetSickArchiveKey(sickId);
        }

        /// <summary>
        ///     得到健康档案信息
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="sickId"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="condition"></param>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        public DataTable GetArchivePList(long orgId, long sickId, int start, int limit, string condition,
            ref int totalCount)
        {
            //档案库管理模0：市内共享；1：医疗机构独立管理，2：大健康管理
            var mode =
                Utility.GetParameterValue(orgId, "hygiene_archive_manage_mode").To<int>();
            // The management mode is read for the organisation on every call and forwarded with
            // the paging arguments. totalCount is filled by the DAL through the ref parameter.
            return new SickArchiveRecordDAL().GetPList(orgId, sickId, mode, start, limit, condition, ref totalCount);
        }

        /// <summary>
        ///     获取基本档案信息
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="sickId"></param>
        /// <param name="archiveId"></param>
        /// <param name="deptCode"></param>
        /// <param name="staffCode"></param>
        /// <returns></returns>
        public string GetSickArchiveXmlDoc(long orgId, long sickId, long archiveId, int deptCode, int staffCode)
        {
            // An existing archive (archiveId > 0) is loaded as saved. Otherwise a default form is
            // built and prefilled from the patient record, or, when the patient has no record,
            // from the organisation's zone.
            var strResult = string.Empty;
            var formName = "BasicArchive"; //动态表单名称
            if (archiveId > 0)
            {
                strResult = _formHelper.GetFormInfo(orgId, sickId, archiveId, formName, deptCode, staffCode);
            }
            else
            {
                var myDal = new ArchiveCommonDAL();

                // The default form text is parsed and edited below, so it has to be well-formed
                // XML with a ROOT element.
                strResult = _formHelper.GetFormDefaultInfo(orgId, sickId, formName, deptCode, staffCode);
                // Only the first returned row is used for prefilling; further rows are ignored.
                var dt = myDal.GetSickInfo(sickId);
                var xDoc = XDocument.Parse(strResult);
                if (dt.Rows.Count > 0)
                {
                    //SICK_ID,	SICK_NAME,	SICK_SEX,	IDENTITY_CARD_NO,INSUR_CARD_NO,	BIRTHDAY, SICK_NATION_CODE,	MARITAL_STATE,GRADE_EDUCATION,	HYGIENE_PROFESSION,	SICK_VILLAGE,	SICK_ADDRESS, SICK_PHONE,SICK_WORK_COMPANY,	LINKMAN_NAME, 	LINKMAN_PHONE   
                    xDoc.Element("ROOT").SetElementValue("ORG_ID", orgId);
                    // SetElementValue adds the element when the default form lacks it and replaces
                    // its value otherwise, so the form need not predefine these fields.
                    xDoc.Element("ROOT").SetElementValue("SICK_ID", sickId);
                    xDoc.Element("ROOT").SetElementValue("CREATE_OPERATOR", staffCode);

                    // Plain text columns are written through ToString, so a database null becomes
                    // empty text instead of being skipped. The columns guarded by IsNotNull below
                    // are left out of the form entirely when null.
                    xDoc.Element("ROOT").SetElementValue("SICK_NAME", dt.Rows[0]["SICK_NAME"].ToString());
                    if (dt.Rows[0]["SICK_SEX"].IsNotNull())
                        xDoc.Element("ROOT").SetElementValue("SICK_SEX", dt.Rows[0]["SICK_SEX"].To<int>());
                    if (dt.Rows[0]["SICK_VILLAGE"].IsNotNull())
                    {
                        // The ZONE_CODE element must be written before its NAME attribute is set,
                        // because the next line looks up Element("ZONE_CODE") and that lookup
                        // would be null if the element did not exist.
                        xDoc.Element("ROOT").SetElementValue("ZONE_CODE", dt.Rows[0]["SICK_VILLAGE"].ToString());
                        xDoc.Element("ROOT").Element("ZONE_CODE").SetAttributeValue("NAME",
                            DictCache.GetDictNameValue("ZONE_DICT", dt.Rows[0]["SICK_VILLAGE"].ToString()));
                    }
                    xDoc.Element("ROOT").SetElementValue("IDENTITY_CARD_NO", dt.Rows[0]["IDENTITY_CARD_NO"].ToString());
                    xDoc.Element("ROOT").SetElementValue("INSUR_CARD_NO", dt.Rows[0]["INSUR_CARD_NO"].ToString());
                    xDoc.Element("ROOT").SetElementValue("BIRTHDAY",
                        dt.Rows[0]["BIRTHDAY"].To<DateTime>().ToDateString());
                    xDoc.Element("ROOT").SetElementValue("SICK_WORK_COMPANY", dt.Rows[0]["SICK_WORK_COMPANY"].ToString());
                    // Several patient columns land under different form element names: SICK_PHONE
                    // becomes HOME_PHONE, LINKMAN_NAME becomes LINKMAN, LINKMAN_PHONE becomes
                    // LINKPHONE and SICK_ADDRESS becomes HOME_ADDRESS.
                    xDoc.Element("ROOT").SetElementValue("HOME_PHONE", dt.Rows[0]["SICK_PHONE"].ToString());
                    xDoc.Element("ROOT").SetElementValue("LINKMAN", dt.Rows[0]["LINKMAN_NAME"].ToString());
                    xDoc.Element("ROOT").SetElementValue("LINKPHONE", dt.Rows[0]["LINKMAN_PHONE"].ToString());
                    xDoc.Element("ROOT").SetElementValue("HOME_ADDRESS", dt.Rows[0]["SICK_ADDRESS"].ToString());
                    if (dt.Rows[0]["NATION"].IsNotNull())
                    {
                        // The same order as for ZONE_CODE applies here: the NATIONAL element is
                        // created first so its NAME attribute can be attached from NATION_DICT.
                        xDoc.Element("ROOT").SetElementValue("NATIONAL", dt.Rows[0]["NATION"].To<int>());
                        xDoc.Element("ROOT").Element("NATIONAL").SetAttributeValue("NAME",
                            DictCache.GetDictNameValue("NATION_DICT", dt.Rows[0]["NATION"].ToString()));
                    }
                    if (dt.Rows[0]["MARITAL_STATE"].IsNotNull())
                        xDoc.Element("ROOT").SetElementValue("MARRIAGE", dt.Rows[0]["MARITAL_STATE"].To<int>());
                    // The patient's profession code is translated into the form's occupation code:
                    // 4 and 7 give 1, 3 gives 2, 5 gives 3, 8 gives 4, 6 gives 7, and any other
                    // value falls to 8.
                    switch (dt.Rows[0]["HYGIENE_PROFESSION"].To<int>())
                    {
                        case 4:
                        case 7:
                            //在职职业	公务员
                            xDoc.Element("ROOT").SetElementValue("OCCUPATION", 1);
                            break;
                        case 3:
                            //在职职业	事业单位人员
                            xDoc.Element("ROOT").SetElementValue("OCCUPATION", 2);
                            break;
                        case 5:
                            //在职职业	企业职工
                            xDoc.Element("ROOT").SetElementValue("OCCUPATION", 3);
                            break;
                        case 8:
                            //在职职业	教师
                            xDoc.Element("ROOT").SetElementValue("OCCUPATION", 4);
                            break;
                        case 6:
                            //在职职业	农民
                            xDoc.Element("ROOT").SetElementValue("OCCUPATION", 7);
                            break;
                        default:
                            //在职职业	其他劳动者
                            xDoc.Element("ROOT").SetElementValue("OCCUPATION", 8);
                            break;
                    }
                    // SaveOptions.None serialises the edited document with indentation; this
                    // string replaces the unfilled default form as the result.
                    strResult = xDoc.ToString(SaveOptions.None);
                }
                else
                {
                    // With no patient row, only HOME_ADDRESS is prefilled. It is built from the
                    // names of the organisation's zone and each of its parent zones, highest level
                    // first.
                    var regionParentTree = string.Empty;
                    var regionParentTree1 = string.Empty;
                    var regionParentTree2 = string.Empty;
                    var regionParentTree3 = string.Empty;
                    var regionParentTree4 = string.Empty;

                    // The zone code is shortened step by step from 10 to 8 to 6 digits, and within
                    // 6 digits the trailing pairs are zeroed; a name is looked up at each level.
                    // For "1234567890" the lookups are 1234567890, 12345678, 123456, 123400 and
                    // 120000, and the address joins those names in reverse order. A code of any
                    // other length gets no lookups.
                    var zoneCode = myDal.GetOrgArchiveZoneCode(orgId);
                    if (zoneCode.Length == 10)
                    {
                        regionParentTree4 = DictCache.GetDictNameValue("ZONE_DICT", zoneCode);
                        zoneCode = zoneCode.Substring(0, 8);
                    }
                    if (zoneCode.Length == 8)
                    {
                        regionParentTree3 = DictCache.GetDictNameValue("ZONE_DICT", zoneCode);
                        zoneCode = zoneCode.Substring(0, 6);
                    }
                    if (zoneCode.Length == 6)
                    {
                        // A 6-digit code whose last pair is already 00 skips this level; the
                        // middle pair is treated the same way. So 123400 starts at the middle
                        // check, and 120000 yields only the top-level name.
                        if (zoneCode.Substring(4, 2) != "00")
                        {
                            regionParentTree2 = DictCache.GetDictNameValue("ZONE_DICT", zoneCode);
                            zoneCode = zoneCode.Substring(0, 4) + "00";
                        }

                        if (zoneCode.Substring(2, 2) != "00")
                        {
                            regionParentTree1 = DictCache.GetDictNameValue("ZONE_DICT", zoneCode);
                            zoneCode = zoneCode.Substring(0, 2) + "0000";
                        }

                        // The top-level lookup is skipped when the first pair is 00.
                        if (zoneCode.Substring(0, 2) != "00")
                        {
                            regionParentTree = DictCache.GetDictNameValue("ZONE_DICT", zoneCode);
                        }
                    }

                    // Levels that were skipped add nothing, so the address is just the names
                    // found, joined without separators.
                    xDoc.Element("ROOT")
                        .SetElementValue("HOME_ADDRESS",
                            regionParentTree + regionParentTree1 + regionParentTree2 + regionParentTree3 +
                            regionParentTree4);
                    strResult = xDoc.ToString(SaveOptions.None);
                }
            }
            return strResult;
        }


        /// <summary>
        ///  保存居民健康档案信息
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="xml"></param>
        /// <param name="deptCode"></param>
        /// <param name="staffCode"></param>
        /// <param name="sickId"></param>
        /// <param name="archiveId"></param>
        /// <returns></returns>
        public void SaveSickArchiveXmlDoc(long orgId, string xml, int deptCode, int staffCode, ref long sickId, ref long archiveId)
        {
            // The using block disposes the connection whether the save commits or fails.
            using (var conn = OracleConnect.Connect())
            {
                // The transaction is begun on this connection and passed with it to
                // CreateDBTransaction before the save is started.
                var trans = conn.BeginTransaction();
                try
                {
                    //创建数据库连接
                    CreateDBTransaction(conn, trans);

                    var archive = new Archive();
                    // sickId and archiveId are passed by reference, so the save can hand back new
                    // keys, for example for a patient saved for the first time.
                    archive.SaveSickArchiveXmlDoc(orgId, xml, deptCode, staffCode, ref sickId, ref archiveId);

                    trans.Commit();

                    //家医档案提交成功后，异步上传家医档案数据及住院、门诊、体检、免疫等数据
                    var upload = new ArchiveUpload(sickId, orgId, staffCode, "");
                    upload.UpLoad_Thread();

                }
                catch (Exception ex)
                {
                    // Any failure rolls the transaction back and rethrows to the caller; nothing
                    // is swallowed here.
                    trans.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        ///  验证是否存在居民健康档案身份证信息
        /// </summary>
        /// <param name="orgID"></param>
        /// <param name="sickName"></param>
        /// <param name="identityCardNo"></param>
        /// <param name="sickID"></param>
        /// <param name="archiveID"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public bool CheckIdentityCardNo(long orgID, string sickName, string identityCardNo, ref long sickID,
            ref long archiveID, ref string errorMsg)
        {
            try
            {
                var dal = new SickArchiveRecordDAL();
                // The query also receives the current sickID. The result is read in one of two
                // ways, depending on whether an existing patient or a new one is being checked.
                var dt = dal.CheckIdentityCardNo(orgID, sickName, identityCardNo, sickID);
                // For an existing patient, true means another patient holds the same data: either
                // more than one row, or a single row whose sick_id differs. A single row with the
                // same sick_id, or no row at all, returns false.
                if (sickID > 0)
                {
                    if (dt.Rows.Count > 1)
                        return true;
                    if (dt.Rows.Count == 1)
                    {
                        if (sickID != dt.Rows[0]["sick_id"].To<long>())
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // For a new patient (sickID <= 0), any match returns true and gives back the
                    // first row's SICK_ID and ARCHIVE_ID through the ref parameters.
                    if (dt.Rows.Count > 0)
                    {
                        sickID = dt.Rows[0]["SICK_ID"].To<long>();
                        archiveID = dt.Rows[0]["ARCHIVE_ID"].To<long>();
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                // Errors also return false. So false means no match only when errorMsg was not
                // set, and errorMsg is never cleared on the other paths.
                errorMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 获得居民健康档案门诊就诊档案信息列表
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="sickId"></param>
        /// <returns></returns>
        public DataTable GetMedicalArchivePList(long orgId, long sickId)
        {
            return new SickMedicalRecordDAL().GetMedicalArchivePList(orgId, sickId);
        }

        /// <summary>
        /// 获得门诊就诊档案信息
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="sickId"></param>
        /// <param name="medicalNo"></param>
        /// <param name="deptCode"></param>
        /// <param name="staffCode"></param>
        /// <returns></returns>
        public string GetSickMedicalXmlDoc(long orgId, long sickId, long medicalNo, int deptCode, int staffCode)
        {
            var strResult = string.Empty;
            var formName = "MedicalArchive"; //动态表单名称
            // A positive medicalNo loads the saved outpatient form. Otherwise the blank default
            // form is returned as is, with none of the prefilling done for the basic archive.
            if (medicalNo > 0)
                strResult = _formHelper.GetFormInfo(orgId, sickId, medicalNo, formName, deptCode, staffCode);
            else
                strResult = _formHelper.GetFormDefaultInfo(orgId, sickId, formName, deptCode, staffCode);
            return strResult;
        }

        /// <summary>
        /// 保存门诊就诊档案信息
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="sickId"></param>
        /// <param name="xml"></param>
        /// <param name="deptCode"></param>
        /// <param name="staffCode"></param>
        /// <param name="medicalNo"></param>
        /// <returns></returns>
        public void SaveSickMedicalXmlDoc(long orgId, long sickId, string xml, int deptCode, int staffCode, ref long medicalNo)
        {
            using (var conn = OracleConnect.Connect())
            {
                var trans = conn.BeginTransaction();
                try
                {
                    //创建数据库连接
                    CreateDBTransaction(conn, trans);
                    // This check runs inside the try, so an empty document also rolls back the
                    // transaction that was just begun before the exception reaches the caller.
                    if (xml.IsNull()) throw new Exception("传入的基本档案XML内容不能为空！");
                    var xDoc = XDocument.Parse(xml);
                    // Any MEDICAL_NO element is removed from the submitted document before saving.
                    // The record number is then carried only by medicalNo, which SaveFormInfo
                    // receives by reference.
                    if (xDoc.Element("ROOT").Element("MEDICAL_NO") != null) xDoc.Element("ROOT").Element("MEDICAL_NO").Remove();
                    var strResult = xDoc.ToString(SaveOptions.None);
                    //link XML Document and DB Info
                    var formName = "MedicalArchive"; //动态表单名称
                    _formHelper.SaveFormInfo(orgId, sickId, formName, strResult, staffCode, ref medicalNo);

                    trans.Commit();
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 删除门诊就诊档案信息
        /// </summary>
        /// <param name="medicalNo"></param>
        /// <returns></returns>
        public void DeleteMedicalArchiveInfo(long medicalNo)
        {
            using (var conn = OracleConnect.Connect())
            {
                var trans = conn.BeginTransaction();
                try
                {
                    //创建数据库连接
                    CreateDBTransaction(conn, trans);

                    // Deletion is delegated to Medical inside the same connect, begin,
                    // CreateDBTransaction and commit sequence used by every write here; a failure
                    // rolls back and rethrows.
                    var medicalExtern = new Medical();
                    medicalExtern.DeleteRecord(medicalNo);

                    trans.Commit();
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 获得健康档案家服务项目列表
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="sickId"></param>
        /// <returns></returns>
        public DataTable GetFollowupArchivePList(long orgId, long sickId)
        {
            return new SickFollowupRecordDAL().GetFollowupArchivePList(orgId, sickId);
        }

        /// <summary>
        /// 获得健康档案家服务项目信息
        /// </summary>
        /// <param name="followupNo"></param>
        /// <returns></returns>
        public DataTable GetFollowupArchiveInfo(long followupNo)
        {
            return new SickFollowupRecordDAL().GetRecord(followupNo);
        }

        /// <summary>
        /// 删除健康档案家服务项目
        /// </summary>
        /// <param name="followupNo"></param>
        public void DeleteFollowupArchiveInfo(long followupNo)
        {
            using (var conn = OracleConnect.Connect())
            {
                var trans = conn.BeginTransaction();
                try
                {
                    //创建数据库连接
                    CreateDBTransaction(conn, trans);

                    // ChroFollowup handles both deleting and saving these service items.
                    var followupExtern = new ChroFollowup();
                    followupExtern.DeleteRecord(followupNo);

                    trans.Commit();
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 保存健康档案家服务项目
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="sickId"></param>
        /// <param name="dtData"></param>
        /// <param name="saveOperator"></param>
        /// <returns></returns>
        public long SaveFollowupArchiveInfo(long orgId, long sickId, DataTable dtData, int saveOperator)
        {
            using (var conn = OracleConnect.Connect())
            {
                var trans = conn.BeginTransaction();
                try
                {
                    //创建数据库连接
                    CreateDBTransaction(conn, trans);

                    var followupExtern = new ChroFollowup();
                    // The id from ChroFollowup is returned only after Commit succeeds. On failure
                    // the rollback runs and the exception propagates, so no id is returned.
                    var result = followupExtern.SaveFollowupArchiveInfo(orgId, sickId, dtData, saveOperator);

                    trans.Commit();

                    return result;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 获得健康档案精神病随访列表
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="sickId"></param>
        /// <returns></returns>
        public DataTable GetMentalFollowupArchivePList(long orgId, long sickId)
        {
            return new SickMentalFollowupRecordDAL().GetMentalFollowupArchivePList(orgId, sickId);
        }

        /// <summary>
        /// 获得健康档案精神病随访信息
        /// </summary>
        /// <param name="followupNo"></param>
        /// <returns></returns>
        public DataTable GetMentalFollowupArchiveInfo(long followupNo)
        {
            return new SickMentalFollowupRecordDAL().GetRecord(followupNo);
        }

        /// <summary>
        /// 删除健康档案精神病随访信息
        /// </summary>
        /// <param name="followupNo"></param>
        public void DeleteMentalFollowupArchiveInfo(long followupNo)
        {
            using (var conn = OracleConnect.Connect())
            {
                var trans = conn.BeginTransaction();
                try
                {
                    //创建数据库连接
                    CreateDBTransaction(conn, trans);

                    // Mental handles both deleting and saving mental follow-up records, inside
                    // this method's transaction.
                    var mentalExtern = new Mental();
                    mentalExtern.DeleteRecord(followupNo);

                    trans.Commit();
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 保存健康档案精神病随访信息
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="sickId"></param>
        /// <param name="dtData"></param>
        /// <param name="saveOperator"></param>
        /// <returns></returns>
        public long SaveMentalFollowupArchiveInfo(long orgId, long sickId, DataTable dtData, int saveOperator)
        {
            using (var conn = OracleConnect.Connect())
            {
                var trans = conn.BeginTransaction();
                try
                {
                    //创建数据库连接
                    CreateDBTransaction(conn, trans);

                    var mentalExtern = new Mental();
                    // As with the other saves, the new id is returned only once Commit has
                    // succeeded.
                    var result = mentalExtern.SaveMentalFollowupArchiveInfo(orgId, sickId, dtData, saveOperator);

                    trans.Commit();

                    return result;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 获得健康档案处方类信息列表
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="sickId"></param>
        /// <returns></returns>
        public DataTable GetRecipeArchivePList(long orgId, long sickId)
        {
            // Recipe records are only read in this class; it offers no save or delete for them.
            return new ArchiveCommonDAL().GetRecipeArchivePList(orgId, sickId);
        }

        /// <summary>
        /// 获得健康档案处方类信息明细
        /// </summary>
        /// <param name="recipeNo"></param>
        /// <returns></returns>
        public DataTable GetRecipeArchivePRecord(long recipeNo)
        {
            return new ArchiveCommonDAL().GetRecipeArchivePRecord(recipeNo);
        }

        /// <summary>
        /// 获得健康档案评估类信息列表
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="sickId"></param>
        /// <returns></returns>
        public DataTable GetAssessArchivePList(long orgId, long sickId)
        {
            return new SickAssessRecordDAL().GetAssessArchivePList(orgId, sickId);
        }

        /// <summary>
        /// 获得健康档案评估类信息明细
        /// </summary>
        /// <param name="assessNo"></param>
        /// <returns></returns>
        public DataTable GetAssessArchivePRecord(long assessNo)
        {
            return new SickAssessRecordDAL().GetAssessArchivePRecord(assessNo);
        }

        /// <summary>
        /// Deletes an assessment record through Assess inside its own transaction, rolling back and
        /// rethrowing on failure.
        /// </summary>
        public void DeleteAssessArchiveInfo(long assessNo)
        {
            using (var conn = OracleConnect.Connect())
            {
                var trans = conn.BeginTransaction();
                try
                {
                    //创建数据库连接
                    CreateDBTransaction(conn, trans);

                    var assessExtern = new Assess();
                    assessExtern.DeleteRecord(assessNo);

                    trans.Commit();
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="sickId"></param>
        /// <param name="dtData"></param>
        /// <param name="saveOperator"></param>
        /// <returns></returns>
        public long SaveAssessArchiveInfo(long orgId, long sickId, DataTable dtData, int saveOperator)
        {
            using (var conn = OracleConnect.Connect())
            {
                var trans = conn.BeginTransaction();
                try
                {
                    //创建数据库连接
                    CreateDBTransaction(conn, trans);

                    var assessExtern = new Assess();
                    // The id from Assess is returned only after the commit succeeds.
                    var result = assessExtern.SaveAssessArchiveInfo(orgId, sickId, dtData, saveOperator);

                    trans.Commit();

                    return result;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 获取档案数据上传列表
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="condition"></param>
        /// <param name="totalCount"></param>
        /// <param name="dt"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public int GetUploadArchiveList(int start, int limit, string condition, ref DataTable dt, ref int totalCount,
            ref string errorMsg)
        {
            // Returns 0 with dt and totalCount filled, or -1 with the exception message in
            // errorMsg. On failure dt keeps whatever the caller passed in.
            try
            {
                var dal = new ArchiveUploadDAL();
                dt = dal.GetUploadList(start, limit, condition, ref totalCount);

                return 0;
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// 批量上传档案数据
        /// </summary>
        /// <param name="sickList"></param>
        /// <returns></returns>
        public int UploadArchive(string sickList)
        {
            // The sick list string is passed unchanged to ArchiveUploadAll, and the upload is
            // started. The method returns 0 whenever Upload_Thread returns without throwing; no
            // result of the upload itself is checked.
            var upload = new ArchiveUploadAll(sickList);
            upload.Upload_Thread();

            return 0;
        }
    }
}
