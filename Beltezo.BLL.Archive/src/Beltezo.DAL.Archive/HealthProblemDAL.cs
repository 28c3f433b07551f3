using System;
using System.Data;
using Beltezo.FrameWork.Database;

namespace Beltezo.DAL.Archive
{
    /// <summary>Chronic-disease follow-ups and the health-problem tree.</summary>
    public class HealthProblemDAL : DB
    {
        private const string FollowupTable = "zyhygiene.hygiene_sick_followup_record";

        /// <summary>
        /// The patient's follow-up of this class made at the organisation today, else one new row
        /// (FOLLOWUP_NO 0) for the patient, with the staff member as follow-up doctor.
        /// </summary>
        public DataTable GetFollowUpBaseDefaultValue(long orgID, long sickID, long staffCode, int followUpClass)
        {
            DataTable dt = GetTable(FollowupTable, "ORG_ID = :org_id AND SICK_ID = :sick_id AND FOLLOWUP_CLASS = :followup_class AND CREATE_TIME >= :today ORDER BY FOLLOWUP_NO DESC",
                "org_id", orgID, "sick_id", sickID, "followup_class", followUpClass, "today", DateTime.Today);
            if (dt.Rows.Count == 0)
            {
                DataRow row = dt.NewRow();
                row["FOLLOWUP_NO"] = 0;
                row["ORG_ID"] = orgID;
                row["SICK_ID"] = sickID;
                row["FOLLOWUP_DOCTOR"] = staffCode;
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>The patient's latest follow-up (none or one row).</summary>
        public DataTable GetLastFollowUpRecord(long sickID)
        {
            return Select("SELECT * FROM (SELECT * FROM " + FollowupTable + " WHERE SICK_ID = :sick_id ORDER BY FOLLOWUP_TIME DESC, FOLLOWUP_NO DESC) WHERE ROWNUM = 1",
                "sick_id", sickID);
        }

        /// <summary>The diagnosis XML of the patient's visit, or null.</summary>
        public string GetSickDiagnose(long orgID, long sickID, long visitNo)
        {
            return Select<string>("SELECT DIAGNOSE_XML FROM zysick.sick_diagnose_record WHERE ORG_ID = :org_id AND SICK_ID = :sick_id AND VISIT_NO = :visit_no",
                "org_id", orgID, "sick_id", sickID, "visit_no", visitNo);
        }

        /// <summary>The prescription items of the visit, in order.</summary>
        public DataTable GetSickPhysicRecord(long orgID, long visitNo)
        {
            return Select("SELECT ITEM_NAME, ITEM_QUANTITY, ITEM_UNIT, ITEM_UNIT_NAME, FREQUENCY, INSULIN_FLAG FROM zysick.sick_physic_record WHERE ORG_ID = :org_id AND VISIT_NO = :visit_no ORDER BY ITEM_NO",
                "org_id", orgID, "visit_no", visitNo);
        }

        /// <summary>The follow-up, writable; no row (but every column) when it does not exist.</summary>
        public DataTable GetFollowUpRecord(long orgID, long followUpNO)
        {
            return GetTable(FollowupTable, "ORG_ID = :org_id AND FOLLOWUP_NO = :followup_no", "org_id", orgID, "followup_no", followUpNO);
        }

        /// <summary>Tree nodes under "Root_&lt;sick id&gt;": the patient's health problems.</summary>
        public DataTable GetProblemTypeTreeNodeData(long phID, string id)
        {
            return Tree(Select("SELECT 'Problem_' || A.PROBLEM_NO AS \"id\", 1 AS \"level\", A.PROBLEM_NO AS \"code\", 0 AS \"expanded\", NVL(D.PROBLEM_NAME, A.PROBLEM_CODE) AS \"text\", 0 AS \"leaf\", 'Problem' AS \"type\", :id AS \"upperid\""
                + " FROM zyhygiene.hygiene_problem_master A LEFT JOIN zysysdict.hygiene_problem_dict D ON D.PROBLEM_CODE = A.PROBLEM_CODE WHERE A.SICK_ID = :ph_id ORDER BY A.PROBLEM_NO",
                "id", id, "ph_id", phID));
        }

        /// <summary>Tree nodes under "Soap_&lt;problem no&gt;": the problem's SOAP records.</summary>
        public DataTable GetProblemSoapTreeNodeData(long key, string id)
        {
            return DetailNodes("hygiene_problem_soap_detail", "SOAP_SUB_NO", "SoapDetail", key, id);
        }

        /// <summary>Tree nodes under "Flow_&lt;problem no&gt;": the problem's course records.</summary>
        public DataTable GetProblemFlowTreeNodeData(long key, string id)
        {
            return DetailNodes("hygiene_problem_flow_detail", "FLOW_SUB_NO", "FlowDetail", key, id);
        }

        private DataTable DetailNodes(string table, string subNo, string type, long key, string id)
        {
            return Tree(Select("SELECT '" + type + "_' || PROBLEM_NO || '_' || " + subNo + " AS \"id\", 3 AS \"level\", " + subNo + " AS \"code\", 0 AS \"expanded\", TO_CHAR(ARCHIVE_TIME, 'YYYY-MM-DD') AS \"text\", 1 AS \"leaf\", '" + type + "' AS \"type\", :id AS \"upperid\""
                + " FROM zyhygiene." + table + " WHERE PROBLEM_NO = :problem_no ORDER BY " + subNo,
                "id", id, "problem_no", key));
        }

        /// <summary>The nodes in the archive tree's columns, expanded and leaf (0/1) as booleans.</summary>
        private static DataTable Tree(DataTable nodes)
        {
            DataTable dt = ArchiveCommonDAL.TreeTable();
            foreach (DataRow row in nodes.Rows)
                dt.Rows.Add(row["id"], row["level"], row["code"], row["expanded"].To<int>() == 1, row["text"], row["leaf"].To<int>() == 1, row["type"], row["upperid"]);
            return dt;
        }
    }
}
