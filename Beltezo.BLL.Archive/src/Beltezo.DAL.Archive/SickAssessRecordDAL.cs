/*
 * Serves assessment records through the ArchiveRecordDAL base, which the constructor sets up with
 * the assessment table and the columns ASSESS_NO and ASSESS_TIME; both methods hand their key
 * straight to it.
 */
using System.Data;

namespace Beltezo.DAL.Archive
{
    /// <summary>Assessments (the elderly self-care assessment and the like).</summary>
    public class SickAssessRecordDAL : ArchiveRecordDAL
    {
        public SickAssessRecordDAL() : base("zyhygiene.hygiene_sick_assess_record", "ASSESS_NO", "ASSESS_TIME")
        {
        }

        public DataTable GetAssessArchivePList(long orgId, long sickId)
        {
            return GetList(sickId);
        }

        public DataTable GetAssessArchivePRecord(long assessNo)
        {
            return GetRecord(assessNo);
        }
    }
}
