/*
 * Each test gets a new instance from xUnit, so the constructor rewrites HrNet.cfg for the
 * subclass's provider and recreates an empty emp table before every test, and Dispose clears the
 * files and THRDAL's cached state afterwards. Tests share these files and static fields, which is
 * why TestConfig turns off parallel runs. Insert and ById build THRCommands that the subclasses
 * reuse.
 */
using System;
using System.Threading.Tasks;
using MyHRDAL;
using Xunit;

namespace MyHRDAL.Tests
{
    /// <summary>
    /// The jobs that every provider path runs, through new THRDAL() and an HrNet.cfg with the
    /// provider's prefix; each subclass names its provider and adds the tests of its own rules.
    /// </summary>
    public abstract class ProviderTests : IDisposable
    {
        protected ProviderTests(string prefix, string connectString, string slaveConnectString = null)
        {
            TestConfig.Write(prefix, connectString, slaveConnectString);
            // The drop and the create travel in one ExecuteNonQuery, so every provider path must
            // accept two statements in one command.
            Assert.True(new THRDAL().ExecuteNonQuery(
                "drop table if exists emp; create table emp(Id int, IdCard varchar(20), Name varchar(50), Born date, Disable int)"));
        }

        public void Dispose() => TestConfig.Reset();

        protected static THRCommand Insert(int id, string idCard, string name)
        {
            var command = new THRCommand("insert into emp(Id,IdCard,Name,Born) values(@Id,@IdCard,@Name,@Born)");
            command.Parameters.AddWithValue("@Id", id);
            // A null IdCard is passed as DBNull.Value so the column is stored as SQL NULL. Tests
            // read it back as 'none' through isnull.
            command.Parameters.AddWithValue("@IdCard", (object) idCard ?? DBNull.Value);
            command.Parameters.AddWithValue("@Name", name);
            command.Parameters.AddWithValue("@Born", new DateTime(1990, 1, 2));
            return command;
        }

        protected static THRCommand ById(string text, int id)
        {
            var command = new THRCommand(text);
            command.Parameters.AddWithValue("@Id", id);
            return command;
        }

        /// <summary>
        /// A new THRDAL opens its own connection, so the count reflects what survived after the
        /// transaction's instance was closed.
        /// </summary>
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
            // The same byIdCard command runs both sync and async, so a THRCommand is expected to
            // stay reusable after execution.
            Assert.Equal("Bob", await dal.ExecuteScalarAsync(byIdCard));

            var rows = dal.ExecuteWithQuery("select Name from emp order by Id").Tables[0].Rows;
            Assert.Equal("Ann", rows[0][0]);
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
            // Separate instances are used for the rolled-back and the committed insert, so the row
            // count checks the outcome of each transaction on its own: 0 after RollBack, 1 after
            // Commit.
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
        public void BadSqlFailsAndIsLogged()
        {
            var dal = new THRDAL();
            // The misspelt keyword makes ExecuteNonQuery return false rather than throw.
            // ExecuteScalar then returns null, replaces LastException, and writes a log line that
            // names the method and the SQL.
            Assert.False(dal.ExecuteNonQuery("selec 1 from nowhere_table"));
            Assert.NotNull(dal.LastException);
            Assert.Null(dal.ExecuteScalar("select * from nowhere_table"));
            Assert.Contains("nowhere_table", dal.LastException.Message);
            Assert.Contains("ExecuteScalar(select * from nowhere_table)", TestConfig.LogText());
        }
    }
}
