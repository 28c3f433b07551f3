/*
 * Service facade for chronic-disease upload management that maps every call to a return code. It
 * returns 1 on success; on an exception it returns -1 and puts the message in errorMsg. Read
 * methods create a new ChroUpLoadManageDAL and return its table through dtResult. The two write
 * methods open an Oracle connection, begin a transaction and register it with the ServiceBase base
 * through CreateDBTransaction. They then make DAL calls per problem id and either commit the whole
 * batch or roll it back in the catch.
 */
using System;
using System.Data;
using Beltezo.FrameWork.Database;
using Beltezo.DAL.Archive;
using System.Data.OracleClient;

namespace Beltezo.BLL.Archive
{
    /// <summary>
    /// 慢病上传管理
    /// </summary>
    public class ChroUpLoadManage : ServiceBase, Beltezo.IBLL.Archive.IChroUpLoadManage
    {
        #region IChroUpLoadManage 成员

        /// <summary>
        /// 获取慢病管理列表信息
        /// </summary>
        /// <param name="orgId">机构id</param>
        /// <param name="sickId">病人编号</param>
        /// <param name="start">当前页</param>
        /// <param name="limit">显示条数</param>
        /// <param name="condition">查询条件</param>
        /// <param name="dtResult">返回list</param>
        /// <param name="totalCount">总条数</param>
        /// <param name="errorMsg">异常信息</param>
        /// <returns>int</returns>
        public int GetChroUpLoadListInfo(long orgId, long sickId, int start, int limit, string condition, ref DataTable dtResult, ref int totalCount, ref string errorMsg)
        {
            // On failure, dtResult is not assigned here and keeps the value the caller passed in.
            try
            {
                dtResult = new ChroUpLoadManageDAL().GetChroUpLoadListInfo(orgId, sickId, start, limit, condition, ref totalCount);
                return 1;
            }
            catch (Exception e)
            {
                errorMsg = e.Message;
                return -1;
            }
        }

        /// <summary>
        /// 更新管理状态
        /// </summary>
        /// <param name="staffCode">医生id</param>
        /// <param name="manageStatus">管理状态</param>
        /// <param name="problemIds">问题编号数组</param>
        /// <param name="errorMsg">异常信息</param>
        /// <returns>int</returns>
        public int UpdateManageStatus(long staffCode, long manageStatus, long[] problemIds, ref string errorMsg)
        {
            using (OracleConnection conn = OracleConnect.Connect())
            {
                // The transaction begins outside the try, so a failure to begin propagates as an
                // exception rather than returning -1. The using block disposes the connection on
                // every path.
                OracleTransaction trans = conn.BeginTransaction();
                try
                {
                    // Registration happens before the loop; the DAL calls below take no connection
                    // or transaction argument.
                    CreateDBTransaction(conn, trans);
                    // An empty array commits an empty transaction and returns 1. A null array
                    // throws inside the try, so it is rolled back and returns -1.
                    foreach (long problemId in problemIds)
                    {
                        new ChroUpLoadManageDAL().UpdateManageStatus(staffCode, problemId, manageStatus);
                    }
                    trans.Commit();
                    return 1;
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    errorMsg = e.Message;
                    return -1;
                }
            }
        }

        /// <summary>
        /// 上传慢病
        /// </summary>
        /// <param name="orgId">机构id</param>
        /// <param name="staffCode">医生id</param>
        /// <param name="problemIds">问题编号数组</param>
        /// <param name="respDoctor">责任医生姓名</param>
        /// <param name="errorMsg">异常信息</param>
        /// <returns>int</returns>
        public int UpLoadChroList(long orgId, long staffCode, long[] problemIds, string respDoctor, ref string errorMsg)
        {
            // A single DAL instance serves the whole loop here, whereas UpdateManageStatus creates
            // a new one for each id.
            ChroUpLoadManageDAL dal = new ChroUpLoadManageDAL();
            using (OracleConnection conn = OracleConnect.Connect())
            {
                OracleTransaction trans = conn.BeginTransaction();
                try
                {
                    CreateDBTransaction(conn, trans);
                    foreach (long problemId in problemIds)
                    {
                        // Reset to 0 for each problem so that a value from the previous iteration
                        // is never passed on if GetSickId leaves it unchanged.
                        long sickId = 0;
                        dal.GetSickId(orgId, staffCode, problemId, ref sickId);
                        // The sick id fetched just above is passed on, so the lookup must run
                        // before the update for the same problem.
                        dal.UpdateChroInfo(orgId, staffCode, problemId, sickId, respDoctor);
                    }
                    // The commit is reached only after every problem id is processed; the first
                    // failure skips the remaining ids and goes to the rollback.
                    trans.Commit();
                    return 1;
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    errorMsg = e.Message;
                    return -1;
                }
            }
        }

