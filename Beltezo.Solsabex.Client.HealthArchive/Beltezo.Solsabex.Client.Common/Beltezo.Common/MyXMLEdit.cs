using System;
using System.Data;
using System.Xml;
using System.Xml.Linq;

namespace Beltezo.Common
{
    /// <summary>Edits one XML document by paths such as "root/input/page_index".</summary>
    public class MyXMLEdit
    {
        private XmlDocument _doc = new XmlDocument();

        public void SetXMLDoc(string xml)
        {
            _doc = new XmlDocument();
            _doc.LoadXml(xml);
        }

        public XmlDocument GetXmlDoc()
        {
            return _doc;
        }

        /// <summary>The text of the node, or the empty string when there is no such node.</summary>
        public string GetXmlNodeValue(string path)
        {
            XmlNode node = _doc.SelectSingleNode(path);
            return node == null ? string.Empty : node.InnerText;
        }

        /// <summary>Appends an empty element to the node at parentPath.</summary>
        public void AddChildNode(string parentPath, string name)
        {
            _doc.SelectSingleNode(parentPath).AppendChild(_doc.CreateElement(name));
        }

        /// <summary>Sets the text of the node at path; null sets it empty.</summary>
        public void SetXmlNodeValue(string path, string value)
        {
            _doc.SelectSingleNode(path).InnerText = value ?? string.Empty;
        }

        /// <summary>
        /// The row's values as form XML for ControlFormCommon.SetControlXMLData: ROOT with one
        /// element per column that holds a value (dates as yyyy-MM-dd HH:mm:ss).
        /// </summary>
        public string CDataTableToXml(DataRow row)
        {
            XElement root = new XElement("ROOT");
            foreach (DataColumn column in row.Table.Columns)
            {
                object value = row[column];
                if (value == DBNull.Value) continue;
                root.Add(new XElement(column.ColumnName, value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(value)));
            }
            return root.ToString();
        }
    }
}
