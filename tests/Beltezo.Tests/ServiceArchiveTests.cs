/*
 * Tests the ServiceArchive facade against the database. They cover saving archives and
 * health-check records, the archive tree, the paged archive list under each manage mode,
 * pre-filled new-archive forms, identity-card checks, and save, list, get and delete cycles for
 * follow-up, mental follow-up, assessment and recipe records. Each test makes its own rows with
 * unique names, sequence numbers or random organisation ids, so tests that share the database do
 * not see each other's data. Results are checked through the DataTables and XML strings the
 * service returns, and sometimes by reading tables directly.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Beltezo.BLL.Archive.Services;
using Beltezo.BLL.Common.Utility;
using Xunit;

namespace Beltezo.Tests
{
    /// <summary>ServiceArchive.</summary>
    public partial class ArchiveTests
    {
        /// <summary>
        /// A new ServiceArchive is built on every access, so no state is carried between calls
        /// through one instance.
        /// </summary>
        private static ServiceArchive Service => new ServiceArchive();

        /// <summary>
        /// Deletes any existing row for this organisation and parameter name before inserting the
        /// new value. Calling it again with another value, as the manage-mode test does for each
        /// mode, therefore leaves one row for that name.
        /// </summary>
        private static void SetParameter(long org, string name, string value)
        {
            Db.Execute("DELETE FROM zysys.sys_parameter WHERE ORG_ID = :org AND PARAMETER_NAME = :name", "org", org, "name", name);
            Db.Execute("INSERT INTO zysys.sys_parameter VALUES (:org, :name, :value)", "org", org, "name", name, "value", value);
        }

        [Fact]
        public void TreeOfAnArchiveWithRecordsUnderIt()
        {
            long sickId = 0, archiveId = 0, medicalNo = 0;
            // Saves a new archive for organisation 1 as operator 1001. sickId and archiveId start
            // at 0 and are filled through the ref arguments, and the next line checks that the
            // sick id maps back to the same archive.
            Service.SaveSickArchiveXmlDoc(1, BasicXml("树" + Unique(), "32" + Unique()), 0, 1001, ref sickId, ref archiveId);
            Assert.Equal(archiveId, Service.GetSickArchiveKey(sickId));
            Service.SaveSickMedicalXmlDoc(1, sickId, "<ROOT><MEDICAL_NO>5</MEDICAL_NO><MEDICAL_TIME>2024-04-02</MEDICAL_TIME></ROOT>", 0, 1001, ref medicalNo);

            // Tree node ids take the form "Root_<archiveId>;<flag>". With flag 1 the root expands
            // to seven category rows. The first is the health-check category, whose text carries
            // its record count "(1)" and whose id "Medical_<sickId>" is the key for expanding it.
            DataTable root = Service.GetArchiveTreePList("Root_" + archiveId + ";1");
            Assert.Equal(7, root.Rows.Count);
            DataRow medical = root.Rows[0];
            Assert.Equal(("Medical_" + sickId, "健康体检(1)", false, "Root_" + archiveId + ";1"), (medical["id"], medical["text"], medical["leaf"], medical["upperid"]));
            // The last category has no children to expand, so it comes back marked as a leaf.
            Assert.True((bool)root.Rows[6]["leaf"]);

            // Expanding the Medical_ node gives exactly one level-3 leaf. Its code is the medical
            // number returned by the save and its text is the record date.
            DataRow leaf = Service.GetArchiveTreePList(medical["id"].ToString()).Rows.Cast<DataRow>().Single();
            Assert.Equal((medicalNo.ToString(), "2024-04-02", true, "3"), (leaf["code"], leaf["text"], leaf["leaf"], leaf["level"]));
            // With flag 0 the root yields no rows, and a Recipe_ node for sick id 0 yields none
            // either.
            Assert.Empty(Service.GetArchiveTreePList("Root_" + archiveId + ";0").Rows);
            Assert.Empty(Service.GetArchiveTreePList("Recipe_0").Rows);
        }

        [Fact]
        public void ManageModeChoosesTheScopeOfThePagedList()
        {
            // Random.Next excludes its upper bound, so the id is a six-digit organisation from
            // 100000 to 999998. Its zone code is "9" followed by the id, which lets the archives
            // below be placed inside or outside that zone.
            long org = Random.Shared.Next(100_000, 999_999);
            string zone = "9" + org, tag = "范围" + Unique();
            Db.Execute("INSERT INTO zyuserdict.org_dict (ORG_ID, ORG_NAME, ZONE_CODE) VALUES (:org, '测试机构', :zone)", "org", org, "zone", zone);
            long Save(long o, string z)
            {
                long sickId = 0, archiveId = 0;
                new BLL.Archive.Archive().SaveSickArchiveXmlDoc(o, BasicXml(tag + Unique(), "32" + Unique(), zone: z), 0, 1001, ref sickId, ref archiveId);
                return archiveId;
            }
            // Three archives: own is in this organisation and its zone, otherOrg is in
            // organisation 1 but inside the zone, and otherZone is in this organisation but
            // outside the zone.
            long own = Save(org, zone + "01"), otherOrg = Save(1, zone + "02"), otherZone = Save(org, "3201050101");

            // Sets the manage mode for this organisation before listing. The raw SQL condition on
            // the name tag limits the list to this test's three archives.
            long[] List(int mode, int limit, out int total)
            {
                SetParameter(org, "hygiene_archive_manage_mode", mode.ToString());
                total = 0;
                return Service.GetArchivePList(org, 0, 0, limit, "a.SICK_NAME LIKE '" + tag + "%'", ref total)
                    .Rows.Cast<DataRow>().Select(r => r["ARCHIVE_ID"].To<long>()).ToArray();
            }
            // Worked case: mode 0 lists all three, newest first, so the total is 3. Mode 1 keeps
            // this organisation's two archives (total 2), and the limit of 1 returns only the
            // newest, otherZone. Mode 2 keeps the archives inside the zone whatever their
            // organisation, which gives otherOrg and own.
            Assert.Equal(new[] { otherZone, otherOrg, own }, List(0, 0, out int all));
            Assert.Equal(new[] { otherZone }, List(1, 1, out int mine));
            Assert.Equal((3, 2), (all, mine));
            Assert.Equal(new[] { otherOrg, own }, List(2, 10, out _));
        }

        [Fact]
        public void NewArchivePrefilledFromTheRegistration()
        {
            // Creates only a registration row, under a fresh sick id and with no archive. Archive
            // id 0 then asks for a new form pre-filled from that registration.
            long sickId = Utility.GetSequenceNo("SICK_ID_SEQ");
            Db.Execute("INSERT INTO zysick.sick_info_record (SICK_ID, SICK_NAME, SICK_SEX, SICK_VILLAGE, NATION, MARITAL_STATE, HYGIENE_PROFESSION, BIRTHDAY)"
                + " VALUES (:id, '预填', 2, '3201050101', 1, 20, 6, DATE '1950-01-02')", "id", sickId);
            XElement root = XDocument.Parse(Service.GetSickArchiveXmlDoc(1, sickId, 0, 0, 1001)).Root;
            // Name, sex, birthday and marital state are copied as they are. The stored profession
            // 6 is expected as occupation 7, so that field goes through a code mapping.
            Assert.Equal(("预填", "2", "1950-01-02", "7", "20"), (root.Element("SICK_NAME").Value, root.Element("SICK_SEX").Value,
                root.Element("BIRTHDAY").Value, root.Element("OCCUPATION").Value, root.Element("MARRIAGE").Value));
            // Zone and nation come back with a NAME attribute resolved from their codes.
            Assert.Equal(("吉庆社区", "汉族"), ((string)root.Element("ZONE_CODE").Attribute("NAME"), (string)root.Element("NATIONAL").Attribute("NAME")));
        }

        [Fact]
        public void NewArchiveWithoutRegistrationGetsTheOrganisationsRegionAsAddress()
        {
            // Sick id -1 has no registration, so the home address is expected to be the full
            // region name of organisation 1.
            XElement root = XDocument.Parse(Service.GetSickArchiveXmlDoc(1, -1, 0, 0, 1001)).Root;
            Assert.Equal("江苏省南京市建邺区南苑街道吉庆社区", root.Element("HOME_ADDRESS").Value);
        }

        [Fact]
        public void ExistingArchiveOpensItsSavedForm()
        {
            string name = "打开" + Unique();
            (long sickId, long archiveId) = NewArchive(1, name, "32" + Unique());
            // When an archive id is given, the form comes from the saved archive and shows the
            // name it was saved with.
            Assert.Equal(name, XDocument.Parse(Service.GetSickArchiveXmlDoc(1, sickId, archiveId, 0, 1001)).Root.Element("SICK_NAME").Value);
        }

        [Fact]
        public void CheckIdentityCardNoForANewAndAnExistingResident()
        {
            string name = "核对" + Unique(), idNo = "32" + Unique(), error = "";
            (long sickId, long archiveId) = NewArchive(1, name, idNo);
            long sick = 0, archive = 0;
            // Passing sick id 0 for the matching name and number returns true and fills in the ids
            // of the existing resident and archive.
            Assert.True(Service.CheckIdentityCardNo(1, name, idNo, ref sick, ref archive, ref error));
            Assert.Equal((sickId, archiveId), (sick, archive));
            // The test expects false when the resident's own sick id is passed, and true for any
            // other id such as sickId + 1. A name that does not match the number also gives false.
            Assert.False(Service.CheckIdentityCardNo(1, name, idNo, ref sickId, ref archive, ref error));
            long other = sickId + 1;
            Assert.True(Service.CheckIdentityCardNo(1, name, idNo, ref other, ref archive, ref error));
            sick = 0;
            Assert.False(Service.CheckIdentityCardNo(1, name + "X", idNo, ref sick, ref archive, ref error));
        }

        [Fact]
        public void MedicalArchiveSavedOpenedListedAndDeleted()
        {
            long medicalNo = 0;
            // Sick id 88 is fixed, and medicalNo comes back through ref as the key of the new
            // record.
            Service.SaveSickMedicalXmlDoc(1, 88, "<ROOT><MEDICAL_TIME>2024-06-01</MEDICAL_TIME></ROOT>", 0, 1001, ref medicalNo);
            // StartsWith allows a time part after the saved date.
            Assert.StartsWith("2024-06-01", XDocument.Parse(Service.GetSickMedicalXmlDoc(1, 88, medicalNo, 0, 1001)).Root.Element("MEDICAL_TIME").Value);
            Assert.Contains(medicalNo, Service.GetMedicalArchivePList(1, 88).Rows.Cast<DataRow>().Select(r => r["MEDICAL_NO"].To<long>()));
            Service.DeleteMedicalArchiveInfo(medicalNo);
            Assert.DoesNotContain(medicalNo, Service.GetMedicalArchivePList(1, 88).Rows.Cast<DataRow>().Select(r => r["MEDICAL_NO"].To<long>()));
        }

        [Fact]
        public void FollowupMentalFollowupAndAssessmentSavedListedAndDeletedThroughTheService()
        {
            long sick = Utility.GetSequenceNo("SICK_ID_SEQ");
            // Each row holds the four service calls and the key column for one record kind, so one
            // loop runs the same cycle for all three kinds.
            var kinds = new (Func<DataTable, long> Save, Func<DataTable> List, Func<long, DataTable> Get, Action<long> Delete, string Key)[]
            {
                (d => Service.SaveFollowupArchiveInfo(1, sick, d, 1001), () => Service.GetFollowupArchivePList(1, sick),
                    Service.GetFollowupArchiveInfo, Service.DeleteFollowupArchiveInfo, "FOLLOWUP_NO"),
                (d => Service.SaveMentalFollowupArchiveInfo(1, sick, d, 1001), () => Service.GetMentalFollowupArchivePList(1, sick),
                    Service.GetMentalFollowupArchiveInfo, Service.DeleteMentalFollowupArchiveInfo, "FOLLOWUP_NO"),
                (d => Service.SaveAssessArchiveInfo(1, sick, d, 1001), () => Service.GetAssessArchivePList(1, sick),
                    Service.GetAssessArchivePRecord, Service.DeleteAssessArchiveInfo, "ASSESS_NO")
            };
            foreach (var kind in kinds)
            {
                // The save is given key 0 through Data and returns the number it assigned.
                long no = kind.Save(Data(kind.Key, 0L));
                Assert.Equal(no, kind.List().Rows.Cast<DataRow>().Single()[kind.Key].To<long>());
                Assert.Equal(sick, kind.Get(no).Rows[0]["SICK_ID"].To<long>());
                kind.Delete(no);
                // The sick id comes fresh from the sequence, so after the delete no row for it
                // should remain.
                Assert.Empty(kind.List().Rows);
            }
        }

        [Fact]
        public void RecipeListAndDetail()
        {
            // The recipe number reuses the sick id value only to get an unused number.
            long sick = Utility.GetSequenceNo("SICK_ID_SEQ"), recipe = sick;
            // Two detail rows share one recipe number. The list is expected to fold them into one
            // recipe, and the detail to return both rows in ROW_ID order.
            Db.Execute("INSERT INTO zydisp.all_recipe_view (RECIPE_NO, ROW_ID, SICK_ID, APPLY_TIME, DIAGNOSE_NAME) VALUES"
                + " (:r, 1, :s, SYSDATE, '高血压'), (:r, 2, :s, SYSDATE, '高血压')", "r", recipe, "s", sick);
            Assert.Equal(recipe, Service.GetRecipeArchivePList(1, sick).Rows.Cast<DataRow>().Single()["RECIPE_NO"].To<long>());
            Assert.Equal(new[] { 1, 2 }, Service.GetRecipeArchivePRecord(recipe).Rows.Cast<DataRow>().Select(r => r["ROW_ID"].To<int>()));
        }
    }
}
