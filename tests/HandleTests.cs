/*
 * Checks, without a database, the text and parameter rewrites that MySqlHandle, DmHandle and
 * KingbaseHandle apply to SQL Server commands. Each case pairs T-SQL input with the exact output
 * expected, so spaces, parentheses and trailing semicolons all count.
 */
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using MyHRDAL;
using Xunit;

namespace MyHRDAL.Tests
{
    public class HandleTests
    {
        private static SqlCommand EmployeeCommand(string text)
        {
            var command = new SqlCommand(text);
            command.Parameters.AddWithValue("@Id", 1);
            command.Parameters.AddWithValue("@IdCard", "110");
            return command;
        }

        /// <summary>
        /// For exec, the expected text is call with the arguments wrapped as "( ...)". Statements
        /// split on ';' or a line break each end with ';', but a lone exec with no arguments gets
        /// neither. top 5 becomes a trailing limit 5, and offset 10 fetch next 5 becomes limit
        /// 10,5. The quoted ';' in Name&lt;&gt;';' does not split the statement. The
        /// identity_insert statements vanish and leave their semicolons.
        /// </summary>
        [Theory]
        [InlineData("exec p_find @a", "call p_find( @a)")]
        [InlineData("exec p_all", "call p_all")]
        [InlineData("exec p1 1;exec p2 2", "call p1( 1);call p2( 2);")]
        [InlineData("exec p1 1\r\nexec p2 2", "call p1( 1);call p2( 2);")]
        [InlineData("exec p1 1;", "call p1( 1);")]
        [InlineData("select top 5 Name from emp order by Id", "select Name from emp order by Id limit 5")]
        [InlineData("select Name from emp order by Id offset 10 rows fetch next 5 rows only", "select Name from emp order by Id limit 10,5")]
        [InlineData("select top 5 Name from emp where Name<>';' order by Id;select count(*) from emp", "select Name from emp where Name<>';' order by Id limit 5;select count(*) from emp")]
        [InlineData("select Name from emp order by Id offset 10 rows fetch next 5 rows only;select count(*) from emp", "select Name from emp order by Id limit 10,5;select count(*) from emp")]
        [InlineData("set identity_insert Person on;insert into Person(Id) values(1);set identity_insert Person off", ";insert into Person(Id) values(1);")]
        [InlineData("select convert(varchar(10),getdate(),120)", "select CURDATE()")]
        [InlineData("select convert(char(6),Born,112)", "select date_format(Born,'%Y%m')")]
        [InlineData("select convert(varchar(30),Born,120)", "select date_format(Born,'%Y-%m-%d %H:%i:%s')")]
        [InlineData("select isnull(Name,''),len(Name),charindex('a',Name) from dbo.emp", "select ifnull(Name,''),CHAR_LENGTH(Name),instr(Name,'a') from emp")]
        [InlineData("select datediff(day,a,b),datediff(minute,a,b),datediff(month,a,b),datediff(year,a,b)", "select timestampdiff(day,a,b),timestampdiff(minute,a,b),timestampdiff(month,a,b),timestampdiff(year,a,b)")]
        [InlineData("select getdate(),scope_identity(),newid()", "select now(),last_insert_id(),uuid()")]
        [InlineData("select dateadd(dd,-1,getdate()),dateadd(mm,2,Born),dateadd(yy,1,Born)", "select DATE_ADD(now(),INTERVAL -1 DAY),DATE_ADD(Born,INTERVAL 2 MONTH),DATE_ADD(Born,INTERVAL 1 YEAR)")]
        public void MySqlHandleRewritesTSql(string tSql, string mySql)
        {
            // convert maps by type and style: varchar(10) of getdate() with 120 gives CURDATE(),
            // char(6) with 112 gives year and month, and varchar(30) with 120 gives the full
            // timestamp. dbo. is dropped, and the dateadd units dd, mm and yy become DAY, MONTH
            // and YEAR.
            Assert.Equal(mySql, MySqlHandle.GetMySqlCommandText(tSql));
        }

        [Fact]
        public void MySqlHandleRenamesInputParametersOnly()
        {
            // @Total is an output parameter, so it keeps its '@' name and its text, while only the
            // inputs become ?Id and ?IdCard.
            var command = EmployeeCommand("select @Total=count(*) from emp where Id=@Id and IdCard=@IdCard");
            command.Parameters.Add("@Total", SqlDbType.Int).Direction = ParameterDirection.Output;

            var mySqlCommand = MySqlHandle.GetMySqlCommand(command);

            Assert.Equal("select @Total=count(*) from emp where Id=?Id and IdCard=?IdCard", mySqlCommand.CommandText);
            Assert.Equal(new[] { "?Id", "?IdCard", "@Total" },
                mySqlCommand.Parameters.Cast<DbParameter>().Select(p => p.ParameterName));
        }

        [Fact]
        public void DmHandleRenamesParametersAndRewritesTSql()
        {
            var command = EmployeeCommand("update emp set Disable=@Disable where Id=@Id and IdCard=@IdCard");
            command.Parameters.AddWithValue("@Disable", 0);

            // DM parameter names lose the '@' and the text uses ':'. @Disable alone becomes
            // DisableDM and :DisableDM, while Id and IdCard keep their names.
            var dmCommand = DmHandle.GetDmCommand(command);

            Assert.Equal("update emp set Disable=:DisableDM where Id=:Id and IdCard=:IdCard", dmCommand.CommandText);
            Assert.Equal(new[] { "Id", "IdCard", "DisableDM" }, dmCommand.Parameters.Cast<DbParameter>().Select(p => p.ParameterName));
            Assert.Equal("select instr(Name,'a'),date_format(Born,'%Y-%m-%d %H:%i:%s') from emp",
                DmHandle.GetCommandText("select charindex('a',Name),convert(varchar(30),Born,120) from emp"));
        }

        /// <summary>
        /// Kingbase follows the same exec-to-call rules as MySQL, here fed ':' parameters. isnull
        /// becomes coalesce and newid becomes uuid_generate_v4() rather than the MySQL forms.
        /// </summary>
        [Theory]
        [InlineData("exec p_find :a", "call p_find( :a)")]
        [InlineData("exec p_all", "call p_all")]
        [InlineData("exec p1 1;exec p2 2", "call p1( 1);call p2( 2);")]
        [InlineData("exec p1 1\nexec p2 2", "call p1( 1);call p2( 2);")]
        [InlineData("exec p1 1;", "call p1( 1);")]
        [InlineData("select isnull(Name,''),len(Name),getdate(),newid() from dbo.emp", "select coalesce(Name,''),CHAR_LENGTH(Name),now(),uuid_generate_v4() from emp")]
        public void KingbaseHandleRewritesTSql(string tSql, string kingbaseSql)
        {
            Assert.Equal(kingbaseSql, KingbaseHandle.GetCommandText(tSql));
        }

        [Fact]
        public void KingbaseHandleRenamesParameters()
        {
            // In the parameter list the names lose '@'; only the text carries the ':' marker.
            var kbCommand = KingbaseHandle.GetKdbndpCommand(EmployeeCommand("select Name from emp where Id=@Id and IdCard=@IdCard"));

            Assert.Equal("select Name from emp where Id=:Id and IdCard=:IdCard", kbCommand.CommandText);
            Assert.Equal(new[] { "Id", "IdCard" }, kbCommand.Parameters.Cast<DbParameter>().Select(p => p.ParameterName));
        }
    }
}
