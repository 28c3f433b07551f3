using System;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml.Linq;

namespace Beltezo.FrameWork.WebService
{
    /// <summary>
    /// Calls a method of an ASMX web service by name, as SOAP 1.1 over HTTP. The method's namespace
    /// and parameter names are read from the service's WSDL.
    /// </summary>
    public class InvokeWebservice
    {
        private static readonly XNamespace Xsd = "http://www.w3.org/2001/XMLSchema";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly string _url;

        /// <param name="url">the service's .asmx address</param>
        /// <param name="nameSpace">the name the caller gives the service's proxy namespace</param>
        /// <param name="className">the name the caller gives the service's proxy class</param>
        public InvokeWebservice(string url, string nameSpace, string className)
        {
            _url = url;
        }

        /// <summary>Calls the method with the arguments in order; the text of its result as T.</summary>
        public T GetWebserviceMethodData<T>(string methodName, object[] args)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                XDocument wsdl = XDocument.Parse(client.DownloadString(_url + "?WSDL"));
                string ns = wsdl.Root.Attribute("targetNamespace").Value;
                string[] names = wsdl.Descendants(Xsd + "element")
                    .First(e => (string)e.Attribute("name") == methodName && e.Parent.Name == Xsd + "schema")
                    .Descendants(Xsd + "element").Select(e => (string)e.Attribute("name")).ToArray();
                StringBuilder body = new StringBuilder();
                for (int i = 0; i < args.Length; i++)
                    body.Append("<" + names[i] + ">" + SecurityElement.Escape(Convert.ToString(args[i])) + "</" + names[i] + ">");
                string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + Soap + "\"><soap:Body><"
                    + methodName + " xmlns=\"" + ns + "\">" + body + "</" + methodName + "></soap:Body></soap:Envelope>";
                client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                client.Headers["SOAPAction"] = "\"" + ns.TrimEnd('/') + "/" + methodName + "\"";
                XDocument answer = XDocument.Parse(client.UploadString(_url, envelope));
                return answer.Descendants().First(e => e.Name.LocalName == methodName + "Result").Value.To<T>();
            }
        }
    }
}
