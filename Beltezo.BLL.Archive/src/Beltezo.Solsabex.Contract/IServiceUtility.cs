using System;
using System.Data;

namespace Beltezo.Solsabex.Contract
{
    /// <summary>Common services of the client: time, paging, dictionaries, parameters, form layouts.</summary>
    public interface IServiceUtility
    {
        DateTime GetSysTime();
        DataTable GetDBTableDataByPageNew(string tableName, string sqlAdd, int pageIndex, int pageSize, ref int pageCount, ref int rowsCount);
        /// <summary>A dictionary's rows for the organisation (CODE, NAME and its other columns) that meet sqlAdd (" and ..." or empty).</summary>
        DataTable GetDict(double orgID, string dictName, string sqlAdd);
        /// <summary>The organisation's parameter, else the system-wide one, else the empty string.</summary>
        string GetParameterValue(double orgID, string parameterName);
        /// <summary>
        /// The controls registered for a form (layout) name, one row each: CONTROL_NAME, CONTROL_TITLE,
        /// DICT_NAME, DEFAULT_VALUE, NOT_NULL (1 = required), IS_NUMBER (1 = numeric).
        /// </summary>
        DataTable GetFormControlConfig(string formName);
    }
}
