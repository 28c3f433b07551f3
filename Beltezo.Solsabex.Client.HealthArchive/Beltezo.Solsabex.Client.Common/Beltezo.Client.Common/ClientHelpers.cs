using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using Beltezo.Solsabex.Client.Common;

namespace Beltezo.Client.Common
{
    /// <summary>A failure the client reports to the user (a service call that failed).</summary>
    public class ClientException : Exception
    {
        public ClientException(string message) : base(message)
        {
        }
    }

    /// <summary>A list screen that follows the patient the host has selected.</summary>
    public interface ISickWord
    {
        void SickRetrieve(double sickID);
        void SickReSet();
    }

    public static class DataSetHelper
    {
        /// <summary>A DataSet from its XML (DataSet.WriteXml, with or without the schema).</summary>
        public static DataSet StringToDataSet(string xml)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(new StringReader(xml));
            return ds;
        }
    }

    public static class UserPurview
    {
        /// <summary>Whether the operator holds the named permission (GlobalClass.UserPurviews, set by the host).</summary>
        public static bool CheckUserAppPurview(string purviewName)
        {
            return GlobalClass.UserPurviews.Contains(purviewName);
        }
    }

    public static class ClientExtension
    {
        public static double DoubleRound(this double value, int digits)
        {
            return Math.Round(value, digits, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Puts the form XML in the table as one row, one column per element under the root: the
        /// shown name (attribute NAME) where there is one, else the element's text.
        /// </summary>
        public static void CXmlToDataTable(this XmlDocument doc, ref DataTable table)
        {
            XmlElement[] fields = doc.DocumentElement.ChildNodes.OfType<XmlElement>().ToArray();
            foreach (XmlElement field in fields)
                if (!table.Columns.Contains(field.Name)) table.Columns.Add(field.Name);
            DataRow row = table.NewRow();
            foreach (XmlElement field in fields) row[field.Name] = field.GetAttribute("NAME").Length > 0 ? field.GetAttribute("NAME") : field.InnerText;
            table.Rows.Add(row);
        }
    }
}
