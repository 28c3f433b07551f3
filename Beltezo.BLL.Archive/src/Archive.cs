/*
 * Creates and saves resident health archives for patients. AutoCreateArchive builds an archive
 * from stored patient data inside one Oracle transaction. SaveSickArchiveXmlDoc takes a ROOT XML
 * document and checks it for a duplicate name and identity card pair. It fills in an archive code
 * if one is missing, saves the patient registration row, and then stores the XML as a
 * "BasicArchive" form under the patient ID that the registration returns. Archive codes come
 * either from a remote web service or from a local database sequence, depending on an organization
 * parameter.
 */
using System;
using System.Data.OracleClient;
using Beltezo.FrameWork.Database;
using Beltezo.DAL.Archive;
using System.Data;
using Beltezo.IBLL.Archive;
using System.Xml.Linq;
using Beltezo.IBLL.Form;
using Beltezo.IBLL.TrustHis.Sick;
using Beltezo.FrameWork.ContainerFactory;
using Beltezo.FrameWork.WebService;
using Beltezo.BLL.Common.Utility;
using Microsoft.Practices.Unity;

namespace Beltezo.BLL.Archive
{
    public class Archive : IArchive
    {
        /// <summary>
        /// 初始化表单BLL接口
        /// </summary>
        private IFormHelper _formHelper = ContainerFactory.GetContainer().Resolve<IFormHelper>();
        private SickArchiveRecordDAL _myDAL = new SickArchiveRecordDAL();

        /// <summary>
        /// 自动建立档案
        /// </summary>
        public int AutoCreateArchive(long orgID, long sickID, long staffCode)
        {
            using(OracleConnection conn = OracleConnect.Connect())
            {
                // The DAL below gets both the connection and this transaction, so its read and its
                // create run in the same unit of work.
                OracleTransaction trans = conn.BeginTransaction();
                try
                {
                    ArchiveWcHisDAL wcHisDao = new ArchiveWcHisDAL();
                    wcHisDao.DBConnection = conn;
                    wcHisDao.DBTransaction = trans;
                    
                    DataTable sickInfoDt = wcHisDao.GetSickInfo(orgID, sickID);

                    //姓名和身份证都不为空则建立档案
                    if ((sickInfoDt.Rows[0]["SICK_NAME"].IsNull()) || (sickInfoDt.Rows[0]["IDENTITY_CARD_NO"].IsNull()))
                    {
                        return 0;
                    }
                    else {
                        wcHisDao.CreateSickArchiveInWcHis(orgID, staffCode, sickID, sickInfoDt.Rows[0]["SICK_NAME"].ToString(), sickInfoDt.Rows[0]["IDENTITY_CARD_NO"].ToString());
                    }

                    trans.Commit();
                    return 0;
                }
                catch (Exception)
                {
                    // Any failure in the read, the create or the commit is rolled back and
                    // reported as -1 instead of being thrown.
                    trans.Rollback();
                    return -1;
                }
            }
        }

