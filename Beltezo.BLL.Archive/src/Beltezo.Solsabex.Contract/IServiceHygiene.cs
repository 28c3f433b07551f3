using System.Data;

namespace Beltezo.Solsabex.Contract
{
    /// <summary>
    /// The health-archive service the client's screens call. Query methods take the client's
    /// root/input XML and answer through outputXml (root/success, root/error, root/output/...).
    /// </summary>
    public interface IServiceHygiene
    {
        DataSet GetSickArchiveListRecord(string inputXml, ref string outputXml);
        bool DeleteSickArchiveRecord(double orgID, double sickID);
        DataSet GetFollowUpInfoNew(string inputXml, ref string outputXml);
        int UpdateFollowUpInfo(double orgID, double followupNo, double followupStatus);
        /// <summary>Saves the table's changes as the named archive kind; -1 on failure, else the new key.</summary>
        int SaveHealthArchive(string archiveKind, DataTable table);
        DataSet GetSickPhysicInfo(double orgID, double sickID);
        bool DeleteHealthCheckRecord(double orgID, double medicalNo);
        DataSet GetHealthCheckRecordInfo(string inputXml, ref string outputXml);
        DataSet GetUpLoadLog(string xmlCondition);
        bool ResetUpLoadSickArchiveAll();
        bool ResetUpLoadSickArchive(string sickIdList);
        DataSet GetSickPhysicUsedInfo(double orgID, double sickID, double visitNo, int flag);
        DataSet GetFollowUpWarnNew(string inputXml, ref string outputXml);
        DataSet GetMentalFollowUpWarn(double orgID, string sqlAdd);
        DataSet GetFollowUpWarn(double orgID, string sqlAdd);
        DataSet GetProblemListInfo(string inputXml, out string outputXml);
        int UpdateHealthCheckRecord(double staffCode, DataTable table);
        DataSet GetRecipeDetailByMasterNo(double recipeNo, ref string outputXml);
        /// <summary>A DataSet written as XML with its schema (DataSet.WriteXml, XmlWriteMode.WriteSchema).</summary>
        string GetArchiveList(string xmlCondition, bool isNewQuery, int pageIndex, int pageSize, ref int rowsCount, ref int pageTotal);
        DataSet GetArchiveBySick(double sickID, double staffCode);
        int DeleteHealthArchive(DataTable table);
        int UpdateSelfAssessInfo(double staffCode, DataTable table);
        string GetSickArchiveNO(double orgID, double zoneCode);
        bool CheckIdentityCardNo(double orgID, string sickName, string identityCardNo, ref double sickID);
        string GetProblemContextXAML(string problemCode);
        string GetFlowContentXAML(string problemCode);
    }
}
