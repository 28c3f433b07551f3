/*
 * Integration tests for ServiceHealthProblem and ChroUpLoadManage. ServiceHealthProblem covers
 * follow-up defaults built from a finished visit, saving follow-ups and the health problem tree.
 * ChroUpLoadManage covers uploading chronic problems, their manage status, lists, counts and
 * lookups. Keys come from NewId, a clock-seeded counter, so each run works on fresh rows without
 * cleanup. Visit and ChronicPatient insert the fixture rows. The service returns 0 for success,
 * while ChroUpLoadManage returns 1; both return -1 with a message on failure.
 */
using System;
using System.Data;
using System.Linq;
using Beltezo;
using Beltezo.BLL.Archive;
using Beltezo.BLL.Archive.Services;
using Beltezo.FrameWork.Database;
using Xunit;

public class HealthProblemTests
{
    /// <summary>
    /// Ticks / 10_000_000 gives whole seconds, % 10_000_000 keeps the last seven digits, and * 100
    /// leaves 100 ids per second before a run started a second later overlaps. For example, seconds
    /// ending 1234567 seed 123456700, and the first NewId returns 123456701.
    /// </summary>
    private static long _id = DateTime.UtcNow.Ticks / 10_000_000 % 10_000_000 * 100;
    private static long NewId() => ++_id;
    private static readonly DB Db = new DB();
    private readonly ServiceHealthProblem _service = new ServiceHealthProblem();
    private readonly ChroUpLoadManage _chro = new ChroUpLoadManage();

    /// <summary>
    /// Inserts a diagnosis record whose XML holds fixed vitals (pressure 150/95, FPG 7.2, heart
    /// rate 80) plus the symptom text. Each drug then becomes a physic row numbered from 1, with
    /// its insulin flag in the last column.
    /// </summary>
    private static void Visit(long org, long visit, long sick, string symptom, params (string name, int insulin)[] drugs)
    {
        Db.Execute("INSERT INTO zysick.sick_diagnose_record VALUES (:o, :v, :s, :x)", "o", org, "v", visit, "s", sick,
            "x", "<root><BLOOD_PRESSURE_FIRST>150</BLOOD_PRESSURE_FIRST><BLOOD_PRESSURE_SECOND>95</BLOOD_PRESSURE_SECOND><BS_FPG>7.2</BS_FPG><HEART_RATE>80</HEART_RATE><SYMPTON>" + symptom + "</SYMPTON></root>");
        for (int i = 0; i < drugs.Length; i++)
            Db.Execute("INSERT INTO zysick.sick_physic_record VALUES (:o, :v, :n, :name, 2, 'p', '片', 'bid', :f)",
                "o", org, "v", visit, "n", i + 1, "name", drugs[i].name, "f", drugs[i].insulin);
    }

    /// <summary>
    /// Runs the service with staff code 1001, fails the test unless it returns 0, and hands back
    /// the first row of defaults.
    /// </summary>
    private DataRow Defaults(long org, long visit, long sick, int followUpClass)
    {
        DataTable dt = null;
        string msg = null;
        Assert.Equal(0, _service.GetFollowUpDefaultValuesInFinishVisit(org, visit, sick, 1001, followUpClass, ref dt, ref msg));
        return dt.Rows[0];
    }

