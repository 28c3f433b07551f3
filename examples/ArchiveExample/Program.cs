// Example: saves a new basic archive for a resident through ServiceArchive, reads it back,
// and prints its archive code, its form XML, its tree and the archive list.
using System;
using System.Data;
using System.Xml.Linq;
using Beltezo.BLL.Archive.Services;

const long orgId = 1;
const int staffCode = 1001;
ServiceArchive service = new ServiceArchive();

// A new archive's form comes prefilled (here with the organisation's region as the home address).
XDocument form = XDocument.Parse(service.GetSickArchiveXmlDoc(orgId, 0, 0, 0, staffCode));
form.Root.SetElementValue("SICK_NAME", "王建国");
form.Root.SetElementValue("IDENTITY_CARD_NO", "3201051960" + DateTime.Now.ToString("MMddHHmm"));
form.Root.SetElementValue("SICK_SEX", 1);
form.Root.SetElementValue("BIRTHDAY", "1960-03-08");
form.Root.SetElementValue("ZONE_CODE", "3201050101");
form.Root.SetElementValue("ARCHIVE_CODE", "");
form.Root.SetElementValue("INSUR_CARD_NO", "");

long sickId = 0, archiveId = 0;
service.SaveSickArchiveXmlDoc(orgId, form.ToString(), 0, staffCode, ref sickId, ref archiveId);

XDocument saved = XDocument.Parse(service.GetSickArchiveXmlDoc(orgId, sickId, archiveId, 0, staffCode));
Console.WriteLine("sick id " + sickId + ", archive id " + archiveId + ", archive code " + saved.Root.Element("ARCHIVE_CODE")?.Value);
Console.WriteLine(saved);

Console.WriteLine("tree:");
foreach (DataRow node in service.GetArchiveTreePList("Root_" + archiveId + ";1").Rows)
    Console.WriteLine("  " + node["id"] + "  " + node["text"] + (Convert.ToBoolean(node["leaf"]) ? "" : " +"));

int total = 0;
DataTable list = service.GetArchivePList(orgId, sickId, 0, 10, "", ref total);
Console.WriteLine("list (" + total + "):");
foreach (DataRow row in list.Rows)
    Console.WriteLine("  " + row["ARCHIVE_ID"] + "  " + row["ARCHIVE_CODE"] + "  " + row["SICK_NAME"] + "  " + row["IDENTITY_CARD_NO"]);
