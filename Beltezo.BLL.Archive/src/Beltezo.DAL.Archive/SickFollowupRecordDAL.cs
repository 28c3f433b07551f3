/*
 * Lists a resident's chronic-disease follow-ups through the ArchiveRecordDAL base, set up with the
 * follow-up table and the columns FOLLOWUP_NO and FOLLOWUP_TIME.
 */
using System.Data;

namespace Beltezo.DAL.Archive
{
    /// <summary>Chronic-disease follow-ups.</summary>
    public class SickFollowupRecordDAL : ArchiveRecordDAL
    {
        public SickFollowupRecordDAL() : base("zyhygiene.hygiene_sick_followup_record", "FOLLOWUP_NO", "FOLLOWUP_TIME")
        {
        }

        public DataTable GetFollowupArchivePList(long orgId, long sickId)
        {
            return GetList(sickId);
        }
    }
}