    [Fact]
    public void FollowUpDefaults_NewFollowUpTakesLastRecordDiagnosisAndFourDrugs()
    {
        long sick = NewId(), visit = NewId();
        // A follow-up dated 30 days earlier supplies the WEIGHT and SALT_SITUATION that the new
        // defaults carry over.
        Db.Execute("INSERT INTO zyhygiene.hygiene_sick_followup_record (FOLLOWUP_NO, SICK_ID, FOLLOWUP_TIME, WEIGHT, SALT_SITUATION) VALUES (:n, :s, SYSDATE - INTERVAL 30 DAY, 70.5, 2)", "n", NewId(), "s", sick);
        // Five drugs are given and the third is flagged as insulin, yet for class 1 it still takes
        // an ordinary slot.
        Visit(1, visit, sick, "无明显不适；", ("a", 0), ("b", 0), ("c", 1), ("d", 0), ("e", 0));

        DataRow row = Defaults(1, visit, sick, 1);

        // FOLLOWUP_NO 0 marks the row as a new follow-up, not yet stored.
        Assert.Equal(0, row["FOLLOWUP_NO"].To<long>());
        Assert.Equal(3, row["FOLLOWUP_WAY"].To<int>());
        Assert.Equal(DateTime.Today.AddMonths(3), ((DateTime)row["FOLLOWUP_NEXTTIME"]).Date);
        Assert.Equal(70.5m, row["WEIGHT"]);
        Assert.Equal(2, row["SALT_SITUATION"].To<int>());
        // Vitals are read from the visit's XML. ASYMPTOMATIC is 1 for this symptom text.
        Assert.Equal("150 95 7.2 80 1", $"{row["SYSTOLIC"]} {row["DIASTOLIC"]} {row["FASTING_BLOOD_GLUCOSE"]} {row["HEART_RATE"]} {row["ASYMPTOMATIC"]}");
        // Only four drugs are filled: the fifth slot stays empty even though a fifth drug was
        // given.
        Assert.Equal("a|b|c|d|", string.Join("|", Enumerable.Range(1, 5).Select(i => row["PHYSIC_NAME" + i])));
        Assert.Equal("bid", row["FREQUENCY4"]);
    }

    [Fact]
    public void FollowUpDefaults_ExistingFollowUpComesBackUntouched()
    {
        long sick = NewId(), no = NewId(), visit = NewId();
        // A class 1 follow-up already exists for this organisation and patient, created today.
        Db.Execute("INSERT INTO zyhygiene.hygiene_sick_followup_record (FOLLOWUP_NO, ORG_ID, SICK_ID, FOLLOWUP_CLASS, FOLLOWUP_WAY, CREATE_TIME) VALUES (:n, 1, :s, 1, 1, SYSDATE)", "n", no, "s", sick);
        Visit(1, visit, sick, "胸闷；", ("a", 0));

        DataRow row = Defaults(1, visit, sick, 1);

        Assert.Equal(no, row["FOLLOWUP_NO"].To<long>());
        Assert.Equal(1, row["FOLLOWUP_WAY"].To<int>());
        // The stored row comes back as it is: no symptom flags or drugs are filled in from the
        // visit.
        Assert.True(row.IsNull("SYMPTOM_PALPITATION") && row.IsNull("PHYSIC_NAME1"));
    }

    [Fact]
    public void FollowUpDefaults_DiabetesPutsOralDrugsInSlotsOneToThreeAndInsulinFromFour()
    {
        long sick = NewId(), visit = NewId();
        // The insulin drug is listed first, yet the expected layout puts the two oral drugs in
        // slots 1 and 2 and insulin in slot 4, leaving 3, 5 and 6 empty.
        Visit(1, visit, sick, "", ("insulin", 1), ("oral1", 0), ("oral2", 0));

        DataRow row = Defaults(1, visit, sick, 2);

        Assert.Equal("oral1|oral2||insulin||", string.Join("|", Enumerable.Range(1, 6).Select(i => row["PHYSIC_NAME" + i])));
    }

    [Fact]
    public void FollowUpDefaults_SymptomEntriesSetTheirFlagsAndSharedFlags()
    {
        long sick = NewId(), visit = NewId();
        Visit(1, visit, sick, "多尿；头痛；", ("a", 0));

        DataRow row = Defaults(1, visit, sick, 1);

        // The two symptom entries set SYMPTOM_POLYURIA and SYMPTOM_DIZZINESS.
        // SYMPTOM_DAZZLE_TINNITUS stays null, and ASYMPTOMATIC is not set once a symptom is
        // present.
        Assert.Equal("1 1", $"{row["SYMPTOM_POLYURIA"]} {row["SYMPTOM_DIZZINESS"]}");
        Assert.True(row.IsNull("SYMPTOM_DAZZLE_TINNITUS") && row.IsNull("ASYMPTOMATIC"));
    }

