using System.Data.OracleClient;
using Beltezo.FrameWork.Database;

namespace Beltezo.DAL.Archive
{
    /// <summary>Writes the upload log, on the connection and transaction it is given.</summary>
    public class ArchiveUploadLogDAL : DB
    {
        public ArchiveUploadLogDAL(OracleConnection conn, OracleTransaction trans)
        {
            DBConnection = conn;
            DBTransaction = trans;
        }

        /// <summary>One log row, at the database time: uploadType 1 archive, 2 health check; uploadStatus 0 failed, 1 succeeded.</summary>
        public int SetUploadLog(long orgID, long sickID, long uploadType, long uploadStatus, long operatorID, string msg, string remark)
        {
            return Execute("INSERT INTO zyhygiene.hygiene_upload_log (LOG_ID, ORG_ID, SICK_ID, UPLOAD_TYPE, UPLOAD_STATUS, OPERATOR_ID, UPLOAD_TIME,"
                + " UPLOAD_MSG, REMARK) VALUES (zyhygiene.HYGIENE_UPLOAD_LOG_SEQ.NEXTVAL, :org_id, :sick_id, :upload_type, :upload_status,"
                + " :operator_id, SYSDATE, :msg, :remark)", "org_id", orgID, "sick_id", sickID, "upload_type", uploadType,
                "upload_status", uploadStatus, "operator_id", operatorID, "msg", msg, "remark", remark);
        }
    }
}
