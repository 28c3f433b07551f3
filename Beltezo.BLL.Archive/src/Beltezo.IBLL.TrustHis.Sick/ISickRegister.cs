using System.Data;

namespace Beltezo.IBLL.TrustHis.Sick
{
    /// <summary>The resident's registration (zysick.sick_info_record).</summary>
    public interface ISickRegister
    {
        /// <summary>The registration row of sickId; for sickId 0 or less, an empty table with its columns.</summary>
        DataTable GetSickRegisterInfo(long orgId, long sickId);

        /// <summary>Writes the table's rows back; a new row gets a new SICK_ID, given back through sickId.</summary>
        void SaveRegisterInfo(long orgId, DataTable dt, int deptCode, int staffCode, ref long sickId);
    }
}
