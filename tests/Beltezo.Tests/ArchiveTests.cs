/*
 * Runs the archive business classes against a live database. Each test writes through Archive, the
 * follow-up, mental, assessment or medical classes, or ServiceArchiveComposite. It then checks the
 * outcome with direct queries through the shared Db, or by reading the form back through Forms.
 * BasicXml and NewArchive build residents, Data builds record rows, and Unique gives random
 * suffixes so that names and identity numbers differ between runs. Most tests leave their rows
 * behind and rely on those random values, and on a random organisation in the visit-list test, to
 * keep runs from seeing each other's data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Beltezo.BLL.Archive;
using Beltezo.BLL.Archive.Services;
using Beltezo.BLL.Common.Utility;
using Beltezo.DAL.Archive;
using Beltezo.FrameWork.ContainerFactory;
using Beltezo.FrameWork.Database;
using Beltezo.IBLL.Form;
using Microsoft.Practices.Unity;
using Xunit;

namespace Beltezo.Tests
{
    /// <summary>Archive, the record classes and ServiceArchiveComposite.</summary>
    public partial class ArchiveTests
    {
        /// <summary>
        /// One DB for all tests, used for setup inserts and for checking queries that read the
        /// tables directly instead of going through the classes under test.
        /// </summary>
        internal static readonly DB Db = new DB();

        /// <summary>
        /// Resolves IFormHelper from the container at each use. It reads a saved form back as XML.
        /// </summary>
        internal static IFormHelper Forms => ContainerFactory.GetContainer().Resolve<IFormHelper>();

        /// <summary>
        /// NextInt64's upper bound is exclusive, so this gives ten digits, 1,000,000,000 to
        /// 9,999,999,998. "32" + Unique() therefore makes a 12-character identity number.
        /// </summary>
        internal static string Unique() => Random.Shared.NextInt64(1_000_000_000L, 9_999_999_999L).ToString();

        /// <summary>
        /// An empty code lets the save assign one, and an empty insurance card takes the branch
        /// without a card. MARRIAGE 2 and SICK_SEX 1 are the values the first test finds again in
        /// the registration.
        /// </summary>
        internal static string BasicXml(string name, string idNo, string zone = "3201050101", string code = "", string insur = "", string address = "建邺路1号")
        {
            return new XElement("ROOT", new XElement("SICK_NAME", name), new XElement("IDENTITY_CARD_NO", idNo),
                new XElement("ARCHIVE_CODE", code), new XElement("ZONE_CODE", zone), new XElement("INSUR_CARD_NO", insur),
                new XElement("SICK_SEX", 1), new XElement("BIRTHDAY", "1960-03-08"), new XElement("HOME_ADDRESS", address),
                new XElement("MARRIAGE", 2), new XElement("ARCHIVE_TIME", "2024-01-02")).ToString();
        }

        /// <summary>Saves a new resident's basic archive through Archive; (sickId, archiveId).</summary>
        internal static (long, long) NewArchive(long orgId, string name, string idNo)
        {
            // Zero ids make the save create a new registration and archive, and it writes both new
            // ids back through the ref arguments.
            long sickId = 0, archiveId = 0;
            new Archive().SaveSickArchiveXmlDoc(orgId, BasicXml(name, idNo), 0, 1001, ref sickId, ref archiveId);
            return (sickId, archiveId);
        }

        internal static DataTable Data(params object[] nameValues)
        {
            DataTable dt = new DataTable();
            // Arguments alternate name, value, and each column takes its value's runtime type; for
            // example ("FOLLOWUP_NO", 0L, "FOLLOWUP_TIME", date) gives a long and a DateTime
            // column. A null value throws at GetType, and an odd count runs past the array.
            for (int i = 0; i < nameValues.Length; i += 2) dt.Columns.Add((string)nameValues[i], nameValues[i + 1].GetType());
            // Exactly one row is added, holding every second argument in column order.
            dt.Rows.Add(Enumerable.Range(0, nameValues.Length / 2).Select(i => nameValues[2 * i + 1]).ToArray());
            return dt;
        }

        [Fact]
        public void SaveAssignsCodeAndRegistersThenEditsTheSameArchive()
        {
            // Random name and number keep the duplicate check from refusing this resident on a
            // later run.
            string name = "居民" + Unique(), idNo = "32" + Unique();
            (long sickId, long archiveId) = NewArchive(1, name, idNo);

            string code = XDocument.Parse(Forms.GetFormInfo(1, sickId, archiveId, "BasicArchive", 0, 1001)).Root.Element("ARCHIVE_CODE").Value;
            // The assigned code is 17 characters and starts with the form's zone code.
            Assert.Equal(17, code.Length);
            Assert.StartsWith("3201050101", code);
            DataRow reg = Db.Select("SELECT * FROM zysick.sick_info_record WHERE SICK_ID = :id", "id", sickId).Rows[0];
            Assert.Equal(name, reg["SICK_NAME"]);
            // The form's MARRIAGE 2 is stored as MARITAL_STATE 20, and without an insurance card
            // RATE_TYPE is 1 (the insurance-card test gets 2).
            Assert.Equal((1, 20, 1), (reg["SICK_SEX"].To<int>(), reg["MARITAL_STATE"].To<int>(), reg["RATE_TYPE"].To<int>()));

            long sick2 = sickId, archive2 = archiveId;
            // Saving again with the existing ids and code is an edit. The ids come back unchanged,
            // HOME_ADDRESS updates SICK_ADDRESS, the code stays, and still only one archive row
            // exists.
            new Archive().SaveSickArchiveXmlDoc(1, BasicXml(name, idNo, code: code, address: "新地址"), 0, 1001, ref sick2, ref archive2);
            Assert.Equal((sickId, archiveId), (sick2, archive2));
            Assert.Equal("新地址", Db.Select<string>("SELECT SICK_ADDRESS FROM zysick.sick_info_record WHERE SICK_ID = :id", "id", sickId));
            Assert.Equal(code, XDocument.Parse(Forms.GetFormInfo(1, sickId, archiveId, "BasicArchive", 0, 1001)).Root.Element("ARCHIVE_CODE").Value);
            Assert.Equal(1, Db.Select<int>("SELECT COUNT(*) FROM zyhygiene.hygiene_sick_archive_record WHERE SICK_ID = :id", "id", sickId));
        }

        [Fact]
        public void DuplicateNameAndIdentityNumberIsRefused()
        {
            string name = "重复" + Unique(), idNo = "32" + Unique();
            NewArchive(1, name, idNo);
            // The second save of the same name and identity number throws.
            Exception ex = Assert.ThrowsAny<Exception>(() => NewArchive(1, name, idNo));
            Assert.Equal("存在相同姓名和身份证的档案！", ex.Message);
            // The refused save added no second registration.
            Assert.Equal(1, Db.Select<int>("SELECT COUNT(*) FROM zysick.sick_info_record WHERE SICK_NAME = :n", "n", name));
        }

        [Fact]
        public void InsuranceCardFixesCardAndRateTypeAndLeavesTheNameToTheCard()
        {
            long sickId = 0, archiveId = 0;
            new Archive().SaveSickArchiveXmlDoc(1, BasicXml("医保" + Unique(), "32" + Unique(), insur: "S88"), 0, 1001, ref sickId, ref archiveId);
            DataRow reg = Db.Select("SELECT * FROM zysick.sick_info_record WHERE SICK_ID = :id", "id", sickId).Rows[0];
            // An insurance card goes into CARD_NO with CARD_TYPE 4 and RATE_TYPE 2, and the
            // registration's SICK_NAME stays null although the form carried a name.
            Assert.Equal(("S88", 4, 2), (reg["CARD_NO"].ToString(), reg["CARD_TYPE"].To<int>(), reg["RATE_TYPE"].To<int>()));
            Assert.True(reg["SICK_NAME"].IsNull());
        }

        [Fact]
        public void CodeLongerThan17CharactersOverflows()
        {
            long sickId = 0, archiveId = 0;
            // This zone is 17 characters by itself, so no code that starts with it and adds a
            // number fits in 17, and the save throws.
            Exception ex = Assert.ThrowsAny<Exception>(() => new Archive().SaveSickArchiveXmlDoc(1,
                BasicXml("溢出" + Unique(), "32" + Unique(), zone: "32010501019999999"), 0, 1001, ref sickId, ref archiveId));
            Assert.Equal("获取居民档案编号溢出，请与系统管理员联系！", ex.Message);
        }

        [Fact]
        public void DistrictCodeIsAskedOfTheServerAndItsFailureNamesOrgAndZone()
        {
            // For organisation 9501, the parameter set to 1 makes the code come from the district
            // server at the address below. INSERT IGNORE keeps a rerun from failing on the rows
            // left by an earlier one.
            Db.Execute("INSERT IGNORE INTO zysys.sys_parameter VALUES (9501, 'hygiene_health_archive_no', '1')");
            Db.Execute("INSERT IGNORE INTO zysys.sys_parameter VALUES (9501, 'hygiene_server_ip', '127.0.0.1:9')");
            long sickId = 0, archiveId = 0;
            Exception ex = Assert.ThrowsAny<Exception>(() => new Archive().SaveSickArchiveXmlDoc(9501,
                BasicXml("区号" + Unique(), "32" + Unique()), 0, 1001, ref sickId, ref archiveId));
            // The call to that address fails, and the thrown message names the organisation and
            // the zone.
            Assert.StartsWith("获取居民健康档案编号出错：[机构ID：9501 居委会: 3201050101]", ex.Message);
        }

        [Fact]
        public void AutoCreateArchiveOnceForARegistrationWithNameAndIdentityNumber()
        {
            // Two new registrations: one with name, identity number, sex, birthday and village,
            // and one with no identity number.
            long full = Utility.GetSequenceNo("SICK_ID_SEQ"), noId = Utility.GetSequenceNo("SICK_ID_SEQ");
            Db.Execute("INSERT INTO zysick.sick_info_record (SICK_ID, SICK_NAME, IDENTITY_CARD_NO, SICK_SEX, BIRTHDAY, SICK_VILLAGE) VALUES (:a, '自动', :no, 2, DATE '1950-06-01', '3201050101'), (:b, '无证', NULL, NULL, NULL, NULL)",
                "a", full, "no", "32" + Unique(), "b", noId);
            Archive archive = new Archive();
            Assert.Equal(0, archive.AutoCreateArchive(1, full, 1001));
            // A second call for the same registration still returns 0 but adds no archive, as the
            // count of 1 below shows.
            Assert.Equal(0, archive.AutoCreateArchive(1, full, 1001));
            Assert.Equal(0, archive.AutoCreateArchive(1, noId, 1001));
            // An id with no registration gives -1, while the registration without an identity
            // number gives 0 and no archive.
            Assert.Equal(-1, archive.AutoCreateArchive(1, -5, 1001));
            Func<long, int> archives = id => Db.Select<int>("SELECT COUNT(*) FROM zyhygiene.hygiene_sick_archive_record WHERE SICK_ID = :id", "id", id);
            Assert.Equal((1, 0), (archives(full), archives(noId)));
            // the archive takes its time and the registration's sex, birthday and village (as zone)
            DataRow made = Db.Select("SELECT ARCHIVE_TIME, SICK_SEX, BIRTHDAY, ZONE_CODE FROM zyhygiene.hygiene_sick_archive_record WHERE SICK_ID = :id", "id", full).Rows[0];
            // SICK_SEX reads back as a decimal, hence 2m.
            Assert.Equal((DateTime.Today, 2m, new DateTime(1950, 6, 1), "3201050101"), (made["ARCHIVE_TIME"].To<DateTime>().Date, made["SICK_SEX"], made["BIRTHDAY"], made["ZONE_CODE"]));
        }

        [Fact]
        public void ChroFollowupSavedUpdatedAndDeleted()
        {
            ChroFollowup followup = new ChroFollowup();
            // FOLLOWUP_NO 0 creates a record; the save returns its new number, and the record
            // starts with FOLLOWUP_STATUS 1.
            long no = followup.SaveFollowupArchiveInfo(1, 77, Data("FOLLOWUP_NO", 0L, "FOLLOWUP_TIME", new DateTime(2024, 5, 1)), 1001);
            Assert.Equal(1, new SickFollowupRecordDAL().GetRecord(no).Rows[0]["FOLLOWUP_STATUS"].To<int>());

            // Saving with the existing number updates that record. CREATE_OPERATOR keeps 1001,
            // MODIFY_OPERATOR takes 1002, and FOLLOWUP_TIME, absent from this table, keeps its
            // earlier value.
            Assert.Equal(no, followup.SaveFollowupArchiveInfo(1, 77, Data("FOLLOWUP_NO", no, "FOLLOWUP_STATUS", 9), 1002));
            DataRow row = new SickFollowupRecordDAL().GetRecord(no).Rows[0];
            Assert.Equal((9, 1001, 1002), (row["FOLLOWUP_STATUS"].To<int>(), row["CREATE_OPERATOR"].To<int>(), row["MODIFY_OPERATOR"].To<int>()));
            Assert.Equal(new DateTime(2024, 5, 1), row["FOLLOWUP_TIME"]);

            followup.DeleteRecord(no);
            Assert.Empty(new SickFollowupRecordDAL().GetRecord(no).Rows);
        }

        [Fact]
        public void MentalFollowupSavedAsEditOverdueAndDeleted()
        {
            Mental mental = new Mental();
            // FOLLOWUP_NO -1 also creates a record, which gets status EditOverdue rather than the
            // chronic follow-up's 1.
            long no = mental.SaveMentalFollowupArchiveInfo(1, 77, Data("FOLLOWUP_NO", -1L, "FOLLOWUP_TIME", DateTime.Today), 1001);
            Assert.Equal((int)FollowupStatus.EditOverdue, new SickMentalFollowupRecordDAL().GetRecord(no).Rows[0]["FOLLOWUP_STATUS"].To<int>());
            mental.DeleteRecord(no);
            Assert.Empty(new SickMentalFollowupRecordDAL().GetRecord(no).Rows);
        }

        [Fact]
        public void AssessmentSavedWithANewNumberAndDeleted()
        {
            Assess assess = new Assess();
            DataTable data = Data("ASSESS_NO", 123456789L, "ASSESS_TIME", DateTime.Today);
            // The supplied ASSESS_NO is not used: the save assigns a new number, drops the column
            // from the caller's table and stores the organisation passed in.
            long no = assess.SaveAssessArchiveInfo(2, 77, data, 1001);
            Assert.NotEqual(123456789L, no);
            Assert.False(data.Columns.Contains("ASSESS_NO"));
            Assert.Equal(2, new SickAssessRecordDAL().GetAssessArchivePRecord(no).Rows[0]["ORG_ID"].To<int>());
            assess.DeleteRecord(no);
            Assert.Empty(new SickAssessRecordDAL().GetRecord(no).Rows);
        }

        [Fact]
        public void EmptyRecordTableIsRefused()
        {
            // The table keeps its column but has no rows, which the save refuses.
            DataTable empty = Data("ASSESS_NO", 0L);
            empty.Rows.Clear();
            Assert.Equal("保存时传入的档案内容不能为空！", Assert.ThrowsAny<Exception>(() => new Assess().SaveAssessArchiveInfo(1, 77, empty, 1001)).Message);
        }

        [Fact]
        public void MedicalRecordDeleted()
        {
            long no = Utility.GetSequenceNo("HYGIENE_SICK_MEDICAL_SEQ");
            // The row is inserted directly so that only DeleteRecord is under test.
            Db.Execute("INSERT INTO zyhygiene.hygiene_sick_medical_record (MEDICAL_NO, SICK_ID) VALUES (:no, 77)", "no", no);
            new Medical().DeleteRecord(no);
            Assert.Equal(0, Db.Select<int>("SELECT COUNT(*) FROM zyhygiene.hygiene_sick_medical_record WHERE MEDICAL_NO = :no", "no", no));
        }

        [Fact]
        public void VisitListByMaintenanceTypeInPages()
        {
            // A random organisation keeps other runs' visits out of this test's lists and totals.
            long org = Random.Shared.Next(100_000, 999_999);
            string name = "就诊" + Unique();
            (long withArchive, _) = NewArchive(1, name, "32" + Unique());
            (long followed, _) = NewArchive(1, "随访" + Unique(), "32" + Unique());
            long without = Utility.GetSequenceNo("SICK_ID_SEQ");
            Db.Execute("INSERT INTO zysick.sick_info_record (SICK_ID, SICK_NAME) VALUES (:id, '未建档')", "id", without);
            new ChroFollowup().SaveFollowupArchiveInfo(1, followed, Data("FOLLOWUP_NO", 0L), 1001);
            // The resident without an archive gets two visits, the other two one each.
            foreach (long sick in new[] { withArchive, followed, without, without })
                Db.Execute("INSERT INTO zysick.sick_visit_record (VISIT_NO, ORG_ID, SICK_ID, VISIT_TIME) VALUES (HYGIENE_SICK_MEDICAL_SEQ.NEXTVAL, :org, :sick, SYSDATE)", "org", org, "sick", sick);

            ServiceArchiveComposite service = new ServiceArchiveComposite();
            int total = 0;
            Func<int, int, IEnumerable<long>> list = (type, limit) =>
                service.GetSickArchiveVisitList(org, type, 0, limit, "", ref total).Rows.Cast<DataRow>().Select(r => r["SICK_ID"].To<long>());
            // Type 0 lists visits of residents without an archive. With a limit of 1, one row
            // comes back, while total counts both of that resident's visits.
            Assert.Equal(new[] { without }, list(0, 1));
            Assert.Equal(2, total);
            // Type 1 lists both archived residents, and a limit of 0 still returns both rows; type
            // 2 keeps only the one with a follow-up.
            Assert.Equal(new[] { withArchive, followed }, list(1, 0).OrderBy(x => x));
            Assert.Equal(new[] { followed }, list(2, 10));

            // the resident's basic archive form for outside callers, saved or prefilled from the registration
            bool isExists = false;
            // For a resident with an archive the saved form comes back and isExists is true.
            Assert.Equal(name, XDocument.Parse(service.GetSickArchiveXmlDoc(1, withArchive, 1001, 0, ref isExists)).Root.Element("SICK_NAME").Value);
            Assert.True(isExists);
            // Without an archive the form is prefilled from the registration's name and isExists
            // is false.
            Assert.Equal("未建档", XDocument.Parse(service.GetSickArchiveXmlDoc(1, without, 1001, 0, ref isExists)).Root.Element("SICK_NAME").Value);
            Assert.False(isExists);
        }
    }
}
