/*
 * Client-side wrapper for the hygiene service's archive calls: it fetches a paged archive list,
 * fetches one patient's archive as a DataSet, and passes a DataTable to the delete call. Each
 * method goes through ServiceProxy with IServiceHygiene and turns any exception from the call into
 * a client-side exception that keeps only the message.
 */
using System;
using Beltezo.Client.Proxy;
using Beltezo.Solsabex.Contract;
using System.Data;
using Beltezo.Common;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Client.Common;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    public class ArchiveOperate
    {
        /// <summary>
        /// 获取健康档案列表
        /// </summary>
        /// <param name="xmlCondition"></param>
        /// <param name="isNewQuery"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowsCount"></param>
        /// <param name="pageTotal"></param>
        /// <returns></returns>
        public DataTable GetArchivelist(string xmlCondition, bool isNewQuery, int pageIndex, int pageSize, ref int rowsCount, ref int pageTotal)
       {
            // A lambda cannot capture ref parameters, so the counts are copied into locals. The
            // service call fills those locals, and they are copied back only after the reply has
            // been parsed.
            int rowsCountTemp = rowsCount;
            int pageTotalTemp = pageTotal;
            string strTemp;
            DataSet dsTemp = new DataSet();
            try
            {
                // The list comes back as a string, not a DataSet. A failure here reaches the
                // caller as a ClientException with the original message.
                strTemp = ServiceProxy<IServiceHygiene, string>.Create(x => x.GetArchiveList(xmlCondition, isNewQuery, pageIndex, pageSize, ref rowsCountTemp, ref pageTotalTemp));
            }
            catch (Exception ex)
            {
                throw new ClientException(ex.Message);
            }
            // Parsing sits outside the try, so its errors are not wrapped. The parsed result must
            // hold at least one table for Tables[0].
            dsTemp = DataSetHelper.StringToDataSet(strTemp);
            // The caller's counts change only when the call and the parsing both succeed.
            rowsCount = rowsCountTemp;
            pageTotal = pageTotalTemp;
            return dsTemp.Tables[0];
        }

        /// <summary>
        /// 获取某病人档案信息
        /// </summary>
        /// <param name="sickID"></param>
        /// <returns></returns>
        public DataSet GetArchive(double sickID)
        {

            DataSet dt = new DataSet();

            try
            {
                // The logged-in staff code is sent together with the patient ID on every call.
                dt = ServiceProxy<IServiceHygiene, DataSet>.Create(x => x.GetArchiveBySick(sickID, GlobalClass.LoginStaffCode));              
            }
            catch (Exception ex)
            {
                throw new ClientException(ex.Message);
            }

            return dt;
        }

        /// <summary>
        /// 档案删除
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public int DeleteArchive(DataTable dt)
        {
            try
            {
              
                // ProblemFlowDetailFreeForm marks its row deleted before this call and accepts the
                // table's changes only after it returns.
                return ServiceProxy<IServiceHygiene, int>.Create(x => x.DeleteHealthArchive(dt));
               
            }
            catch (Exception ex)
            {
                
                // This path throws BeltezoException rather than ClientException, so callers
                // catching only ClientException will miss delete failures.
                throw new BeltezoException(ex.Message);
            }
        }
    }
}
