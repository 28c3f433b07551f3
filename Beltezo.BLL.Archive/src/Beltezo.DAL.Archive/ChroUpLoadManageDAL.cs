using System.Data;
using Beltezo.FrameWork.Database;

namespace Beltezo.DAL.Archive
{
    /// <summary>
    /// Chronic-disease management: the chronic health problems (PROBLEM_CODE 'MB...') of an
    /// organisation and their management rows (zyhygiene.hygiene_chro_manage_record).
    /// </summary>
    public class ChroUpLoadManageDAL : DB
    {
        private const string ChroFrom = " FROM zyhygiene.hygiene_problem_master A LEFT JOIN zyhygiene.hygiene_chro_manage_record M ON M.PROBLEM_NO = A.PROBLEM_NO"
            + " LEFT JOIN zysick.sick_info_record S ON S.SICK_ID = A.SICK_ID WHERE A.PROBLEM_CODE LIKE 'MB%' ";

        /// <summary>
        /// Page start (from 1) of limit rows of the organisation's chronic problems (of one patient
        /// when sickId &gt; 0); condition is an SQL fragment on A (problem), M (management), S (patient).
        /// </summary>
        public DataTable GetChroUpLoadListInfo(long orgId, long sickId, int start, int limit, string condition, ref int totalCount)
        {
            string where = ChroFrom + "AND A.ORG_ID = :org_id AND (:sick_id <= 0 OR A.SICK_ID = :sick_id) " + condition;
            totalCount = Select<int>("SELECT COUNT(*)" + where, "org_id", orgId, "sick_id", sickId);
            return Select("SELECT * FROM (SELECT T.*, ROWNUM RN FROM (SELECT A.PROBLEM_NO, A.SICK_ID, S.SICK_NAME, S.CARD_NO, A.PROBLEM_CODE, M.MANAGE_STATUS, M.RESP_DOCTOR, M.UPLOAD_TIME"
                + where + " ORDER BY A.PROBLEM_NO) T WHERE ROWNUM <= :last_row) WHERE RN > :first_row",
                "org_id", orgId, "sick_id", sickId, "last_row", start * limit, "first_row", (start - 1) * limit);
        }

        /// <summary>Sets the management status of a problem under management; fails when it is not.</summary>
        public void UpdateManageStatus(long staffCode, long problemId, long manageStatus)
        {
            if (Execute("UPDATE zyhygiene.hygiene_chro_manage_record SET MANAGE_STATUS = :manage_status, MODIFY_OPERATOR = :staff_code, MODIFY_TIME = SYSDATE WHERE PROBLEM_NO = :problem_no",
                "manage_status", manageStatus, "staff_code", staffCode, "problem_no", problemId) == 0)
                throw new BeltezoException("慢病问题" + problemId + "未纳入管理");
        }

        /// <summary>The patient of the organisation's problem into sickId; the number of rows found.</summary>
        public int GetSickId(long orgId, long staffCode, long problemId, ref long sickId)
        {
            DataTable dt = Select("SELECT SICK_ID FROM zyhygiene.hygiene_problem_master WHERE PROBLEM_NO = :problem_no AND ORG_ID = :org_id", "problem_no", problemId, "org_id", orgId);
            if (dt.Rows.Count > 0) sickId = dt.Rows[0][0].To<long>();
            return dt.Rows.Count;
        }

