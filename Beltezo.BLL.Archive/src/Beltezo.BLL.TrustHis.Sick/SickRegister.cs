/*
 * Reads and saves a resident's registration row; each new row gets a SICK_ID from the SICK_ID_SEQ
 * sequence, its creator and the system time before the table is written back.
 */
using System;
using System.Data;
using Beltezo.BLL.Common.Utility;
using Beltezo.FrameWork.Database;
using Beltezo.IBLL.TrustHis.Sick;

namespace Beltezo.BLL.TrustHis.Sick
{
    /// <summary>The resident's registration, one row of zysick.sick_info_record per resident.</summary>
    public class SickRegister : ISickRegister
    {
        private readonly DB _db = new DB();

        public DataTable GetSickRegisterInfo(long orgId, long sickId)
        {
            return _db.GetTable("zysick.sick_info_record", "SICK_ID = :sick_id", "sick_id", sickId);
        }

        public void SaveRegisterInfo(long orgId, DataTable dt, int deptCode, int staffCode, ref long sickId)
        {
            foreach (DataRow row in dt.Rows)
            {
                // Only added rows are stamped, so modified rows keep their id and creator.
                if (row.RowState != DataRowState.Added) continue;
                // With several added rows, sickId ends up holding the last one's id.
                sickId = Utility.GetSequenceNo("SICK_ID_SEQ");
                row["SICK_ID"] = sickId;
                row["CREATE_OPERATOR"] = staffCode;
                row["CREATE_TIME"] = Utility.GetSysTime();
            }
            _db.UpdateDataTable(dt);
        }
    }
}
