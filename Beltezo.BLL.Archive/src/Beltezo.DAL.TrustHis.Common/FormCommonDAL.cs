using System.Data;
using Beltezo.BLL.Common;
using Beltezo.FrameWork.Database;

namespace Beltezo.DAL.TrustHis.Common
{
    /// <summary>
    /// The configured forms: zysys.sys_form_dict (a form name per organisation, ORG_ID 0 for all),
    /// sys_form_table_config (its tables and keys), sys_form_column_config (per control: column,
    /// table, defaults, display format, dictionary), the modify log zysys.data_modify_log, the
    /// print configuration, and the custom entries of level-5 base dictionaries (zysysdict.base_dict).
    /// </summary>
    public class FormCommonDAL : DB
    {
        public DataTable GetFormInfoDict(long orgID, string formName)
        {
            return Select("SELECT FORM_CODE, FORM_NAME, SEQ_NAME, UPDATE_SICK_INFO, EDIT_FLAG FROM zysys.sys_form_dict WHERE FORM_NAME = :form_name AND ORG_ID IN (:org_id, 0) ORDER BY ORG_ID DESC",
                "form_name", formName, "org_id", orgID);
        }

        public DataTable GetFromConfigDictTableName(long orgID, long formCode)
        {
            return Select("SELECT TABLE_NAME, TABLE_PK_NAME FROM zysys.sys_form_table_config WHERE FORM_CODE = :form_code", "form_code", formCode);
        }

        /// <summary>The form's column settings for one table, or for all its tables when tableName is empty.</summary>
        public DataTable GetFromConfigDictTableColumn(long orgID, long formCode, string tableName)
        {
            return Select("SELECT * FROM zysys.sys_form_column_config WHERE FORM_CODE = :form_code"
                + (string.IsNullOrEmpty(tableName) ? "" : " AND UPPER(TABLE_NAME) = UPPER(:table_name)"),
                "form_code", formCode, "table_name", tableName);
        }

        public DataTable GetFromConfigTableData(long orgID, long id, string tableName, string tablePKName)
        {
            return GetTable(tableName, tablePKName + " = :id", "id", id);
        }

        /// <summary>The row, with a COLUMN_TSN display name beside each column the form gives a dictionary.</summary>
        public DataTable GetFromConfigTableData(long orgID, long id, string tableName, string tablePKName, long formCode)
        {
            DataTable dt = GetFromConfigTableData(orgID, id, tableName, tablePKName);
            foreach (DataRow config in GetFromConfigDictTableColumn(orgID, formCode, tableName).Rows)
            {
                string column = config["CONFIG_CTRL_NAME"].ToString();
                if (config["DICT_CONFIG"].IsNull() || !dt.Columns.Contains(column)) continue;
                dt.Columns.Add(column + "_TSN");
                foreach (DataRow row in dt.Rows)
                    row[column + "_TSN"] = DictCache.GetDictNameValue(config["DICT_CONFIG"].ToString(), row[column].ToString());
            }
            return dt;
        }

        public DataTable GetSickBaseInfo(long sickID)
        {
            return GetTable("zysick.sick_info_record", "SICK_ID = :sick_id", "sick_id", sickID);
        }

        public DataTable GetModifyDataLogStructure()
        {
            return GetTable("zysys.data_modify_log", "1 = 0");
        }

        /// <summary>The log of one document, newest first, limit rows from the start-th.</summary>
        public DataTable GetModifyDataLog(long documentNO, int start, int limit, ref int totalCount)
        {
            totalCount = Select<int>("SELECT COUNT(*) FROM zysys.data_modify_log WHERE DOCUMENT_NO = :document_no", "document_no", documentNO);
            return Select("SELECT * FROM (SELECT A.*, ROWNUM RN FROM (SELECT MODIFY_LOG_NO, ORG_ID, MODIFY_TYPE, FORM_CODE, DOCUMENT_NO, MODIFY_TIME, MODIFY_OPERATOR FROM zysys.data_modify_log WHERE DOCUMENT_NO = :document_no ORDER BY MODIFY_LOG_NO DESC) A WHERE ROWNUM <= :row_end) B WHERE RN > :row_start",
                "document_no", documentNO, "row_end", start + limit, "row_start", start);
        }

