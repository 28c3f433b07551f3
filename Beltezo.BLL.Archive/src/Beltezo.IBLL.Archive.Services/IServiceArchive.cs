/*
 * Declares the archive service's contract. The archive tree and the paged lists come back as
 * DataTables. The basic archive and medical records travel as XML text, keyed by organisation,
 * resident and record number. Follow-up, mental follow-up and assessment records are saved from
 * DataTables. Keys that a save assigns come back either as the return value or through ref
 * parameters. ServiceHygiene.CheckIdentityCardNo calls the method of the same signature on
 * ServiceArchive.
 */
using System.Data;

namespace Beltezo.IBLL.Archive.Services
{
    /// <summary>The archive service: the archive tree and list, the basic archive and the records under it.</summary>
    public interface IServiceArchive
    {
        DataTable GetArchiveTreePList(string id);

        long GetSickArchiveKey(long sickId);

        /// <summary>
        /// totalCount is ref, so the page rows and the overall count come back from one call.
        /// </summary>
        DataTable GetArchivePList(long orgId, long sickId, int start, int limit, string condition, ref int totalCount);

        string GetSickArchiveXmlDoc(long orgId, long sickId, long archiveId, int deptCode, int staffCode);

        /// <summary>
        /// The signature matches IArchive.SaveSickArchiveXmlDoc; sickId and archiveId are ref so
        /// the save can hand back the keys it uses.
        /// </summary>
        void SaveSickArchiveXmlDoc(long orgId, string xml, int deptCode, int staffCode, ref long sickId, ref long archiveId);

        /// <summary>
        /// ServiceHygiene passes its sickID in, reads it back afterwards, ignores archiveID, and
        /// throws a BeltezoException whenever errorMsg returns non-empty.
        /// </summary>
        bool CheckIdentityCardNo(long orgID, string sickName, string identityCardNo, ref long sickID, ref long archiveID, ref string errorMsg);

        DataTable GetMedicalArchivePList(long orgId, long sickId);

        string GetSickMedicalXmlDoc(long orgId, long sickId, long medicalNo, int deptCode, int staffCode);

        void SaveSickMedicalXmlDoc(long orgId, long sickId, string xml, int deptCode, int staffCode, ref long medicalNo);

        void DeleteMedicalArchiveInfo(long medicalNo);

        DataTable GetFollowupArchivePList(long orgId, long sickId);

        DataTable GetFollowupArchiveInfo(long followupNo);

        void DeleteFollowupArchiveInfo(long followupNo);

        long SaveFollowupArchiveInfo(long orgId, long sickId, DataTable dtData, int saveOperator);

        DataTable GetMentalFollowupArchivePList(long orgId, long sickId);

        DataTable GetMentalFollowupArchiveInfo(long followupNo);

        void DeleteMentalFollowupArchiveInfo(long followupNo);

        long SaveMentalFollowupArchiveInfo(long orgId, long sickId, DataTable dtData, int saveOperator);

        DataTable GetRecipeArchivePList(long orgId, long sickId);

        DataTable GetRecipeArchivePRecord(long recipeNo);

        DataTable GetAssessArchivePList(long orgId, long sickId);

        DataTable GetAssessArchivePRecord(long assessNo);

        void DeleteAssessArchiveInfo(long assessNo);

        long SaveAssessArchiveInfo(long orgId, long sickId, DataTable dtData, int saveOperator);

        /// <summary>
        /// Both the table and its count travel by ref alongside the int result and errorMsg.
        /// </summary>
        int GetUploadArchiveList(int start, int limit, string condition, ref DataTable dt, ref int totalCount, ref string errorMsg);

        int UploadArchive(string sickList);
    }
}
