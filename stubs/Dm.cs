// Stand-in for the DM (Dameng) ADO.NET provider, namespace Dm, which NuGet does not serve and whose
// server cannot be had here. It hands on to Microsoft.Data.Sqlite, so the connection string is
// SQLite's ("Data Source=file"). Only the members that MyHRDAL calls.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Dm
{
    public class DmConnection : SqliteConnection
    {
        public DmConnection(string connectionString) : base(connectionString)
        {
        }
    }

    public class DmCommand : SqliteCommand
    {
    }

    public class DmParameter : SqliteParameter
    {
        public DmParameter(string name, object value) : base(name, value)
        {
        }
    }

    public class DmDataAdapter : DbDataAdapter
    {
        public DmDataAdapter(DmCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }
}
