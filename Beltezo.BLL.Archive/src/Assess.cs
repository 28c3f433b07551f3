/*
 * Deletes and saves chronic-disease assessment records through SickAssessRecordDAL. Saving reads
 * the assessment number from the first row of the caller's table. It then updates the stored
 * record with that number, or inserts a new record under a sequence-generated number. Finally it
 * writes the table back through the DAL and returns the number that was used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Beltezo.BLL.Common.Utility;
using Beltezo.DAL.Archive;
using Beltezo.FrameWork;
using Beltezo.FrameWork.Database;
using Beltezo.IBLL.Archive;

namespace Beltezo.BLL.Archive
{
    /// <summary>
    /// 慢性病评估类
    /// </summary>
    public class Assess
    {
        /// <summary>
        /// 数据访问对象
        /// </summary>
        private SickAssessRecordDAL _myDAL = new SickAssessRecordDAL();

        /// <summary>
        /// 根据评估序号删除某条记录
        /// </summary>
        /// <param name="assessNo">评估序号</param>
        public void DeleteRecord(long assessNo)
        {
            _myDAL.DeleteRecord(assessNo);
        }

        /// <summary>
        /// 根据表修改记录信息保存
        /// </summary>
        /// <param name="orgId">机构id</param>
        /// <param name="sickId">病人编号</param>
        /// <param name="dtData">实体对象集合.</param>
        /// <param name="saveOperator">操作员</param>
        public long SaveAssessArchiveInfo(long orgId, long sickId, DataTable dtData, int saveOperator)
        {
            // An empty table throws before any database access, and only row 0 is read, so any
            // further rows are ignored.
            if (dtData.Rows.Count <= 0) throw new Exception("保存时传入的档案内容不能为空！");
            long assessNo = dtData.Rows[0]["ASSESS_NO"].To<long>();
            // The key column is removed from the caller's own table, which the caller still sees
            // after the call. The number is kept in assessNo instead.
            dtData.Columns.Remove("ASSESS_NO");
            //1. 根据参数取记录集
            DataTable dtResult = _myDAL.GetRecord(assessNo);
            //2. 根据取到的记录设置值
            DataRow row;
            // A single timestamp is taken, so on insert the create and modify times are equal.
            DateTime sysDate = Utility.GetSysTime();
            if (dtResult.Rows.Count <= 0)
            {
                //3. 如果未取到值, 则新增入记录信息
                row = dtResult.NewRow();
                dtResult.Rows.Add(row);

                // 设置评估序号 
                assessNo = Utility.GetSequenceNo("HYGIENE_SICK_MEDICAL_SEQ");
                row["ORG_ID"] = orgId;
                row["SICK_ID"] = sickId;
                row["ASSESS_NO"] = assessNo;
                row["CREATE_OPERATOR"] = saveOperator;
                row["CREATE_TIME"] = sysDate;
            }
            else
            {
                //4. 如果存在该条记录, 则修改
                row = dtResult.Rows[0];
            }
            row.SetMatchValue(dtData.Rows[0]);
            // These are set after the copy, so they always hold this save's operator and time
            // whatever dtData held.
            row["MODIFY_OPERATOR"] = saveOperator;
            row["MODIFY_TIME"] = sysDate;
            //5. 通过适配器回写数据库
            _myDAL.UpdateDataTable(dtResult);
            return assessNo;
        }

    }
}