        /// <summary>Takes the patient's chronic problem into the organisation's management (or updates it).</summary>
        public void UpdateChroInfo(long orgId, long staffCode, long problemId, long sickId, string respDoctor)
        {
            object[] args = { "org_id", orgId, "sick_id", sickId, "resp_doctor", respDoctor, "staff_code", staffCode, "problem_no", problemId };
            if (Execute("UPDATE zyhygiene.hygiene_chro_manage_record SET ORG_ID = :org_id, SICK_ID = :sick_id, RESP_DOCTOR = :resp_doctor, UPLOAD_OPERATOR = :staff_code, UPLOAD_TIME = SYSDATE WHERE PROBLEM_NO = :problem_no", args) == 0
                && Execute("INSERT INTO zyhygiene.hygiene_chro_manage_record (PROBLEM_NO, ORG_ID, SICK_ID, RESP_DOCTOR, UPLOAD_OPERATOR, UPLOAD_TIME) SELECT PROBLEM_NO, :org_id, SICK_ID, :resp_doctor, :staff_code, SYSDATE"
                    + " FROM zyhygiene.hygiene_problem_master WHERE PROBLEM_NO = :problem_no AND SICK_ID = :sick_id AND PROBLEM_CODE LIKE 'MB%'", args) == 0)
                throw new BeltezoException("慢病问题" + problemId + "不存在");
        }

        /// <summary>The patient's follow-ups of the class, latest first.</summary>
        public DataTable GetFollowUpList(long sickId, long followupClass)
        {
            return Select("SELECT * FROM zyhygiene.hygiene_sick_followup_record WHERE SICK_ID = :sick_id AND FOLLOWUP_CLASS = :followup_class ORDER BY FOLLOWUP_TIME DESC",
                "sick_id", sickId, "followup_class", followupClass);
        }

        /// <summary>Per problem code: the organisation's chronic problems and how many are under management.</summary>
        public DataTable GetChroManageCount(long orgId)
        {
            return Select("SELECT A.PROBLEM_CODE, COUNT(*) AS CHRO_COUNT, COUNT(M.PROBLEM_NO) AS MANAGE_COUNT" + ChroFrom + "AND A.ORG_ID = :org_id GROUP BY A.PROBLEM_CODE ORDER BY A.PROBLEM_CODE",
                "org_id", orgId);
        }

        /// <summary>The visit diagnoses of the problem's patient, latest visit first.</summary>
        public DataTable GetPersonalDiagInfo(long problemId)
        {
            return Select("SELECT D.ORG_ID, D.VISIT_NO, D.DIAGNOSE_XML FROM zysick.sick_diagnose_record D JOIN zyhygiene.hygiene_problem_master A ON A.SICK_ID = D.SICK_ID WHERE A.PROBLEM_NO = :problem_no ORDER BY D.VISIT_NO DESC",
                "problem_no", problemId);
        }

        /// <summary>The prescription items of a visit of the problem's patient.</summary>
        public DataTable GetDrugList(long problemId, string visitNo)
        {
            return Select("SELECT P.ITEM_NAME, P.ITEM_QUANTITY, P.ITEM_UNIT_NAME, P.FREQUENCY, P.INSULIN_FLAG FROM zysick.sick_physic_record P"
                + " JOIN zysick.sick_diagnose_record D ON D.ORG_ID = P.ORG_ID AND D.VISIT_NO = P.VISIT_NO JOIN zyhygiene.hygiene_problem_master A ON A.SICK_ID = D.SICK_ID"
                + " WHERE A.PROBLEM_NO = :problem_no AND P.VISIT_NO = :visit_no ORDER BY P.ITEM_NO", "problem_no", problemId, "visit_no", visitNo);
        }

        /// <summary>The chronic problems of the patient with the card that the organisation has (chroType "1") or has not ("2") under management.</summary>
        public DataTable GetFyExistsChro(long orgId, string cardNo, string chroType)
        {
            return Select("SELECT A.PROBLEM_NO, A.SICK_ID, A.PROBLEM_CODE FROM zyhygiene.hygiene_problem_master A JOIN zysick.sick_info_record S ON S.SICK_ID = A.SICK_ID WHERE S.CARD_NO = :card_no AND A.PROBLEM_CODE LIKE 'MB%'"
                + " AND DECODE((SELECT COUNT(*) FROM zyhygiene.hygiene_chro_manage_record M WHERE M.PROBLEM_NO = A.PROBLEM_NO AND M.ORG_ID = :org_id), 0, '2', '1') = :chro_type ORDER BY A.PROBLEM_NO",
                "card_no", cardNo, "org_id", orgId, "chro_type", chroType);
        }
    }
}
