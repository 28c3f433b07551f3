/*
 * Serves the client's resident-archive screens: a paged, filtered archive list, deletion of an
 * archive row, a bundle of every archive table for one resident, and transactional saves of edited
 * archive tables. GetArchiveList wraps the XML-answering list query for callers that want a
 * schema-bearing DataSet string. SaveHealthArchive and DeleteHealthArchive both go through
 * WriteBack, which copies the table, lets a callback assign keys, then writes the copy in one
 * transaction. Saving a BaseArchive row also pushes name, identity number and form fields into the
 * resident's registration through an ISickRegister resolved from the container.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Microsoft.Practices.Unity;
using Beltezo.BLL.Common;
using Beltezo.BLL.Common.Utility;
using Beltezo.FrameWork.ContainerFactory;
using Beltezo.FrameWork.Database;
using Beltezo.IBLL.TrustHis.Sick;

namespace Beltezo.BLL.Archive.Services
{
    /// <summary>
    ///     客户端健康档案服务——居民档案（列表、档案管理、档案编辑、身份核对）
    /// </summary>
    public partial class ServiceHygiene : ServiceBase, Beltezo.Solsabex.Contract.IServiceHygiene
    {
        /// <summary>列表的列：先是列表网格的列，再是行里读取的列。</summary>
        private const string ArchiveListColumns =
            "a.ARCHIVE_CODE, a.SICK_NAME, a.IDENTITY_CARD_NO, a.ZONE_CODE, a.SICK_ADDRESS, a.ARCHIVE_TIME, a.CREATE_TIME, a.SICK_ID, a.ORG_ID";

        /// <summary>各表单新增行的主键列及其序列。</summary>
        private static readonly Dictionary<string, string[]> FormKeys = new Dictionary<string, string[]>
        {
            { "BaseArchive", new[] { "ARCHIVE_ID", "SICK_DOCUMENT_NO_SEQ" } },
            { "FollowUpArchive", new[] { "FOLLOWUP_NO", "HYGIENE_FOLLOWUP_NO_SEQ" } },
            { "MentalFollowUpArchive", new[] { "FOLLOWUP_NO", "HYGIENE_MENTAL_FOLLOWUP_NO_SEQ" } },
            { "ProblemArchive", new[] { "PROBLEM_NO", "HYGIENE_PROBLEM_NO_SEQ" } },
        };

        /// <summary>GetArchiveBySick 的各表：表名及取该病人记录的查询。</summary>
        private static readonly string[][] ArchiveTables =
        {
            new[] { "zyhygiene.hygiene_sick_archive_record", null },
            new[] { "zyhygiene.hygiene_sick_medical_record", null },
            new[] { "zyhygiene.hygiene_problem_master", null },
            new[] { "zyhygiene.hygiene_problem_soap_detail", "SELECT a.* FROM zyhygiene.hygiene_problem_soap_detail a WHERE a.PROBLEM_NO IN (SELECT PROBLEM_NO FROM zyhygiene.hygiene_problem_master WHERE SICK_ID = :sick_id)" },
            new[] { "zyhygiene.hygiene_problem_flow_detail", "SELECT a.* FROM zyhygiene.hygiene_problem_flow_detail a WHERE a.PROBLEM_NO IN (SELECT PROBLEM_NO FROM zyhygiene.hygiene_problem_master WHERE SICK_ID = :sick_id)" },
            new[] { "zyhygiene.hygiene_sick_followup_record", null },
            new[] { "zyhygiene.hygiene_sick_mental_record", null },
            new[] { "zyhygiene.hygiene_mental_followup_record", null },
            // 处方视图每个药品一行，档案树每张处方一个节点
            new[] { "zydisp.all_recipe_view", "SELECT a.RECIPE_NO, a.SICK_ID, MIN(a.APPLY_TIME) APPLY_TIME FROM zydisp.all_recipe_view a WHERE a.SICK_ID = :sick_id GROUP BY a.RECIPE_NO, a.SICK_ID" },
            new[] { "zyhygiene.hygiene_sick_assess_record", null },
        };

        /// <summary>基本档案界面的文本控件及其登记列。</summary>
        private static readonly string[][] RegisterTextFields =
        {
            new[] { "INSUR_CARD_NO", "INSUR_CARD_NO" }, new[] { "SICK_WORK_COMPANY", "SICK_WORK_COMPANY" },
            new[] { "HOME_PHONE", "SICK_PHONE" }, new[] { "HOME_ADDRESS", "SICK_ADDRESS" },
        };

        /// <summary>婚姻状况单选按钮及其 MARITAL_STATE 编码（SetBaseInfo 读取的编码）。</summary>
        private static readonly string[][] MaritalStates =
        {
            new[] { "MARRIAGE_UNMARRIED", "10" }, new[] { "MARRIAGE_MARRIED", "20" }, new[] { "MARRIAGE_WIDOWED", "30" },
            new[] { "MARRIAGE_DIVORCE", "40" }, new[] { "MARRIAGE_SEPARATION", "90" },
        };

        /// <summary>
        /// Used for reads, the delete and WriteBack's UpdateDataTable; WriteBack calls it only
        /// after BeginTransaction and CreateDBTransaction and before Commit.
        /// </summary>
        private DB _db = new DB();

        /// <summary>
        ///     居民健康档案列表查询（分页）；outputXml 为 root/success、root/error、root/output 下的总数、页数、行号、页号
        /// </summary>
        public DataSet GetSickArchiveListRecord(string inputXml, ref string outputXml)
        {
            // The callback adds every condition to q before calling Page, so the order of these
            // two steps matters.
            return HygieneQuery.Answer(inputXml, ref outputXml, q =>
            {
                ArchiveListCondition(q);
                // Rows are ordered by archive code descending, with SICK_ID breaking ties so each
                // row has a fixed place across pages.
                return q.Page(ArchiveListColumns, "zyhygiene.v_hygiene_sick_archive_list a", "a.ARCHIVE_CODE DESC, a.SICK_ID", "a.SICK_ID", q["row_sick_id"]);
            });
        }

        /// <summary>
        ///     列表条件：机构/区域范围；有病人时按病人；有编号、姓名、残疾证号或身份证号时按其任一；否则按其余条件
        /// </summary>
        private static void ArchiveListCondition(HygieneQuery q)
        {
            // Every test below calls .Length on v's result, so a missing input must read as empty
            // text.
            Func<string, string> v = name => q[name];
            // In manage mode 1 with a default zone, the scope also takes rows of any zone under
            // that prefix; e.g. default_zone_code 3201 matches ZONE_CODE 320105 through LIKE
            // '3201%'.
            if (Utility.GetParameterValue(q.LoginOrg, "hygiene_archive_manage_mode") == "1" && v("default_zone_code").Length > 0)
                q.And("(a.ORG_ID = :org_id OR a.ZONE_CODE LIKE :default_zone)", "org_id", q.LoginOrg, "default_zone", v("default_zone_code") + "%");
            else
                q.And("a.ORG_ID = :org_id", "org_id", q.LoginOrg);

            // A known resident replaces every other filter. With an identity number too, a row
            // with the same name and number matches even under another SICK_ID. A sick_id that
            // does not parse becomes 0 and falls through.
            if (v("sick_id").To<long>() > 0)
            {
                if (v("id_no").Length > 0)
                    q.And("(a.SICK_ID = :sick_id OR (a.SICK_NAME = :sick_name AND a.IDENTITY_CARD_NO = :id_no))",
                        "sick_id", v("sick_id").To<long>(), "sick_name", v("sick_name"), "id_no", v("id_no"));
                else
                    q.And("a.SICK_ID = :sick_id", "sick_id", v("sick_id").To<long>());
            }
            else if (v("archive_code").Length > 0 || v("sick_name").Length > 0 || v("disability_no").Length > 0 || v("id_no").Length > 0)
            {
                // The always-false 1 = 2 lets each present field append " OR ..." the same way;
                // e.g. only sick_name and id_no give (1 = 2 OR a.SICK_NAME = :sick_name OR
                // a.IDENTITY_CARD_NO = :id_no). The else-if guarantees at least one field is
                // present.
                var any = new StringBuilder("(1 = 2");
                var args = new List<object>();
                foreach (var column in new[] { "archive_code", "sick_name", "disability_no", "id_no" })
                {
                    if (v(column).Length == 0) continue;
                    any.Append(" OR a." + (column == "id_no" ? "IDENTITY_CARD_NO" : column.ToUpper()) + " = :" + column);
                    // args alternates parameter name and value, the same pairs the other And calls
                    // take.
                    args.Add(column);
                    args.Add(v(column));
                }
                q.And(any + ")", args.ToArray());
            }
            else
            {
                // An end date is added only when its start date is given, so an end date on its
                // own is ignored.
                q.AndDate("start_date", "a.ARCHIVE_TIME >= :start_date", 0);
                if (v("start_date").Length > 0) q.AndDate("end_date", "a.ARCHIVE_TIME < :end_date", 1);
                q.AndDate("start_date2", "a.CREATE_TIME >= :start_date2", 0);
                if (v("start_date2").Length > 0) q.AndDate("end_date2", "a.CREATE_TIME < :end_date2", 1);
                if (v("sick_addr").Length > 0) q.And("a.SICK_ADDRESS LIKE :sick_addr", "sick_addr", "%" + v("sick_addr") + "%");
                q.AndIf("build_name", "a.ARCHIVE_OPERATOR_NAME = :build_name");
                q.AndIf("start_age", "a.AGE >= :start_age");
                q.AndIf("end_age", "a.AGE <= :end_age");
                // EXISTS keeps residents with at least one problem of that code without repeating
                // their rows, as a join would.
                q.AndIf("prom_code", "EXISTS (SELECT 1 FROM zyhygiene.hygiene_problem_master b WHERE b.SICK_ID = a.SICK_ID AND b.PROBLEM_CODE = :prom_code)");
                if (v("is_disability") == "1") q.And("a.IS_DISABILITY_FLAG = 1");
                q.AndIf("full_info", "a.INFO_FLAG = :full_info");
                q.AndIf("full_medical", "a.MEDICAL_FLAG = :full_medical");
                q.AndIf("follow_time", "a.FOLLOW_COUNT <= :follow_time");
                q.AndIf("mental_time", "a.MENTAL_COUNT <= :mental_time");

                // 档案状态：1 非正常，2 死亡，3 正常，4 危险
                var status = string.Empty;
                if (v("status_non") == "1") status += "1,";
                if (v("status_dead") == "1") status += "2,";
                if (v("status_normal") == "1") status += "3,";
                if (v("status_danger") == "1") status += "4,";
                // Each ticked box adds its code and a comma, and the closing 0 ends the list; e.g.
                // dead and normal give IN (2,3,0). Once any box is ticked, rows with no status
                // still pass; with none ticked there is no status filter.
                if (status.Length > 0) q.And("(a.ARCHIVE_STATUS IS NULL OR a.ARCHIVE_STATUS IN (" + status + "0))");

                // A zone code takes precedence over a country code; either one matches as a
                // prefix.
                var zone = v("zone_code").Length > 0 ? v("zone_code") : v("country_code");
                if (zone.Length > 0) q.And("a.ZONE_CODE LIKE :zone_code", "zone_code", zone + "%");
            }
        }

        /// <summary>
        ///     删除居民健康档案
        /// </summary>
        public bool DeleteSickArchiveRecord(double orgID, double sickID)
        {
            // True when at least one row was deleted; the double ids are cast to long, dropping
            // any fraction.
            return _db.Execute("DELETE FROM zyhygiene.hygiene_sick_archive_record WHERE ORG_ID = :org_id AND SICK_ID = :sick_id",
                "org_id", (long)orgID, "sick_id", (long)sickID) > 0;
        }

        /// <summary>
        ///     健康档案列表（条件为列表查询的 XML），以带架构的 DataSet XML 串返回
        /// </summary>
        public string GetArchiveList(string xmlCondition, bool isNewQuery, int pageIndex, int pageSize, ref int rowsCount, ref int pageTotal)
        {
            // Reuses GetSickArchiveListRecord by rewriting the condition XML: root/input is
            // created when absent, and the paging inputs are overwritten from the arguments.
            var doc = XDocument.Parse(xmlCondition);
            var input = doc.Root.Element("input") ?? new XElement("input");
            // Only a newly created element has no parent, so it is attached once.
            if (input.Parent == null) doc.Root.Add(input);
            input.SetElementValue("page_index", pageIndex);
            input.SetElementValue("row_size", pageSize);
            input.SetElementValue("new_search", isNewQuery ? "1" : "0");
            var outputXml = string.Empty;
            var ds = GetSickArchiveListRecord(doc.ToString(), ref outputXml);
            var output = XDocument.Parse(outputXml).Root;
            // A failed query becomes a BeltezoException carrying root/error; To<int> turns empty
            // totals into 0.
            if (output.Element("success").Value == "false") throw new BeltezoException(output.Element("error").Value);
            rowsCount = output.Element("output").Element("tol_rows").Value.To<int>();
            pageTotal = output.Element("output").Element("tol_pages").Value.To<int>();
            using (var writer = new StringWriter())
            {
                // With the schema written, the receiver can rebuild table names and column types
                // from the string alone.
                ds.WriteXml(writer, XmlWriteMode.WriteSchema);
                return writer.ToString();
            }
        }

        /// <summary>
        ///     某病人的全部档案：各表以表名命名，无记录时也带表结构
        /// </summary>
        public DataSet GetArchiveBySick(double sickID, double staffCode)
        {
            var ds = new DataSet();
            foreach (var table in ArchiveTables)
            {
                // A null query selects the whole table by SICK_ID; the custom queries also bind
                // the resident to :sick_id.
                var dt = _db.Select(table[1] ?? "SELECT a.* FROM " + table[0] + " a WHERE a.SICK_ID = :sick_id", "sick_id", (long)sickID);
                // Each table is named by its schema-qualified name, the key the AddDictName calls
                // below use to find it.
                dt.TableName = table[0];
                // 档案管理只给第 0 列以后的 sick_id 列设新行的默认值
                if (dt.Columns.IndexOf("SICK_ID") == 0) dt.Columns[0].SetOrdinal(dt.Columns.Count - 1);
                ds.Tables.Add(dt);
            }
            // Runs after every table is loaded, adding PROBLEM_CODE_NAME and FOLLOWUP_CLASS_NAME.
            AddDictName(ds.Tables["zyhygiene.hygiene_problem_master"], "PROBLEM_CODE", "HYGIENE_PROBLEM_DICT");
            AddDictName(ds.Tables["zyhygiene.hygiene_sick_followup_record"], "FOLLOWUP_CLASS", "FOLLOWUP_CLASS_DICT");
            return ds;
        }

        /// <summary>加上编码列的名称列（列名为编码列名加 _NAME）。</summary>
        private static void AddDictName(DataTable dt, string codeColumn, string dictName)
        {
            var nameColumn = dt.Columns.Add(codeColumn + "_NAME", typeof(string));
            foreach (DataRow row in dt.Rows)
                row[nameColumn] = DictCache.GetDictNameValue(dictName, row[codeColumn].ToString());
            // Filling the names marks every row Modified; AcceptChanges returns them to Unchanged,
            // as they were loaded.
            dt.AcceptChanges();
        }

        /// <summary>
        ///     保存档案表的新增、修改、删除行；返回基本档案的病人ID、随访的随访号，其它为 0，失败为 -1
        /// </summary>
        public int SaveHealthArchive(string formName, DataTable table)
        {
            return WriteBack(table, dt =>
            {
                long result = 0;
                string[] key;
                // For a form name not in FormKeys, key stays null: its rows get no key and leave
                // the result at 0.
                FormKeys.TryGetValue(formName, out key);
                foreach (DataRow row in dt.Rows)
                {
                    // Deleted and unchanged rows are skipped here and left to the write-back.
                    if (row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Unchanged) continue;
                    if (row.RowState == DataRowState.Added)
                    {
                        // A new row keeps a positive key it already has; otherwise it takes the
                        // form's next sequence value, e.g. a FollowUpArchive row with FOLLOWUP_NO
                        // 0 draws from HYGIENE_FOLLOWUP_NO_SEQ.
                        if (key != null && row[key[0]].To<long>() <= 0) row[key[0]] = Utility.GetSequenceNo(key[1]);
                    }
                    // Each added or modified BaseArchive row updates the registration, and its
                    // SICK_ID is overwritten with the id given back, so a new resident's archive
                    // row is written under the new id. The result is the id of the last such row.
                    if (formName == "BaseArchive") result = (long)(row["SICK_ID"] = Register(row));
                    else if (key != null) result = row[key[0]].To<long>();
                }
                // Stays 0 when no row was added or modified.
                return (int)result;
            });
        }

        /// <summary>基本档案的居民信息写入登记（新居民新建登记），返回病人ID。</summary>
        private static long Register(DataRow archive)
        {
            var orgID = archive["ORG_ID"].To<long>();
            var sickID = archive["SICK_ID"].To<long>();
            var register = ContainerFactory.GetContainer().Resolve<ISickRegister>();
            // An empty table means there is no registration for that id, so a new row with status
            // 1 and rate type 1 is created; otherwise the first row is updated in place.
            var dt = register.GetSickRegisterInfo(orgID, sickID);
            if (dt.Rows.Count == 0)
            {
                var added = dt.NewRow();
                added["SICK_STATUS"] = 1;
                added["RATE_TYPE"] = 1;
                dt.Rows.Add(added);
            }
            var row = dt.Rows[0];
            row["SICK_NAME"] = archive["SICK_NAME"];
            row["IDENTITY_CARD_NO"] = archive["IDENTITY_CARD_NO"];
            var content = archive["ARCHIVE_CONTENT"].ToString();
            if (content.Length > 0)
            {
                // 档案界面的控件：单选按钮为 1/0，日期为 yyyy-MM-dd，编码框的编码在 CODE 属性
                var form = XElement.Parse(content);
                // A missing control reads as empty text, so absent and unticked radio buttons
                // count the same.
                Func<string, string> value = name => (string)form.Element(name) ?? string.Empty;
                // SEX_MAN wins if both are ticked; with neither, SICK_SEX keeps its registered
                // value.
                if (value("SEX_MAN") == "1") row["SICK_SEX"] = 1;
                else if (value("SEX_WOMAN") == "1") row["SICK_SEX"] = 2;
                // BIRTHDAY is written only when the control exists; an empty value clears it to
                // DBNull. DateTime.Parse uses the current culture.
                if (form.Element("BIRTHDAY") != null) row["BIRTHDAY"] = value("BIRTHDAY").Length > 0 ? (object)DateTime.Parse(value("BIRTHDAY")) : DBNull.Value;
                foreach (var field in RegisterTextFields)
                {
                    // Only controls present on the form are copied, so a form without HOME_PHONE
                    // leaves SICK_PHONE untouched; a present but empty control writes empty text.
                    if (form.Element(field[0]) != null) row[field[1]] = value(field[0]);
                }
                var nation = form.Element("NATIONAL");
                // NATION takes the control's CODE attribute, or DBNull when that attribute is
                // missing or empty.
                if (nation != null) row["NATION"] = ((string)nation.Attribute("CODE")).IsNull() ? DBNull.Value : (object)(string)nation.Attribute("CODE");
                foreach (var state in MaritalStates)
                {
                    // There is no break, so if several buttons are ticked the last in
                    // MaritalStates wins; e.g. MARRIED and DIVORCE give 40.
                    if (value(state[0]) == "1") row["MARITAL_STATE"] = state[1];
                }
            }
            // The dept code goes as 0 and the staff code comes from CREATE_OPERATOR; sickID is ref
            // so a new registration returns its id.
            register.SaveRegisterInfo(orgID, dt, 0, archive["CREATE_OPERATOR"].To<int>(), ref sickID);
            return sickID;
        }

        /// <summary>
        ///     删除档案表中标为删除的行；0 成功，-1 失败
        /// </summary>
        public int DeleteHealthArchive(DataTable dt)
        {
            // The callback changes nothing, so only the table's pending changes, deletions
            // included, are written.
            return WriteBack(dt, copy => 0);
        }

        /// <summary>在一个事务里先处理表的副本，再按表名回写；失败回滚并返回 -1。</summary>
        private int WriteBack(DataTable table, Func<DataTable, int> prepare)
        {
            using (var conn = OracleConnect.Connect())
            {
                // CreateDBTransaction sits inside the try, so a failure there also ends in a
                // rollback.
                var trans = conn.BeginTransaction();
                try
                {
                    CreateDBTransaction(conn, trans);
                    // The copy leaves the caller's table and row states untouched whatever
                    // happens, so keys assigned by prepare reach the database but not the caller.
                    var dt = table.Copy();
                    var result = prepare(dt);
                    _db.UpdateDataTable(dt);
                    trans.Commit();
                    return result;
                }
                catch (Exception)
                {
                    // Every exception ends in a rollback and -1, and its message does not reach
                    // the caller.
                    trans.Rollback();
                    return -1;
                }
            }
        }

        /// <summary>
        ///     新的居民健康档案编号（本地序列或区县平台，依参数 hygiene_health_archive_no）
        /// </summary>
        public string GetSickArchiveNO(double orgID, double zoneCode)
        {
            // The "0" format writes the double zone code as a whole number, e.g. 320105.0 becomes
            // "320105".
            return new Archive().GetSickArchiveCode((long)orgID, zoneCode.ToString("0"));
        }

        /// <summary>
        ///     是否已有同姓名、同身份证号的档案；新居民时 sickID 返回已有居民的病人ID
        /// </summary>
        public bool CheckIdentityCardNo(double orgID, string sickName, string identityCardNo, ref double sickID)
        {
            // sickID goes in and out through a long copy; archiveID starts at 0 and is then
            // discarded.
            long id = (long)sickID, archiveID = 0;
            var errorMsg = string.Empty;
            var exists = new ServiceArchive().CheckIdentityCardNo((long)orgID, sickName, identityCardNo, ref id, ref archiveID, ref errorMsg);
            if (errorMsg.Length > 0) throw new BeltezoException(errorMsg);
            sickID = id;
            return exists;
        }
    }
}
