/*
 * Re-uploads pending medical records on demand. It reads the records awaiting upload and runs an
 * ArchiveUpload for each row in turn, all inside one Oracle transaction. It returns 0 after the
 * commit, or -1 with the exception message after a rollback.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using Beltezo.DAL.Archive;
using Beltezo.FrameWork.Database;

namespace Beltezo.BLL.Archive.Services
{
    /// <summary>
    /// 档案补记录上传服务-窗口服务提供方
    /// </summary>
    public class ServiceUploadArchive : ServiceBase
    {
        /// <summary>
        /// 手工补传住院记录上传
        /// </summary>
        /// <returns></returns>
        public int ResetUpLoadSickMedicalAll(ref string errorMsg)
        {
            using (var conn = OracleConnect.Connect())
            {
                var trans = conn.BeginTransaction();
                try
                {
                    //创建数据库连接
                    CreateDBTransaction(conn, trans);

                    var dal = new ArchiveUploadDAL();
                    var dt1 = dal.GetMedicalUploadRecord();
                    foreach (DataRow drRow in dt1.Rows)
                    {
                        // Rows are processed in order, and the first failure ends the loop, rolls
                        // back and skips every later row.
                        var upload = new ArchiveUpload(drRow);
                        upload.UpLoadMedicalData();
                    }

                    trans.Commit();

                    return 0;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    errorMsg = ex.Message;
                    return -1;
                }
            }
        }

    }
}