        public string GetModifyFormXML(long modify_log_no)
        {
            return Select<string>("SELECT XML FROM zysys.data_modify_log WHERE MODIFY_LOG_NO = :no", "no", modify_log_no);
        }

        /// <summary>True for a level-5 base dictionary, the only kind that takes custom entries.</summary>
        public bool CheckCustomDictIsBaseDict(string dictName)
        {
            return Select<int>("SELECT COUNT(*) FROM zysys.sys_dict_config WHERE DICT_NAME = :dict_name AND DICT_LEVEL = 5", "dict_name", dictName.ToUpper()) > 0;
        }

        /// <summary>Adds an entry of the organisation, coded one above the dictionary's highest code.</summary>
        public void AddCustomDict(long orgID, long staffCode, string name, string dictName)
        {
            Execute("INSERT INTO zysysdict.base_dict (DICT_NAME, CODE, NAME, ORG_ID, OPERATOR) SELECT :dict_name, NVL(MAX(CODE), 0) + 1, :name, :org_id, :staff_code FROM zysysdict.base_dict WHERE DICT_NAME = :dict_name",
                "dict_name", dictName.ToUpper(), "name", name, "org_id", orgID, "staff_code", staffCode);
        }

        /// <summary>Renames one of the organisation's own entries.</summary>
        public void UpdateCustomDict(long orgID, long staffCode, long code, string name, string dictName)
        {
            Execute("UPDATE zysysdict.base_dict SET NAME = :name, OPERATOR = :staff_code WHERE DICT_NAME = :dict_name AND CODE = :code AND ORG_ID = :org_id",
                "name", name, "staff_code", staffCode, "dict_name", dictName.ToUpper(), "code", code, "org_id", orgID);
        }

        /// <summary>Deletes one of the organisation's own entries.</summary>
        public void DelCustomDict(long orgID, long code, string dictName)
        {
            Execute("DELETE FROM zysysdict.base_dict WHERE DICT_NAME = :dict_name AND CODE = :code AND ORG_ID = :org_id",
                "dict_name", dictName.ToUpper(), "code", code, "org_id", orgID);
        }

        public DataTable GetFormPrintConfig(long orgID, long customCode, string computerName)
        {
            return GetTable("zysys.sys_form_print_config", "ORG_ID = :org_id AND CUSTOM_CODE = :custom_code AND COMPUTER_NAME = :computer_name",
                "org_id", orgID, "custom_code", customCode, "computer_name", computerName);
        }

        public void SetFormPrintConfig(long orgID, long customCode, string computerName, string configXml)
        {
            DataTable dt = GetFormPrintConfig(orgID, customCode, computerName);
            if (dt.Rows.Count == 0)
            {
                DataRow added = dt.Rows.Add();
                added["ORG_ID"] = orgID;
                added["CUSTOM_CODE"] = customCode;
                added["COMPUTER_NAME"] = computerName;
            }
            dt.Rows[0]["CONFIG_XML"] = configXml;
            UpdateDataTable(dt);
        }

        /// <summary>Counts one more print of the record; the key is the table's key in the form configuration, else ID.</summary>
        public void AddPrintCount(long id, string tableName)
        {
            string pkName = Select<string>("SELECT TABLE_PK_NAME FROM zysys.sys_form_table_config WHERE UPPER(TABLE_NAME) = UPPER(:table_name)", "table_name", tableName);
            Execute("UPDATE " + tableName + " SET PRINT_COUNT = NVL(PRINT_COUNT, 0) + 1 WHERE " + (pkName.IsNull() ? "ID" : pkName) + " = :id", "id", id);
        }
    }
}
