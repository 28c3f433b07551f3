/*
 * Deletes a medical record by its number, passing the call straight to SickMedicalRecordDAL with
 * no checks of its own.
 */
using Beltezo.DAL.Archive;
using Beltezo.DAL.Common;
using Beltezo.FrameWork;
using Beltezo.FrameWork.XML;
using Beltezo.BLL.Common.Utility;
 

namespace Beltezo.BLL.Archive
{
    public class Medical
    {
        /// <summary>
        /// 删除记录
        /// </summary>
        public void DeleteRecord(long medicalNo)
        {
            _myDAL.DeleteRecord(medicalNo);
        }

        private SickMedicalRecordDAL _myDAL = new SickMedicalRecordDAL();
    }
}
