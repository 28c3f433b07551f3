using System.Data;

namespace Beltezo.IBLL.Archive.Services
{
    /// <summary>The archive service as the visit screens call it.</summary>
    public interface IServiceArchiveComposite
    {
        DataTable GetSickArchiveVisitList(long orgId, int visitOperator, int start, int limit, string condition, ref int totalCount);

        string GetSickArchiveXmlDoc(long orgId, long sickId, int staffCode, long wcId, ref bool isExists);
    }
}
