/*
 * Checks how THRDAL reads the files that TestConfig writes. The prefix before "||" selects DBType,
 * the Base64 body comes back decoded, HrNetR.cfg feeds the Slave string, and a missing HrNet.cfg
 * throws. Dispose deletes the files and clears the cached strings after each test.
 */
using System;
using MyHRDAL;
using Xunit;

namespace MyHRDAL.Tests
{
    public class ConfigTests : IDisposable
    {
        public void Dispose() => TestConfig.Reset();

        /// <summary>
        /// Only the "MYSQL||" case expects options appended to the decoded body. An empty prefix is
        /// expected to give DBType.MSSQL with nothing added.
        /// </summary>
        [Theory]
        [InlineData("MYSQL||", DBType.MySQL, "allowuservariables=True;OldGuids=true;")]
        [InlineData("DM||", DBType.Dm, "")]
        [InlineData("KINGBASE||", DBType.Kingbase, "")]
        [InlineData("", DBType.MSSQL, "")]
        public void PrefixSetsProviderAndBodyIsDecoded(string prefix, DBType dbType, string appended)
        {
            TestConfig.Write(prefix, "Server=master;");

            Assert.Equal("Server=master;" + appended, THRDAL.GetConnectString2());
            Assert.Equal(dbType, THRDAL.DBType);
        }

        [Fact]
        public void SlaveComesFromHrNetRAndFallsBackToMaster()
        {
            TestConfig.Write("DM||", "Server=master;", "Server=slave;");
            Assert.Equal("Server=slave;", THRDAL.GetConnectString2(DBFile.Slave));
            Assert.Equal("Server=master;", THRDAL.GetConnectString2(DBFile.Master));

            // Write deletes the old HrNetR.cfg before writing, so Slave must now fall back to the
            // master string.
            TestConfig.Write("DM||", "Server=master;");
            Assert.Equal("Server=master;", THRDAL.GetConnectString2(DBFile.Slave));
        }

        [Fact]
        public void MissingConfigFileThrows()
        {
            TestConfig.Reset();
            Assert.Throws<Exception>(() => THRDAL.GetConnectString2());
        }
    }
}
