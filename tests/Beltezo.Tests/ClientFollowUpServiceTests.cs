/*
 * Checks the hygiene service's follow-up, health-check, self-assessment, chronic-problem,
 * prescription and upload-log calls. Each test seeds rows with direct SQL and compares them with
 * what the service returns. The seeded rows belong to organisation 919 or use numbers 919000 to
 * 919999, so the constructor can clear exactly those before each test and re-add the organisation
 * row that queries join to. Resident and FollowUp write the rows the queries need, Input builds
 * the screens' root/input XML, and Out reads one output value. The last test uploads to a local
 * WCHISService and counts what it receives.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Beltezo.BLL.Archive;
using Beltezo.BLL.Common;
using Beltezo.FrameWork.ContainerFactory;
using Beltezo.FrameWork.Database;
using Beltezo.Solsabex.Contract;
using Microsoft.Practices.Unity;
using Beltezo.Stubs;
using Xunit;

namespace Beltezo.Tests
{
    /// <summary>
    /// IServiceHygiene's follow-up, health-check, assessment, problem, prescription and upload-log
    /// methods, called as the screens call them. Rows of organisation 919, residents 919001...
    /// </summary>
    public class ClientFollowUpServiceTests
    {
        /// <summary>
        /// A long here, whereas the archive tests use a double; it also prefixes every seeded key.
        /// </summary>
        private const long Org = 919;
        private static readonly DB Db = new DB();
        /// <summary>
        /// Resolved from the Unity container as the interface, so the tests run against whatever
        /// implementation the container registers.
        /// </summary>
        private readonly IServiceHygiene _service = ContainerFactory.GetContainer().Resolve<IServiceHygiene>();

        public ClientFollowUpServiceTests()
        {
            // Clears each table this class seeds for organisation 919, including the prescription
            // view; xUnit builds a new instance, and so runs this cleanup, for every test.
            foreach (string table in new[] { "zyhygiene.hygiene_sick_followup_record", "zyhygiene.hygiene_mental_followup_record",
                "zyhygiene.hygiene_sick_medical_record", "zyhygiene.hygiene_sick_assess_record", "zyhygiene.hygiene_problem_master", "zyhygiene.hygiene_sick_archive_record", "zydisp.all_recipe_view" })
                Db.Execute("DELETE FROM " + table + " WHERE ORG_ID = :org", "org", Org);
            // These tables are cleared by key range because the rows seeded into them here are
            // matched by problem or resident number rather than by organisation.
            Db.Execute("DELETE FROM zyhygiene.hygiene_problem_flow_detail WHERE PROBLEM_NO BETWEEN 919000 AND 919999");
            Db.Execute("DELETE FROM zysick.sick_info_record WHERE SICK_ID BETWEEN 919000 AND 919999");
            Db.Execute("DELETE FROM zyhygiene.hygiene_upload_log WHERE SICK_ID BETWEEN 919000 AND 919999");
            Db.Execute("DELETE FROM zysys.sys_parameter WHERE ORG_ID = :org", "org", Org);
            // INSERT IGNORE leaves an existing row alone, so repeated runs keep a single
            // organisation row; its name is what the prescription grid shows as ORG_NAME.
            Db.Execute("INSERT IGNORE INTO zyuserdict.org_dict (ORG_ID, ORG_NAME, ZONE_CODE) VALUES (919, '测试中心', '3209190101')");
        }

        private static void Resident(long sickId, string name)
        {
            // ARCHIVE_ID equals the sick_id, the archive code is A followed by the sick_id, and
            // the birthday is exactly 70 years back, so a start age of 65 or 60 includes the
            // resident and 71 excludes them.
            Db.Execute("INSERT INTO zyhygiene.hygiene_sick_archive_record (ARCHIVE_ID, SICK_ID, ORG_ID, ARCHIVE_CODE, SICK_NAME, IDENTITY_CARD_NO, ZONE_CODE, BIRTHDAY)"
                + " VALUES (:id, :id, :org, :code, :name, :card, '3209190101', :birthday)", "id", sickId, "org", Org, "code", "A" + sickId, "name", name,
                "card", "32010519500101" + sickId % 10000, "birthday", DateTime.Today.AddYears(-70));
        }

        private static void FollowUp(long no, long sickId, int cls, DateTime time, DateTime next, int status = 1, string table = "zyhygiene.hygiene_sick_followup_record")
        {
            // Every follow-up is written with doctor 1001; status defaults to 1, and the voiding
            // test shows that 9 marks a voided record.
            Db.Execute("INSERT INTO " + table + " (FOLLOWUP_NO, ORG_ID, SICK_ID, FOLLOWUP_TIME, FOLLOWUP_NEXTTIME, FOLLOWUP_DOCTOR, FOLLOWUP_STATUS)"
                + " VALUES (:no, :org, :sick, :time, :next, 1001, :status)", "no", no, "org", Org, "sick", sickId, "time", time, "next", next, "status", status);
            // The class is set in a separate update only when cls is above 0, so with cls 0
            // FOLLOWUP_CLASS stays as the insert left it; the mental-health row uses this.
            if (cls > 0) Db.Execute("UPDATE " + table + " SET FOLLOWUP_CLASS = :cls WHERE FOLLOWUP_NO = :no", "cls", cls, "no", no);
        }

        /// <summary>The login XML with the screen's root/input elements.</summary>
        private static string Input(params string[] nameValues)
        {
            XElement input = new XElement("input");
            // Pairs each name with the next argument as its value; every call here passes an even
            // number of arguments.
            for (int i = 0; i < nameValues.Length; i += 2) input.Add(new XElement(nameValues[i], nameValues[i + 1]));
            // Unlike the archive tests' InputXml, this adds no staff_code element.
            return new XElement("root", new XElement("org_id", Org), input).ToString();
        }

        private static string Out(string outputXml, string path)
        {
            // Reads root/output/<name>; the success flag sits directly under root and is read
            // separately where a test needs it.
            return XDocument.Parse(outputXml).Root.Element("output").Element(path).Value;
        }

        [Fact]
        public void FollowUpListPagesAndFindsTheSavedFollowUp()
        {
            Resident(919001, "随访甲");
            // Sixteen class-1 follow-ups, one per day going back from today, numbered 919100 for
            // today through 919115 for 15 days ago.
            for (int i = 0; i < 16; i++) FollowUp(919100 + i, 919001, 1, DateTime.Today.AddDays(-i), DateTime.Today.AddMonths(3));
            string range = Input("start_date", DateTime.Today.AddDays(-30).ToString(), "end_date", DateTime.Today.ToString(), "sick_name", "随访",
                "prom_code", "1", "new_search", "1", "row_index", "0", "page_index", "1");
            string output = null;
            DataSet page = _service.GetFollowUpInfoNew(range, ref output);
            // The first page holds 14 rows, newest first, so 919100 leads; 16 rows at 14 per page
            // make 2 pages.
            Assert.Equal(14, page.Tables[0].Rows.Count);
            Assert.Equal(919100m, page.Tables[0].Rows[0]["FOLLOWUP_NO"]);
            Assert.Equal(new[] { "16", "2" }, new[] { Out(output, "tol_rows"), Out(output, "tol_pages") });

            // After a save the screen sends the saved follow-up's number with -1 indices: the oldest is row 1 of page 2.
            XDocument saved = XDocument.Parse(range);
            saved.Root.Element("input").SetElementValue("row_follow_id", "919115");
            saved.Root.Element("input").SetElementValue("row_index", "-1");
            saved.Root.Element("input").SetElementValue("page_index", "-1");
            page = _service.GetFollowUpInfoNew(saved.ToString(), ref output);
            // Newest first, page 1 holds 919100 to 919113, and page 2 holds 919114 at row 0 and
            // 919115 at row 1; the service reports those indices back for the screen to select.
            Assert.Equal(new[] { "1", "2" }, new[] { Out(output, "row_index"), Out(output, "page_index") });
            Assert.Equal(919115m, page.Tables[0].Rows[1]["FOLLOWUP_NO"]);
        }

        [Fact]
        public void FollowUpIsVoidedThenRestoredByItsOrganisationOnly()
        {
            FollowUp(919200, 919002, 2, DateTime.Today, DateTime.Today.AddMonths(3));
            // 0 means success. The record belongs to organisation 919, so organisation 1's attempt
            // returns -1 and status 9 stays until 919 restores it.
            Assert.Equal(0, _service.UpdateFollowUpInfo(Org, 919200, 9));
            Assert.Equal(9, Db.Select<int>("SELECT FOLLOWUP_STATUS FROM zyhygiene.hygiene_sick_followup_record WHERE FOLLOWUP_NO = 919200"));
            Assert.Equal(-1, _service.UpdateFollowUpInfo(1, 919200, 1));
            Assert.Equal(0, _service.UpdateFollowUpInfo(Org, 919200, 1));
            Assert.Equal(1, Db.Select<int>("SELECT FOLLOWUP_STATUS FROM zyhygiene.hygiene_sick_followup_record WHERE FOLLOWUP_NO = 919200"));
        }

        [Fact]
        public void FollowUpWarningListsDueFollowUpsInTheWindow()
        {
            Resident(919003, "预警甲");
            Resident(919004, "预警乙");
            DateTime due = DateTime.Today.AddDays(3);
            FollowUp(919300, 919003, 1, DateTime.Today.AddMonths(-3), due);                   // due
            FollowUp(919301, 919004, 1, DateTime.Today.AddMonths(-3), due);                   // followed up since
            FollowUp(919302, 919004, 1, DateTime.Today.AddDays(-1), DateTime.Today.AddMonths(3));
            FollowUp(919303, 919004, 2, DateTime.Today.AddMonths(-3), due, 9);                // voided
            FollowUp(919304, 919004, 0, DateTime.Today.AddMonths(-3), due, 1, "zyhygiene.hygiene_mental_followup_record");
            // Runs the warning query from today through the due date for the given class code and
            // returns FOLLOWUP_NO/sick_id pairs for comparison.
            Func<string, string[]> warned = cls =>
            {
                string output = null;
                DataSet ds = _service.GetFollowUpWarnNew(Input("start_date", DateTime.Today.ToShortDateString(), "end_date", due.ToShortDateString(),
                    "prom_code", cls, "sick_name", "预警", "sick_id", "0", "manage_mode", "0", "page_index", "1", "new_search", "newSearch", "row_size", "14"), ref output);
                return ds.Tables[0].Select().Select(r => r["FOLLOWUP_NO"] + "/" + r["sick_id"]).ToArray();
            };
            // With no class filter only 919300 is due: 919301 is followed by the later 919302,
            // 919303 is voided, and 919304 is in the mental-health table.
            Assert.Equal(new[] { "919300/919003" }, warned(""));
            // Class code 4 reads the mental-health table, where 919304 is due.
            Assert.Equal(new[] { "919304/919004" }, warned("4"));
            // The same code 4 is what the class picker's dictionary lists for this class.
            Assert.Equal("精神病", DictCache.GetDictNameValue("FOLLOWUP_CLASS_DICT", "4"));   // the screen's class picker

            // The screen's own SQL fragment, appended as given.
            string sqlAdd = " and A.followup_nexttime >= to_date('" + DateTime.Today.ToString("yyyy-MM-dd HH:mm:ss") + "','yyyy-mm-dd hh24:mi:ss')"
                + " and A.followup_nexttime <  to_date('" + due.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss") + "','yyyy-mm-dd hh24:mi:ss')"
                + " and A.followup_class =1 and B.sick_name like '预警%' and a.org_id = " + Org;
            // The older method appends the condition text as given, covering next dates from today
            // up to but not including the day after due; for class 1 it too is expected to return
            // only 919300.
            Assert.Equal(new object[] { 919300m }, _service.GetFollowUpWarn(Org, sqlAdd).Tables[0].Select().Select(r => r["FOLLOWUP_NO"]));
        }

        [Fact]
        public void PrescriptionsFillTheGridTheFollowUpAndTheSoapNote()
        {
            // Two visits for resident 919005: recipe 919001, thirty days old, by operator 1002,
            // and recipe 919002 today by 1001, with two drug rows and one row with PHYSIC_FLAG 0.
            Db.Execute("INSERT INTO zydisp.all_recipe_view (RECIPE_NO, ROW_ID, ORG_ID, SICK_ID, VISIT_NO, APPLY_TIME, APPLY_OPERATOR, PHYSIC_FLAG, CLASS_NAME, ITEM_CODE,"
                + " ITEM_NAME, FREQUENCY, \"USAGE\") VALUES (919001, 1, 919, 919005, 1, :old, 1002, 1, '西药', 11, '硝苯地平', 'qd', '口服'),"
                + " (919002, 1, 919, 919005, 2, :now, 1001, 1, '胰岛素', 12, '门冬胰岛素', 'tid', '皮下注射'), (919002, 2, 919, 919005, 2, :now, 1001, 1, '西药', 13, '二甲双胍', 'bid', '口服'),"
                + " (919002, 3, 919, 919005, 2, :now, 1001, 0, '检查', 14, '血糖测定', null, null)", "old", DateTime.Today.AddDays(-30), "now", DateTime.Today);

            string output = null;
            DataTable grid = _service.GetRecipeDetailByMasterNo(919002, ref output).Tables[0];
            Assert.Equal("true", XDocument.Parse(output).Root.Element("success").Value);
            // The detail grid lists all three rows of recipe 919002 in row order, the PHYSIC_FLAG
            // 0 row included, each joined to the organisation name the constructor seeded.
            Assert.Equal(new[] { "门冬胰岛素", "二甲双胍", "血糖测定" }, grid.Select().Select(r => (string)r["ITEM_NAME"]));
            Assert.Equal("测试中心", grid.Rows[0]["ORG_NAME"]);

            DataTable physic = _service.GetSickPhysicInfo(Org, 919005).Tables[0];
            // Only today's two drug rows come back, without the PHYSIC_FLAG 0 row or the older
            // visit, with item code 12 first.
            Assert.Equal(new[] { "门冬胰岛素", "二甲双胍" }, physic.Select().Select(r => (string)r["item_name"]));
            Assert.Single(physic.Select("item_code <> 12"));
            Assert.Equal(1001m, physic.Rows[0]["apply_operator"]);

            DataTable used = _service.GetSickPhysicUsedInfo(Org, 919005, 1, 1).Tables[0];
            // The last two arguments are both 1; the first row is the 30-day-old drug, and its
            // frequency and usage names match the stored text.
            Assert.Equal("硝苯地平/qd/口服", used.Rows[0]["ITEM_NAME"] + "/" + used.Rows[0]["FREQUENCY_NAME"] + "/" + used.Rows[0]["USAGE_NAME"]);
        }

        [Fact]
        public void ChronicProblemLayoutsWriteTheFlowContentTheFollowUpReads()
        {
            // An unknown problem code gives an empty string rather than an error, for both
            // layouts.
            Assert.Equal("", _service.GetProblemContextXAML("NOSUCH"));
            Assert.Equal("", _service.GetFlowContentXAML("NOSUCH"));
            foreach (string code in new[] { "MBGXY", "MBTNB", "MBNXG", "MBMZF", "MBGXB", "MBEZL" })
            {
                // Each of the six chronic-problem codes returns a XAML UserControl whose tagged
                // inputs include SYMPTOM.
                XElement layout = XElement.Parse(_service.GetProblemContextXAML(code));
                Assert.Equal("UserControl", layout.Name.LocalName);
                Assert.Contains(Inputs(layout), n => n == "SYMPTOM");
            }

            // What HygieneCommon writes from the diabetes flow layout: one element per tagged control, named after it.
            XElement flow = XElement.Parse(_service.GetFlowContentXAML("MBTNB"));
            string[] names = Inputs(flow);
            Assert.Contains("BS_FPG", names);
            // One element per tagged name, filled with x except for the two fields the read-back
            // checks.
            XElement content = new XElement("root", names.Select(n => new XElement(n, n == "BLOOD_PRESSURE_FIRST" ? "85" : n == "BS_FPG" ? "7.2" : "x")));
            Resident(919006, "问题甲");
            Db.Execute("INSERT INTO zyhygiene.hygiene_problem_master (PROBLEM_NO, SICK_ID, ORG_ID, PROBLEM_CODE, ARCHIVE_TIME) VALUES (919006, 919006, 919, 'MBTNB', SYSDATE)");
            // A problem with code MBTNB and one flow-detail row holding that XML, both keyed by
            // 919006.
            Db.Execute("INSERT INTO zyhygiene.hygiene_problem_flow_detail (PROBLEM_NO, FLOW_SUB_NO, ARCHIVE_TIME, FLOW_CONTENT) VALUES (919006, 1, SYSDATE, :c)", "c", content.ToString());

            // GetSickPhysicInfo's result also carries the flow-detail table, from which the stored
            // content is read back.
            string read = (string)_service.GetSickPhysicInfo(Org, 919006).Tables["zyhygiene.hygiene_problem_flow_detail"].Rows[0]["FLOW_CONTENT"];
            Assert.Contains("<BLOOD_PRESSURE_FIRST>85</BLOOD_PRESSURE_FIRST>", read);
            Assert.Contains("<BS_FPG>7.2</BS_FPG>", read);
        }

        private static string[] Inputs(XElement layout)
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            // Collects the x:Name of each descendant whose Tag text contains the createXML Y
            // marker; the XAML namespace is needed because Name is the x: attribute, and an
            // element without a Tag yields no entry.
            return layout.Descendants().Where(e => ((string)e.Attribute("Tag") ?? "").Contains("<createXML>Y</createXML>"))
                .Select(e => (string)e.Attribute(x + "Name")).ToArray();
        }

        [Fact]
        public void ProblemListFiltersByProblemAndAge()
        {
            Resident(919007, "问题乙");
            // Two problems for the same resident, one per code.
            Db.Execute("INSERT INTO zyhygiene.hygiene_problem_master (PROBLEM_NO, SICK_ID, ORG_ID, PROBLEM_CODE, ARCHIVE_TIME) VALUES"
                + " (919007, 919007, 919, 'MBGXY', SYSDATE), (919008, 919007, 919, 'MBTNB', SYSDATE)");
            Func<string, string, DataSet> list = (code, startAge) =>
            {
                string output;
                DataSet ds = _service.GetProblemListInfo(Input("sick_id", "-1", "start_date", DateTime.Today.ToShortDateString(), "end_date", DateTime.Today.ToShortDateString(),
                    "sick_name", "问题乙", "problem_code", code, "start_age", startAge, "sick_org_id", "919", "page_index", "1", "new_search", "1", "row_size", "14"), out output);
                // Checked on every call: the reported total must equal the rows returned, since
                // all of them fit one 14-row page.
                Assert.Equal(ds.Tables[0].Rows.Count.ToString(), Out(output, "tol_rows"));
                return ds;
            };
            // Filtering by MBGXY leaves exactly one row, and the test expects its PROBLEM_NAME
            // from the problem dictionary.
            DataRow row = list("MBGXY", "65").Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal("919007/919007/高血压", row["Problem_no"] + "/" + row["sick_id"] + "/" + row["PROBLEM_NAME"]);
            // With no code both problems are listed; a start age of 71 excludes the 70-year-old
            // resident.
            Assert.Equal(2, list("", "").Tables[0].Rows.Count);
            Assert.Empty(list("", "71").Tables[0].Rows);
        }

        [Fact]
        public void HealthCheckIsSavedListedAndDeleted()
        {
            Resident(919009, "体检甲");
            // The screen's table: the archive's medical records with a new row added by SickArchiveManager.
            DataTable table = Db.GetTable("zyhygiene.hygiene_sick_medical_record", "SICK_ID = :sick", "sick", 919009);
            DataRow row = table.NewRow();
            row["org_id"] = Org;
            row["sick_id"] = 919009;
            row["MEDICAL_CONTENT"] = "<ROOT><ORG_ID>919</ORG_ID></ROOT>";
            row["MEDICAL_OPERATOR"] = "张医生";
            row["MEDICAL_TIME"] = DateTime.Today;
            table.Rows.Add(row);
            // The first argument is the operator, written as CREATE_OPERATOR on insert; the result
            // is the new MEDICAL_NO.
            int medicalNo = _service.UpdateHealthCheckRecord(1001, table);
            Assert.True(medicalNo > 0);
            Assert.Equal(1001, Db.Select<int>("SELECT CREATE_OPERATOR FROM zyhygiene.hygiene_sick_medical_record WHERE MEDICAL_NO = :no", "no", medicalNo));

            string output = null;
            DataTable list = _service.GetHealthCheckRecordInfo(Input("start_date", DateTime.Today.AddMonths(-1).ToShortDateString(), "end_date", DateTime.Today.ToShortDateString(),
                "sick_name", "体检甲", "age_start", "60", "manage_mode", "1", "page_index", "1", "new_search", "newSearch"), ref output).Tables[0];
            Assert.Equal((decimal)medicalNo, list.Rows.Cast<DataRow>().Single()["medical_no"]);
            Assert.Equal("1", Out(output, "tol_rows"));

            // Edited and saved again: the same record.
            table = Db.GetTable("zyhygiene.hygiene_sick_medical_record", "SICK_ID = :sick", "sick", 919009);
            table.Rows[0]["MEDICAL_OPERATOR"] = "李护士";
            // Saving the edited row returns the same number, and CREATE_OPERATOR stays 1001 even
            // though operator 1002 saved it.
            Assert.Equal(medicalNo, _service.UpdateHealthCheckRecord(1002, table));
            Assert.Equal("李护士/1001", Db.Select("SELECT MEDICAL_OPERATOR || '/' || CREATE_OPERATOR FROM zyhygiene.hygiene_sick_medical_record WHERE SICK_ID = 919009").Rows[0][0]);

            // Deletion is bound to the organisation: organisation 1 gets false, 919 gets true, and
            // a second delete gets false because the row is gone.
            Assert.False(_service.DeleteHealthCheckRecord(1, medicalNo));
            Assert.True(_service.DeleteHealthCheckRecord(Org, medicalNo));
            Assert.False(_service.DeleteHealthCheckRecord(Org, medicalNo));
            Assert.Equal(0, Db.Select<int>("SELECT COUNT(*) FROM zyhygiene.hygiene_sick_medical_record WHERE SICK_ID = 919009"));
        }

        [Fact]
        public void SelfAssessmentIsSavedWithItsCreatorThenEdited()
        {
            DataTable table = Db.GetTable("zyhygiene.hygiene_sick_assess_record", "SICK_ID = 919011");
            DataRow row = table.NewRow();
            row["org_id"] = Org;
            row["sick_id"] = 919011;
            row["ASSESS_CONTENT"] = "<ROOT><ORG_ID>919</ORG_ID></ROOT>";
            row["ASSESS_OPERATOR"] = "张医生";
            row["ASSESS_TIME"] = DateTime.Today;
            table.Rows.Add(row);
            // Same contract as the health check: operator first, and the assessment number is
            // returned.
            int assessNo = _service.UpdateSelfAssessInfo(1001, table);
            Assert.True(assessNo > 0);

            table = Db.GetTable("zyhygiene.hygiene_sick_assess_record", "SICK_ID = 919011");
            table.Rows[0]["ASSESS_CONTENT"] = "<ROOT><总分>3</总分></ROOT>";
            // The second save keeps 1001 as creator and records 1002 as MODIFY_OPERATOR.
            Assert.Equal(assessNo, _service.UpdateSelfAssessInfo(1002, table));
            Assert.Equal("<ROOT><总分>3</总分></ROOT>/1001/1002", Db.Select("SELECT ASSESS_CONTENT || '/' || CREATE_OPERATOR || '/' || MODIFY_OPERATOR"
                + " FROM zyhygiene.hygiene_sick_assess_record WHERE SICK_ID = 919011").Rows[0][0]);
        }

        [Fact]
        public void AnInputTheQueryCannotReadIsReportedInTheOutput()
        {
            string output = null;
            // An unreadable start_date makes the call return null, and the output carries success
            // false with a non-empty error.
            Assert.Null(_service.GetHealthCheckRecordInfo(Input("start_date", "not a date"), ref output));
            XElement root = XElement.Parse(output);
            Assert.Equal("false", root.Element("success").Value);
            Assert.NotEmpty(root.Element("error").Value);
        }

        [Fact]
        public void ResidentTickedInTheUploadLogAndResidentsWhoseLastUploadFailedAreUploadedAgain()
        {
            string key = Path.GetTempFileName();
            // A temporary file holding the 16 bytes of a new Guid is the key file the upload
            // configuration points to.
            File.WriteAllBytes(key, Guid.NewGuid().ToByteArray());
            // The using block disposes the service before the key file is deleted.
            using (WCHISService district = new WCHISService(WCHISService.FreePort(), key))
            {
                // This parameter row turns uploading on for organisation 919 and gives the key
                // path and the local service's URL.
                Db.Execute("INSERT INTO zysys.sys_parameter VALUES (919, 'upload_health_Hygiene', :v)", "v", new XElement("root", new XElement("isupload", "Y"),
                    new XElement("keypath", key), new XElement("webserviceurl", district.Url)).ToString());
                Db.Execute("INSERT IGNORE INTO zyuserdict.org_extend_dict (ORG_ID, HEALTH_ORG_CODE) VALUES (919, 'H919')");
                Db.Execute("INSERT INTO zysick.sick_info_record (SICK_ID, SICK_NAME, IDENTITY_CARD_NO) VALUES (919010, '上传甲', 'ID919010')");
                // The card number C919010 is what the service is expected to receive as the
                // person's ssid.
                Db.Execute("INSERT IGNORE INTO zyhygiene.citizen_health_card VALUES ('C919010', 919, '上传甲', 'ID919010', SYSDATE)");
                Resident(919010, "上传甲");
                Db.Execute("UPDATE zyhygiene.hygiene_sick_archive_record SET ARCHIVE_TIME = SYSDATE, MODIFY_OPERATOR = 1001 WHERE SICK_ID = 919010");
                // The first upload, giving the resident's first log row and the first received
                // call.
                new ArchiveUpload(919010, Org, 1001, "").UpLoad();

                // The screen's filter; a row ticked in the grid.
                DataTable log = _service.GetUpLoadLog("<root><sick_name>上传甲</sick_name><org_id>919</org_id><upload_status>-1</upload_status></root>").Tables[0];
                // Mirrors the grid: the one logged row is ticked, and the ticked sick_ids are
                // joined with commas for ResetUpLoadSickArchive.
                log.Rows.Cast<DataRow>().Single()["SELECTED"] = 1;
                string ids = string.Join(",", log.Select("SELECTED=1").Select(r => r["SICK_ID"].ToString()));
                Assert.True(_service.ResetUpLoadSickArchive(ids));
                // The re-upload completes in the background, so the test polls up to 100 times at
                // 100 ms, about 10 seconds, until a second log row appears.
                for (int i = 0; i < 100 && Db.Select<int>("SELECT COUNT(*) FROM zyhygiene.hygiene_upload_log WHERE SICK_ID = 919010") < 2; i++) System.Threading.Thread.Sleep(100);
                Assert.Equal(2, district.Received.Count(c => c.Method == "HealthDocProcessByXML_Back" && c.Document.Root.Element("person").Element("ssid").Value == "C919010"));

                // Re-upload all: the residents whose latest archive upload failed.
                Db.Execute("INSERT INTO zyhygiene.hygiene_upload_log (LOG_ID, SICK_ID, UPLOAD_TYPE, UPLOAD_STATUS) VALUES (zyhygiene.HYGIENE_UPLOAD_LOG_SEQ.NEXTVAL, 919010, 1, 0)");
                Assert.True(_service.ResetUpLoadSickArchiveAll());
                // Polls the same way until a third call has arrived.
                for (int i = 0; i < 100 && district.Received.Count(c => c.Method == "HealthDocProcessByXML_Back") < 3; i++) System.Threading.Thread.Sleep(100);
                Assert.Equal(3, district.Received.Count(c => c.Method == "HealthDocProcessByXML_Back" && c.Document.Root.Element("person").Element("ssid").Value == "C919010"));
            }
            File.Delete(key);
        }
    }
}
