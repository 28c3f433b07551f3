/*
 * Declares chronic-disease operations that report through an int status and hand their data back
 * through ref parameters. They cover paged problem lists, status changes and uploads over arrays
 * of problem ids, follow-up, diagnosis and drug lists, and per-organisation counts.
 */
using System.Data;

namespace Beltezo.IBLL.Archive
{
    /// <summary>Chronic-disease management; each member returns 1 on success and -1 with errorMsg on failure.</summary>
    public interface IChroUpLoadManage
    {
        int GetChroUpLoadListInfo(long orgId, long sickId, int start, int limit, string condition, ref DataTable dtResult, ref int totalCount, ref string errorMsg);
        int UpdateManageStatus(long staffCode, long manageStatus, long[] problemIds, ref string errorMsg);
        int UpLoadChroList(long orgId, long staffCode, long[] problemIds, string respDoctor, ref string errorMsg);
        int GetFollowUpList(long sickId, long followupClass, ref DataTable dtResult, ref string errorMsg);
        int GetChroManageCount(long orgId, ref DataTable dtResult, ref string errorMsg);
        int GetPersonalDiagInfo(long problemId, ref DataTable dtResult, ref string errorMsg);
        /// <summary>
        /// visitNo is text here, unlike the long visit numbers elsewhere in these contracts.
        /// </summary>
        int GetDrugList(long problemId, string visitNo, ref DataTable dtResult, ref string errorMsg);
        int GetFyExistsChro(long orgId, string cardNo, string chroType, ref DataTable dtResult, ref string errorMsg);
    }
}