    [Fact]
    public void SaveFollowUp_InsertsWithNewNumberAndStatusThenUpdates()
    {
        long sick = NewId();
        DataTable input = new DataTable();
        input.Columns.Add("FOLLOWUP_NO", typeof(long));
        input.Columns.Add("FOLLOWUP_STATUS");
        input.Columns.Add("WEIGHT");
        input.Columns.Add("ASYMPTOMATIC", typeof(bool));
        input.Columns.Add("SYMPTOM_DIZZINESS", typeof(bool));
        // FOLLOWUP_NO 0 asks for an insert. The status "9" sent in is not what gets stored.
        input.Rows.Add(0L, "9", "65.5", true, false);
        string msg = null;

        Assert.Equal(0, _service.SaveFollowUp(1, sick, 1001, input, ref msg));
        DataRow saved = Db.Select("SELECT * FROM zyhygiene.hygiene_sick_followup_record WHERE SICK_ID = :s", "s", sick).Rows[0];
        Assert.True(saved["FOLLOWUP_NO"].To<long>() > 0);
        // The saved status is 1, WEIGHT is stored with two decimals, a true flag is stored as 1
        // and the saving staff becomes CREATE_OPERATOR.
        Assert.Equal("1 65.50 1 1001", $"{saved["FOLLOWUP_STATUS"]} {saved["WEIGHT"]} {saved["ASYMPTOMATIC"]} {saved["CREATE_OPERATOR"]}");
        // A false flag is stored as null, not 0.
        Assert.True(saved.IsNull("SYMPTOM_DIZZINESS"));

        // Sending the stored number makes the second save update the same row. DBNull in WEIGHT
        // clears the column.
        input.Rows[0]["FOLLOWUP_NO"] = saved["FOLLOWUP_NO"];
        input.Rows[0]["WEIGHT"] = DBNull.Value;
        Assert.Equal(0, _service.SaveFollowUp(1, sick, 1002, input, ref msg));
        saved = Db.Select("SELECT * FROM zyhygiene.hygiene_sick_followup_record WHERE SICK_ID = :s", "s", sick).Rows[0];
        Assert.Equal("1 1002", $"{saved["FOLLOWUP_STATUS"]} {saved["MODIFY_OPERATOR"]}");
        Assert.True(saved.IsNull("WEIGHT"));
    }

    [Fact]
    public void SaveFollowUp_WithoutRowFailsWithMessage()
    {
        DataTable input = new DataTable();
        input.Columns.Add("FOLLOWUP_NO");
        string msg = null;

        // A table with columns but no row is rejected with -1 and the message below.
        Assert.Equal(-1, _service.SaveFollowUp(1, NewId(), 1001, input, ref msg));
        Assert.Equal("随访记录为空，请联系管理员！", msg);
    }

