/*
 * Runs the shared jobs on the MySQL path, with a slave string written to HrNetR.cfg. It adds
 * checks found only on this path: procedure output parameters, exec and T-SQL idioms on MariaDB, a
 * failing async reader, switching databases, and the WebLog row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using MyHRDAL;
using Xunit;

namespace MyHRDAL.Tests
{
    /// <summary>
    /// The MySQL path, against the MariaDB server that .ci/services starts.
    /// </summary>
    public class MySqlTests : ProviderTests
    {
        public MySqlTests() : base("MYSQL||", TestConfig.MySql, TestConfig.MySqlSlave)
        {
        }

        [Fact]
        public void StoredProcedureOutputReachesTheCallersCommand()
        {
            var dal = new THRDAL();
            Assert.True(dal.ExecuteNonQuery("drop procedure if exists emp_double"));
            Assert.True(dal.ExecuteNonQuery("create procedure emp_double(in a int, out b int) begin set b = a * 2; end"));

            // The value of the output parameter @b is expected back in this same SqlCommand after
            // the call, so 21 comes back as 42.
            var command = new SqlCommand("emp_double") { CommandType = CommandType.StoredProcedure };
            command.Parameters.AddWithValue("@a", 21);
            command.Parameters.Add("@b", SqlDbType.Int).Direction = ParameterDirection.Output;

            Assert.True(dal.ExecuteNonQuery(command));
            Assert.Equal(42, Convert.ToInt32(command.Parameters["@b"].Value));
        }

        [Fact]
        public void ExecAndTSqlIdiomsRunOnMariaDb()
        {
            var dal = new THRDAL();
            dal.ExecuteNonQuery(Insert(1, null, "Ann"));
            dal.ExecuteNonQuery(Insert(2, "220", "Bob"));
            dal.ExecuteNonQuery(Insert(3, "330", "Cid"));
            Assert.True(dal.ExecuteNonQuery("drop procedure if exists emp_find"));
            Assert.True(dal.ExecuteNonQuery("create procedure emp_find(in p_id int) select Name from emp where Id = p_id"));

            Assert.Equal("Cid", dal.ExecuteScalar(ById("exec emp_find @Id", 3)));

            // Of the three rows inserted, top 2 keeps two. Ann sorts first and her null IdCard
            // reads 'none'. Insert's fixed birth date lies well before yesterday, so every row
            // passes the where.
            var rows = dal.ExecuteWithQuery("select top 2 Name, isnull(IdCard,'none') from emp " +
                "where Born < dateadd(dd,-1,getdate()) order by Id").Tables[0].Rows;
            Assert.Equal(2, rows.Count);
            Assert.Equal(new object[] { "Ann", "none" }, rows[0].ItemArray);
        }

        [Fact]
        public async Task ReaderAsyncGivesNullWhenTheConnectionFails()
        {
            // Changing only the password makes the connection fail. The async reader is expected
            // to return null and set LastException instead of throwing.
            var dal = new THRDAL(TestConfig.MySql.Replace("Pwd=hrdal", "Pwd=wrong"));
            Assert.Null(await dal.ExecuteReaderAsync(new THRCommand("select 1")));
            Assert.NotNull(dal.LastException);
        }

        [Fact]
        public void ChangeDatabaseAndSlaveReachTheOtherDatabase()
        {
            var dal = new THRDAL();
            Assert.True(dal.ChangeDatabase("hrdal_slave"));
            Assert.Equal("hrdal_slave", dal.ExecuteScalar("select database()"));
            dal.Close();

            // A THRDAL built on DBFile.Slave should reach hrdal_slave through the HrNetR.cfg that
            // the base constructor wrote.
            Assert.Equal("hrdal_slave", new THRDAL(DBFile.Slave).ExecuteScalar("select database()"));
        }

        [Fact]
        public void CreateLoggerAddsAWebLogRow()
        {
            var before = Convert.ToInt64(new THRDAL().ExecuteScalar("select count(*) from WebLog"));
            Assert.NotNull(LogRecord.CreateLogger("emp"));
            Assert.Equal(before + 1, Convert.ToInt64(new THRDAL().ExecuteScalar("select count(*) from WebLog")));
        }
    }
}
