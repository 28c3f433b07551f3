using System.Data;
using Beltezo.DAL.Archive;
using Beltezo.FrameWork.Database;
using Beltezo.IBLL.Archive.Services;

namespace Beltezo.BLL.Archive.Services
{
    /// <summary>
    ///     档案服务——对外服务
    /// </summary>
    public class ServiceArchiveComposite : ServiceBase, IServiceArchiveComposite
    {
        /// <summary>
        /// Form name used by this service for resident archive input.
        /// </summary>
        private string _formName = "SickArchiveInput";

        /// <summary>
        ///     唯一数据访问对象
        /// </summary>
        private SickArchiveRecordDAL _myDAL = new SickArchiveRecordDAL();

        /// <summary>
        /// 产科管理-档案维护类型，0：复诊待完善，1：复诊完善档案，2：复诊随访），整合前的取数逻辑，直接读取就诊档案信息及对应的档案记录
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="visitOperator"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="condition"></param>
        /// <param name="totalCount"></param>
        public DataTable GetSickArchiveVisitList(long orgId, int visitOperator, int start, int limit, string condition,
            ref int totalCount)
        {
            // Passes straight to the DAL; visitOperator selects the list type: 0 visit to
            // complete, 1 completed archive, 2 visit follow-up.
            return _myDAL.GetSickArchiveVisitList(orgId, visitOperator, start, limit, condition, ref totalCount);
        }

        /// <summary>
        /// 获取病人的健康档案XML
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="sickId"></param>
        /// <param name="staffCode"></param>
        /// <param name="wcId"></param>
        /// <param name="isExists"></param>
        /// <returns></returns>
        public string GetSickArchiveXmlDoc(long orgId, long sickId, int staffCode, long wcId, ref bool isExists)
        {
            var service = new ServiceArchive();
            var archiveId = service.GetSickArchiveKey(sickId);
            isExists = archiveId > 0;
            return service.GetSickArchiveXmlDoc(orgId, sickId, archiveId, 0, staffCode);
        }
    }
}
