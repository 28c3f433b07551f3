/*
 * Deletes and saves mental-illness follow-up records through SickMentalFollowupRecordDAL. Saving
 * looks up the record by the FOLLOWUP_NO in the caller's first row and creates it with a new
 * sequence number when none matches. It then copies matching values, stamps the modifier and time,
 * writes back and returns the number in use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Beltezo.FrameWork.Database;
using Beltezo.FrameWork;
using Beltezo.DAL.Archive;
using Beltezo.BLL.Common.Utility;

namespace Beltezo.BLL.Archive
{
    public class Mental
    {
        /// <summary>
        /// 删除记录
        /// </summary>
        public void DeleteRecord(long followupNo)
        {
            _followupDAL.DeleteRecord(followupNo);
        }

        /// <summary>
        /// 保存档案中的精神疾病随访信息
        /// </summary>
        public Int64 SaveMentalFollowupArchiveInfo(Int64 orgId, Int64 sickId, DataTable dtData, Int32 saveOperator)
        {
            #region 参数检查
            if (!(dtData.Rows.Count > 0))
                throw new Exception("保存时传入的档案内容不能为空！");
            #endregion

            Int64 followupNo = dtData.Rows[0]["FOLLOWUP_NO"].To<Int64>();
            // This removes the column from the caller's own table, so the copy below gets no
            // FOLLOWUP_NO from dtData.
            dtData.Columns.Remove("FOLLOWUP_NO");

            // 查询并设置新值
            DataTable dtRecord = _followupDAL.GetRecord(followupNo);
            // A single timestamp serves as both creation and modification time, so a new record
            // gets equal values for the two.
            DateTime sysTime = Utility.GetSysTime();
            // When nothing matches, followupNo is replaced, so a number in dtData that matches no
            // record comes back as a different number.
            if (!(dtRecord.Rows.Count > 0))
            {
                DataRow row = dtRecord.NewRow();

                dtRecord.Rows.Add(row);
                followupNo = Utility.GetSequenceNo("HYGIENE_MENTAL_FOLLOWUP_NO_SEQ");

                row["ORG_ID"] = orgId;
                row["SICK_ID"] = sickId;
                row["FOLLOWUP_NO"] = followupNo;
                row["FOLLOWUP_STATUS"] = (int)FollowupStatus.EditOverdue;
                row["CREATE_OPERATOR"] = saveOperator;
                row["CREATE_TIME"] = sysTime;
            }
            DataRow rowRecord = dtRecord.Rows[0];

            // 将值复制给记录
            rowRecord.SetMatchValue(dtData.Rows[0]);
            rowRecord["MODIFY_OPERATOR"] = saveOperator;
            rowRecord["MODIFY_TIME"] = sysTime;
            _followupDAL.UpdateDataTable(dtRecord);

            return followupNo;
        }
        
        #region 私有字段
        SickMentalFollowupRecordDAL _followupDAL = new SickMentalFollowupRecordDAL();
        #endregion
    }
}
