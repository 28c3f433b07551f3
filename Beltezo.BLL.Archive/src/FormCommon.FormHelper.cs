/*
 * Adapts FormCommon to IFormHelper by forwarding each call to one of FormCommon's own methods; the
 * explicit implementations are reachable only through the interface.
 */
using System.Xml.Linq;
using Beltezo.IBLL.Form;

namespace Beltezo.BLL.Archive
{
    /// <summary>FormCommon as the archive services call it: IFormHelper over its own methods.</summary>
    public partial class FormCommon : IFormHelper
    {
        void IFormHelper.SaveFormInfo(long orgId, long sickId, string formName, string xml, int staffCode, ref long id)
        {
            SaveSickFormInfo(orgId, sickId, formName, xml, staffCode, ref id);
        }

        /// <summary>The saved form, with FORM_EDIT_FLAG for that staff member.</summary>
        string IFormHelper.GetFormInfo(long orgId, long sickId, long id, string formName, int deptCode, int staffCode)
        {
            // GetSickFormXmlDoc takes the user as a ROOT document holding STAFF_CODE and
            // DEPT_CODE, and takes id before sickId.
            string userInfoXml = new XElement("ROOT", new XElement("STAFF_CODE", staffCode), new XElement("DEPT_CODE", deptCode)).ToString();
            return GetSickFormXmlDoc(orgId, id, sickId, formName, userInfoXml);
        }

        string IFormHelper.GetFormDefaultInfo(long orgId, long sickId, string formName, int deptCode, int staffCode)
        {
            XDocument xmlDoc = null;
            // The default document comes back through the ref argument, which starts out null.
            GetFormDefaultValueXmlDoc(orgId, deptCode, staffCode, formName, ref xmlDoc);
            return xmlDoc.ToString();
        }
    }
}
