using System;
using System.Data;
using Beltezo.FrameWork.Database;
using Beltezo.FrameWork.Extension;

namespace Beltezo.DAL.Archive
{
    /// <summary>The archive tree, the registration prefill, the organisation's zone and the prescriptions.</summary>
    public class ArchiveCommonDAL : DB
    {
        /// <summary>The kinds of record under an archive: node type, table, key column, time column, label.</summary>
        private static readonly string[][] Kinds =
        {
            new[] { "Medical", "zyhygiene.hygiene_sick_medical_record", "MEDICAL_NO", "MEDICAL_TIME", "健康体检" },
            new[] { "Problem", "zyhygiene.hygiene_problem_master", "PROBLEM_NO", "ARCHIVE_TIME", "健康问题" },
            new[] { "ChroFollowup", "zyhygiene.hygiene_sick_followup_record", "FOLLOWUP_NO", "FOLLOWUP_TIME", "慢病随访" },
            new[] { "Mental", "zyhygiene.hygiene_sick_mental_record", "SICK_ID", "ARCHIVE_TIME", "精神病档案" },
            new[] { "Recipe", "zydisp.all_recipe_view", "RECIPE_NO", "APPLY_TIME", "处方" },
            new[] { "Assess", "zyhygiene.hygiene_sick_assess_record", "ASSESS_NO", "ASSESS_TIME", "健康评估" },
            new[] { "MentalFollowup", "zyhygiene.hygiene_mental_followup_record", "FOLLOWUP_NO", "FOLLOWUP_TIME", "精神病随访" }
        };

        /// <summary>
        /// Under the archive nID, one node per kind of record, "Type_SICK_ID", its text giving the number of
        /// records; a kind without records is a leaf.
        /// </summary>
        public DataTable GetArchiveTreeChildrenNodes(long nID, string id)
        {
            DataTable dt = TreeTable();
            long sickId = Select<long>("SELECT SICK_ID FROM zyhygiene.hygiene_sick_archive_record WHERE ARCHIVE_ID = :archive_id", "archive_id", nID);
            foreach (string[] kind in Kinds)
            {
                int count = Select<int>("SELECT COUNT(DISTINCT " + kind[2] + ") FROM " + kind[1] + " WHERE SICK_ID = :sick_id", "sick_id", sickId);
                dt.Rows.Add(kind[0] + "_" + sickId, 2, sickId, false, kind[4] + "(" + count + ")", count == 0, kind[0], id);
            }
            return dt;
        }

        public DataTable GetMedicalTreeChildrenNodes(long nID, string id) { return Records(0, nID, id); }

        public DataTable GetProblemTreeChildrenNodes(long nID, string id) { return Records(1, nID, id); }

        public DataTable GetChroFollowupTreeChildrenNodes(long nID, string id) { return Records(2, nID, id); }

        public DataTable GetMentalTreeChildrenNodes(long nID, string id) { return Records(3, nID, id); }

        public DataTable GetRecipeTreeChildrenNodes(long nID, string id) { return Records(4, nID, id); }

        public DataTable GetAssessTreeChildrenNodes(long nID, string id) { return Records(5, nID, id); }

        public DataTable GetMentalFollowupTreeChildrenNodes(long nID, string id) { return Records(6, nID, id); }

        /// <summary>The resident's records of one kind, newest first, as leaves "Type_SICK_ID_key" dated by their time.</summary>
        private DataTable Records(int kind, long sickId, string id)
        {
            string[] k = Kinds[kind];
            DataTable dt = TreeTable();
            foreach (DataRow row in Select("SELECT DISTINCT " + k[2] + ", " + k[3] + " FROM " + k[1] + " WHERE SICK_ID = :sick_id ORDER BY " + k[3] + " DESC", "sick_id", sickId).Rows)
                dt.Rows.Add(k[0] + "_" + sickId + "_" + row[0], 3, row[0], false, row[1].To<DateTime>().ToDateString(), true, k[0], id);
            return dt;
        }

        /// <summary>The tree's columns: expanded and leaf are booleans, the others text.</summary>
        internal static DataTable TreeTable()
        {
            DataTable dt = new DataTable();
            foreach (string name in new[] { "id", "level", "code", "expanded", "text", "leaf", "type", "upperid" })
                dt.Columns.Add(name, name == "expanded" || name == "leaf" ? typeof(bool) : typeof(string));
            return dt;
        }

        /// <summary>The resident's registration row, or none.</summary>
        public DataTable GetSickInfo(long sickId)
        {
            return Select("SELECT * FROM zysick.sick_info_record WHERE SICK_ID = :sick_id", "sick_id", sickId);
        }

        /// <summary>The zone (6, 8 or 10 digits) the organisation keeps archives in; empty for an unknown organisation.</summary>
        public string GetOrgArchiveZoneCode(long orgId)
        {
            return Select<string>("SELECT ZONE_CODE FROM zyuserdict.org_dict WHERE ORG_ID = :org_id", "org_id", orgId) ?? string.Empty;
        }

        /// <summary>The resident's prescriptions, one row each, newest first.</summary>
        public DataTable GetRecipeArchivePList(long orgId, long sickId)
        {
            return Select("SELECT DISTINCT RECIPE_NO, APPLY_TIME, DIAGNOSE_NAME FROM zydisp.all_recipe_view WHERE SICK_ID = :sick_id ORDER BY APPLY_TIME DESC", "sick_id", sickId);
        }

        /// <summary>The items of one prescription.</summary>
        public DataTable GetRecipeArchivePRecord(long recipeNo)
        {
            return Select("SELECT * FROM zydisp.all_recipe_view WHERE RECIPE_NO = :recipe_no ORDER BY ROW_ID", "recipe_no", recipeNo);
        }
    }
}
