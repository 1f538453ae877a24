using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using MyHRDAL;
using Xunit;

namespace MyHRDAL.Tests
{
    /// <summary>
    /// The jobs on the MySQL path, through new THRDAL() and an HrNet.cfg with the MYSQL|| prefix,
    /// against the MariaDB server that .ci/services starts.
    /// </summary>
    public class MySqlTests : IDisposable
    {
        public MySqlTests()
        {
            TestConfig.Write("MYSQL||", TestConfig.MySql, TestConfig.MySqlSlave);
            Assert.True(new THRDAL().ExecuteNonQuery(
                "drop table if exists emp; create table emp(Id int, IdCard varchar(20), Name varchar(50), Born datetime)"));
        }

        public void Dispose() => TestConfig.Reset();

        private static THRCommand Insert(int id, string idCard, string name)
        {
            var command = new THRCommand("insert into emp(Id,IdCard,Name,Born) values(@Id,@IdCard,@Name,@Born)");
            command.Parameters.AddWithValue("@Id", id);
            command.Parameters.AddWithValue("@IdCard", idCard);
            command.Parameters.AddWithValue("@Name", name);
            command.Parameters.AddWithValue("@Born", new DateTime(1990, 1, 2));
            return command;
        }

        private static long Count() => Convert.ToInt64(new THRDAL().ExecuteScalar("select count(*) from emp"));

        [Fact]
        public async Task ExecuteJobsWriteAndReadRows()
        {
            var dal = new THRDAL();
            Assert.True(dal.ExecuteNonQuery(Insert(1, "110", "Ann")));
            Assert.True(await dal.ExecuteNonQueryAsync(Insert(2, "220", "Bob")));

            var byIdCard = new THRCommand("select Name from emp where Id=@Id and IdCard=@IdCard");
            byIdCard.Parameters.AddWithValue("@Id", 2);
            byIdCard.Parameters.AddWithValue("@IdCard", "220");
            Assert.Equal("Bob", dal.ExecuteScalar(byIdCard));
            Assert.Equal("Bob", await dal.ExecuteScalarAsync(byIdCard));

            var rows = dal.ExecuteWithQuery("select Id,Name from emp order by Id").Tables[0].Rows;
            Assert.Equal(new object[] { 1, "Ann" }, rows[0].ItemArray);
            Assert.Equal(2, (await dal.ExecuteWithQueryAsync(new THRCommand("select * from emp"))).Tables[0].Rows.Count);

            using (var reader = dal.ExecuteReader("select Name from emp order by Id"))
            {
                Assert.True(reader.Read());
                Assert.Equal("Ann", reader.GetString(0));
            }
            using (var reader = await dal.ExecuteReaderAsync(byIdCard))
            {
                Assert.True(reader.Read());
                Assert.Equal("Bob", reader.GetString(0));
            }
            dal.Close();
        }

        [Fact]
        public void RollBackDropsAndCommitKeepsTheRow()
        {
            var rolledBack = new THRDAL();
            rolledBack.BeginTransaction();
            Assert.True(rolledBack.ExecuteNonQuery(Insert(1, "110", "Ann")));
            Assert.True(rolledBack.RollBack());
            rolledBack.Close();
            Assert.Equal(0, Count());

            var committed = new THRDAL();
            committed.BeginTransaction();
            Assert.True(committed.ExecuteNonQuery(Insert(1, "110", "Ann")));
            Assert.True(committed.Commit());
            committed.Close();
            Assert.Equal(1, Count());
        }

        [Fact]
        public void StoredProcedureOutputReachesTheCallersCommand()
        {
            var dal = new THRDAL();
            Assert.True(dal.ExecuteNonQuery("drop procedure if exists emp_double"));
            Assert.True(dal.ExecuteNonQuery("create procedure emp_double(in a int, out b int) begin set b = a * 2; end"));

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

            var exec = new THRCommand("exec emp_find @Id");
            exec.Parameters.AddWithValue("@Id", 3);
            Assert.Equal("Cid", dal.ExecuteScalar(exec));

            var rows = dal.ExecuteWithQuery("select top 2 Name, isnull(IdCard,'none') from emp " +
                "where Born < dateadd(dd,-1,getdate()) order by Id").Tables[0].Rows;
            Assert.Equal(2, rows.Count);
            Assert.Equal(new object[] { "Ann", "none" }, rows[0].ItemArray);
        }

        [Fact]
        public void ChangeDatabaseAndSlaveReachTheOtherDatabase()
        {
            var dal = new THRDAL();
            Assert.True(dal.ChangeDatabase("hrdal_slave"));
            Assert.Equal("hrdal_slave", dal.ExecuteScalar("select database()"));
            dal.Close();

            Assert.Equal("hrdal_slave", new THRDAL(DBFile.Slave).ExecuteScalar("select database()"));
        }

        [Fact]
        public void BadSqlFailsAndIsLogged()
        {
            var dal = new THRDAL();
            Assert.False(dal.ExecuteNonQuery("selec 1 from nowhere_table"));
            Assert.NotNull(dal.LastException);
            Assert.Null(dal.ExecuteScalar("select * from nowhere_table"));
            Assert.Contains("nowhere_table", dal.LastException.Message);
            Assert.Contains("ExecuteScalar(select * from nowhere_table)", TestConfig.LogText());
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
