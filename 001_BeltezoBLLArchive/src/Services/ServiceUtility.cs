using System;
using System.Data;
using Beltezo.BLL.Common.Utility;
using Beltezo.FrameWork.Database;

namespace Beltezo.BLL.Archive.Services
{
    /// <summary>
    ///     客户端公用服务
    /// </summary>
    public class ServiceUtility : ServiceBase
    {
        private DB _db = new DB();

        /// <summary>
        ///     数据库时间
        /// </summary>
        public DateTime GetSysTime()
        {
            return Utility.GetSysTime();
        }

        /// <summary>
        ///     表或视图中满足条件（sqlAdd，可带 order by）的一页记录；pageIndex 从 1 起
        /// </summary>
        public DataTable GetDBTableDataByPageNew(string tableName, string sqlAdd, int pageIndex, int pageSize, ref int pageCount, ref int rowsCount)
        {
            var sql = "SELECT * FROM " + tableName + " WHERE 1 = 1 " + sqlAdd;
            rowsCount = _db.Select<int>("SELECT COUNT(*) FROM (" + sql + ") t");
            pageCount = pageSize > 0 ? (rowsCount + pageSize - 1) / pageSize : 1;
            var dt = pageSize > 0
                ? _db.Select(sql + " LIMIT :skip, :take", "skip", (Math.Max(pageIndex, 1) - 1) * pageSize, "take", pageSize)
                : _db.Select(sql);
            dt.TableName = tableName;
            return dt;
        }
    }
}
