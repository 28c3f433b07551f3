using System;
using Beltezo.DAL.Common.UtilityCommon;

namespace Beltezo.BLL.Common.Utility
{
    public static class Utility
    {
        /// <summary>
        /// An organisation's parameter (zysys.sys_parameter), else the system-wide value (ORG_ID 0),
        /// else the empty string.
        /// </summary>
        public static string GetParameterValue(long orgId, string name)
        {
            return new UtilityDAL().Select<string>(
                "SELECT PARAMETER_VALUE FROM zysys.sys_parameter WHERE PARAMETER_NAME = :name AND ORG_ID IN (:org_id, 0) ORDER BY ORG_ID DESC",
                "name", name, "org_id", orgId) ?? string.Empty;
        }

        /// <summary>A system parameter, which an organisation may override; the same store as GetParameterValue.</summary>
        public static string GetSysParameterValue(long orgId, string name)
        {
            return GetParameterValue(orgId, name);
        }

        public static long GetSequenceNo(string seqName)
        {
            return new UtilityDAL().GetSequenceNO(seqName);
        }

        public static DateTime GetSysTime()
        {
            return new UtilityDAL().GetSysTime();
        }
    }
}