    [Fact]
    public void HealthProblemTree_RootProblemSoapAndFlowLevels()
    {
        long sick = NewId(), problem = NewId();
        Db.Execute("INSERT INTO zyhygiene.hygiene_problem_master (PROBLEM_NO, ORG_ID, SICK_ID, PROBLEM_CODE) VALUES (:p, 1, :s, 'MBGXY')", "p", problem, "s", sick);
        Db.Execute("INSERT INTO zyhygiene.hygiene_problem_soap_detail (PROBLEM_NO, SOAP_SUB_NO, ARCHIVE_TIME) VALUES (:p, 1, SYSDATE)", "p", problem);
        // One problem gets one SOAP detail and two flow details, which supply the child counts
        // checked below.
        Db.Execute("INSERT INTO zyhygiene.hygiene_problem_flow_detail (PROBLEM_NO, FLOW_SUB_NO, ARCHIVE_TIME) VALUES (:p, 1, SYSDATE), (:p, 2, SYSDATE)", "p", problem);

        // Node ids carry a prefix and a key. Root_<sick> lists that patient's problems,
        // Problem_<no> lists its Soap_ and Flow_ groups, and those list their dated details. The
        // problem's text is its code's name.
        DataRow root = _service.GetHealthProblemTreePList("Root_" + sick).Rows.Cast<DataRow>().Single();
        Assert.Equal("Problem_" + problem + " 高血压", root["id"] + " " + root["text"]);
        Assert.Equal((false, "1"), (root["leaf"], root["level"]));   // every level in the archive tree's column types
        Assert.Equal(new[] { "Soap_" + problem, "Flow_" + problem }, _service.GetHealthProblemTreePList((string)root["id"]).Rows.Cast<DataRow>().Select(r => (string)r["id"]));
        DataRow soap = _service.GetHealthProblemTreePList("Soap_" + problem).Rows[0];
        // A SOAP detail is a leaf at level 3, shown by its ARCHIVE_TIME as yyyy-MM-dd.
        Assert.Equal((DateTime.Today.ToString("yyyy-MM-dd"), true, "3"), (soap["text"], soap["leaf"], soap["level"]));
        Assert.Equal(2, _service.GetHealthProblemTreePList("Flow_" + problem).Rows.Count);
        // A patient with no problems gives an empty table rather than an error.
        Assert.Equal(0, _service.GetHealthProblemTreePList("Root_0").Rows.Count);
    }

    /// <summary>
    /// Creates a patient whose card number is "C" plus the sick id, with three problems under a new
    /// organisation. Only the MBGXY and MBTNB problem numbers are returned; the OTHER one is not.
    /// </summary>
    private (long org, long sick, long p1, long p2) ChronicPatient()
    {
        long org = NewId(), sick = NewId(), p1 = NewId(), p2 = NewId();
        Db.Execute("INSERT INTO zysick.sick_info_record (SICK_ID, SICK_NAME, CARD_NO) VALUES (:s, '王五', :c)", "s", sick, "c", "C" + sick);
        // A multi-row VALUES list reuses the :o and :s parameters for every row.
        Db.Execute("INSERT INTO zyhygiene.hygiene_problem_master (PROBLEM_NO, ORG_ID, SICK_ID, PROBLEM_CODE) VALUES (:p1, :o, :s, 'MBGXY'), (:p2, :o, :s, 'MBTNB'), (:p3, :o, :s, 'OTHER')",
            "p1", p1, "p2", p2, "p3", NewId(), "o", org, "s", sick);
        return (org, sick, p1, p2);
    }

    [Fact]
    public void ChroManage_UploadListStatusCountsAndEnrolledLookup()
    {
        var (org, sick, p1, p2) = ChronicPatient();
        DataTable dt = null;
        int total = 0;
        string msg = null;

        Assert.Equal(1, _chro.UpLoadChroList(org, 1001, new[] { p1 }, "张医生", ref msg));
        Assert.Equal(1, _chro.UpdateManageStatus(1001, 2, new[] { p1 }, ref msg));
        // With sick 0 the list covers the organisation. total is 2 because the OTHER problem is
        // not counted, and the single returned row is p2.
        Assert.Equal(1, _chro.GetChroUpLoadListInfo(org, 0, 2, 1, "", ref dt, ref total, ref msg));
        Assert.Equal($"2 {p2}", $"{total} {dt.Rows.Cast<DataRow>().Single()["PROBLEM_NO"]}");
        // The extra filter is appended as SQL and refers to the manage record through alias M.
        Assert.Equal(1, _chro.GetChroUpLoadListInfo(org, sick, 1, 1, " AND M.RESP_DOCTOR = '张医生'", ref dt, ref total, ref msg));
        Assert.Equal($"1 {p1} 2 王五", $"{total} {dt.Rows[0]["PROBLEM_NO"]} {dt.Rows[0]["MANAGE_STATUS"]} {dt.Rows[0]["SICK_NAME"]}");
        Assert.Equal(1, _chro.GetChroManageCount(org, ref dt, ref msg));
        // Both chronic codes are counted once, but only MBGXY, uploaded and given a status, has a
        // managed count.
        Assert.Equal("MBGXY 1 1,MBTNB 1 0", string.Join(",", dt.Rows.Cast<DataRow>().Select(r => $"{r["PROBLEM_CODE"]} {r["CHRO_COUNT"]} {r["MANAGE_COUNT"]}")));
        // Looks the patient up by card number. With "2", only p2, which was never uploaded, comes
        // back.
        Assert.Equal(1, _chro.GetFyExistsChro(org, "C" + sick, "2", ref dt, ref msg));
        Assert.Equal(p2, dt.Rows.Cast<DataRow>().Single()["PROBLEM_NO"].To<long>());
        // A bad column in the filter makes the query fail. The result is -1, with the database
        // error text in msg.
        Assert.Equal(-1, _chro.GetChroUpLoadListInfo(org, 0, 1, 1, " AND NO_SUCH_COLUMN = 1", ref dt, ref total, ref msg));
        Assert.Contains("NO_SUCH_COLUMN", msg);
    }

