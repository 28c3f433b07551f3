using System;
using System.Data;
using Beltezo.FrameWork.Database;

namespace Beltezo.DAL.Archive
{
    /// <summary>The residents' basic archives (zyhygiene.hygiene_sick_archive_record, the BasicArchive form's table).</summary>
    public class SickArchiveRecordDAL : DB
    {
        /// <summary>The archives (SICK_ID, ARCHIVE_ID) of residents other than sickId with this name and identity number.</summary>
        public DataTable CheckIdentityCardNo(long orgId, string sickName, string identityCardNo, long sickId)
        {
            return Select("SELECT SICK_ID, ARCHIVE_ID FROM zyhygiene.hygiene_sick_archive_record WHERE SICK_NAME = :sick_name"
                + " AND IDENTITY_CARD_NO = :identity_card_no AND SICK_ID <> :sick_id",
                "sick_name", sickName, "identity_card_no", identityCardNo, "sick_id", sickId);
        }

        /// <summary>
        /// The organisation's visits, in pages, with the resident's name and archive: visitOperator 0 visits
        /// whose resident has no archive yet, 1 those with an archive, 2 those whose resident is followed up.
        /// condition: a further SQL condition (aliases v visit, s registration, a archive), or empty.
        /// </summary>
        public DataTable GetSickArchiveVisitList(long orgId, int visitOperator, int start, int limit, string condition, ref int totalCount)
        {
            string sql = "SELECT v.*, s.SICK_NAME, s.IDENTITY_CARD_NO, a.ARCHIVE_ID, a.ARCHIVE_CODE FROM zysick.sick_visit_record v"
                + " JOIN zysick.sick_info_record s ON s.SICK_ID = v.SICK_ID"
                + " LEFT JOIN zyhygiene.hygiene_sick_archive_record a ON a.SICK_ID = v.SICK_ID WHERE v.ORG_ID = :org_id AND "
                + (visitOperator == 0 ? "a.ARCHIVE_ID IS NULL" : visitOperator == 1 ? "a.ARCHIVE_ID IS NOT NULL"
                    : "EXISTS (SELECT 1 FROM zyhygiene.hygiene_sick_followup_record f WHERE f.SICK_ID = v.SICK_ID)");
            return Page(sql, condition, "v.VISIT_TIME DESC, v.VISIT_NO DESC", start, limit, ref totalCount, "org_id", orgId);
        }

        public long GetSickArchiveKey(long sickId)
        {
            return Select<long>("SELECT ARCHIVE_ID FROM zyhygiene.hygiene_sick_archive_record WHERE SICK_ID = :sick_id", "sick_id", sickId);
        }

        /// <summary>
        /// The archives in pages, newest first. mode (hygiene_archive_manage_mode): 0 every archive, 1 the
        /// organisation's own, 2 those in the organisation's zone. sickId above 0 keeps that resident's.
        /// condition: a further SQL condition on the archive (alias a), or empty.
        /// </summary>
        public DataTable GetPList(long orgId, long sickId, int mode, int start, int limit, string condition, ref int totalCount)
        {
            string sql = "SELECT a.* FROM zyhygiene.hygiene_sick_archive_record a WHERE (:sick_id <= 0 OR a.SICK_ID = :sick_id)"
                + (mode == 1 ? " AND a.ORG_ID = :org_id"
                    : mode == 2 ? " AND a.ZONE_CODE LIKE (SELECT o.ZONE_CODE FROM zyuserdict.org_dict o WHERE o.ORG_ID = :org_id) || '%'" : "");
            return Page(sql, condition, "a.ARCHIVE_ID DESC", start, limit, ref totalCount, "sick_id", sickId, "org_id", orgId);
        }

        /// <summary>limit rows from the start-th (all when limit is 0 or less); totalCount: the rows that meet the condition.</summary>
        private DataTable Page(string sql, string condition, string orderBy, int start, int limit, ref int totalCount, params object[] args)
        {
            if (condition.IsNotNull()) sql += " AND (" + condition + ")";
            totalCount = Select<int>("SELECT COUNT(*) FROM (" + sql + ") t", args);
            return Select(sql + " ORDER BY " + orderBy + (limit > 0 ? " LIMIT " + limit + " OFFSET " + Math.Max(start, 0) : ""), args);
        }
    }
}
