/*
 * Wraps health-problem operations for callers. Follow-up plan defaults and saving are delegated to
 * HealthProblem and reported as 0 on success, or -1 with the exception message. The save runs in
 * its own Oracle transaction, which is committed or rolled back here. The problem tree is built
 * from node ids of the form Type_key: child nodes of a problem are created in memory, while root,
 * SOAP and flow children come from HealthProblemDAL.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using Beltezo.DAL.Archive;
using Beltezo.FrameWork;
using Beltezo.FrameWork.Database;
using Beltezo.IBLL.Archive.Services;

namespace Beltezo.BLL.Archive.Services
{
    /// <summary>
    ///     健康问题服务
    /// </summary>
    public class ServiceHealthProblem : ServiceBase, IServiceHealthProblem
    {
        /// <summary>
        ///     唯一数据访问对象
        /// </summary>
        private HealthProblemDAL _myDAL = new HealthProblemDAL();

        /// <summary>
        ///     完成就诊后获取随访计划默认数据
        /// </summary>
        /// <param name="orgID"></param>
        /// <param name="visitNo"></param>
        /// <param name="sickID"></param>
        /// <param name="staffCode"></param>
        /// <param name="followUpClass"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public int GetFollowUpDefaultValuesInFinishVisit(long orgID, long visitNo, long sickID, long staffCode,
            int followUpClass, ref DataTable dt, ref string errorMsg)
        {
            try
            {
                // Errors come back as -1 with errorMsg set instead of being thrown. The default
                // values arrive in dt through the ref parameter.
                var healthProblem = new HealthProblem();
                healthProblem.GetFollowUpDefaultValuesInFinishVisit(orgID, visitNo, sickID, staffCode, followUpClass, ref dt);
                return 0;
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return -1;
            }
        }

        /// <summary>
        ///     保存随访计划
        /// </summary>
        /// <param name="orgID"></param>
        /// <param name="sickID"></param>
        /// <param name="staffCode"></param>
        /// <param name="dtTemp"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public int SaveFollowUp(long orgID, long sickID, long staffCode, DataTable dtTemp, ref string errorMsg)
        {
            using (var conn = OracleConnect.Connect())
            {
                // Unlike the saves in ServiceArchive, a failure here is rolled back and reported
                // through errorMsg and -1 instead of being rethrown. The connection and
                // transaction are passed to CreateDBTransaction before HealthProblem runs.
                var trans = conn.BeginTransaction();
                try
                {
                    //创建数据库连接
                    CreateDBTransaction(conn, trans);

                    var healthProblem = new HealthProblem();
                    healthProblem.SaveFollowUp(orgID, sickID, staffCode, dtTemp);

                    trans.Commit();
                    return 0;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    errorMsg = ex.Message;
                    return -1;
                }
            }
        }

        /// <summary>
        ///     健康问题和SOAP树形结构获取
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataTable GetHealthProblemTreePList(string id)
        {
            // The id is split on '_' into a type and a key. An unknown type returns an empty table
            // with no columns.
            var supTemp = id.Split('_');
            var dt = new DataTable();
            var phID = 0L;

            var sType = supTemp[0];
            switch (sType)
            {
                case "Root":
                    // Root children are loaded only for a positive key; otherwise the empty table
                    // is returned.
                    phID = supTemp[1].To<long>();
                    if (phID > 0) dt = _myDAL.GetProblemTypeTreeNodeData(phID, id);
                    break;
                case "Problem":
                    // A Problem node's children are not read from the database; two fixed rows are
                    // built here instead. For "Problem_17" they are "Soap_17" and "Flow_17", both
                    // at level 2, not leaves, with upperid "Problem_17". Columns added without a
                    // type hold strings.
                    dt.Columns.Add("id");
                    dt.Columns.Add("level");
                    dt.Columns.Add("code");
                    dt.Columns.Add("expanded", typeof (bool));
                    dt.Columns.Add("text");
                    dt.Columns.Add("leaf", typeof (bool));
                    dt.Columns.Add("type");
                    dt.Columns.Add("upperid");

                    var dr = dt.NewRow();
                    // The id prefix routes the node back to this method: expanding "Soap_17"
                    // splits into type Soap and key 17 and reaches the Soap case below.
                    dr["id"] = "Soap_" + supTemp[1];
                    dr["level"] = 2;
                    dr["code"] = supTemp[1];
                    dr["expanded"] = false;
                    dr["text"] = "SOAP";
                    dr["leaf"] = false;
                    dr["type"] = "Soap";
                    dr["upperid"] = id;
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr["id"] = "Flow_" + supTemp[1];
                    dr["level"] = 2;
                    dr["code"] = supTemp[1];
                    dr["expanded"] = false;
                    dr["text"] = "病情流程";
                    dr["leaf"] = false;
                    dr["type"] = "Flow";
                    dr["upperid"] = id;
                    dt.Rows.Add(dr);
                    break;
                case "Soap":
                    // Soap and Flow keys go to the DAL without the positive-key check used for
                    // Root, together with the full node id.
                    dt = _myDAL.GetProblemSoapTreeNodeData(supTemp[1].To<long>(), id);
                    break;
                case "Flow":
                    dt = _myDAL.GetProblemFlowTreeNodeData(supTemp[1].To<long>(), id);
                    break;
                default:
                    break;
            }
            return dt;
        }
    }
}
