using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Beltezo.FrameWork.Database;

namespace Beltezo.DAL.Archive
{
    /// <summary>The records to upload to the district platform, and the upload log.</summary>
    public class ArchiveUploadDAL : DB
    {
        /// <summary>Each filter of the upload-log screen's condition (root/element) and the test it makes on the rows.</summary>
        private static readonly string[][] Filters =
        {
            new[] { "sick_name", "SICK_NAME LIKE '%' || :sick_name || '%'" },
            new[] { "IDENTITY_CARD_NO", "IDENTITY_CARD_NO = :IDENTITY_CARD_NO" },
            new[] { "archive_time_min", "ARCHIVE_TIME >= :archive_time_min" },
            new[] { "archive_time_max", "ARCHIVE_TIME < :archive_time_max" },
            new[] { "upload_time_min", "UPLOAD_TIME >= :upload_time_min" },
            new[] { "upload_time_max", "UPLOAD_TIME < :upload_time_max" },
            new[] { "org_id", "ORG_ID = :org_id" },
            new[] { "ARCHIVE_OPERATOR_NAME", "ARCHIVE_OPERATOR_NAME = :ARCHIVE_OPERATOR_NAME" },
            new[] { "upload_status", "NVL(UPLOAD_STATUS, 0) = :upload_status" },
        };

        /// <summary>
        /// The WHERE clause and its arguments for an XML condition (see Filters); dates are the screen's
        /// short date text, an upload_status of -1 means any.
        /// </summary>
        private static string Where(string xmlCondition, List<object> args)
        {
            string where = " WHERE 1 = 1";
            XElement root = string.IsNullOrWhiteSpace(xmlCondition) ? new XElement("root") : XElement.Parse(xmlCondition);
            foreach (string[] filter in Filters)
            {
                string value = ((string)root.Element(filter[0]) ?? string.Empty).Trim();
                if (value.Length == 0 || (filter[0] == "upload_status" && value.To<int>() < 0)) continue;
                where += " AND " + filter[1];
                args.Add(filter[0]);
                args.Add(filter[0].EndsWith("_min") || filter[0].EndsWith("_max") ? (object)DateTime.Parse(value) : value);
            }
            return where;
        }

        /// <summary>The upload log, newest first, with the resident's name and archive; SELECTED (0) is the screen's check column.</summary>
        public DataTable GetUpLoadLog(string xmlCondition)
        {
            List<object> args = new List<object>();
            return Select("SELECT * FROM (SELECT 0 SELECTED, l.LOG_ID, l.SICK_ID, l.ORG_ID, l.UPLOAD_TYPE, l.UPLOAD_STATUS, l.UPLOAD_TIME,"
                + " l.OPERATOR_ID, l.UPLOAD_MSG, l.REMARK, s.SICK_NAME, s.IDENTITY_CARD_NO, a.ARCHIVE_CODE, a.ARCHIVE_TIME, a.ARCHIVE_OPERATOR_NAME"
                + " FROM zyhygiene.hygiene_upload_log l JOIN zysick.sick_info_record s ON s.SICK_ID = l.SICK_ID"
                + " LEFT JOIN zyhygiene.hygiene_sick_archive_record a ON a.SICK_ID = l.SICK_ID) t"
                + Where(xmlCondition, args) + " ORDER BY UPLOAD_TIME DESC, LOG_ID DESC", args.ToArray());
        }

        /// <summary>The archive of each resident of a comma-separated list of sick ids.</summary>
        public DataTable GetArchiveUploadRecord(string sickList)
        {
            string[] ids = sickList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            object[] args = ids.SelectMany((id, i) => new object[] { "s" + i, id.Trim().To<long>() }).ToArray();
            return Select("SELECT SICK_ID, ORG_ID, MODIFY_OPERATOR FROM zyhygiene.hygiene_sick_archive_record WHERE SICK_ID IN ("
                + string.Join(", ", ids.Select((id, i) => ":s" + i)) + ")", args);
        }

        /// <summary>The residents whose latest archive upload (UPLOAD_TYPE 1) failed.</summary>
        public DataTable GetArchiveUploadFailedRecord()
        {
            return Select("SELECT l.SICK_ID FROM zyhygiene.hygiene_upload_log l WHERE l.UPLOAD_TYPE = 1 AND l.UPLOAD_STATUS = 0"
                + " AND l.LOG_ID = (SELECT MAX(x.LOG_ID) FROM zyhygiene.hygiene_upload_log x WHERE x.SICK_ID = l.SICK_ID AND x.UPLOAD_TYPE = 1)");
        }

        /// <summary>The health-check records not uploaded with success since they were last written.</summary>
        public DataTable GetMedicalUploadRecord()
        {
            return Select("SELECT m.* FROM zyhygiene.hygiene_sick_medical_record m WHERE NOT EXISTS (SELECT 1 FROM zyhygiene.hygiene_upload_log l"
                + " WHERE l.SICK_ID = m.SICK_ID AND l.UPLOAD_TYPE = 2 AND l.UPLOAD_STATUS = 1 AND l.UPLOAD_TIME >= NVL(m.MODIFY_TIME, m.MEDICAL_TIME))");
        }

        /// <summary>
        /// One page (rows start to start + limit - 1, from 0) of the resident archives with their latest
        /// archive upload, filtered as the upload log (condition: the same XML; upload_status 0 also
        /// takes the archives never uploaded); totalCount gets the number of matching archives.
        /// </summary>
        public DataTable GetUploadList(int start, int limit, string condition, ref int totalCount)
        {
            List<object> args = new List<object>();
            string sql = "FROM (SELECT a.SICK_ID, a.ORG_ID, a.ARCHIVE_CODE, a.ARCHIVE_TIME, a.ARCHIVE_OPERATOR_NAME, s.SICK_NAME,"
                + " s.IDENTITY_CARD_NO, l.UPLOAD_STATUS, l.UPLOAD_TIME, l.UPLOAD_MSG FROM zyhygiene.hygiene_sick_archive_record a"
                + " JOIN zysick.sick_info_record s ON s.SICK_ID = a.SICK_ID LEFT JOIN zyhygiene.hygiene_upload_log l ON l.LOG_ID ="
                + " (SELECT MAX(LOG_ID) FROM zyhygiene.hygiene_upload_log WHERE SICK_ID = a.SICK_ID AND UPLOAD_TYPE = 1)) t" + Where(condition, args);
            totalCount = Select<int>("SELECT COUNT(*) " + sql, args.ToArray());
            args.AddRange(new object[] { "start", start, "limit", limit });
            return Select("SELECT * " + sql + " ORDER BY ARCHIVE_TIME DESC, SICK_ID OFFSET :start ROWS FETCH NEXT :limit ROWS ONLY", args.ToArray());
        }
    }
}
