/*
 * Shared helper for all test classes. The assembly attribute turns off parallel runs, since every
 * class writes the same cfg files in the base folder and changes THRDAL's static fields.
 */
using System;
using System.IO;
using System.Text;
using MyHRDAL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyHRDAL.Tests
{
    /// <summary>
    /// Writes HrNet.cfg / HrNetR.cfg into the test's base folder, as a caller would beside its
    /// program, and clears the strings and provider that THRDAL caches.
    /// </summary>
    internal static class TestConfig
    {
        public const string MySql = "Server=localhost;Database=hrdal_test;Uid=hrdal;Pwd=hrdal;";
        public const string MySqlSlave = "Server=localhost;Database=hrdal_slave;Uid=hrdal;Pwd=hrdal;";
        public const string Kingbase = "Host=localhost;Database=hrdal_test;Username=hrdal;Password=hrdal";
        /// <summary>
        /// The DM connection string names a SQLite file beside the test binaries, so that path
        /// needs no server.
        /// </summary>
        public static readonly string Dm = "Data Source=" + Path.Combine(AppContext.BaseDirectory, "hrdal_dm.db");

        public static void Write(string prefix, string connectString, string slaveConnectString = null)
        {
            // Resetting first removes any HrNetR.cfg left by an earlier test, so leaving out the
            // slave string really means no slave file. Each file holds the prefix followed by the
            // Base64 of the UTF-8 string.
            Reset();
            File.WriteAllText(FilePath("HrNet.cfg"), prefix + Encode(connectString));
            if (slaveConnectString != null)
            {
                File.WriteAllText(FilePath("HrNetR.cfg"), prefix + Encode(slaveConnectString));
            }
        }

        public static void Reset()
        {
            File.Delete(FilePath("HrNet.cfg"));
            File.Delete(FilePath("HrNetR.cfg"));
            THRDAL._connectString = "";
            THRDAL._slaveConnectString = "";
            // MSSQL is the DBType that an empty prefix gives in ConfigTests, so resetting to it
            // matches a file with no prefix.
            THRDAL.DBType = DBType.MSSQL;
        }

        public static string LogText()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "logs", "hrdal.log");
            // FileShare.ReadWrite allows reading the log while the logger may still hold it open
            // for writing.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new StreamReader(stream).ReadToEnd();
        }

        private static string FilePath(string name) => Path.Combine(AppContext.BaseDirectory, name);

        private static string Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }
}
