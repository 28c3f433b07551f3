using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Beltezo.FrameWork.Database;

namespace Beltezo.BLL.Common.ServiceCommon
{
    /// <summary>
    /// Printing and lookups for the form service. Print templates ("bills") are rows of
    /// zysys.sys_bill_template: an organisation's own, else ORG_ID 0; BILL_XSL is the XSL, BILL_SQL
    /// the query of the template's data, whose :name markers take the condition's values by name.
    /// </summary>
    public class Utility
    {
        // GB2312 level-1 characters are ordered by pinyin: the first code of each initial, and the end.
        private static readonly int[] _spellStarts = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52980, 53689, 54481, 55290 };
        private const string _spellLetters = "ABCDEFGHJKLMNOPQRSTWXYZ";

        static Utility()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        private DataRow GetBill(long orgID, string billName)
        {
            DataTable dt = new DB().Select("SELECT BILL_XSL, BILL_SQL FROM zysys.sys_bill_template WHERE BILL_NAME = :bill_name AND ORG_ID IN (:org_id, 0) ORDER BY ORG_ID DESC",
                "bill_name", billName, "org_id", orgID);
            if (dt.Rows.Count == 0) throw new BeltezoException("打印模板" + billName + "不存在！");
            return dt.Rows[0];
        }

        public string GetBillXsl(long orgID, string billName)
        {
            return GetBill(orgID, billName)["BILL_XSL"].ToString();
        }

        public DataTable GetBillData(long orgID, string billName, Dictionary<string, string> con)
        {
            return new DB().Select(GetBill(orgID, billName)["BILL_SQL"].ToString(), con.SelectMany(c => new object[] { c.Key, c.Value }).ToArray());
        }

        public string GetXslToHtml(string xsl, string xml)
        {
            XslCompiledTransform transform = new XslCompiledTransform();
            using (XmlReader xslReader = XmlReader.Create(new StringReader(xsl)))
                transform.Load(xslReader);
            using (XmlReader xmlReader = XmlReader.Create(new StringReader(xml)))
            using (StringWriter html = new StringWriter())
            {
                transform.Transform(xmlReader, null, html);
                return html.ToString();
            }
        }

        /// <summary>The pinyin initials of the Chinese characters (GB2312 level 1); other characters stay as they are.</summary>
        public string GetChineseSpellCode(string text)
        {
            Encoding gb2312 = Encoding.GetEncoding("GB2312");
            StringBuilder result = new StringBuilder();
            foreach (char c in text)
            {
                byte[] bytes = gb2312.GetBytes(c.ToString());
                int code = bytes.Length == 2 ? bytes[0] * 256 + bytes[1] : 0;
                int i = Array.FindLastIndex(_spellStarts, start => start <= code);
                result.Append(i >= 0 && i < _spellLetters.Length ? _spellLetters[i] : c);
            }
            return result.ToString();
        }

        public string GetCountryEnglishName(int id)
        {
            return new DB().Select<string>("SELECT ENGLISH_NAME FROM zysysdict.country_dict WHERE COUNTRY_CODE = :code", "code", id);
        }

        public string GetOrgEnglishName(int id)
        {
            return new DB().Select<string>("SELECT ENGLISH_NAME FROM zyuserdict.org_dict WHERE ORG_ID = :org_id", "org_id", id);
        }

        /// <summary>
        /// By the user's function rights, in the user-info XML: DATA_ALLOW_FLAG 1 lets the user edit
        /// records others made in the organisation.
        /// </summary>
        public bool GetDataAllowFlagByFunction(long orgID, string userInfoXml)
        {
            return XDocument.Parse(userInfoXml).Descendants("DATA_ALLOW_FLAG").Any(e => e.Value == "1");
        }

        /// <summary>
        /// As GetDataAllowFlagByFunction for the organisation's own records; another organisation's
        /// records only when the user-info XML lists it in DATA_ALLOW_ORG (comma-separated ids).
        /// </summary>
        public bool GetDataAllowFlagByFunctionAndOrg(long orgID, long dataOrgID, string userInfoXml)
        {
            if (orgID == dataOrgID) return GetDataAllowFlagByFunction(orgID, userInfoXml);
            return XDocument.Parse(userInfoXml).Descendants("DATA_ALLOW_ORG")
                .Any(e => e.Value.Split(',').Any(o => o.Trim() == dataOrgID.ToString()));
        }
    }
}
