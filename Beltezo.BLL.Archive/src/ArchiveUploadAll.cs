/*
 * Runs an archive upload for each record the data layer returns for the stored sick list, either
 * on the caller's thread or on a new thread. Upload reuses a single ArchiveUpload instance and
 * refills its ids from each row before calling UpLoad. Any exception ends the remaining uploads
 * and is not reported to the caller.
 */
using System;
using System.Data;
using System.Threading;
using Beltezo.BLL.Common.Utility;
using Beltezo.DAL.Archive;
using Beltezo.FrameWork;


namespace Beltezo.BLL.Archive
{
    public class ArchiveUploadAll
    {
        public string _sickList;

        public ArchiveUploadAll(string sickList)
        {
            this._sickList = sickList;
        }

        public void Upload_Thread()
        {
            // The thread is started and never joined, so Upload_Thread returns before any upload
            // finishes.
            Thread thd = new Thread(new ThreadStart(Upload));
            thd.Start();
        }

        public void Upload()
        {
            try
            {
                ArchiveUploadDAL uploadDAL = new ArchiveUploadDAL();
                DataTable table = uploadDAL.GetArchiveUploadRecord(_sickList);
                // Each loop pass overwrites all three fields below, so no row's values carry over
                // to the next upload.
                ArchiveUpload archiveUpload = new ArchiveUpload();
                foreach (DataRow row in table.Rows)
                {
                    archiveUpload._sick_id = row["SICK_ID"].To<long>();
                    archiveUpload._org_id = row["ORG_ID"].To<long>();
                    archiveUpload._operator_id = row["MODIFY_OPERATOR"].To<long>();
                    archiveUpload.UpLoad();
                }

            }
            catch (Exception)
            {

            }
        }
    }
}
