using System.Linq;
using System.Xml.Linq;

namespace Beltezo.FrameWork.XML
{
    public static class XDocumentExten
    {
        /// <summary>The text of parent/element under the document, or null when either is missing.</summary>
        public static string GetXElementValue(XDocument doc, string parentName, string elementName)
        {
            return doc.Descendants(parentName).Select(p => p.Element(elementName)).FirstOrDefault(e => e != null)?.Value;
        }

        /// <summary>The text of the first element of that name in the document, or null.</summary>
        public static string GetXElementValue(this XDocument doc, string elementName)
        {
            return doc.Descendants(elementName).FirstOrDefault()?.Value;
        }

        /// <summary>Sets, or adds, the element of that name under the document's root.</summary>
        public static void SetXElementValue(this XDocument doc, string elementName, string value)
        {
            doc.Root.SetElementValue(elementName, value ?? string.Empty);
        }
    }
}
