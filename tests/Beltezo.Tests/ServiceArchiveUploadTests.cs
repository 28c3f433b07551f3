/*
 * Tests the ServiceArchive paths that call out to the district platform, using a local
 * WCHISService listener. WithDistrict gives one organisation a random key file, a health
 * organisation code and upload parameters that point at the listener, runs the test, then disposes
 * the listener. Uploads after a save may reach the listener after the call returns, so Uploaded
 * polls the received calls for the person document with a given archive code.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Beltezo.Stubs;
using Xunit;

namespace Beltezo.Tests
{
    /// <summary>ServiceArchive's paths that reach the district platform's stand-in.</summary>
    public partial class ArchiveTests
    {
        /// <summary>Runs the test with an organisation set up to upload to a WCHISService stand-in on 127.0.0.1.</summary>
        private static void WithDistrict(Action<long, WCHISService> test)
        {
            // The key file holds the 16 bytes of a new Guid. The same path goes both to the
            // listener and into the upload parameter.
            string keyPath = Path.GetTempFileName();
            File.WriteAllBytes(keyPath, Guid.NewGuid().ToByteArray());
            // A seven-digit id from 1000000 to 9999998, kept apart from the six-digit
            // organisations of the manage-mode test.
            long org = Random.Shared.Next(1_000_000, 9_999_999);
            using (WCHISService district = new WCHISService(WCHISService.FreePort(), keyPath))
            {
                Db.Execute("INSERT INTO zyuserdict.org_extend_dict (ORG_ID, HEALTH_ORG_CODE) VALUES (:o, :c)", "o", org, "c", "H" + org);
                SetParameter(org, "upload_health_Hygiene", new XElement("root", new XElement("isupload", "Y"),
                    new XElement("keypath", keyPath), new XElement("webserviceurl", district.Url)).ToString());
                // Authority gives "host:port" of the listener's URL.
                SetParameter(org, "hygiene_server_ip", new Uri(district.Url).Authority);
                test(org, district);
            }
            File.Delete(keyPath);
        }

        /// <summary>
        /// Tries up to 100 times, 100 ms apart, for about 10 seconds in all. Returns null if
        /// nothing matches, which the callers' NotNull turns into a failure.
        /// </summary>
        private static XElement Uploaded(WCHISService district, string archiveCode)
        {
            for (int i = 0; i < 100; i++)
            {
                // Received is locked while it is scanned because the listener may be adding calls
                // at the same moment.
                lock (district.Received)
                {
                    XElement person = district.Received.Select(c => c.Document?.Root.Element("person"))
                        .FirstOrDefault(p => p != null && (string)p.Element("personhcdoc_cd") == archiveCode);
                    if (person != null) return person;
                }
                Thread.Sleep(100);
            }
            return null;
        }

        [Fact]
        public void DistrictCodeAndTheUploadAfterTheSave()
        {
            WithDistrict((org, district) =>
            {
                // With this parameter set to 1, the archive code is expected to come from the
                // platform. The test checks for a GetDistrictSequenceCode call and a code of the
                // eight-digit zone followed by nine digits.
                SetParameter(org, "hygiene_health_archive_no", "1");
                long sickId = 0, archiveId = 0;
                Service.SaveSickArchiveXmlDoc(org, BasicXml("区" + Unique(), "32" + Unique(), zone: "32010501"), 0, 1001, ref sickId, ref archiveId);
                string code = Db.Select<string>("SELECT ARCHIVE_CODE FROM zyhygiene.hygiene_sick_archive_record WHERE ARCHIVE_ID = :a", "a", archiveId);
                Assert.Matches("^32010501[0-9]{9}$", code);
                Assert.Contains(district.Received, c => c.Method == "GetDistrictSequenceCode");
                Assert.NotNull(Uploaded(district, code));
            });
        }

        [Fact]
        public void UploadListAndBatchUpload()
        {
            WithDistrict((org, district) =>
            {
                string name = "批" + Unique();
                long[] sicks = new long[2];
                for (int i = 0; i < 2; i++)
                {
                    long archiveId = 0;
                    // Both archives are saved through BLL.Archive.Archive directly, and each sick
                    // id is written into the sicks array through ref.
                    new BLL.Archive.Archive().SaveSickArchiveXmlDoc(org, BasicXml(name + i, "32" + Unique()), 0, 1001, ref sicks[i], ref archiveId);
                }
                DataTable dt = null;
                int total = 0;
                string error = null;
                // A return of 0 means success. The filter XML selects this test's name with upload
                // status -1, and the test expects both archives back in dt.
                Assert.Equal(0, Service.GetUploadArchiveList(0, 10, "<root><sick_name>" + name + "</sick_name><upload_status>-1</upload_status></root>", ref dt, ref total, ref error));
                Assert.Equal(2, total);

                // Sick ids are joined with commas, for example "41,42", for one batch call.
                Assert.Equal(0, Service.UploadArchive(string.Join(",", sicks)));
                foreach (DataRow row in dt.Rows) Assert.NotNull(Uploaded(district, row["ARCHIVE_CODE"].ToString()));
            });
        }
    }
}
