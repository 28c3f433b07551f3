using System.Data;

namespace Beltezo.IBLL.Archive.Services
{
    /// <summary>Health problems and the chronic-disease follow-up made when a visit is finished.</summary>
    public interface IServiceHealthProblem
    {
        int GetFollowUpDefaultValuesInFinishVisit(long orgID, long visitNo, long sickID, long staffCode, int followUpClass, ref DataTable dt, ref string errorMsg);
        int SaveFollowUp(long orgID, long sickID, long staffCode, DataTable dtTemp, ref string errorMsg);
        DataTable GetHealthProblemTreePList(string id);
    }
}
