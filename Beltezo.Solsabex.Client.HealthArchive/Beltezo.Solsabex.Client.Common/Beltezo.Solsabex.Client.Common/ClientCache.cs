using System;
using System.Collections.Generic;
using System.Data;
using Beltezo.Client.Proxy;
using Beltezo.Solsabex.Contract;

namespace Beltezo.Solsabex.Client.Common
{
    /// <summary>
    /// Dictionaries and parameters read through IServiceUtility and kept for the session. Each
    /// caller gets its own copy of a dictionary's rows, as a table named after the dictionary.
    /// </summary>
    public static class ClientCache
    {
        private static readonly Dictionary<string, DataTable> _dicts = new Dictionary<string, DataTable>();
        private static readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

        private static DataTable GetDict(double orgId, string dictName, string sqlAdd, bool cache)
        {
            string key = orgId + "|" + dictName.ToUpper() + "|" + sqlAdd;
            DataTable table;
            if (!cache || !_dicts.TryGetValue(key, out table))
            {
                table = ServiceProxy<IServiceUtility, DataTable>.Create(x => x.GetDict(orgId, dictName, sqlAdd));
                table.TableName = dictName;
                if (cache) _dicts[key] = table;
            }
            return table.Copy();
        }

        /// <summary>The dictionaries listed by CommonFunction.SetDictListInfo, one table each.</summary>
        public static DataSet GetDictToDataSet(double orgId, DataSet dictList)
        {
            DataSet ds = new DataSet();
            foreach (DataRow request in dictList.Tables[CommonFunction.DictListTable].Rows)
                ds.Tables.Add(GetDict(orgId, request["DICT_NAME"].ToString(), request["SQL_ADD"].ToString(), request["CACHE_FLAG"].ToString() == "1"));
            return ds;
        }

        public static DataSet GetDictToDataSet(double orgId, string dictName)
        {
            return GetDictToDataSet(orgId, dictName, string.Empty, true);
        }

        /// <summary>One dictionary, its rows meeting sqlAdd (" and ..."); cache false reads it anew.</summary>
        public static DataSet GetDictToDataSet(double orgId, string dictName, string sqlAdd, bool cache)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(GetDict(orgId, dictName, sqlAdd, cache));
            return ds;
        }

        /// <summary>A dictionary of the login organisation.</summary>
        public static DataSet GetDictInfo(string dictName)
        {
            return GetDictToDataSet(GlobalClass.LoginOrgID, dictName);
        }

        public static DataSet GetDictInfo(double orgId, string dictName)
        {
            return GetDictToDataSet(orgId, dictName);
        }

        public static object GetDictFirstValue(double orgId, string dictName)
        {
            return GetDictFirstValue(orgId, dictName, string.Empty);
        }

        /// <summary>The CODE of the first row that meets the filter (a DataTable.Select expression), else DBNull.</summary>
        public static object GetDictFirstValue(double orgId, string dictName, string filter)
        {
            DataRow[] rows = GetDict(orgId, dictName, string.Empty, true).Select(filter);
            return rows.Length > 0 ? rows[0]["CODE"] : DBNull.Value;
        }

        /// <summary>A parameter of the login organisation (else the system-wide value), from the cache.</summary>
        public static string GetParameterValue(string name)
        {
            return GetParameterValue(name, GlobalClass.LoginOrgID, 1);
        }

        /// <summary>A parameter of the organisation; cacheFlag 1 takes it from the cache, else it is read anew.</summary>
        public static string GetParameterValue(string name, double orgId, double cacheFlag)
        {
            string key = orgId + "|" + name;
            string value;
            if (cacheFlag != 1 || !_parameters.TryGetValue(key, out value))
            {
                value = ServiceProxy<IServiceUtility, string>.Create(x => x.GetParameterValue(orgId, name));
                _parameters[key] = value;
            }
            return value;
        }
    }

    /// <summary>Builds the list of dictionaries a screen asks ClientCache.GetDictToDataSet for.</summary>
    public class CommonFunction
    {
        internal const string DictListTable = "DICT_LIST";

        public void SetDictListInfo(string dictName, string cacheFlag, ref DataSet dictList)
        {
            SetDictListInfo(dictName, string.Empty, cacheFlag, ref dictList);
        }

        /// <summary>Adds a request: the dictionary, a condition (" and ...") and "1" to take it from the cache.</summary>
        public void SetDictListInfo(string dictName, string sqlAdd, string cacheFlag, ref DataSet dictList)
        {
            if (dictList == null) dictList = new DataSet();
            DataTable list = dictList.Tables[DictListTable];
            if (list == null)
            {
                list = dictList.Tables.Add(DictListTable);
                list.Columns.Add("DICT_NAME");
                list.Columns.Add("SQL_ADD");
                list.Columns.Add("CACHE_FLAG");
            }
            list.Rows.Add(dictName, sqlAdd, cacheFlag);
        }
    }
}
