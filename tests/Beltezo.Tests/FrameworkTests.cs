/*
 * Tests for the framework layer beneath the services. They cover DB writes joining a transaction
 * registered with ServiceBase.CreateDBTransaction, table write-back, sequences, Utility parameter
 * lookup, the To/IsNull conversion extensions, DataRow copying and DictCache refresh. Organisation
 * 77 and 78 parameter rows are deleted before use so runs can repeat, and the zone dictionary
 * change is undone at the end of its test.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using Beltezo.BLL.Common;
using Beltezo.BLL.Common.Utility;
using Beltezo.FrameWork.Database;
using Xunit;

namespace Beltezo.Tests
{
    /// <summary>
    /// Deriving from ServiceBase gives the tests CreateDBTransaction, the same hook the services
    /// use to put their DB objects inside a transaction.
    /// </summary>
    public class FrameworkTests : ServiceBase
    {
        private static readonly DB Db = new DB();

        /// <summary>
        /// The assertions rely on Select&lt;string&gt; giving null when no parameter row matches.
        /// </summary>
        private static string Parameter(string name)
        {
            return Db.Select<string>("SELECT PARAMETER_VALUE FROM zysys.sys_parameter WHERE ORG_ID = 77 AND PARAMETER_NAME = :n", "n", name);
        }

        [Fact]
        public void DalWritesFollowTheCurrentTransaction()
        {
            Db.Execute("DELETE FROM zysys.sys_parameter WHERE ORG_ID = 77");
            DB dal = new DB(); // made before the transaction, as the services' fields are
            // The same steps run twice, first rolling back and then committing, so the two
            // outcomes can be told apart by parameter name.
            foreach (bool commit in new[] { false, true })
            {
                using (OracleConnection conn = OracleConnect.Connect())
                {
                    OracleTransaction trans = conn.BeginTransaction();
                    // After this call, the dal created earlier writes through conn and trans
                    // instead of its own connection. Without it, the rolled-back insert would
                    // still have been stored.
                    CreateDBTransaction(conn, trans);
                    // The name is "p" plus bool.ToString(), so the rolled-back row would be pFalse
                    // and the committed one pTrue.
                    dal.Execute("INSERT INTO zysys.sys_parameter VALUES (77, :n, 'x')", "n", "p" + commit);
                    if (commit) trans.Commit(); else trans.Rollback();
                }
            }
            Assert.Null(Parameter("pFalse"));
            Assert.Equal("x", Parameter("pTrue"));
            Assert.Equal("x", Utility.GetParameterValue(77, "pTrue"));
            Assert.Equal("1", Utility.GetParameterValue(77, "hygiene_archive_manage_mode")); // the system-wide row
        }

        [Fact]
        public void UpdateDataTableWritesBackByTableName()
        {
            Db.Execute("DELETE FROM zysys.sys_parameter WHERE ORG_ID = 78");
            Db.Execute("INSERT INTO zysys.sys_parameter VALUES (78, 'a', '1')");
            Db.Execute("INSERT INTO zysys.sys_parameter VALUES (78, 'b', '2')");
            // GetTable names the DataTable after the database table. UpdateDataTable uses that
            // name to know where to write the changes back.
            DataTable dt = Db.GetTable("zysys.sys_parameter", "ORG_ID = :org", "org", 78);
            Assert.Equal("zysys.sys_parameter", dt.TableName);
            dt.Select("PARAMETER_NAME = 'a'")[0]["PARAMETER_VALUE"] = "changed";
            dt.Select("PARAMETER_NAME = 'b'")[0].Delete();
            // Values are positional: ORG_ID, PARAMETER_NAME, PARAMETER_VALUE.
            dt.Rows.Add(78, "c", "3");
            Db.UpdateDataTable(dt);
            DataTable back = Db.Select("SELECT PARAMETER_NAME, PARAMETER_VALUE FROM zysys.sys_parameter WHERE ORG_ID = 78 ORDER BY PARAMETER_NAME");
            // One modified, one deleted and one added row must all reach the database, leaving
            // a=changed and c=3 in name order.
            Assert.Equal(new[] { "a=changed", "c=3" }, Array.ConvertAll(back.Select(), r => r[0] + "=" + r[1]));
        }

        [Fact]
        public void SequencesIncrease()
        {
            long first = Utility.GetSequenceNo("HYGIENE_SICK_ARCHIVE_NO_SEQ");
            Assert.True(Utility.GetSequenceNo("HYGIENE_SICK_ARCHIVE_NO_SEQ") > first);
        }

        [Fact]
        public void ConversionsTreatDbNullNullAndEmptyAlike()
        {
            // DBNull, null and the empty string all count as empty. Each converts to the target
            // type's default, with "" for strings.
            foreach (object empty in new object[] { DBNull.Value, null, "" })
            {
                // Calling IsNull on a null reference works because it is an extension method.
                Assert.True(empty.IsNull());
                Assert.Equal(0, empty.To<int>());
                Assert.Equal(DateTime.MinValue, empty.To<DateTime>());
                Assert.Equal("", empty.To<string>());
            }
            // 12.0m converts to 12 and "3.5" parses to 3.5. Text that cannot be parsed gives 0
            // instead of throwing.
            Assert.Equal(12L, 12.0m.To<long>());
            Assert.Equal(3.5, "3.5".To<double>());
            Assert.Equal(0, "abc".To<int>());
            // Zero is a value and not empty, unlike the cases above.
            Assert.True(0.IsNotNull());
        }

        [Fact]
        public void SetMatchValueCopiesSameNamedColumnsOnly()
        {
            DataTable source = new DataTable();
            source.Columns.Add("A");
            source.Columns.Add("B");
            DataTable target = new DataTable();
            target.Columns.Add("a");
            target.Columns.Add("C");
            DataRow from = source.Rows.Add("1", "2");
            DataRow to = target.Rows.Add("x", "y");
            // Columns are matched by name regardless of case, so A fills a. C has no source column
            // and keeps "y", and B has no target and is ignored.
            to.SetMatchValue(from);
            Assert.Equal("1", to["a"]);
            Assert.Equal("y", to["C"]);
        }

        [Fact]
        public void DictionaryNamesAreCachedUntilUpdated()
        {
            Assert.Equal("南京市", DictCache.GetDictNameValue("ZONE_DICT", "320100"));
            Db.Execute("UPDATE zysysdict.zone_dict SET ZONE_NAME = :n WHERE ZONE_CODE = '320100'", "n", "宁");
            // The cached name survives a direct table change until UpdateDict reloads that
            // dictionary.
            Assert.Equal("南京市", DictCache.GetDictNameValue("ZONE_DICT", "320100"));
            DictCache.UpdateDict("ZONE_DICT");
            Assert.Equal("宁", DictCache.GetDictNameValue("ZONE_DICT", "320100"));
            // Restores both the row and the cache, so later tests see the original zone name.
            Db.Execute("UPDATE zysysdict.zone_dict SET ZONE_NAME = '南京市' WHERE ZONE_CODE = '320100'");
            DictCache.UpdateDict("ZONE_DICT");
        }
    }
}
