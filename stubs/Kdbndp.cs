// Stand-in for the KingbaseES ADO.NET provider, namespace Kdbndp, which NuGet does not serve.
// KingbaseES derives from PostgreSQL and speaks its protocol, so this hands on to Npgsql and a
// PostgreSQL server. Only the members that MyHRDAL calls, and those DbConnection demands.
using System;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using Npgsql;

namespace Kdbndp
{
    internal static class KdbndpSettings
    {
        /// <summary>
        /// Kdbndp sends a DateTime as timestamp without time zone, whatever its Kind, as Npgsql did
        /// before 6.0; this must be set before Npgsql is first used.
        /// </summary>
        [ModuleInitializer]
        internal static void UseLegacyTimestamps() => AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
    }

    /// <summary>
    /// NpgsqlConnection is sealed, so this wraps it.
    /// </summary>
    public class KdbndpConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner;

        public KdbndpConnection(string connectionString)
        {
            Inner = new NpgsqlConnection(connectionString);
        }

        public override string ConnectionString
        {
            get => Inner.ConnectionString;
            set => Inner.ConnectionString = value;
        }

        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Close() => Inner.Close();
        public override void Open() => Inner.Open();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) =>
            Inner.BeginTransaction(isolationLevel);

        protected override DbCommand CreateDbCommand() => Inner.CreateCommand();
    }

    public class KdbndpCommand : NpgsqlCommand
    {
        /// <summary>
        /// Takes the KdbndpConnection that THRDAL assigns and hands its NpgsqlConnection on.
        /// </summary>
        protected override DbConnection DbConnection
        {
            get => base.DbConnection;
            set => base.DbConnection = ((KdbndpConnection)value)?.Inner;
        }
    }

    public class KdbndpParameter : NpgsqlParameter
    {
        public KdbndpParameter(string parameterName, object value) : base(parameterName, value)
        {
        }
    }

    public class KdbndpDataAdapter : DbDataAdapter
    {
        public KdbndpDataAdapter(KdbndpCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }
}
