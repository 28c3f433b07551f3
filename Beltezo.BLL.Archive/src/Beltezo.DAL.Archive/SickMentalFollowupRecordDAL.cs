/*
 * Lists a resident's mental-illness follow-ups through the ArchiveRecordDAL base, set up with the
 * mental follow-up table and the same FOLLOWUP_NO and FOLLOWUP_TIME column names.
 */
using System.Data;

namespace Beltezo.DAL.Archive
{
    /// <summary>Mental-illness follow-ups.</summary>
    public class SickMentalFollowupRecordDAL : ArchiveRecordDAL
    {
        public SickMentalFollowupRecordDAL() : base("zyhygiene.hygiene_mental_followup_record", "FOLLOWUP_NO", "FOLLOWUP_TIME")
        {
        }

        public DataTable GetMentalFollowupArchivePList(long orgId, long sickId)
        {
            return GetList(sickId);
        }
    }
}
