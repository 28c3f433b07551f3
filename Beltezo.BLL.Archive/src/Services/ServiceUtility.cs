/*
 * Gives the client shared lookups: database time, paged rows of a table or view, organisation
 * dictionaries, parameters and form control settings. Most methods pass through to Utility or
 * DictCache, or run a direct select.
 */
using System;
using System.Data;
using Beltezo.BLL.Common;
using Beltezo.BLL.Common.Utility;
using Beltezo.FrameWork.Database;
using Beltezo.Solsabex.Contract;

namespace Beltezo.BLL.Archive.Services
{
    /// <summary>
    ///     客户端公用服务
    /// </summary>
    public class ServiceUtility : ServiceBase, IServiceUtility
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
            // sqlAdd follows "WHERE 1 = 1 ", so it must begin with AND or ORDER BY.
            var sql = "SELECT * FROM " + tableName + " WHERE 1 = 1 " + sqlAdd;
            // Wrapping the full query lets COUNT work even when sqlAdd ends with ORDER BY.
            rowsCount = _db.Select<int>("SELECT COUNT(*) FROM (" + sql + ") t");
            // For example, 30 rows at 14 per page give 3 pages; a pageSize of 0 or less gives 1
            // page with all rows.
            pageCount = pageSize > 0 ? (rowsCount + pageSize - 1) / pageSize : 1;
            var dt = pageSize > 0
                ? _db.Select(sql + " LIMIT :skip, :take", "skip", (Math.Max(pageIndex, 1) - 1) * pageSize, "take", pageSize)
                : _db.Select(sql);
            dt.TableName = tableName;
            return dt;
        }

        /// <summary>
        ///     机构的字典行（满足 sqlAdd 条件）
        /// </summary>
        public DataTable GetDict(double orgID, string dictName, string sqlAdd)
        {
            DataTable dt = null;
            var totalCount = 0;
            // DictCache fills dt through ref; the zero paging arguments and totalCount are not
            // used here.
            DictCache.GetDict(ref dt, dictName, (long)orgID, sqlAdd, string.Empty, 0, 0, ref totalCount);
            return dt;
        }

        /// <summary>
        ///     机构参数，无则取系统参数
        /// </summary>
        public string GetParameterValue(double orgID, string parameterName)
        {
            return Utility.GetParameterValue((long)orgID, parameterName);
        }

        /// <summary>
        ///     表单（界面布局）登记的控件：名称、标题、字典、默认值、必填、数值
        /// </summary>
        public DataTable GetFormControlConfig(string formName)
        {
            return _db.Select("SELECT C.CONFIG_CTRL_NAME CONTROL_NAME, C.CONTROL_TITLE, C.DICT_CONFIG DICT_NAME, C.DEFAULT_VALUE, C.NOT_NULL, C.IS_NUMBER"
                + " FROM zysys.sys_form_column_config C JOIN zysys.sys_form_dict F ON F.FORM_CODE = C.FORM_CODE WHERE F.FORM_NAME = :form_name",
                "form_name", formName);
        }
    }
}
