/*
 * Holds one SqlCommand, created by either constructor, and exposes its text, its parameter
 * collection and the command itself; all three read and write that same instance.
 */
using System.Data.SqlClient;

namespace MyHRDAL
{
    public class THRCommand
    {
        SqlCommand _sqlCommand;
        public THRCommand()
        {
            _sqlCommand = new SqlCommand();
        }
        public THRCommand(string commandText)
        {
            _sqlCommand = new SqlCommand(commandText);
        }
        public string CommandText
        {
            get { return _sqlCommand.CommandText; }
            set { _sqlCommand.CommandText = value; }
        }

        public SqlParameterCollection Parameters
        {
            get { return _sqlCommand.Parameters; }
        }
        public SqlCommand SqlCommand
        {
            get
            {
                return _sqlCommand;
            }
        }
    }

}
