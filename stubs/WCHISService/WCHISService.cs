// Stand-in for the district platform's web service (.../WCHISService.asmx): SOAP 1.1 over HTTP on
// 127.0.0.1, an HttpListener that answers every path. GET ...?WSDL gives a minimal WSDL (the methods'
// parameters); a POST calls the method named by the envelope and answers <Method>Result as the callers
// read it ("OK..." or "error..."). Every call is kept in Received, with the document it carried.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Beltezo.FrameWork.Database;

namespace Beltezo.Stubs
{
    /// <summary>One call the service received: its arguments by name, and the document it carried (decrypted or decoded).</summary>
    public class WCHISCall
    {
        public string Method;
        public Dictionary<string, string> Args;
        public XDocument Document;
    }

    public class WCHISService : IDisposable
    {
        private static readonly XNamespace Xsd = "http://www.w3.org/2001/XMLSchema";
        private const string Ns = "http://tempuri.org/";
        private static readonly Dictionary<string, string[]> Methods = new Dictionary<string, string[]>
        {
            { "GetDistrictSequenceCode", new[] { "zoneCode" } },
            { "HealthDocProcessByXML_Back", new[] { "strXml", "strKey" } },
            { "HealthMedicalProcess", new[] { "ssid", "orgCode", "medicalDate", "medicalNo", "medicalContent", "operatorName" } },
        };
        private readonly HttpListener _listener = new HttpListener();
        private readonly byte[] _keyFileKey;

        /// <summary>The calls received so far (lock it to read while calls may come in).</summary>
        public List<WCHISCall> Received { get; } = new List<WCHISCall>();

        /// <summary>The service's base address, to put in the parameters (webserviceurl; host:port/... for hygiene_server_ip).</summary>
        public string Url { get; }

        /// <summary>Starts listening on 127.0.0.1:port; documents are decrypted with the key file at keyPath.</summary>
        public WCHISService(int port, string keyPath)
        {
            using (MD5 md5 = MD5.Create()) _keyFileKey = md5.ComputeHash(File.ReadAllBytes(keyPath));
            Url = "http://127.0.0.1:" + port + "/WCHISWebService";
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        /// <summary>A port that is free on 127.0.0.1 now.</summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose() => _listener.Close();

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                string answer;
                try
                {
                    answer = context.Request.HttpMethod == "GET" ? Wsdl().ToString() : Answer(XElement.Parse(
                        new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd()).Descendants().First(e => e.Name.LocalName == "Body").Elements().First());
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    answer = ex.Message;
                }
                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>The SOAP answer to a call element: the method's result as its Result element.</summary>
        private string Answer(XElement call)
        {
            string method = call.Name.LocalName;
            string result = Invoke(method, Methods[method].ToDictionary(p => p, p => (string)call.Elements().FirstOrDefault(e => e.Name.LocalName == p) ?? string.Empty));
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
                + method + "Response xmlns=\"" + Ns + "\"><" + method + "Result>" + SecurityElement.Escape(result)
                + "</" + method + "Result></" + method + "Response></soap:Body></soap:Envelope>";
        }

        private static XDocument Wsdl()
        {
            XNamespace wsdl = "http://schemas.xmlsoap.org/wsdl/";
            return new XDocument(new XElement(wsdl + "definitions", new XAttribute("targetNamespace", Ns),
                new XElement(wsdl + "types", new XElement(Xsd + "schema", new XAttribute("targetNamespace", Ns),
                    Methods.Select(m => new XElement(Xsd + "element", new XAttribute("name", m.Key), new XElement(Xsd + "complexType",
                        new XElement(Xsd + "sequence", m.Value.Select(p => new XElement(Xsd + "element",
                            new XAttribute("name", p)))))))))));
        }

        private string Invoke(string method, Dictionary<string, string> args)
        {
            WCHISCall call = new WCHISCall { Method = method, Args = args };
            lock (Received) Received.Add(call);
            try
            {
                if (method == "GetDistrictSequenceCode")
                    return NextArchiveCode(args["zoneCode"]);
                if (method == "HealthDocProcessByXML_Back")
                {
                    byte[] key = Decrypt(_keyFileKey, args["strKey"]);
                    call.Document = XDocument.Parse(Encoding.Unicode.GetString(Decrypt(key, args["strXml"])));
                    return (string)call.Document.Root.Element("person")?.Element("ssid") is string ssid && ssid.Length > 0 ? "OK" : "error:没有健康卡号";
                }
                call.Document = XDocument.Parse(Encoding.Unicode.GetString(Convert.FromBase64String(args["medicalContent"])));
                return args["ssid"].Length > 0 ? "OK" : "error:没有健康卡号";
            }
            catch (Exception ex)
            {
                return "error:" + ex.Message;
            }
        }

        /// <summary>The zone code followed by the zone's next number, 17 characters in all.</summary>
        private static string NextArchiveCode(string zoneCode)
        {
            if (zoneCode.Length == 0 || zoneCode.Length > 16 || !zoneCode.All(char.IsDigit))
                return "error:居委会编码不正确：" + zoneCode;
            DB db = new DB();
            db.Execute("CREATE SEQUENCE IF NOT EXISTS zyhygiene.DISTRICT_ARCHIVE_SEQ_" + zoneCode);
            string code = zoneCode + db.Select<long>("SELECT zyhygiene.DISTRICT_ARCHIVE_SEQ_" + zoneCode + ".NEXTVAL FROM DUAL").ToString().PadLeft(17 - zoneCode.Length, '0');
            return code.Length == 17 ? code : "error:居委会 " + zoneCode + " 的编号已用完";
        }

        /// <summary>Base64 of the IV followed by the AES cipher text, decrypted under key.</summary>
        private static byte[] Decrypt(byte[] key, string text)
        {
            byte[] all = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = all.Take(16).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return decryptor.TransformFinalBlock(all, 16, all.Length - 16);
            }
        }
    }
}
