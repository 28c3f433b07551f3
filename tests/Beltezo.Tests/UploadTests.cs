/*
 * Tests ArchiveUpload, ArchiveUploadAll, ServiceUploadArchive and ArchiveUploadDAL against a local
 * WCHISService listener. Each test checks which documents reach the listener and which rows land
 * in hygiene_upload_log. xUnit builds a new instance for each test, so every test gets its own key
 * file, listener and organisation with health code "H"+org and an upload parameter set to "Y", and
 * Dispose stops the listener and removes the key file. Residents, cards and records are inserted
 * straight into the tables under ids from NewId, so tests and repeated runs do not reuse keys.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Beltezo;
using Beltezo.BLL.Archive;
using Beltezo.BLL.Archive.Services;
using Beltezo.DAL.Archive;
using Beltezo.FrameWork.Database;
using Beltezo.Stubs;
using Xunit;

/// <summary>Uploads to the district platform, against the WCHISService stand-in on 127.0.0.1.</summary>
public class UploadTests : IDisposable
{
    /// <summary>
    /// Ticks / 10_000_000 gives whole seconds. Taking that modulo 10_000_000 and multiplying by 100
    /// moves the start 100 ids per second. For example, 1234567 seconds gives a seed of
    /// 5_123_456_700, so the first id is 5_123_456_701.
    /// </summary>
    private static long _id = 5_000_000_000 + DateTime.UtcNow.Ticks / 10_000_000 % 10_000_000 * 100;
    /// <summary>
    /// Interlocked gives distinct ids even when tests build instances on parallel threads.
    /// </summary>
    private static long NewId() => Interlocked.Increment(ref _id);
    private static readonly DB Db = new DB();
    private readonly string _keyPath = Path.GetTempFileName();
    private readonly WCHISService _service;
    private readonly long _org = NewId();

    public UploadTests()
    {
        File.WriteAllBytes(_keyPath, Guid.NewGuid().ToByteArray());
        _service = new WCHISService(WCHISService.FreePort(), _keyPath);
        Db.Execute("INSERT INTO zyuserdict.org_extend_dict (ORG_ID, HEALTH_ORG_CODE) VALUES (:o, :c)", "o", _org, "c", "H" + _org);
        Parameter(_org, "Y", _keyPath);
    }

    public void Dispose()
    {
        _service.Dispose();
        File.Delete(_keyPath);
    }

    /// <summary>
    /// Inserts without deleting first, so it is only called once per organisation. Tests that need
    /// another setting create a fresh organisation.
    /// </summary>
    private void Parameter(long org, string isUpload, string keyPath)
    {
        Db.Execute("INSERT INTO zysys.sys_parameter VALUES (:o, 'upload_health_Hygiene', :v)", "o", org, "v",
            new XElement("root", new XElement("isupload", isUpload), new XElement("keypath", keyPath), new XElement("webserviceurl", _service.Url)).ToString());
    }

    /// <summary>A registered resident with an archive; card: the citizen-health card already held, or null.</summary>
    private long Resident(long org, string name, string card)
    {
        // The archive id equals the sick id. The archive code is "A"+sick and the identity card is
        // "ID"+sick, so later lookups can be built from the sick id alone. The archive's
        // MODIFY_OPERATOR is 1002.
        long sick = NewId();
        Db.Execute("INSERT INTO zysick.sick_info_record (SICK_ID, SICK_NAME, IDENTITY_CARD_NO, MARITAL_STATE) VALUES (:s, :n, :i, '20')", "s", sick, "n", name, "i", "ID" + sick);
        Db.Execute("INSERT INTO zyhygiene.hygiene_sick_archive_record (ARCHIVE_ID, SICK_ID, ORG_ID, MODIFY_OPERATOR, ARCHIVE_CODE, ARCHIVE_OPERATOR_NAME, ZONE_CODE, ARCHIVE_TIME)"
            + " VALUES (:s, :s, :o, 1002, :c, '张医生', '3201050101', SYSDATE)", "s", sick, "o", org, "c", "A" + sick);
        // A card row is added only when a card number is given. Without one, the upload has to
        // obtain a card itself.
        if (card != null)
            Db.Execute("INSERT INTO zyhygiene.citizen_health_card VALUES (:c, :o, :n, :i, SYSDATE)", "c", card, "o", org, "n", name, "i", "ID" + sick);
        return sick;
    }

    /// <summary>
    /// Returns the log rows for the resident, oldest first.
    /// </summary>
    private static DataRow[] Log(long sick) => Db.Select("SELECT * FROM zyhygiene.hygiene_upload_log WHERE SICK_ID = :s ORDER BY LOG_ID", "s", sick).Select();

    /// <summary>
    /// Finds the person document sent for the resident by its archive code. Single fails if that
    /// resident was sent twice or not at all.
    /// </summary>
    private XElement Person(long sick) => _service.Received.Select(c => c.Document?.Root.Element("person"))
        .Single(p => p != null && (string)p.Element("personhcdoc_cd") == "A" + sick);

    [Fact]
    public void UpLoadThread_SendsEncryptedPersonDocumentAndLogsSuccess()
    {
        long sick = Resident(_org, "王一", "C" + _org);

        // UpLoad_Thread can return before the upload finishes, so the loop waits up to about 10
        // seconds for a log row.
        new ArchiveUpload(sick, _org, 1001, "").UpLoad_Thread();
        for (int i = 0; i < 100 && Log(sick).Length == 0; i++) Thread.Sleep(100);

        XElement person = Person(sick);
        Assert.Equal("C" + _org, (string)person.Element("ssid"));
        Assert.Equal("H" + _org, (string)person.Element("org_code"));
        DataRow log = Log(sick).Single();
        // Expected log: type 1, status 1, operator 1001, the success message, and the card number
        // in the remark.
        Assert.Equal("1 1 1001 上传成功 健康卡号：C" + _org, $"{log["UPLOAD_TYPE"]} {log["UPLOAD_STATUS"]} {log["OPERATOR_ID"]} {log["UPLOAD_MSG"]} {log["REMARK"]}");
    }

    [Fact]
    public void UpLoad_WithProblemNumberSendsDiagnosisAndLatestFlow()
    {
        // The problem number is passed to ArchiveUpload as a string. The problem has two flow
        // rows, and only the later one should be sent.
        long sick = Resident(_org, "王二", "C" + _org), problem = NewId();
        Db.Execute("INSERT INTO zyhygiene.hygiene_problem_master (PROBLEM_NO, PROBLEM_CODE) VALUES (:p, 'MBGXY')", "p", problem);
        Db.Execute("INSERT INTO zyhygiene.hygiene_problem_flow_detail (PROBLEM_NO, FLOW_SUB_NO, ARCHIVE_TIME, BLOOD_PRESSURE_FIRST, HEIGHT, SYMPTOM)"
            + " VALUES (:p, 1, SYSDATE - INTERVAL 1 DAY, 140, 170, NULL), (:p, 2, SYSDATE, 150, 172, '头晕&乏力')", "p", problem);

        new ArchiveUpload(sick, _org, 1001, problem.ToString()).UpLoad();

        XElement person = Person(sick), flow = person.Element("healthproblemflow");
        // Problem code MBGXY is expected as icd I10. Blood pressure 150, height 172 and the
        // symptom with its "&" come from flow row 2, not row 1.
        Assert.Equal("I10 150 172 头晕&乏力", $"{person.Element("icd").Value} {flow.Element("bp_u").Value} {person.Element("height").Value} {flow.Element("symptom").Value}");
    }

    [Fact]
    public void ArchiveUploadAll_UploadsEachResidentAndTheListShowsThem()
    {
        long a = Resident(_org, "李一", "CA" + _org), b = Resident(_org, "李二", "CB" + _org);

        // Sick ids are joined with commas for one batch upload.
        new ArchiveUploadAll(a + "," + b).Upload();

        Assert.Equal(new[] { "CA" + _org, "CB" + _org }, new[] { a, b }.Select(s => (string)Person(s).Element("ssid")));
        // The operator logged is 1002, the archive's MODIFY_OPERATOR, not a value passed by the
        // caller.
        Assert.All(new[] { a, b }, s => Assert.Equal("1 1002", $"{Log(s).Single()["UPLOAD_STATUS"]} {Log(s).Single()["OPERATOR_ID"]}"));
        int total = 0;
        // A one-row page still reports a total of 2, so total counts every match and not just the
        // page.
        DataTable page = new ArchiveUploadDAL().GetUploadList(1, 1, "<root><org_id>" + _org + "</org_id><upload_status>1</upload_status></root>", ref total);
        Assert.Equal(2, total);
        Assert.Single(page.Rows);
    }

    [Fact]
    public void ResetUpLoadSickMedicalAll_SendsEachPendingHealthCheckOnce()
    {
        long sick = Resident(_org, "赵一", "C" + _org), no = NewId();
        Db.Execute("INSERT INTO zyhygiene.hygiene_sick_medical_record (MEDICAL_NO, SICK_ID, ORG_ID, MEDICAL_TIME, ASYMPTOMATIC, HEALTH_PROBLEM_1,"
            + " SYMPTOM_OTHER_STR, DRINK_WHITE_SPIRITS, OCC_EXPOSURE, ELECTROCARDIOGRAM) VALUES (:m, :s, :o, SYSDATE - INTERVAL 1 DAY, 1, 'MBTNB', '咳嗽<3天>&乏力', 1, 1, 1)",
            "m", no, "s", sick, "o", _org);
        string error = null;

        // Running the pass twice and then expecting one HealthMedicalProcess call for this medical
        // number shows that an uploaded health check is not sent again.
        Assert.Equal(0, new ServiceUploadArchive().ResetUpLoadSickMedicalAll(ref error));
        Assert.Equal(0, new ServiceUploadArchive().ResetUpLoadSickMedicalAll(ref error));

        WCHISCall call = _service.Received.Single(c => c.Method == "HealthMedicalProcess" && c.Args["medicalNo"] == no.ToString());
        Assert.Equal("C" + _org + " H" + _org + " 管理员", $"{call.Args["ssid"]} {call.Args["orgCode"]} {call.Args["operatorName"]}");
        // The stored problem code MBTNB is expected as its text under 健康问题, next to the resident's
        // name.
        Assert.Equal("糖尿病 赵一", $"{call.Document.Root.Element("健康问题").Value} {call.Document.Root.Element("SICK_NAME").Value}");
        // "<", ">" and "&" in the free text must come back unchanged.
        Assert.Equal("咳嗽<3天>&乏力", call.Document.Descendants("症状_其他内容").Single().Value);
        // With DRINK_WHITE_SPIRITS = 1, the drink-type group holds only the white-spirits child.
        Assert.Equal(new[] { "饮酒种类_白酒" }, call.Document.Descendants("饮酒种类").Elements().Select(e => e.Name.LocalName));
        Assert.Equal("1无", call.Document.Descendants("职业暴露情况_无").Single().Value);
        // The electrocardiogram flag set to 1 adds its element, while the cervical-smear element,
        // left unset, must not appear.
        Assert.Equal(new[] { "心电图" }, new[] { "心电图", "宫颈涂片" }.Where(n => call.Document.Descendants(n).Any()));
        Assert.Equal("2 1", $"{Log(sick).Single()["UPLOAD_TYPE"]} {Log(sick).Single()["UPLOAD_STATUS"]}");
    }

    [Fact]
    public void UpLoadMedicalData_FailedCardRegistrationIsLoggedAndNothingIsSent()
    {
        long sick = Resident(_org, "赵二", null), no = NewId();
        Db.Execute("INSERT INTO zyhygiene.hygiene_sick_medical_record (MEDICAL_NO, SICK_ID, ORG_ID, MEDICAL_TIME) VALUES (:m, :s, :o, SYSDATE)", "m", no, "s", sick, "o", _org);
        // The card number the platform issues next is already taken, so the registration fails.
        string taken = (Db.Select<long>("SELECT zyhygiene.CITIZEN_HEALTH_CARD_SEQ.NEXTVAL FROM DUAL") + 1).ToString("D10");
        // Worked case: if NEXTVAL returns 41, the number 42 is padded by D10 to "0000000042" and
        // stored as already taken before the upload runs.
        Db.Execute("INSERT INTO zyhygiene.citizen_health_card (SSID, ORG_ID) VALUES (:c, :o)", "c", taken, "o", _org);

        // This constructor takes the medical record row itself rather than ids.
        new ArchiveUpload(Db.Select("SELECT * FROM zyhygiene.hygiene_sick_medical_record WHERE MEDICAL_NO = :m", "m", no).Rows[0]).UpLoadMedicalData();

        Assert.DoesNotContain(_service.Received, c => c.Method == "HealthMedicalProcess");
        // Type 2 is the health-check upload and status 0 is failure. The message is checked only
        // for its "error:" prefix.
        Assert.Equal("2 0 error:", $"{Log(sick).Single()["UPLOAD_TYPE"]} {Log(sick).Single()["UPLOAD_STATUS"]} {Log(sick).Single()["UPLOAD_MSG"].ToString().Substring(0, 6)}");
    }

    [Fact]
    public void GetUpLoadLog_FiltersByNameAndByStatus()
    {
        string name = "钱" + _org;
        long ok = Resident(_org, name, "C" + _org), failed = NewId();
        // This resident has a registration but no archive row, so its upload is expected to fail
        // with "居民档案不存在".
        Db.Execute("INSERT INTO zysick.sick_info_record (SICK_ID, SICK_NAME, IDENTITY_CARD_NO) VALUES (:s, '孙一', 'X')", "s", failed);
        new ArchiveUpload(ok, _org, 1001, "").UpLoad();
        new ArchiveUpload(failed, _org, 1001, "").UpLoad();

        // Upload status -1 with a name filter returns the resident that succeeded. Status 0 with
        // the organisation filter returns only the one that failed.
        DataTable byName = new ArchiveUpload().GetUpLoadLog("<root><sick_name>" + name + "</sick_name><upload_status>-1</upload_status></root>");
        DataTable byStatus = new ArchiveUpload().GetUpLoadLog("<root><org_id>" + _org + "</org_id><upload_status>0</upload_status></root>");

        Assert.Equal(ok, byName.Rows.Cast<DataRow>().Single()["SICK_ID"].To<long>());
        Assert.Equal(failed, byStatus.Rows.Cast<DataRow>().Single()["SICK_ID"].To<long>());
        Assert.StartsWith("error:居民档案不存在", byStatus.Rows[0]["UPLOAD_MSG"].ToString());
    }

    [Fact]
    public void UpLoad_IsUploadNotYUploadsNothing()
    {
        // A new organisation with no health-code row and upload set to "N". Nothing may be sent,
        // and the log records the refusal.
        long org = NewId(), sick = Resident(org, "周一", "C" + org);
        Parameter(org, "N", _keyPath);

        new ArchiveUpload(sick, org, 1001, "").UpLoad();

        Assert.Empty(_service.Received);
        Assert.Equal("org_id：" + org + "设置为不上传！", Log(sick).Single()["UPLOAD_MSG"]);
    }

    [Fact]
    public void UpLoad_MissingOrgHealthCodeLogsTheError()
    {
        long org = NewId(), sick = Resident(org, "吴一", "C" + org);
        // The organisation row exists but its health code is null, which is logged as status 0
        // with the missing-code message.
        Db.Execute("INSERT INTO zyuserdict.org_extend_dict (ORG_ID) VALUES (:o)", "o", org);
        Parameter(org, "Y", _keyPath);

        new ArchiveUpload(sick, org, 1001, "").UpLoad();

        Assert.Empty(_service.Received);
        Assert.Equal("0 error： org_id：" + org + "，没有设置市民健康的机构编码！", $"{Log(sick).Single()["UPLOAD_STATUS"]} {Log(sick).Single()["UPLOAD_MSG"]}");
    }

    [Fact]
    public void UpLoad_ErrorAnswerIsLoggedAsFailureWithTheSentData()
    {
        long org = NewId(), sick = Resident(org, "郑一", "C" + org);
        // The upload parameter points at a second, different key file while the listener keeps its
        // own key. The test expects the reply to be logged as a failure, with the encrypted
        // request string in the remark.
        string otherKey = Path.GetTempFileName();
        File.WriteAllBytes(otherKey, Guid.NewGuid().ToByteArray());
        Db.Execute("INSERT INTO zyuserdict.org_extend_dict (ORG_ID, HEALTH_ORG_CODE) VALUES (:o, 'H')", "o", org);
        Parameter(org, "Y", otherKey);

        new ArchiveUpload(sick, org, 1001, "").UpLoad();

        DataRow log = Log(sick).Single();
        Assert.Equal("0 error", $"{log["UPLOAD_STATUS"]} {log["UPLOAD_MSG"].ToString().Substring(0, 5)}");
        Assert.Contains("提交加密串：", log["REMARK"].ToString());
        File.Delete(otherKey);
    }

    [Fact]
    public void UpLoad_ResidentWithoutCardGetsOneFromCitizenHealth()
    {
        // With no card on file, the upload is expected to obtain one. It stores the card against
        // "ID"+sick and sends the same number as ssid.
        long sick = Resident(_org, "冯一", null);

        new ArchiveUpload(sick, _org, 1001, "").UpLoad();

        string card = (string)Person(sick).Element("ssid");
        Assert.Equal(card, Db.Select<string>("SELECT SSID FROM zyhygiene.citizen_health_card WHERE IDENTITY_CARD_NO = :i", "i", "ID" + sick));
        Assert.Equal(1, Log(sick).Single()["UPLOAD_STATUS"].To<int>());
    }
}
