using System.Data;
using Beltezo.FrameWork.Database;

namespace Beltezo.DAL.Archive
{
    /// <summary>The archive as the clinic's HIS creates it for a registered resident.</summary>
    public class ArchiveWcHisDAL : DB
    {
        /// <summary>The resident's registration (SICK_NAME, IDENTITY_CARD_NO).</summary>
        public DataTable GetSickInfo(long orgID, long sickID)
        {
            return Select("SELECT SICK_NAME, IDENTITY_CARD_NO FROM zysick.sick_info_record WHERE SICK_ID = :sick_id", "sick_id", sickID);
        }

        /// <summary>Creates the resident's archive unless there is one already; the number of archives created.</summary>
        public int CreateSickArchiveInWcHis(long orgID, long staffCode, long sickID, string sickName, string identityCardNo)
        {
            return Execute("INSERT INTO zyhygiene.hygiene_sick_archive_record (ARCHIVE_ID, ORG_ID, SICK_ID, SICK_NAME, IDENTITY_CARD_NO, CREATE_OPERATOR, CREATE_TIME,"
                + " ARCHIVE_TIME, SICK_SEX, BIRTHDAY, ZONE_CODE)"
                + " SELECT SICK_DOCUMENT_NO_SEQ.NEXTVAL, :org_id, :sick_id, :sick_name, :identity_card_no, :staff_code, SYSDATE, SYSDATE, s.SICK_SEX, s.BIRTHDAY, s.SICK_VILLAGE"
                + " FROM zysick.sick_info_record s WHERE s.SICK_ID = :sick_id AND NOT EXISTS (SELECT 1 FROM zyhygiene.hygiene_sick_archive_record WHERE SICK_ID = :sick_id)",
                "org_id", orgID, "sick_id", sickID, "sick_name", sickName, "identity_card_no", identityCardNo, "staff_code", staffCode);
        }
    }
}
