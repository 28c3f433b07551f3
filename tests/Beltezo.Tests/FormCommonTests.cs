/*
 * Integration tests that drive FormCommon, and the IFormHelper resolved from the Unity container,
 * against a live database. They save form XML, read it back, and check several things: stored
 * values, dictionary NAME attributes, FORM_EDIT_FLAG, the modify log, default values, custom
 * dictionary entries, print output and print settings. SaveArchive and SickInfoForm build the
 * shared fixtures, and the static Db runs the direct SQL used for setup and checks. Sick ids are
 * fixed and two tests share 930001, so each test either sets up the rows it reads or works only
 * with records it saved itself.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Beltezo.BLL.Archive;
using Beltezo.FrameWork.ContainerFactory;
using Beltezo.FrameWork.Database;
using Beltezo.IBLL.Form;
using Unity;
using Xunit;

namespace Beltezo.Tests
{
    // Organisation 93 (and 94 for "another organisation"), sick ids 9300xx, form code 9301.
    public class FormCommonTests
    {
        /// <summary>
        /// Static, so every test instance shares one DB object, while xUnit builds a new class
        /// instance and so a new FormCommon for each test.
        /// </summary>
        private static readonly DB Db = new DB();
        private readonly FormCommon _form = new FormCommon();

        /// <summary>
        /// Wraps the elements in a ROOT element and saves them as a BasicArchive form with staff
        /// code 1001. A nonzero id saves over that record, which is how
        /// ModifyLogListsEachSaveWithItsDocument makes its second save. For example,
        /// "&lt;SICK_NAME&gt;x&lt;/SICK_NAME&gt;" is sent as
        /// "&lt;ROOT&gt;&lt;SICK_NAME&gt;x&lt;/SICK_NAME&gt;&lt;/ROOT&gt;".
        /// </summary>
        private long SaveArchive(long orgId, long sickId, string elements, long id = 0)
        {
            string error = null;
            // The id comes back through the ref argument. The error text is never read, because
            // any return code other than 0 already fails the assertion.
            Assert.Equal(0, _form.SingleSaveFormInfo(orgId, sickId, "BasicArchive", "<ROOT>" + elements + "</ROOT>", 1001, ref id, ref error));
            return id;
        }

        /// <summary>
        /// XDocument.Parse throws on malformed text, so a broken reply fails the test right here.
        /// </summary>
        private static XElement Root(string xml) => XDocument.Parse(xml).Root;

        // A form onto the patient's base information, with UPDATE_SICK_INFO 1, and its birth-certificate template.
        private static void SickInfoForm(long sickId)
        {
            // INSERT IGNORE keeps the setup repeatable: configuration rows left by an earlier run
            // stay as they are instead of raising a duplicate error. Values are positional, so
            // they follow the table's column order.
            Db.Execute("INSERT IGNORE INTO zysys.sys_form_dict VALUES (9301, 'TestSickInfo', 93, NULL, 1, 1)");
            Db.Execute("INSERT IGNORE INTO zysys.sys_form_table_config VALUES (9301, 'zysick.sick_info_record', 'SICK_ID')");
            // Both zone columns point at ZONE_DICT, so their elements can carry a NAME attribute.
            // SICK_SEX has no DICT_CONFIG, yet the birth-certificate test still expects it to
            // print differently depending on the mode.
            Db.Execute("INSERT IGNORE INTO zysys.sys_form_column_config (FORM_CODE, CONFIG_CTRL_NAME, TABLE_NAME, DICT_CONFIG) VALUES (9301, 'SICK_PROVINCE', 'zysick.sick_info_record', 'ZONE_DICT'), (9301, 'SICK_CITY', 'zysick.sick_info_record', 'ZONE_DICT'), (9301, 'SICK_SEX', 'zysick.sick_info_record', NULL)");
            // The text-output template prints the province, city and sex NAME attributes joined by
            // commas. BirthCertificateWithoutTemplateSpellsNamesInPinyinInitials compares against
            // that exact shape.
            Db.Execute("INSERT IGNORE INTO zysys.sys_bill_template VALUES (93, 'TestBirth', :xsl, NULL)", "xsl",
                "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:output method=\"text\"/><xsl:template match=\"/\"><xsl:value-of select=\"ROOT/SICK_PROVINCE/@NAME\"/>,<xsl:value-of select=\"ROOT/SICK_CITY/@NAME\"/>,<xsl:value-of select=\"ROOT/SICK_SEX/@NAME\"/></xsl:template></xsl:stylesheet>");
            // Unlike the ignored configuration rows, the patient row is deleted and reinserted, so
            // each call starts from the same province, city and sex.
            Db.Execute("DELETE FROM zysick.sick_info_record WHERE SICK_ID = :id", "id", sickId);
            Db.Execute("INSERT INTO zysick.sick_info_record (SICK_ID, ORG_ID, SICK_NAME, SICK_PROVINCE, SICK_CITY, SICK_SEX) VALUES (:id, 93, '张三', '320000', '320100', 1)", "id", sickId);
        }

        [Fact]
        public void SavedFormComesBackWithItsValuesAndNames()
        {
            long sickId = 930001;
            long id = 0;
            // An id of 0 asks for a new record, and the method writes the new key back into id.
            _form.SaveSickFormInfo(93, sickId, "BasicArchive", "<ROOT><SICK_NAME>李四</SICK_NAME><IDENTITY_CARD_NO>320105198005010011</IDENTITY_CARD_NO><SICK_SEX>1</SICK_SEX><BIRTHDAY>1980-05-01</BIRTHDAY><ARCHIVE_CODE>32010501010000042</ARCHIVE_CODE><ZONE_CODE>3201050101</ZONE_CODE><NATIONAL>1</NATIONAL></ROOT>", 1001, ref id);
            Assert.True(id > 0);

            // The last argument is an XML of the caller's details. Here the staff code is the same
            // 1001 that saved the form.
            XElement root = Root(_form.GetSickFormXmlDoc(93, id, sickId, "BasicArchive", "<ROOT><STAFF_CODE>1001</STAFF_CODE></ROOT>"));
            Assert.Equal("李四", (string)root.Element("SICK_NAME"));
            Assert.Equal("320105198005010011", (string)root.Element("IDENTITY_CARD_NO"));
            Assert.Equal("1980-05-01", (string)root.Element("BIRTHDAY"));
            Assert.Equal("32010501010000042", (string)root.Element("ARCHIVE_CODE"));
            // Coded fields such as ZONE_CODE and NATIONAL come back with a NAME attribute taken
            // from their dictionaries, while free-text fields come back as plain values.
            Assert.Equal("吉庆社区", (string)root.Element("ZONE_CODE").Attribute("NAME"));
            Assert.Equal("汉族", (string)root.Element("NATIONAL").Attribute("NAME"));
            // SICK_ID is in the returned document even though the saved XML did not contain it.
            Assert.Equal(sickId.ToString(), (string)root.Element("SICK_ID"));
            Assert.Null(root.Element("ZONE_CODE_TSN"));
            Assert.Equal("1", (string)root.Element("FORM_EDIT_FLAG"));
        }

        [Fact]
        public void EmptyElementSavesTheColumnsNullDefault()
        {
            // An empty OCCUPATION element is expected to fall back to the column's default. It
            // reads back as code 8 together with that code's dictionary name.
            long id = SaveArchive(93, 930001, "<SICK_NAME>李四</SICK_NAME><OCCUPATION></OCCUPATION>");
            XElement occupation = Root(_form.GetSickFormXmlDoc(93, id, 930001, "BasicArchive", "")).Element("OCCUPATION");
            Assert.Equal("8", (string)occupation);
            Assert.Equal("其他劳动者", (string)occupation.Attribute("NAME"));
        }

        [Fact]
        public void EditFlag2DeniesAnotherOrganisationsDataUnlessTheUserMayEditIt()
        {
            // The record is saved under organisation 94, so reading it as 93 counts as another
            // organisation's data.
            long id = SaveArchive(94, 930003, "<SICK_NAME>王五</SICK_NAME>");
            IFormHelper helper = ContainerFactory.GetContainer().Resolve<IFormHelper>();
            // With the same record and user, asking as organisation 93 gives flag 0, and asking as
            // 94, the owner, gives 1.
            Assert.Equal("0", (string)Root(helper.GetFormInfo(93, 930003, id, "BasicArchive", 1, 1001)).Element("FORM_EDIT_FLAG"));
            Assert.Equal("1", (string)Root(helper.GetFormInfo(94, 930003, id, "BasicArchive", 1, 1001)).Element("FORM_EDIT_FLAG"));
            // DATA_ALLOW_ORG is a comma-separated list of organisations. Because it contains 94, a
            // user from 93 holding these rights may edit the record.
            string rights = "<ROOT><STAFF_CODE>1001</STAFF_CODE><DATA_ALLOW_ORG>92,94</DATA_ALLOW_ORG></ROOT>";
            Assert.Equal("1", (string)Root(_form.GetSickFormXmlDoc(93, id, 930003, "BasicArchive", rights)).Element("FORM_EDIT_FLAG"));
        }

        [Fact]
        public void ModifyLogListsEachSaveWithItsDocument()
        {
            long id = SaveArchive(93, 930004, "<SICK_NAME>赵六</SICK_NAME>");
            // Passing back the first save's id makes the second save modify the same record, so
            // the log now holds two entries.
            SaveArchive(93, 930004, "<SICK_NAME>赵七</SICK_NAME>", id);
            int total = 0;
            string error = null;
            // total reports all entries for the record, while the returned table holds only one
            // row. The test expects that row to be the second save, with MODIFY_TYPE 2.
            DataTable log = _form.GetModifyDataLog(id, 0, 1, ref total, ref error);
            Assert.Equal(2, total);
            DataRow last = log.Rows.Cast<DataRow>().Single();
            Assert.Equal(2, Convert.ToInt32(last["MODIFY_TYPE"]));
            // The logged document is the exact XML of that save, ROOT wrapper included.
            Assert.Equal("<ROOT><SICK_NAME>赵七</SICK_NAME></ROOT>", _form.GetModifyFormXML(Convert.ToInt64(last["MODIFY_LOG_NO"]), ref error));
            Assert.Equal("赵七", (string)Root(_form.GetSickFormXmlDoc(93, id, 930004, "BasicArchive", "")).Element("SICK_NAME"));
        }

        [Fact]
        public void DefaultValuesReplaceThePlaceholders()
        {
            IFormHelper helper = ContainerFactory.GetContainer().Resolve<IFormHelper>();
            XElement root = Root(helper.GetFormDefaultInfo(1, 0, "BasicArchive", 5, 1001));
            Assert.Equal("1", (string)root.Element("ORG_COMPLETE"));
            Assert.Equal("南苑街道社区卫生服务中心", (string)root.Element("ORG_COMPLETE").Attribute("NAME"));
            Assert.Equal("张医生", (string)root.Element("ARCHIVE_OPERATOR_NAME"));
            // ARCHIVE_TIME is compared with the database server's SYSDATE rather than the local
            // clock, formatted as yyyy-MM-dd.
            Assert.Equal(Db.Select<DateTime>("SELECT SYSDATE FROM DUAL").ToString("yyyy-MM-dd"), (string)root.Element("ARCHIVE_TIME"));
            // The same operator name fills the operator field of a different form, MedicalArchive.
            Assert.Equal("张医生", (string)Root(helper.GetFormDefaultInfo(1, 0, "MedicalArchive", 5, 1001)).Element("MEDICAL_OPERATOR"));
        }

        [Fact]
        public void MedicalFormTakesNumbersFromTheDocumentSequence()
        {
            IFormHelper helper = ContainerFactory.GetContainer().Resolve<IFormHelper>();
            // The sequence value is drawn before the save. id > next then shows that the save took
            // its key from this same sequence afterwards.
            long next = Db.Select<long>("SELECT SICK_DOCUMENT_NO_SEQ.NEXTVAL FROM DUAL"), id = 0;
            helper.SaveFormInfo(93, 930005, "MedicalArchive", "<ROOT><HEIGHT>172.5</HEIGHT></ROOT>", 1001, ref id);
            Assert.True(id > next);
            Assert.Equal("172.5", (string)Root(helper.GetFormInfo(93, 930005, id, "MedicalArchive", 1, 1001)).Element("HEIGHT"));
        }

        [Fact]
        public void SavesThePatientsBaseInfoWhenTheFormSaysSo()
        {
            SickInfoForm(930006);
            // id starts as the sick id because this form's table config keys
            // zysick.sick_info_record by SICK_ID.
            long id = 930006;
            // Only SICK_CITY and SICK_NAME are sent. The test checks that these overwrite the
            // patient row and that the row records who changed it.
            _form.SaveSickFormInfo(93, 930006, "TestSickInfo", "<ROOT><SICK_CITY>320105</SICK_CITY><SICK_NAME>张三丰</SICK_NAME></ROOT>", 1002, ref id);
            DataRow row = Db.Select("SELECT * FROM zysick.sick_info_record WHERE SICK_ID = 930006").Rows[0];
            Assert.Equal("张三丰", row["SICK_NAME"]);
            Assert.Equal("320105", row["SICK_CITY"]);
            // MODIFY_OPERATOR takes the staff code passed to the save, 1002, not the 1001 used
            // elsewhere.
            Assert.Equal(1002, Convert.ToInt32(row["MODIFY_OPERATOR"]));
        }

        [Fact]
        public void CustomEntriesOnlyForLevel5BaseDictionaries()
        {
            string error = null;
            DataTable dict = null;
            // The dictionary is named in lower case here and in upper case in GetDict, so the save
            // accepts either case.
            Assert.Equal(0, _form.SaveCustomDict(93, 1001, 0, "社区网格员", "occupation_dict", ref error));
            Assert.Equal(0, _form.GetDict(93, "OCCUPATION_DICT", ref dict, ref error));
            // Single fails the test unless exactly one entry carries the new name. The code is
            // kept for the delete below.
            long code = dict.Rows.Cast<DataRow>().Single(r => r["NAME"].ToString() == "社区网格员")["CODE"].To<long>();
            // A custom entry belongs to its organisation: organisation 94 does not see the entry
            // 93 added.
            Assert.Equal(0, _form.GetDict(94, "OCCUPATION_DICT", ref dict, ref error));
            Assert.DoesNotContain(dict.Rows.Cast<DataRow>(), r => r["NAME"].ToString() == "社区网格员");

            Assert.Equal(0, _form.DelCustomDict(93, code, "OCCUPATION_DICT", ref error));
            int total = 0;
            // This overload adds a WHERE fragment that starts with AND and uses table alias A,
            // then an order column, paging values and a total. A total of 0 shows the entry is
            // gone.
            Assert.Equal(0, _form.GetDict(93, "OCCUPATION_DICT", " AND A.NAME = '社区网格员'", "CODE", 0, 10, ref total, ref dict, ref error));
            Assert.Equal(0, total);

            // ZONE_DICT refuses custom entries: the call returns -1 with the message checked
            // below.
            Assert.Equal(-1, _form.SaveCustomDict(93, 1001, 0, "新区", "ZONE_DICT", ref error));
            Assert.Contains("该字典不支持自定义模版", error);
        }

        [Fact]
        public void PrintsAFormThroughItsTemplate()
        {
            long id = SaveArchive(93, 930007, "<SICK_NAME>孙八</SICK_NAME><ARCHIVE_CODE>A7</ARCHIVE_CODE><ZONE_CODE>320105</ZONE_CODE>");
            string html = null, error = null;
            Assert.Equal(0, _form.GetFormPrintHtml(93, id, "BasicArchive", "BasicArchive", ref html, ref error));
            // The BasicArchive template renders ARCHIVE_CODE, SICK_NAME and the zone's dictionary
            // name, joined by colons inside a paragraph.
            Assert.Contains("<p>A7:孙八:建邺区</p>", html);
            // The table name is passed in, so the same call can count prints on other forms'
            // tables. On a freshly saved record the first increment gives 1.
            Assert.Equal(1, _form.AddPrintCount(id, "zyhygiene.hygiene_sick_archive_record", ref error));
            Assert.Equal(1, Db.Select<int>("SELECT PRINT_COUNT FROM zyhygiene.hygiene_sick_archive_record WHERE ARCHIVE_ID = :id", "id", id));
        }

        [Fact]
        public void PrintsEveryRowTheConditionFinds()
        {
            // Old rows for this patient are removed first, so the condition below matches exactly
            // the two records saved next.
            Db.Execute("DELETE FROM zyhygiene.hygiene_sick_archive_record WHERE SICK_ID = 930008");
            SaveArchive(93, 930008, "<SICK_NAME>周九</SICK_NAME><ARCHIVE_CODE>A8</ARCHIVE_CODE>");
            SaveArchive(93, 930008, "<SICK_NAME>吴十</SICK_NAME><ARCHIVE_CODE>A9</ARCHIVE_CODE>");
            string html = null, error = null;
            // The condition is a JSON object of column and value. Every matching record is
            // rendered, and the missing zone leaves the text after the second colon empty.
            Assert.Equal(0, _form.GetFormPrintHtml(93, "{\"SICK_ID\":\"930008\"}", "BasicArchive", ref html, ref error));
            Assert.Contains("<p>A8:周九:</p>", html);
            Assert.Contains("<p>A9:吴十:</p>", html);
        }

        [Fact]
        public void BirthCertificateWithoutTemplateSpellsNamesInPinyinInitials()
        {
            SickInfoForm(930009);
            string html = null, error = null;
            // With mode 3, province, city and sex print as the initials of their pinyin, giving
            // JS,NJ,M. With mode 1, the plain names print and sex stays empty.
            Assert.Equal(0, _form.GetFormPrintHtmlForBirthCertificate(93, 930009, "TestSickInfo", "TestBirth", 3, ref html, ref error));
            Assert.Equal("JS,NJ,M", html);
            Assert.Equal(0, _form.GetFormPrintHtmlForBirthCertificate(93, 930009, "TestSickInfo", "TestBirth", 1, ref html, ref error));
            Assert.Equal("江苏,南京,", html);
        }

        [Fact]
        public void PrintConfigRoundTripsOnThisComputerByDefault()
        {
            string error = null;
            // A null machine name and an empty one both mean this computer. The second call
            // replaces the first setting rather than adding a row, so the lookup by the upper-case
            // host name finds a single row holding COPIES 2.
            Assert.True(_form.SetFormPrintConfig(93, 5, null, "<PRINT><COPIES>1</COPIES></PRINT>", ref error));
            Assert.True(_form.SetFormPrintConfig(93, 5, "", "<PRINT><COPIES>2</COPIES></PRINT>", ref error));
            DataTable config = _form.GetFormPrintConfig(93, 5, System.Net.Dns.GetHostName().ToUpper(), ref error);
            Assert.Equal("<PRINT><COPIES>2</COPIES></PRINT>", config.Rows.Cast<DataRow>().Single()["CONFIG_XML"]);
        }
    }
}
