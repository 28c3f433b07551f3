namespace Beltezo.IBLL.Archive
{
    /// <summary>The resident's basic archive: its save and its automatic creation.</summary>
    public interface IArchive
    {
        int AutoCreateArchive(long orgID, long sickID, long staffCode);

        void SaveSickArchiveXmlDoc(long orgId, string xml, int deptCode, int staffCode, ref long sickId, ref long archiveId);
    }
}