    [Fact]
    public void ChroManage_PersonalDiagnosisDrugsAndFollowUps()
    {
        var (org, sick, p1, _) = ChronicPatient();
        long visit = NewId();
        Visit(org, visit, sick, "", ("oral", 0), ("insulin", 1));
        Db.Execute("INSERT INTO zyhygiene.hygiene_sick_followup_record (FOLLOWUP_NO, SICK_ID, FOLLOWUP_CLASS) VALUES (:n, :s, 2)", "n", NewId(), "s", sick);
        DataTable dt = null;
        string msg = null;

        Assert.Equal(1, _chro.GetPersonalDiagInfo(p1, ref dt, ref msg));
        Assert.Equal(visit, dt.Rows.Cast<DataRow>().Single()["VISIT_NO"].To<long>());
        // Drugs come back in their sequence order from the visit.
        Assert.Equal(1, _chro.GetDrugList(p1, visit.ToString(), ref dt, ref msg));
        Assert.Equal("oral insulin", string.Join(" ", dt.Rows.Cast<DataRow>().Select(r => r["ITEM_NAME"])));
        Assert.Equal(1, _chro.GetFollowUpList(sick, 2, ref dt, ref msg));
        Assert.Single(dt.Rows);
    }

    [Fact]
    public void ChroManage_FailingIdRollsBackStatusOfEveryId()
    {
        var (org, _, p1, p2) = ChronicPatient();
        string msg = null;
        Assert.Equal(1, _chro.UpLoadChroList(org, 1001, new[] { p1 }, "张医生", ref msg));

        // p2 was never uploaded, so the batch fails on it. The test then expects p1's status, set
        // earlier in the same call, to remain null.
        Assert.Equal(-1, _chro.UpdateManageStatus(1001, 3, new[] { p1, p2 }, ref msg));
        Assert.Equal("慢病问题" + p2 + "未纳入管理", msg);
        Assert.True(Db.Select("SELECT MANAGE_STATUS FROM zyhygiene.hygiene_chro_manage_record WHERE PROBLEM_NO = :p", "p", p1).Rows[0].IsNull(0));
    }

    [Fact]
    public void ChroManage_UploadOfUnknownProblemRollsBackTheBatch()
    {
        var (org, sick, p1, _) = ChronicPatient();
        string msg = null;

        Assert.Equal(-1, _chro.UpLoadChroList(org, 1001, new[] { p1, NewId() }, "张医生", ref msg));
        // NewId left its value in _id, so _id is the unknown problem number named in the message.
        Assert.Equal("慢病问题" + _id + "不存在", msg);
        DataTable dt = null;
        // p1 was first in the failed batch, yet no uploaded problem is found, so its upload was
        // undone too.
        _chro.GetFyExistsChro(org, "C" + sick, "1", ref dt, ref msg);
        Assert.Equal(0, dt.Rows.Count);
    }
}
