/*
 * Serves the client's health-archive screens: follow-up lists and warnings, saving health checks
 * and self-care assessments, health problem queries, recipe details and re-uploading archives.
 * Most list methods pass their XML input to HygieneQuery.Answer. Answer's callback adds AND
 * conditions with bound parameters from root/input and then calls Page once. Page counts the
 * matching rows, picks a page and fills the output document that Answer returns. Conditions must
 * be added before Page, because Page reads the WHERE clause and the arguments gathered up to that
 * point. The save methods take the single added or modified row of a client table, drop its
 * creator columns, and then either write it in a transaction or hand it to ServiceArchive.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Beltezo.BLL.Common.Utility;
using Beltezo.DAL.Archive;
using Beltezo.FrameWork.Database;

namespace Beltezo.BLL.Archive.Services
{
    /// <summary>
    /// 客户端健康档案服务：随访、体检、评估、健康问题、处方、上传日志
    /// </summary>
    public partial class ServiceHygiene
    {
        /// <summary>
        /// One shared DB instance, used by the selects, table loads and updates of ServiceHygiene
        /// below.
        /// </summary>
        private static readonly DB HygieneDB = new DB();

        /// <summary>居民年龄（按档案的出生日期）</summary>
        private const string SickAge = "TIMESTAMPDIFF(YEAR, B.BIRTHDAY, SYSDATE)";

        /// <summary>随访的居民档案</summary>
        private const string SickArchiveJoin = " LEFT JOIN zyhygiene.hygiene_sick_archive_record B ON B.SICK_ID = A.SICK_ID";

        /// <summary>
        /// 到期随访：未作废，且其后没有该居民的同类随访（精神病随访不分类）
        /// </summary>
        private static string FollowUpDue(string table, bool mental)
        {
            // A row is kept when its status, with NVL turning null into 0, is not 9, and no later
            // non-voided follow-up exists for the same SICK_ID and, outside the mental case, the
            // same FOLLOWUP_CLASS. Example: class 1 follow-ups on days 10 and 20 plus a class 2
            // one on day 15 leave day 20 and day 15 due. In the mental case, day 20 alone is due.
            // The text relies on the outer alias A.
            return "NVL(A.FOLLOWUP_STATUS, 0) <> 9 AND NOT EXISTS (SELECT 1 FROM " + table
                + " N WHERE N.SICK_ID = A.SICK_ID AND N.FOLLOWUP_TIME > A.FOLLOWUP_TIME AND NVL(N.FOLLOWUP_STATUS, 0) <> 9"
                + (mental ? ")" : " AND N.FOLLOWUP_CLASS = A.FOLLOWUP_CLASS)");
        }

        #region 慢病随访

        /// <summary>
        /// 慢病随访列表；row_follow_id 给出时（页号或行号为 -1）定位到该随访所在的页和行
        /// </summary>
        public DataSet GetFollowUpInfoNew(string searchInputXml, ref string outputXml)
        {
            // row_follow_id is passed to Page as the key for A.FOLLOWUP_NO, so Page can move to
            // the page and row that hold that follow-up.
            return HygieneQuery.Answer(searchInputXml, ref outputXml, q =>
            {
                // With a zone_code, residents whose archive zone starts with it are included as
                // well as the login organisation's follow-ups; this needs the B alias from
                // SickArchiveJoin.
                q.AndOrg("A.ORG_ID", q["zone_code"], q.LoginOrg);
                q.AndDate("start_date", "A.FOLLOWUP_TIME >= :start_date", 0);
                // The end date gets one extra day and uses <, so the whole end day is included.
                // For example, an end date of day D becomes FOLLOWUP_TIME < midnight of D+1.
                q.AndDate("end_date", "A.FOLLOWUP_TIME < :end_date", 1);
                q.AndId("sick_id", "A.SICK_ID = :sick_id");
                q.AndIf("sick_name", "B.SICK_NAME LIKE :sick_name || '%'");
                q.AndIf("prom_code", "A.FOLLOWUP_CLASS = :prom_code");
                q.AndIf("doctor_id", "A.FOLLOWUP_DOCTOR = :doctor_id");
                // FOLLOWUP_NO breaks ties between equal times, so the ROW_NUMBER position that
                // Page uses for the key agrees with the LIMIT/OFFSET page.
                return q.Page("A.FOLLOWUP_NO, A.SICK_ID, B.ARCHIVE_CODE, B.SICK_NAME, A.FOLLOWUP_CLASS, A.FOLLOWUP_WAY, A.FOLLOWUP_TIME, "
                    + "A.FOLLOWUP_DOCTOR, S.STAFF_NAME FOLLOWUP_DOCTOR_NAME, A.FOLLOWUP_NEXTTIME, A.FOLLOWUP_STATUS, A.ORG_ID",
                    "zyhygiene.hygiene_sick_followup_record A" + SickArchiveJoin + " LEFT JOIN zyuserdict.staff_dict S ON S.STAFF_CODE = A.FOLLOWUP_DOCTOR",
                    "A.FOLLOWUP_TIME DESC, A.FOLLOWUP_NO DESC", "A.FOLLOWUP_NO", q["row_follow_id"]);
            });
        }

        /// <summary>
        /// 作废（9）或恢复（1）本机构的一条随访；成功返回 0，没有该随访返回 -1
        /// </summary>
        public int UpdateFollowUpInfo(double orgID, double followupNo, double followupStatusNew)
        {
            // Matching on both number and ORG_ID means a follow-up of another organisation changes
            // no row.
            int rows = HygieneDB.Execute("UPDATE zyhygiene.hygiene_sick_followup_record SET FOLLOWUP_STATUS = :status, MODIFY_TIME = SYSDATE WHERE FOLLOWUP_NO = :no AND ORG_ID = :org",
                "status", followupStatusNew, "no", followupNo, "org", orgID);
            // Only exactly one updated row counts as success; zero rows gives -1.
            return rows == 1 ? 0 : -1;
        }

        /// <summary>
        /// 随访预警：下次随访时间在提醒区间内的到期随访；随访类别 4 为精神病随访
        /// </summary>
        public DataSet GetFollowUpWarnNew(string inputXml, ref string outputXml)
        {
            return HygieneQuery.Answer(inputXml, ref outputXml, q =>
            {
                // prom_code 4 selects the mental follow-up table instead of the chronic disease
                // one.
                bool mental = q["prom_code"] == "4";
                string table = mental ? "zyhygiene.hygiene_mental_followup_record" : "zyhygiene.hygiene_sick_followup_record";
                // The due condition is added first, so only the latest non-voided follow-up per
                // resident (and class) can appear.
                q.And(FollowUpDue(table, mental));
                q.AndDate("start_date", "A.FOLLOWUP_NEXTTIME >= :start_date", 0);
                q.AndDate("end_date", "A.FOLLOWUP_NEXTTIME < :end_date", 1);
                // For mental follow-ups the class filter is skipped, because prom_code 4 was only
                // used to choose the table.
                if (!mental) q.AndIf("prom_code", "A.FOLLOWUP_CLASS = :prom_code");
                q.AndIf("zone_code", "B.ZONE_CODE = :zone_code");
                q.AndId("sick_id", "A.SICK_ID = :sick_id");
                q.AndIf("sick_name", "B.SICK_NAME LIKE :sick_name || '%'");
                q.AndIf("doctor_id", "A.FOLLOWUP_DOCTOR = :doctor_id");
                q.AndIf("identity_card", "B.IDENTITY_CARD_NO LIKE '%' || :identity_card || '%'");
                // Manage mode 1 widens the rows to residents of default_zone; any other mode
                // passes the empty string as the zone.
                q.AndOrg("A.ORG_ID", q["manage_mode"] == "1" ? q["default_zone"] : "", q.LoginOrg);
                // The mental case selects the constant 4 as FOLLOWUP_CLASS, so both tables return
                // the same columns. FOLLOWUP_NO keeps the paging order stable.
                return q.Page("A.FOLLOWUP_NO, A.SICK_ID, B.ARCHIVE_CODE, B.SICK_NAME, B.IDENTITY_CARD_NO, B.ZONE_CODE, "
                    + (mental ? "4" : "A.FOLLOWUP_CLASS") + " FOLLOWUP_CLASS, A.FOLLOWUP_TIME, A.FOLLOWUP_NEXTTIME, A.FOLLOWUP_DOCTOR, A.ORG_ID",
                    table + " A" + SickArchiveJoin, "A.FOLLOWUP_NEXTTIME, A.FOLLOWUP_NO");
            });
        }

        /// <summary>慢病随访预警，条件为界面拼好的 SQL 片段（A 随访，B、C 居民档案）</summary>
        public DataSet GetFollowUpWarn(double orgID, string sqlAdd)
        {
            // The chronic and mental warnings share FollowUpWarn; only the table and the class
            // rule differ.
            return FollowUpWarn("zyhygiene.hygiene_sick_followup_record", false, sqlAdd);
        }

        /// <summary>精神病随访预警，条件为界面拼好的 SQL 片段</summary>
        public DataSet GetMentalFollowUpWarn(double orgID, string sqlAdd)
        {
            return FollowUpWarn("zyhygiene.hygiene_mental_followup_record", true, sqlAdd);
        }

        private static DataSet FollowUpWarn(string table, bool mental, string sqlAdd)
        {
            // sqlAdd is appended directly after the due condition, so it must begin with " AND".
            // It may refer to A, B or C, where B and C both join the resident archive. The inner
            // joins drop follow-ups that have no archive row. The result is not paged.
            return HygieneQuery.DataSetOf(HygieneDB.Select("SELECT A.FOLLOWUP_NO, A.SICK_ID, B.ARCHIVE_CODE, B.SICK_NAME, C.IDENTITY_CARD_NO, B.ZONE_CODE, "
                + "A.FOLLOWUP_TIME, A.FOLLOWUP_NEXTTIME, A.FOLLOWUP_DOCTOR, A.ORG_ID FROM " + table + " A"
                + " JOIN zyhygiene.hygiene_sick_archive_record B ON B.SICK_ID = A.SICK_ID JOIN zyhygiene.hygiene_sick_archive_record C ON C.SICK_ID = A.SICK_ID"
                + " WHERE " + FollowUpDue(table, mental) + sqlAdd + " ORDER BY A.FOLLOWUP_NEXTTIME"));
        }

        /// <summary>
        /// 新随访的用药和体征：Tables[0] 为居民在本机构最近一次就诊所开的药品，
        /// 表 zyhygiene.hygiene_problem_flow_detail 为其最近一条病情流程
        /// </summary>
        public DataSet GetSickPhysicInfo(double orgID, double sickID)
        {
            // The subquery takes the VISIT_NO of the newest row by APPLY_TIME for this
            // organisation and resident, whatever its PHYSIC_FLAG. The outer query keeps only
            // drugs (flag 1), so a latest visit with no drugs yields an empty table.
            DataSet ds = HygieneQuery.DataSetOf(HygieneDB.Select("SELECT D.APPLY_OPERATOR, D.CLASS_NAME, D.ITEM_CODE, D.ITEM_NAME, D.PHYSIC_DOSE, D.PHYSIC_DOSE_UNIT, D.FREQUENCY"
                + " FROM zydisp.all_recipe_view D WHERE D.ORG_ID = :org AND D.SICK_ID = :sick AND D.PHYSIC_FLAG = 1 AND D.VISIT_NO ="
                + " (SELECT V.VISIT_NO FROM zydisp.all_recipe_view V WHERE V.ORG_ID = :org AND V.SICK_ID = :sick ORDER BY V.APPLY_TIME DESC LIMIT 1)"
                + " ORDER BY D.RECIPE_NO, D.ROW_ID", "org", orgID, "sick", sickID));
            // Takes the single newest flow row by ARCHIVE_TIME across all of the resident's
            // problems, regardless of organisation.
            DataTable flow = HygieneDB.Select("SELECT F.* FROM zyhygiene.hygiene_problem_flow_detail F JOIN zyhygiene.hygiene_problem_master P ON P.PROBLEM_NO = F.PROBLEM_NO"
                + " WHERE P.SICK_ID = :sick ORDER BY F.ARCHIVE_TIME DESC LIMIT 1", "sick", sickID);
            // The table is named so the client can find it by name, while Tables[0] stays the drug
            // list.
            flow.TableName = "zyhygiene.hygiene_problem_flow_detail";
            ds.Tables.Add(flow);
            return ds;
        }

        /// <summary>
        /// 居民一次就诊的用药记录；physicFlag 1 为药品，0 为其他收费项目
        /// </summary>
        public DataSet GetSickPhysicUsedInfo(double orgID, double sickID, double visitNo, int physicFlag)
        {
            // Columns are aliased to the *_NAME names the client grid binds to; USAGE is a quoted
            // identifier.
            return HygieneQuery.DataSetOf(HygieneDB.Select("SELECT D.ITEM_NAME, D.ITEM_SPEC, D.ITEM_QUANTITY, D.ITEM_UNIT ITEM_UNIT_NAME, D.FREQUENCY FREQUENCY_NAME, D.DAY_COUNT, D.\"USAGE\" USAGE_NAME"
                + " FROM zydisp.all_recipe_view D WHERE D.ORG_ID = :org AND D.SICK_ID = :sick AND D.VISIT_NO = :visit AND D.PHYSIC_FLAG = :flag ORDER BY D.RECIPE_NO, D.ROW_ID",
                "org", orgID, "sick", sickID, "visit", visitNo, "flag", physicFlag));
        }

        #endregion

        #region 健康体检、自理能力评估

        /// <summary>
        /// 健康体检列表；选定居民时列出其全部体检（同界面 GetSqlAdd 的规则）
        /// </summary>
        public DataSet GetHealthCheckRecordInfo(string inputXML, ref string outputXml)
        {
            return HygieneQuery.Answer(inputXML, ref outputXml, q =>
            {
                // When a positive sick_id is given, every other filter is skipped, including the
                // organisation filter. The list then holds all of that resident's health checks.
                if (!q.AndId("sick_id", "A.SICK_ID = :sick_id"))
                {
                    // In manage mode 1 the zone comes from the login organisation's row in
                    // org_dict, not from the input.
                    string zone = q["manage_mode"] == "1" ? HygieneDB.Select<string>("SELECT ZONE_CODE FROM zyuserdict.org_dict WHERE ORG_ID = :org", "org", q.LoginOrg) : "";
                    q.AndOrg("A.ORG_ID", zone, q.LoginOrg);
                    q.AndDate("start_date", "A.MEDICAL_TIME >= :start_date", 0);
                    q.AndDate("end_date", "A.MEDICAL_TIME < :end_date", 1);
                    q.AndIf("medical_no", "A.MEDICAL_NO = :medical_no");
                    q.AndIf("zone_code", "B.ZONE_CODE = :zone_code");
                    q.AndIf("sick_name", "B.SICK_NAME LIKE '%' || :sick_name || '%'");
                    q.AndIf("age_start", SickAge + " >= :age_start");
                    q.AndIf("age_end", SickAge + " <= :age_end");
                    // Keeps residents who have a health problem with this code.
                    q.AndIf("prom_code", "EXISTS (SELECT 1 FROM zyhygiene.hygiene_problem_master P WHERE P.SICK_ID = A.SICK_ID AND P.PROBLEM_CODE = :prom_code)");
                }
                return q.Page("A.MEDICAL_NO, A.ORG_ID, A.SICK_ID, B.ARCHIVE_CODE, B.SICK_NAME, " + SickAge + " AGE, B.ZONE_CODE, A.MEDICAL_TIME, A.MEDICAL_OPERATOR",
                    "zyhygiene.hygiene_sick_medical_record A" + SickArchiveJoin, "A.MEDICAL_NO");
            });
        }

        /// <summary>
        /// 保存体检表中新增或修改的一行；返回其体检号（新体检取 MedicalArchive 表单的文档序列）
        /// </summary>
        public int UpdateHealthCheckRecord(double staffCode, DataTable table)
        {
            // ChangedRow throws when the table has no added or modified row.
            DataRow source = ChangedRow(table);
            using (OracleConnection conn = OracleConnect.Connect())
            {
                // CreateDBTransaction receives the connection and transaction before any reads or
                // writes. The commit follows UpdateDataTable, and any exception rolls back and
                // rethrows.
                OracleTransaction trans = conn.BeginTransaction();
                try
                {
                    CreateDBTransaction(conn, trans);
                    long medicalNo = source["MEDICAL_NO"].To<long>();
                    DataTable dt = HygieneDB.GetTable("zyhygiene.hygiene_sick_medical_record", "MEDICAL_NO = :no", "no", medicalNo);
                    // When no stored row has this number, Rows.Add() appends an empty row whose
                    // state is Added.
                    DataRow row = dt.Rows.Count > 0 ? dt.Rows[0] : dt.Rows.Add();
                    // WithoutCreator removes CREATE_OPERATOR and CREATE_TIME from the source
                    // first, so those columns are not among the values passed to SetMatchValue.
                    row.SetMatchValue(WithoutCreator(source));
                    // Only a new row reaches this branch; an edited stored row keeps its number
                    // and creator.
                    if (row.RowState == DataRowState.Added)
                    {
                        // A new health check always gets its number from the sequence, whatever
                        // number the client sent.
                        medicalNo = Utility.GetSequenceNo("SICK_DOCUMENT_NO_SEQ"); // 与 MedicalArchive 表单同一序列
                        row["MEDICAL_NO"] = medicalNo;
                        row["CREATE_OPERATOR"] = staffCode;
                        row["CREATE_TIME"] = Utility.GetSysTime();
                    }
                    HygieneDB.UpdateDataTable(dt);
                    trans.Commit();
                    // Returns the new or existing number, cast to int.
                    return (int)medicalNo;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>删除一份体检</summary>
        public bool DeleteHealthCheckRecord(double orgID, double medicalNO)
        {
            // The count confirms the health check belongs to orgID. Otherwise false is returned
            // and nothing is deleted. The doubles are truncated to long.
            if (_db.Select<int>("SELECT COUNT(*) FROM zyhygiene.hygiene_sick_medical_record WHERE ORG_ID = :org_id AND MEDICAL_NO = :medical_no",
                "org_id", (long)orgID, "medical_no", (long)medicalNO) == 0) return false;
            // The deletion itself is handed to ServiceArchive, by number only, after the
            // organisation check.
            new ServiceArchive().DeleteMedicalArchiveInfo((long)medicalNO);
            return true;
        }

        /// <summary>
        /// 保存评估表中新增或修改的一行（老年人生活自理能力评估）；返回其评估号
        /// </summary>
        public int UpdateSelfAssessInfo(double staffCode, DataTable table)
        {
            // row.Table is the one-row clone made by WithoutCreator, so SaveAssessArchiveInfo
            // receives only this row, without creator columns. ORG_ID and SICK_ID are read from
            // that row.
            DataRow row = WithoutCreator(ChangedRow(table));
            return (int)new ServiceArchive().SaveAssessArchiveInfo(row["ORG_ID"].To<long>(), row["SICK_ID"].To<long>(), row.Table, (int)staffCode);
        }

        /// <summary>表中新增或修改的那一行</summary>
        private static DataRow ChangedRow(DataTable table)
        {
            // The first added or modified row wins. Unchanged and deleted rows are skipped, and an
            // empty table reaches the throw.
            foreach (DataRow row in table.Rows)
            {
                if (row.RowState == DataRowState.Added || row.RowState == DataRowState.Modified) return row;
            }
            throw new BeltezoException("没有需要保存的记录！");
        }

        /// <summary>该行的副本，不带客户端不填写的创建人、创建时间</summary>
        private static DataRow WithoutCreator(DataRow source)
        {
            // Clone copies only the schema; ImportRow adds a copy of the row with its values and
            // state. Columns are then removed from the copy, so the caller's table is unchanged.
            DataTable one = source.Table.Clone();
            one.ImportRow(source);
            foreach (string column in new[] { "CREATE_OPERATOR", "CREATE_TIME" })
            {
                if (one.Columns.Contains(column)) one.Columns.Remove(column);
            }
            return one.Rows[0];
        }

        #endregion

        #region 健康问题

        /// <summary>病人健康问题查询</summary>
        public DataSet GetProblemListInfo(string inputXml, out string outputXml)
        {
            // Answer takes a ref string while this method exposes an out parameter, so a local
            // carries the value across.
            string output = null;
            DataSet ds = HygieneQuery.Answer(inputXml, ref output, q =>
            {
                // Unlike the health-check list, sick_id does not replace the other filters here.
                q.AndId("sick_id", "P.SICK_ID = :sick_id");
                q.AndDate("start_date", "P.ARCHIVE_TIME >= :start_date", 0);
                q.AndDate("end_date", "P.ARCHIVE_TIME < :end_date", 1);
                q.AndIf("archive_code", "B.ARCHIVE_CODE = :archive_code");
                q.AndIf("zone_code", "B.ZONE_CODE LIKE :zone_code || '%'");
                q.AndIf("sick_name", "B.SICK_NAME LIKE :sick_name || '%'");
                q.AndIf("problem_code", "P.PROBLEM_CODE = :problem_code");
                q.AndIf("diagnose_code", "P.DIAGNOSE_CODE = :diagnose_code");
                q.AndIf("start_age", SickAge + " >= :start_age");
                q.AndIf("end_age", SickAge + " <= :end_age");
                // 区域共享模式下本区域居民的问题也可见
                string zone = Utility.GetParameterValue(q.LoginOrg, "hygiene_archive_manage_mode") == "1" ? q["default_zone_code"] : "";
                // The manage mode comes from the organisation parameter rather than the input. The
                // filter is on the archive's ORG_ID, and sick_org_id, when given, replaces the
                // login organisation.
                q.AndOrg("B.ORG_ID", zone, q["sick_org_id"].Length > 0 ? q["sick_org_id"].To<long>() : q.LoginOrg);
                // The inner join drops problems without an archive row; the left join keeps
                // problems whose code is missing from the dictionary, with a null name.
                return q.Page("P.PROBLEM_NO, P.SICK_ID, B.ARCHIVE_CODE, B.SICK_NAME, " + SickAge + " AGE, B.ZONE_CODE, P.PROBLEM_CODE, D.PROBLEM_NAME, "
                    + "P.DIAGNOSE_CODE, P.DIAGNOSE_NAME, P.ARCHIVE_TIME, P.ORG_ID",
                    "zyhygiene.hygiene_problem_master P JOIN zyhygiene.hygiene_sick_archive_record B ON B.SICK_ID = P.SICK_ID"
                    + " LEFT JOIN zysysdict.hygiene_problem_dict D ON D.PROBLEM_CODE = P.PROBLEM_CODE", "B.ARCHIVE_CODE, P.PROBLEM_NO");
            });
            outputXml = output;
            return ds;
        }

        /// <summary>健康问题内容的界面（XAML）；没有登记时为空，客户端用内置界面</summary>
        public string GetProblemContextXAML(string problemCode)
        {
            // A missing dictionary row gives null, which becomes the empty string.
            return HygieneDB.Select<string>("SELECT CONTEXT_XAML FROM zysysdict.hygiene_problem_xaml_dict WHERE PROBLEM_CODE = :code", "code", problemCode) ?? string.Empty;
        }

        /// <summary>病情流程内容的界面（XAML）；没有登记时为空，客户端用内置界面</summary>
        public string GetFlowContentXAML(string problemCode)
        {
            return HygieneDB.Select<string>("SELECT FLOW_XAML FROM zysysdict.hygiene_problem_xaml_dict WHERE PROBLEM_CODE = :code", "code", problemCode) ?? string.Empty;
        }

        #endregion

        #region 处方

        /// <summary>处方明细（医嘱档案的处方网格）</summary>
        public DataSet GetRecipeDetailByMasterNo(double recipeNo, ref string outputXml)
        {
            // With no input, the query's root is empty and Page is never called, so the output
            // holds an empty output element. Errors still come back as success false with a null
            // DataSet.
            return HygieneQuery.Answer(null, ref outputXml, q => HygieneQuery.DataSetOf(HygieneDB.Select(
                "SELECT D.DIAGNOSE_NAME, D.APPLY_TIME, D.ITEM_NAME, D.ITEM_SPEC, D.ITEM_PRICE, D.ITEM_QUANTITY, D.ITEM_UNIT, D.COST, D.CHARGE, D.SUBJECT_CLASS,"
                + " D.PHYSIC_DOSE, D.PHYSIC_DOSE_UNIT, D.FREQUENCY, D.DAY_COUNT, D.\"USAGE\", D.PHYSIC_AMOUNT, D.PHYSIC_AMOUNT_UNIT, D.APPLY_QUANTITY,"
                + " D.HERB_USE_METHOD, D.HERB_FRY_TYPE, D.HERB_FRY_METHOD, D.REMARK, D.MASTER_REMARK, D.RECIPE_NO, D.ROW_ID, D.VISIT_NO, O.ORG_NAME"
                + " FROM zydisp.all_recipe_view D LEFT JOIN zyuserdict.org_dict O ON O.ORG_ID = D.ORG_ID WHERE D.RECIPE_NO = :no ORDER BY D.ROW_ID", "no", recipeNo)));
        }

        #endregion

        #region 上传日志

        /// <summary>上传日志（条件为上传日志界面的 XML）；SELECTED 列供界面勾选补传</summary>
        public DataSet GetUpLoadLog(string xmlCondition)
        {
            return HygieneQuery.DataSetOf(new ArchiveUpload().GetUpLoadLog(xmlCondition));
        }

        /// <summary>补传勾选的居民档案（逗号分隔的 SICK_ID），在后台线程上传</summary>
        public bool ResetUpLoadSickArchive(string sickIdList)
        {
            // Success means UploadArchive returned 0.
            return new ServiceArchive().UploadArchive(sickIdList) == 0;
        }

        /// <summary>全部补传：重新上传最近一次档案上传失败的居民的档案</summary>
        public bool ResetUpLoadSickArchiveAll()
        {
            var failed = new ArchiveUploadDAL().GetArchiveUploadFailedRecord();
            // Duplicate SICK_IDs are not removed.
            var sickIdList = string.Join(",", failed.Rows.Cast<DataRow>().Select(r => r["SICK_ID"].ToString()));
            // With no failed records, the list is empty and true is returned without uploading.
            return sickIdList.Length == 0 || ResetUpLoadSickArchive(sickIdList);
        }

        #endregion
    }

    /// <summary>
    /// 客户端查询：root/input 的条件、分页（page_index、row_size、row_index）和输出文档
    /// （root/success、root/error、root/output）
    /// </summary>
    internal class HygieneQuery
    {
        /// <summary>
        /// A separate static DB instance, used only by Page.
        /// </summary>
        private static readonly DB Db = new DB();
        private readonly XElement _root;
        /// <summary>
        /// Starting with 1 = 1 lets every And append " AND ..." without checking whether it is the
        /// first condition.
        /// </summary>
        private readonly StringBuilder _where = new StringBuilder(" WHERE 1 = 1");
        /// <summary>
        /// Flat name/value pairs, in the order the conditions were added; Page passes them to each
        /// of its selects.
        /// </summary>
        private readonly List<object> _args = new List<object>();
        /// <summary>
        /// An empty output element, which is what Answer writes when Page is never called.
        /// </summary>
        private XElement _output = new XElement("output");

        private HygieneQuery(string inputXml)
        {
            // Without input, an empty root makes every condition and LoginOrg read as empty.
            _root = inputXml.IsNull() ? new XElement("root") : XDocument.Parse(inputXml).Root;
        }

        /// <summary>root/input 下某条件的值（去掉首尾空格），没有时为空串</summary>
        public string this[string name]
        {
            // The string cast of a missing element gives null, so a missing input or condition
            // becomes the empty string before trimming.
            get { return ((string)_root.Element("input")?.Element(name) ?? string.Empty).Trim(); }
        }

        /// <summary>登录机构（登录信息 root/org_id）</summary>
        public long LoginOrg
        {
            // Read from root/org_id, outside root/input, so the indexer cannot see it.
            get { return ((string)_root.Element("org_id")).To<long>(); }
        }

        public void And(string condition, params object[] args)
        {
            // The condition text is appended as given; only the values in args are bound.
            _where.Append(" AND ").Append(condition);
            _args.AddRange(args);
        }

        /// <summary>条件有值时加上；参数名即条件名</summary>
        public void AndIf(string name, string condition)
        {
            // The parameter is named after the input element, so the condition must use :name.
            if (this[name].Length > 0) And(condition, name, this[name]);
        }

        /// <summary>编号大于 0 时加上，返回是否加上</summary>
        public bool AndId(string name, string condition)
        {
            // Empty, non-positive or unreadable ids add nothing. The returned flag lets
            // GetHealthCheckRecordInfo skip its other filters.
            if (this[name].To<long>() <= 0) return false;
            And(condition, name, this[name].To<long>());
            return true;
        }

        /// <summary>日期条件：取界面日期的当天再加 days 天</summary>
        public void AndDate(string name, string condition, int days)
        {
            // Date parses the text with the current culture and drops the time of day. Text that
            // cannot be parsed throws, and Answer reports it as an error.
            if (this[name].Length > 0) And(condition, name, DateTime.Parse(this[name], CultureInfo.CurrentCulture).Date.AddDays(days));
        }

        /// <summary>本机构的记录；给出区域时也包括该区域居民的记录</summary>
        public void AndOrg(string orgColumn, string zone, long org)
        {
            // The zone branch matches by prefix on B.ZONE_CODE, so the FROM clause must alias the
            // resident archive as B. Because the parameter names are fixed, AndOrg can be used
            // once per query.
            if (zone.IsNull()) And(orgColumn + " = :login_org", "login_org", org);
            else And("(B.ZONE_CODE LIKE :login_zone || '%' OR " + orgColumn + " = :login_org)", "login_zone", zone, "login_org", org);
        }

        /// <summary>
        /// 一页数据（页号超出时为末页），并在输出中给出总行数、总页数、页号和行号；
        /// 给出 key 时，keyColumn 的值为 key 的行决定页号和行号
        /// </summary>
        public DataSet Page(string columns, string from, string order, string keyColumn = null, string key = null)
        {
            // The count, key-position and page queries share this text, so all three see the same
            // filter.
            string source = " FROM " + from + _where;
            object[] args = _args.ToArray();
            // 14 rows per page when row_size is missing or not positive.
            int size = this["row_size"].To<int>() > 0 ? this["row_size"].To<int>() : 14;
            int pageIndex = this["page_index"].To<int>(), rowIndex = this["row_index"].To<int>();
            int rows = Db.Select<int>("SELECT COUNT(*)" + source, args);
            if (key.IsNotNull())
            {
                // ROW_NUMBER uses the same order as the page query. For example, with size 14 and
                // position 30, page = 29/14+1 = 3 and row = 29%14 = 1, counted from 0. When
                // position is not positive, the requested page and row are kept.
                long position = Db.Select<long>("SELECT RN FROM (SELECT " + keyColumn + " ROW_KEY, ROW_NUMBER() OVER (ORDER BY " + order + ") RN" + source
                    + ") T WHERE ROW_KEY = :row_key", new List<object>(_args) { "row_key", key }.ToArray());
                if (position > 0)
                {
                    pageIndex = (int)((position - 1) / size) + 1;
                    rowIndex = (int)((position - 1) % size);
                }
            }
            // Ceiling division: 30 rows at 14 per page give 3 pages, and 0 rows give 0 pages.
            int pages = (rows + size - 1) / size;
            // Clamps the page to between 1 and pages: a missing page becomes 1, page 9 of 3
            // becomes 3, and with 0 pages the result is still 1.
            pageIndex = Math.Max(Math.Min(pageIndex, pages), 1);
            // A negative row index, such as -1, becomes 0.
            rowIndex = Math.Max(rowIndex, 0);
            // Page 3 at size 14 skips 28 rows; size and offset are integers written into the SQL
            // text.
            DataTable dt = Db.Select("SELECT " + columns + source + " ORDER BY " + order + " LIMIT " + size + " OFFSET " + (pageIndex - 1) * size, args);
            // Replaces the empty output that Answer writes into root.
            _output = new XElement("output", new XElement("tol_rows", rows), new XElement("tol_pages", pages),
                new XElement("row_index", rowIndex), new XElement("page_index", pageIndex));
            return DataSetOf(dt);
        }

        public static DataSet DataSetOf(DataTable dt)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(dt);
            return ds;
        }

        /// <summary>执行查询并写输出文档；出错时 success 为 false，error 为原因</summary>
        public static DataSet Answer(string inputXml, ref string outputXml, Func<HygieneQuery, DataSet> query)
        {
            try
            {
                // The callback runs first, so the output reflects any Page call it made.
                HygieneQuery q = new HygieneQuery(inputXml);
                DataSet ds = query(q);
                outputXml = new XElement("root", new XElement("success", "true"), new XElement("error"), q._output).ToString(SaveOptions.DisableFormatting);
                return ds;
            }
            catch (Exception ex)
            {
                // Any exception's message goes to error and the caller gets null; outputXml is set
                // on both paths.
                outputXml = new XElement("root", new XElement("success", "false"), new XElement("error", ex.Message)).ToString(SaveOptions.DisableFormatting);
                return null;
            }
        }
    }
}