        /// <summary>
        /// 保存个人基本档案XML文档
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="xml"></param>
        /// <param name="deptCode"></param>
        /// <param name="sickId"></param>
        public void SaveSickArchiveXmlDoc(long orgId, string xml, int deptCode, int staffCode, ref long sickId, ref long archiveId)
        {
            if (xml.IsNull()) throw new Exception("传入的基本档案XML内容不能为空！");

            // ROOT must contain SICK_NAME, IDENTITY_CARD_NO, ARCHIVE_CODE and ZONE_CODE, because
            // these are dereferenced without a null check.
            XDocument doc = XDocument.Parse(xml);

            string sickName = doc.Element("ROOT").Element("SICK_NAME").Value;
            string idCardNo = doc.Element("ROOT").Element("IDENTITY_CARD_NO").Value;
            // The current sickId is passed along with the name and card number; any returned row
            // aborts the save before anything is written.
            DataTable checkDt = _myDAL.CheckIdentityCardNo(orgId, sickName, idCardNo, sickId);
            if (checkDt.Rows.Count > 0)
            {
                throw new Exception("存在相同姓名和身份证的档案！");
            }
            ISickRegister sickRegisterBll = ContainerFactory.GetContainer().Resolve<ISickRegister>();
            XElement node = null;
            
            string archiveCode = doc.Element("ROOT").Element("ARCHIVE_CODE").Value;
            string zoneCode = doc.Element("ROOT").Element("ZONE_CODE").Value;
            if (archiveCode.IsNull())
            {
                archiveCode = GetSickArchiveCode(orgId, zoneCode);
                // The generated code is written back into the document, so the form content saved
                // at the end carries it.
                doc.Element("ROOT").Element("ARCHIVE_CODE").SetValue(archiveCode);
            }
            DataTable sickRegisterDt = sickRegisterBll.GetSickRegisterInfo(orgId, sickId);

            DataRow sickRegisterDr = null;
            //新增登记时
            if (sickId <= 0)
            {
                sickRegisterDr = sickRegisterDt.NewRow();
                sickRegisterDr["SICK_STATUS"] = 1;

                //存在社保卡号时默认为 社保卡类型，并且不可以录入
                node = doc.Element("ROOT").Element("INSUR_CARD_NO");
                // An insurance card number makes the new row card type 4 with rate type 2, while
                // its absence gives rate type 1.
                if ((node != null) && (node.Value.IsNotNull()))
                {
                    sickRegisterDr["CARD_NO"] = node.Value;
                    sickRegisterDr["CARD_TYPE"] = 4;
                    sickRegisterDr["RATE_TYPE"] = 2;
                }
                else
                {
                    sickRegisterDr["RATE_TYPE"] = 1;
                }
                sickRegisterDt.Rows.Add(sickRegisterDr);
            }
            else {
                sickRegisterDr = sickRegisterDt.Rows[0];
            }
            //如果不是社保类型则设置默认值
            if (sickRegisterDr["RATE_TYPE"].To<int>() != 2 && sickRegisterDr.RowState == DataRowState.Added)
            {
                node = doc.Element("ROOT").Element("SICK_NAME");
                if (node != null) sickRegisterDr["SICK_NAME"] = node.Value;

                node = doc.Element("ROOT").Element("SICK_SEX");
                if (node != null) sickRegisterDr["SICK_SEX"] = node.Value;

                node = doc.Element("ROOT").Element("BIRTHDAY");
                if (node != null) sickRegisterDr["BIRTHDAY"] = node.Value;

                node = doc.Element("ROOT").Element("IDENTITY_CARD_NO");
                if (node != null) sickRegisterDr["IDENTITY_CARD_NO"] = node.Value;

            }

            // Address, phone, work company and nation are copied for both new and existing rows
            // whenever the element is present.
            node = doc.Element("ROOT").Element("HOME_ADDRESS");
            if (node != null) sickRegisterDr["SICK_ADDRESS"] = node.Value;

            node = doc.Element("ROOT").Element("HOME_PHONE");
            if (node != null) sickRegisterDr["SICK_PHONE"] = node.Value;

            node = doc.Element("ROOT").Element("SICK_WORK_COMPANY");
            if (node != null) sickRegisterDr["SICK_WORK_COMPANY"] = node.Value;

            node = doc.Element("ROOT").Element("NATIONAL");
            if (node != null) sickRegisterDr["NATION"] = node.Value;

            //婚姻状态编码转换
            node = doc.Element("ROOT").Element("MARRIAGE");
            if (node != null)
            { 
                // The incoming codes 1–4 become 10–40 and 5 becomes 90; any other value leaves
                // MARITAL_STATE unchanged.
                switch(node.Value)
                {
                    case "1":
                        sickRegisterDr["MARITAL_STATE"] = 10;
                        break;

                    case "2":
                        sickRegisterDr["MARITAL_STATE"] = 20;
                        break;

                    case "3":
                        sickRegisterDr["MARITAL_STATE"] = 30;
                        break;

                    case "4":
                        sickRegisterDr["MARITAL_STATE"] = 40;
                        break;

                    case "5":
                        sickRegisterDr["MARITAL_STATE"] = 90;
                        break;
                }
            }
            //保存个人登记息
            Beltezo.IBLL.TrustHis.Sick.ISickRegister sickRegisterDac = ContainerFactory.GetContainer().Resolve<Beltezo.IBLL.TrustHis.Sick.ISickRegister>();
            // sickId is passed by ref and is used next as the form's owner, so registration must
            // be saved before the form.
            sickRegisterDac.SaveRegisterInfo(orgId, sickRegisterDt, deptCode, staffCode, ref sickId);

            string formCode = "BasicArchive";
            string docContent = doc.ToString(SaveOptions.None);
            this._formHelper.SaveFormInfo(orgId, sickId, formCode, docContent, staffCode, ref archiveId);
        }
        /// <summary>
        /// 获取居民健康档案编号
        /// </summary>
        /// <returns></returns>
        internal string GetSickArchiveCode(long orgId, string zoneCode)
        {
            string archiveCode = String.Empty;
            string strIsEqual = Utility.GetParameterValue(orgId, "hygiene_health_archive_no");
            // A parameter value of exactly "1" selects the web service; anything else, including a
            // missing value, uses the local sequence.
            if (strIsEqual == "1")
            {
                archiveCode = GetSickArchiveCodeServer(orgId, zoneCode);
            }
            else 
            {
                archiveCode = GetSickArchiveCodeLocal(zoneCode);
            }
            return archiveCode;
        
        }
        /// <summary>
        /// 获取居民健康档案编号（服务器）
        /// </summary>
        /// <param name="zoneCode"></param>
        /// <returns></returns>
        private string GetSickArchiveCodeServer(long orgId, string zoneCode)
        {
            string archiveCode = string.Empty;
            //服务器IP 
            string strServerIP = Utility.GetParameterValue(orgId, "hygiene_server_ip");
            try
            {
                object[] param = new object[] { zoneCode };
                // The service address is built from the organization's configured server IP.
                InvokeWebservice webService = new InvokeWebservice("http://" + strServerIP + "/WCHISWebService/WCHISService.asmx", "WCHISService", "WCHISService");
                archiveCode = webService.GetWebserviceMethodData<string>("GetDistrictSequenceCode", param);
            }
            catch (Exception ex)
            {
                // Call failures are rethrown with the organization ID and zone code added, and the
                // inner exception's message is kept only as text.
                throw new Exception("获取居民健康档案编号出错：[机构ID：" + orgId.ToString() + " 居委会: " + zoneCode + "] " + ex.Message);
            }
            //返回的值以error打头则表示报错
            if (archiveCode.StartsWith("error"))
            {
                throw new Exception(archiveCode + "[机构ID：" + orgId.ToString() + " 居委会: " + zoneCode + "]");
            }
            else 
            {
                return archiveCode;
            }

        }
        /// <summary>
        /// 获取居民健康档案编号（本地）
        /// </summary>
        /// <param name="zoneCode"></param>
        /// <returns></returns>
        private string GetSickArchiveCodeLocal(string zoneCode)
        {
            // Each call consumes one value from the database sequence, even when the resulting
            // code then overflows and is rejected.
            long flowNo = Utility.GetSequenceNo("HYGIENE_SICK_ARCHIVE_NO_SEQ");
            //拼接流水号
            string archiveCode = zoneCode + flowNo.ToString();
            int totalLen = 17;
            if (archiveCode.Length <= totalLen)
            {
                //截取相应的零叠加流水号
                string prefix = new String('0', totalLen);
                // The zone code and the number are zero-padded to 17 characters. For example, zone
                // "1234567890" and number 42 give 12 characters, so 5 zeros are inserted:
                // "1234567890" + "00000" + "42". At exactly 17 characters, no zeros are added.
                archiveCode = zoneCode + prefix.Substring(0, totalLen - archiveCode.Length) + flowNo.ToString();
            }
            else
            {
                // A zone code and sequence number longer than 17 characters together cannot be
                // padded, so generation fails.
                throw new Exception("获取居民档案编号溢出，请与系统管理员联系！");
            }
            return archiveCode;
        }
    }
}
