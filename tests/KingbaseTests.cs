/*
 * Runs the shared jobs on the "KINGBASE||" path against PostgreSQL and checks that exec and T-SQL
 * idioms still run once rewritten.
 */
using System;
using MyHRDAL;
using Xunit;

namespace MyHRDAL.Tests
{
    /// <summary>
    /// The Kingbase path through the Kdbndp stand-in, against the PostgreSQL server that
    /// .ci/services starts.
    /// </summary>
    public class KingbaseTests : ProviderTests
    {
        public KingbaseTests() : base("KINGBASE||", TestConfig.Kingbase)
        {
        }

        [Fact]
        public void ExecAndTSqlIdiomsRunOnPostgreSql()
        {
            var dal = new THRDAL();
            dal.ExecuteNonQuery(Insert(1, null, "Ann"));
            dal.ExecuteNonQuery(Insert(3, "330", "Cid"));
            // p_name is inout with a default, so the call built from "exec emp_find @Id" with only
            // the id is expected to return the name as the scalar.
            Assert.True(dal.ExecuteNonQuery("create or replace procedure emp_find(p_id int, inout p_name varchar default null) " +
                "language plpgsql as $$ begin select Name into p_name from emp where Id = p_id; end $$"));

            Assert.Equal("Cid", dal.ExecuteScalar(ById("exec emp_find @Id", 3)));

            // Ann comes first by Id and her IdCard is null, so isnull gives 'none'. len of "Ann"
            // is 3, and newid() comes back as a Guid.
            var row = dal.ExecuteWithQuery("select isnull(IdCard,'none'), len(Name), newid() from dbo.emp " +
                "where Born < getdate() order by Id").Tables[0].Rows[0];
            Assert.Equal("none", row[0]);
            Assert.Equal(3, row[1]);
            Assert.IsType<Guid>(row[2]);
        }
    }
}
