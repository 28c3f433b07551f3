using System.Collections.Generic;
using System.Data;
using System.Xml.Linq;

namespace Beltezo.Solsabex.Client.Common
{
    /// <summary>The session: the login state the host sets at sign-in, and the patient it has selected.</summary>
    public static class GlobalClass
    {
        public static double LoginOrgID { get; set; }
        public static double LoginStaffCode { get; set; }
        public static string LoginStaffName { get; set; }
        /// <summary>Names of the operator's permissions (UserPurview.CheckUserAppPurview).</summary>
        public static List<string> UserPurviews { get; set; } = new List<string>();
        /// <summary>The selected patient; 0 for none.</summary>
        public static double SickID { get; set; }
        /// <summary>The selected patient's registration row (IDENTITY_CARD_NO ...).</summary>
        public static DataTable tbSickInfo { get; set; }
        public static SickDisplayInfo DispSickInfo { get; set; } = new SickDisplayInfo();
        /// <summary>The patient's current visit.</summary>
        public static double VisitNo { get; set; }
        public static bool IsDebug { get; set; }

        /// <summary>The login as the root of a service request: root/org_id, root/staff_code, root/staff_name.</summary>
        public static string GetLoginInfo()
        {
            return new XElement("root", new XElement("org_id", LoginOrgID), new XElement("staff_code", LoginStaffCode), new XElement("staff_name", LoginStaffName)).ToString();
        }
    }

    /// <summary>What the host shows of the selected patient.</summary>
    public class SickDisplayInfo
    {
        public string SickName { get; set; }
    }
}
