/*
 * Runs every shared ProviderTests job on the DM path, using the "DM||" prefix and the SQLite file
 * named by TestConfig.Dm, and then the DM-only checks.
 */
using MyHRDAL;
using Xunit;

namespace MyHRDAL.Tests
{
    /// <summary>
    /// The DM path through the Dm stand-in, on a SQLite file.
    /// </summary>
    public class DmTests : ProviderTests
    {
        public DmTests() : base("DM||", TestConfig.Dm)
        {
        }

        [Fact]
        public void DisableParameterAndCharindexRun()
        {
            var dal = new THRDAL();
            dal.ExecuteNonQuery(Insert(2, "220", "Bob"));
            var disable = ById("update emp set Disable=@Disable where Id=@Id", 2);
            disable.Parameters.AddWithValue("@Disable", 1);
            Assert.True(dal.ExecuteNonQuery(disable));

            Assert.Equal(1L, dal.ExecuteScalar(ById("select Disable from emp where Id=@Id", 2)));
            // For "Bob", charindex('o',Name) is expected to give 2, a one-based position. SQLite
            // hands integers back as long, hence 1L and 2L.
            Assert.Equal(2L, dal.ExecuteScalar(ById("select charindex('o',Name) from emp where Id=@Id", 2)));
        }
    }
}
