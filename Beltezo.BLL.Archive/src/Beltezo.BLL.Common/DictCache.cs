using System;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using Beltezo.FrameWork.Database;

namespace Beltezo.BLL.Common
{
    /// <summary>
    /// Dictionaries by name. Each is defined by a row of zysys.sys_dict_config whose DICT_SQL
    /// gives its rows, with at least the columns CODE and NAME, and ends in a WHERE clause that a
    /// condition fragment (" and ...") can follow. Where ORG_FLAG is 1 the entries belong to an
    /// organisation by their ORG_ID (0 for all). The rows are cached per dictionary.
    /// </summary>
    public static class DictCache
    {
        private static readonly ConcurrentDictionary<string, DataTable> _cache = new ConcurrentDictionary<string, DataTable>();

        private static DataRow Config(string dictName)
        {
            DataTable dt = new DB().Select("SELECT DICT_SQL, ORG_FLAG FROM zysys.sys_dict_config WHERE DICT_NAME = :dict_name", "dict_name", dictName.ToUpper());
            if (dt.Rows.Count == 0) throw new BeltezoException("字典" + dictName + "不存在！");
            return dt.Rows[0];
        }

        private static DataTable Load(string dictName)
        {
            return _cache.GetOrAdd(dictName.ToUpper(), name =>
            {
                DataRow config = Config(name);
                DataTable dt = new DB().Select(config["DICT_SQL"].ToString());
                dt.TableName = name;
                dt.ExtendedProperties["ORG_FLAG"] = config["ORG_FLAG"].To<int>();
                return dt;
            });
        }

        private static string OrgFilter(DataTable dt, long orgID)
        {
            return dt.ExtendedProperties["ORG_FLAG"].To<int>() == 1 ? "ORG_ID IN (0, " + orgID + ")" : string.Empty;
        }

        /// <summary>A copy of the dictionary's rows for the organisation; 0 on success.</summary>
        public static int GetDict(ref DataTable dt, string dictName, long orgID)
        {
            DataTable all = Load(dictName);
            lock (all)
            {
                DataView view = new DataView(all, OrgFilter(all, orgID), string.Empty, DataViewRowState.CurrentRows);
                dt = view.ToTable(all.TableName);
            }
            return 0;
        }

        /// <summary>
        /// The dictionary's rows for the organisation that meet sqlAdd (a condition fragment such as
        /// " and NAME like '%x%'"), ordered by sortStr, limit rows from the start-th; totalCount is
        /// the number of rows that meet the condition. 0 on success.
        /// </summary>
        public static int GetDict(ref DataTable dt, string dictName, long orgID, string sqlAdd, string sortStr, int start, int limit, ref int totalCount)
        {
            DataRow config = Config(dictName);
            DataTable rows = new DB().Select(config["DICT_SQL"] + " " + sqlAdd);
            rows.ExtendedProperties["ORG_FLAG"] = config["ORG_FLAG"].To<int>();
            string orgFilter = OrgFilter(rows, orgID);
            DataRow[] match = rows.Select(orgFilter, sortStr ?? string.Empty);
            totalCount = match.Length;
            dt = rows.Clone();
            dt.TableName = dictName.ToUpper();
            foreach (DataRow row in match.Skip(Math.Max(start, 0)).Take(limit > 0 ? limit : match.Length))
                dt.ImportRow(row);
            return 0;
        }

        /// <summary>Empties the cache; 0 on success.</summary>
        public static int ClearDict()
        {
            _cache.Clear();
            return 0;
        }

        /// <summary>Reloads one dictionary, after its entries have changed.</summary>
        public static void UpdateDict(string dictName)
        {
            _cache.TryRemove(dictName.ToUpper(), out _);
            Load(dictName);
        }

        /// <summary>The NAME of the entry with that CODE, or the empty string.</summary>
        public static string GetDictNameValue(string dictName, string code)
        {
            DataTable all = Load(dictName);
            lock (all)
            {
                DataRow row = all.AsEnumerable().FirstOrDefault(r => r["CODE"].ToString() == code);
                return row == null ? string.Empty : row["NAME"].ToString();
            }
        }
    }
}
