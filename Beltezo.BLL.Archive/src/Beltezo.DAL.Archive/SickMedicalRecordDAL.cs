/*
 * Lists a resident's health-check records through the ArchiveRecordDAL base, which the constructor
 * sets up with the medical record table and the columns MEDICAL_NO and MEDICAL_TIME.
 */
using System.Data;

namespace Beltezo.DAL.Archive
{
    /// <summary>Health-check (medical) records, the MedicalArchive form's table.</summary>
    public class SickMedicalRecordDAL : ArchiveRecordDAL
    {
        public SickMedicalRecordDAL() : base("zyhygiene.hygiene_sick_medical_record", "MEDICAL_NO", "MEDICAL_TIME")
        {
        }

        public DataTable GetMedicalArchivePList(long orgId, long sickId)
        {
            return GetList(sickId);
        }
    }
}
