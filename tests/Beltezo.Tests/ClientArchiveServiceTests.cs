/*
 * Drives the resident-archive service the way the client screens do, then checks the results
 * against the database. Most tests first create a resident with SaveNewResident. It fetches the
 * empty archive tables for sick 0, adds one filled row and saves it, so later calls have a real
 * sick_id. List queries are built by InputXml as the root/input XML the screens send, and Output
 * reads their status XML back. Org and Staff tie the rows to one organisation, and the constructor
 * clears that organisation's archives before each test.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Beltezo.BLL.Archive.Services;
using Beltezo.FrameWork.ContainerFactory;
using Beltezo.FrameWork.Database;
using Beltezo.Solsabex.Contract;
using Microsoft.Practices.Unity;
using Xunit;

namespace Beltezo.Tests
{
    /// <summary>The resident-archive services as the client's screens call them (SickArchiveList, SickArchiveManager, SickArchiveRecordNew).</summary>
    public class ClientArchiveServiceTests
    {
        /// <summary>
        /// Kept as double because the service takes organisation and resident numbers as doubles;
        /// CheckIdentityCardNo even passes its result back through a ref double.
        /// </summary>
        private const double Org = 8801, Staff = 1001;
        /// <summary>
        /// One static connection, shared by every test in the class, for direct SQL checks and
        /// cleanup.
        /// </summary>
        private static readonly DB Db = new DB();
        /// <summary>
        /// The concrete class is constructed directly rather than resolved from the container;
        /// IServiceSick and IServiceUtility are resolved from the container where a test needs
        /// them.
        /// </summary>
        private readonly ServiceHygiene _hygiene = new ServiceHygiene();

        public ClientArchiveServiceTests()
        {
            // xUnit creates a new instance for every test, so this delete runs before each one and
            // removes only organisation 8801's archive records.
            Db.Execute("DELETE FROM zyhygiene.hygiene_sick_archive_record WHERE ORG_ID = :org", "org", Org);
        }

        private static string NewIdNo()
        {
            // Appends a random four-digit number to a fixed prefix, so residents created in one
            // run usually get different identity card numbers; the duplicate test reuses one value
            // on purpose.
            return "32010519900307" + new Random().Next(1000, 9999);
        }

        /// <summary>The login XML with the screen's input elements (GetInputXml / SetArchiveRecordBySickID).</summary>
        private static string InputXml(params string[] nameValues)
        {
            var input = new XElement("input");
            // Reads the arguments as alternating names and values, and stops once no full pair is
            // left, so an odd trailing name is dropped: InputXml("sick_id", "5", "page_index")
            // yields only a sick_id element holding 5.
            for (var i = 0; i + 1 < nameValues.Length; i += 2) input.Add(new XElement(nameValues[i], nameValues[i + 1]));
            // org_id and staff_code sit beside input under root, as in the login XML.
            return new XElement("root", new XElement("org_id", Org), new XElement("staff_code", Staff), input).ToString();
        }

        private static string Output(string outputXml, string path)
        {
            var e = XDocument.Parse(outputXml).Root;
            // Steps down one child element per slash-separated name, so "output/tol_rows" reads
            // root/output/tol_rows; a missing step leaves e null and the Value access throws,
            // which fails the test.
            foreach (var name in path.Split('/')) e = e.Element(name);
            return e.Value;
        }

        /// <summary>A new resident's base archive as SickArchiveRecordNew fills it, saved; returns the new sick_id.</summary>
        private int SaveNewResident(string name, string idNo)
        {
            // Asking for sick 0 gives the archive tables with no resident in them, so the new row
            // gets the schema SaveHealthArchive expects.
            var table = _hygiene.GetArchiveBySick(0, Staff).Tables["zyhygiene.hygiene_sick_archive_record"];
            var row = table.NewRow();
            row["org_id"] = Org;
            // The number is generated from the zone; the first test expects 17 characters that
            // start with the 10-digit zone code, so 7 characters follow it.
            row["ARCHIVE_CODE"] = _hygiene.GetSickArchiveNO(Org, 3201050101);
            row["ZONE_CODE"] = "3201050101";
            row["ARCHIVE_TIME"] = DateTime.Today;
            row["ARCHIVE_STATUS"] = "3";
            row["SICK_NAME"] = name;
            row["IDENTITY_CARD_NO"] = idNo;
            row["CREATE_TIME"] = DateTime.Now;
            row["CREATE_OPERATOR"] = Staff;
            // The base-archive fields are stored as one XML text: sex and marriage are pairs of
            // 0/1 flags, and the nationality carries its code in an attribute. The first test
            // expects these to appear in the registration as sex 2, marital state 20 and nation 1.
            row["ARCHIVE_CONTENT"] = new XElement("ROOT", new XElement("SEX_MAN", "0"), new XElement("SEX_WOMAN", "1"), new XElement("BIRTHDAY", "1990-03-07"),
                new XElement("HOME_PHONE", "13800000000"), new XElement("HOME_ADDRESS", "建邺路1号"), new XElement("NATIONAL", "汉族", new XAttribute("CODE", "1")),
                new XElement("MARRIAGE_UNMARRIED", "0"), new XElement("MARRIAGE_MARRIED", "1")).ToString();
            table.Rows.Add(row);
            // The first argument names the kind of archive being saved; for BaseArchive the result
            // is the resident's sick_id, and a failed save returns -1.
            return _hygiene.SaveHealthArchive("BaseArchive", table);
        }

        [Fact]
        public void NewResidentIsRegisteredAndFoundByGetArchiveBySick()
        {
            var sickID = SaveNewResident("王新", NewIdNo());
            Assert.True(sickID > 0);

            var ds = _hygiene.GetArchiveBySick(sickID, Staff);
            // Other tests look up the archive, follow-up, problem-detail and prescription tables
            // by name in this set.
            Assert.Equal(10, ds.Tables.Count);
            // the manager gives a new row its sick_id only when that column is not the first
            Assert.All(ds.Tables.Cast<DataTable>(), t => Assert.NotEqual(0, t.Columns.IndexOf("sick_id")));
            var archive = ds.Tables["zyhygiene.hygiene_sick_archive_record"].Rows[0];
            Assert.Equal(17, archive["ARCHIVE_CODE"].ToString().Length);
            Assert.StartsWith("3201050101", archive["ARCHIVE_CODE"].ToString());
            // A new resident has no prescriptions, so the prescription view's table is present but
            // empty.
            Assert.Equal(0, ds.Tables["zydisp.all_recipe_view"].Rows.Count);
            var sickInfo = ContainerFactory.GetContainer().Resolve<IServiceSick>();
            var registered = sickInfo.GetSickInfo(Org, sickID).Tables[0].Rows[0];
            Assert.Equal(("王新", 2m, new DateTime(1990, 3, 7), "13800000000", "建邺路1号", 1m, 20m), (registered["SICK_NAME"], registered["SICK_SEX"], registered["BIRTHDAY"],
                registered["SICK_PHONE"], registered["SICK_ADDRESS"], registered["NATION"], registered["MARITAL_STATE"]));

            // an edit of the existing archive writes the registration again
            var table = _hygiene.GetArchiveBySick(sickID, Staff).Tables["zyhygiene.hygiene_sick_archive_record"];
            // The stored XML text is edited in place: the phone changes and SEX_MAN becomes 1, so
            // the registration should then show sex 1 instead of 2.
            table.Rows[0]["ARCHIVE_CONTENT"] = table.Rows[0]["ARCHIVE_CONTENT"].ToString().Replace("13800000000", "025-1234").Replace("<SEX_MAN>0", "<SEX_MAN>1");
            // Saving an existing archive returns the same sick_id rather than creating a second
            // resident.
            Assert.Equal(sickID, _hygiene.SaveHealthArchive("BaseArchive", table));
            registered = sickInfo.GetSickInfo(Org, sickID).Tables[0].Rows[0];
            Assert.Equal(("025-1234", 1m), (registered["SICK_PHONE"], registered["SICK_SEX"]));
        }

        [Fact]
        public void ListQueryFiltersAndPages()
        {
            var ids = new[] { SaveNewResident("甲", NewIdNo()), SaveNewResident("乙", NewIdNo()), SaveNewResident("丙", NewIdNo()) };
            var output = string.Empty;
            // All three residents are in zone 3201050101, and the filter uses the shorter prefix
            // 32010501 with 2 rows per page, asking for page 2.
            var ds = _hygiene.GetSickArchiveListRecord(InputXml("zone_code", "32010501", "page_index", "2", "new_search", "1",
                "status_normal", "1", "row_size", "2"), ref output);
            Assert.Equal("true", Output(output, "success"));
            Assert.Equal("3", Output(output, "output/tol_rows"));
            // 3 matching rows at 2 per page make 2 pages, and page 2 holds the one remaining row.
            Assert.Equal("2", Output(output, "output/tol_pages"));
            Assert.Equal("2", Output(output, "output/page_index"));
            // The first seven columns come in the order the list grid binds them.
            Assert.Equal(new[] { "ARCHIVE_CODE", "SICK_NAME", "IDENTITY_CARD_NO", "ZONE_CODE", "SICK_ADDRESS", "ARCHIVE_TIME", "CREATE_TIME" },
                ds.Tables[0].Columns.Cast<DataColumn>().Take(7).Select(c => c.ColumnName));
            Assert.Single(ds.Tables[0].Rows);

            int rows = 0, pages = 0;
            var list = new DataSet();
            // GetArchiveList returns XML text, so it is read into a DataSet; the row and page
            // totals come back through the ref arguments, here 1 row for the unique name.
            list.ReadXml(new StringReader(_hygiene.GetArchiveList(InputXml("sick_name", "甲"), true, 1, 14, ref rows, ref pages)));
            Assert.Equal(ids[0], list.Tables[0].Rows[0]["SICK_ID"].To<int>());
            Assert.Equal(1, rows);

            // the single-record query after a save: only sick_id, page_index and row_index
            ds = _hygiene.GetSickArchiveListRecord(InputXml("sick_id", ids[1].ToString(), "page_index", "1", "row_index", "0"), ref output);
            Assert.Equal("乙", ds.Tables[0].Rows[0]["SICK_NAME"]);
            Assert.Equal(ids[1], ds.Tables[0].Rows[0]["sick_id"].To<int>());

            // a name with the other-conditions branch, and a status that excludes the normal archives
            ds = _hygiene.GetSickArchiveListRecord(InputXml("sick_name", "丙", "page_index", "1"), ref output);
            Assert.Equal("1", Output(output, "output/tol_rows"));
            // Only status_dead is set, so a normal archive such as the one just saved must not be
            // listed.
            ds = _hygiene.GetSickArchiveListRecord(InputXml("zone_code", "32010501", "status_dead", "1", "page_index", "1"), ref output);
            Assert.DoesNotContain(ds.Tables[0].Select(), r => r["SICK_NAME"].ToString() == "丙");
        }

        [Fact]
        public void BadInputGivesSuccessFalse()
        {
            var output = string.Empty;
            // The XML is cut off and cannot be parsed, and the failure is reported in the output
            // XML instead of being thrown.
            _hygiene.GetSickArchiveListRecord("<root><input>", ref output);
            Assert.Equal("false", Output(output, "success"));
            Assert.NotEmpty(Output(output, "error"));
        }

        [Fact]
        public void FollowUpSavedReturnsItsNumberThenDeleted()
        {
            var sickID = SaveNewResident("随访", NewIdNo());
            var table = _hygiene.GetArchiveBySick(sickID, Staff).Tables["zyhygiene.hygiene_sick_followup_record"];
            var row = table.NewRow();
            row["org_id"] = Org;
            row["sick_id"] = sickID;
            row["FOLLOWUP_STATUS"] = 1d;
            row["FOLLOWUP_CLASS"] = 1;
            row["FOLLOWUP_TIME"] = DateTime.Today;
            row["CREATE_OPERATOR"] = Staff;
            table.Rows.Add(row);
            var followupNo = _hygiene.SaveHealthArchive("FollowUpArchive", table);
            Assert.True(followupNo > 0);

            table = _hygiene.GetArchiveBySick(sickID, Staff).Tables["zyhygiene.hygiene_sick_followup_record"];
            // The saved follow-up is found by the number SaveHealthArchive returned and marked
            // deleted, so DeleteHealthArchive sees a deleted row; 0 signals success.
            var saved = table.Select("followup_no = " + followupNo)[0];
            saved.Delete();
            Assert.Equal(0, _hygiene.DeleteHealthArchive(table));
            Assert.Empty(_hygiene.GetArchiveBySick(sickID, Staff).Tables["zyhygiene.hygiene_sick_followup_record"].Rows);
        }

        [Fact]
        public void FailedSaveReturnsMinusOneAndWritesNothing()
        {
            var table = _hygiene.GetArchiveBySick(0, Staff).Tables["zyhygiene.hygiene_problem_soap_detail"];
            // A random problem number keeps this test's rows apart from other runs, because the
            // constructor clears only archive records.
            var problemNo = new Random().Next(900000, 999999);
            foreach (var describe in new[] { "S1", "S2" }) // the same key twice: the second insert fails
            {
                var row = table.NewRow();
                row["problem_no"] = problemNo;
                row["SOAP_SUB_NO"] = 1;
                row["describe_s"] = describe;
                table.Rows.Add(row);
            }
            // -1 together with a count of 0 shows that the first, valid row was not kept either:
            // the save is all or nothing.
            Assert.Equal(-1, _hygiene.SaveHealthArchive("ProblemDetailArchive", table));
            Assert.Equal(0, Db.Select<int>("SELECT COUNT(*) FROM zyhygiene.hygiene_problem_soap_detail WHERE PROBLEM_NO = :p", "p", problemNo));
        }

        [Fact]
        public void DuplicateIdentityReturnsTheExistingResident()
        {
            var idNo = NewIdNo();
            var sickID = SaveNewResident("重复", idNo);
            double found = 0;
            // Another resident already holds this number, so the check returns true and passes
            // that resident's sick_id back through found.
            Assert.True(_hygiene.CheckIdentityCardNo(Org, "重复", idNo, ref found));
            Assert.Equal(sickID, found);
            double self = sickID;
            // Passing the resident's own sick_id leaves that resident out of the search, so the
            // same number no longer counts as a duplicate.
            Assert.False(_hygiene.CheckIdentityCardNo(Org, "重复", idNo, ref self));
        }

        [Fact]
        public void DeletedArchiveLeavesTheList()
        {
            var sickID = SaveNewResident("删除", NewIdNo());
            Assert.True(_hygiene.DeleteSickArchiveRecord(Org, sickID));
            var output = string.Empty;
            // After deletion, even a query for the exact sick_id returns no rows.
            var ds = _hygiene.GetSickArchiveListRecord(InputXml("sick_id", sickID.ToString(), "page_index", "1"), ref output);
            Assert.Empty(ds.Tables[0].Rows);
        }

        [Fact]
        public void UtilityPagesAViewAndTellsTheTime()
        {
            var sickID = SaveNewResident("问题", NewIdNo());
            // Adding 880000 to the sick_id's last five digits gives each resident a different
            // problem number, and the row ensures the problem view has at least one entry.
            Db.Execute("INSERT INTO zyhygiene.hygiene_problem_master (PROBLEM_NO, ORG_ID, SICK_ID, PROBLEM_CODE) VALUES (:no, :org, :sick, 'MBGXY')",
                "no", 880000 + sickID % 100000, "org", Org, "sick", sickID);
            var utility = ContainerFactory.GetContainer().Resolve<IServiceUtility>();
            Assert.True((utility.GetSysTime() - DateTime.Now).Duration() < TimeSpan.FromMinutes(5));
            int pages = 0, rows = 0;
            // The second argument is an ordering clause added to the view's query; this asks for
            // page 1 at 14 rows per page, with the totals returned through the ref arguments.
            var dt = utility.GetDBTableDataByPageNew("zysys.v_hygiene_sick_problem_record", " order by archive_code asc ", 1, 14, ref pages, ref rows);
            Assert.Equal(rows, Db.Select<int>("SELECT COUNT(*) FROM zysys.v_hygiene_sick_problem_record"));
            // Pages is the rounded-up quotient: for 15 rows, (15 + 13) / 14 = 2.
            Assert.Equal((rows + 13) / 14, pages);
            Assert.True(rows >= 1);
            // The first page holds 14 rows, or fewer when the view has fewer.
            Assert.Equal(Math.Min(rows, 14), dt.Rows.Count);

            // what ClientCache and ControlFormCommon read
            Assert.Equal("3201050101", utility.GetDict(Org, "ORG_DICT", " and A.org_id = 1").Rows[0]["ZONE_CODE"]);
            Assert.Equal("1", utility.GetParameterValue(Org, "hygiene_archive_manage_mode"));
            Assert.Contains(utility.GetFormControlConfig("BasicArchive").Select(), r => r["CONTROL_NAME"].ToString() == "ARCHIVE_CODE");
        }
    }
}
