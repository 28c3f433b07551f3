using System.Data;
using Beltezo.FrameWork.Database;

namespace Beltezo.DAL.Archive
{
    /// <summary>A table of records under residents' archives: one key column, a SICK_ID and a time column.</summary>
    public abstract class ArchiveRecordDAL : DB
    {
        private readonly string _table;
        private readonly string _key;
        private readonly string _time;

        protected ArchiveRecordDAL(string table, string key, string time)
        {
            _table = table;
            _key = key;
            _time = time;
        }

        public void DeleteRecord(long no)
        {
            Execute("DELETE FROM " + _table + " WHERE " + _key + " = :no", "no", no);
        }

        /// <summary>The record (no row when there is none), ready to be written back.</summary>
        public DataTable GetRecord(long no)
        {
            return GetTable(_table, _key + " = :no", "no", no);
        }

        /// <summary>The resident's records, newest first.</summary>
        protected DataTable GetList(long sickId)
        {
            return Select("SELECT * FROM " + _table + " WHERE SICK_ID = :sick_id ORDER BY " + _time + " DESC, " + _key + " DESC", "sick_id", sickId);
        }
    }
}