        /// <summary>
        /// 随访
        /// </summary>
        /// <param name="sickId">病人编号</param>
        /// <param name="followupClass">随访类别</param>
        /// <param name="dtResult">返回list</param>
        /// <param name="errorMsg">异常信息</param>
        /// <returns>int</returns>
        public int GetFollowUpList(long sickId, long followupClass, ref DataTable dtResult, ref string errorMsg)
        {
            try
            {
                // followupClass is passed through unchecked, and the DAL decides which follow-ups
                // match.
                dtResult = new ChroUpLoadManageDAL().GetFollowUpList(sickId, followupClass);
                return 1;
            }
            catch (Exception e)
            {
                errorMsg = e.Message;
                return -1;
            }
        }

        /// <summary>
        /// 获取慢病统计
        /// </summary>
        /// <param name="orgId">机构id</param>
        /// <param name="dtResult">返回list</param>                
        /// <param name="errorMsg">异常信息</param>
        /// <returns>int</returns>
        public int GetChroManageCount(long orgId, ref DataTable dtResult, ref string errorMsg)
        {
            try
            {
                // On failure, errorMsg gets only the exception message, with no prefix.
                dtResult = new ChroUpLoadManageDAL().GetChroManageCount(orgId);
                return 1;
            }
            catch (Exception e)
            {
                errorMsg = e.Message;
                return -1;
            }
        }

        /// <summary>
        /// 获取个人病情
        /// </summary>      
        /// <param name="problemId">问题编号</param>
        /// <param name="dtResult">返回list</param>                
        /// <returns>int</returns>
        public int GetPersonalDiagInfo(long problemId, ref DataTable dtResult, ref string errorMsg)
        {
            try
            {
                dtResult = new ChroUpLoadManageDAL().GetPersonalDiagInfo(problemId);
                return 1;
            }
            catch (Exception e)
            {
                // Unlike most methods here, the message is prefixed, so callers see the prefix
                // text followed directly by the exception message.
                errorMsg = "获取诊断信息失败" + e.Message;
                return -1;
            }
        }

        /// <summary>
        /// 获取用药列表
        /// </summary>      
        /// <param name="problemId">问题编号</param>
        /// <param name="visitNo">就诊流水号</param>
        /// <param name="dtResult">返回list</param>                
        /// <returns>int</returns>
        public int GetDrugList(long problemId, string visitNo, ref DataTable dtResult, ref string errorMsg)
        {
            try
            {
                dtResult = new ChroUpLoadManageDAL().GetDrugList(problemId, visitNo);
                return 1;
            }
            catch (Exception e)
            {
                // The message is prefixed here as well, with no separator before the exception
                // message.
                errorMsg = "获取用药信息失败" + e.Message;
                return -1;
            }
        }

        /// <summary>
        ///  查询机构已纳入或者未纳入慢病
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="cardNo"></param>
        /// <param name="chroType">1纳入2未纳入</param>
        /// <param name="dtResult"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public int GetFyExistsChro(long orgId, string cardNo, string chroType, ref DataTable dtResult, ref string errorMsg)
        {
            try
            {
                // chroType is forwarded as a string without checking that it is one of the
                // documented values "1" or "2".
                dtResult = new ChroUpLoadManageDAL().GetFyExistsChro(orgId, cardNo, chroType);
                return 1;
            }
            catch (Exception e)
            {
                errorMsg = e.Message;
                return -1;
            }
        }

        #endregion
    }
}
