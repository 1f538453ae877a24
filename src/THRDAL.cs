/*
 * Wraps one ADO.NET connection per instance and runs SqlCommand-based statements through the
 * driver chosen by the static DBType: SqlClient, MySQL, DM or Kingbase. Connection strings are
 * read once from HrNet.cfg and, optionally, HrNetR.cfg. A prefix in those files may set DBType,
 * and the strings are cached in static fields shared by every instance. Each Execute method
 * converts the caller's SqlCommand in GetDbCommand, opens the connection only if it was closed,
 * attaches the current transaction and may prefix SET NOCOUNT ON. It then runs the command, copies
 * output parameters back and closes only what it opened. Most execution failures are logged,
 * stored in LastException and reported as false or null instead of being thrown, and calling Open
 * or BeginTransaction first keeps the connection open across calls until Close.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Dm;
using Kdbndp;
using MySql.Data.MySqlClient;

namespace MyHRDAL
{
    /// <summary>
    /// The connection and transaction belong to one instance, while DBType, the cached connection
    /// strings and ConfigFilePath are static and shared by all instances.
    /// </summary>
    public class THRDAL : Component, IDisposable
    {
        #region 内部变量定义

        /// <summary>
        /// Created once in the constructor for the DBType current at that moment and never
        /// replaced, though GetDbCommand and CreateDbDataAdapter read DBType again on each call.
        /// </summary>
        private readonly DbConnection _connectionPublic;
        /// <summary>
        /// Prefix for log lines, which read as "HrDAL." plus the method name, the command text in
        /// parentheses, a failure marker and the exception message.
        /// </summary>
        private readonly string _errorInformation;

        /// <summary>
        /// Set by every failing call that catches its error; successful calls leave it unchanged.
        /// </summary>
        private Exception _fException;

        /// <summary>
        /// Transaction from the latest BeginTransaction; while non-null it is attached to every
        /// command this instance runs.
        /// </summary>
        private DbTransaction _tstPublic;
        /// <summary>
        /// Cached master string; once non-empty, LoadConnectString returns it without reading any
        /// file, so assigning it beforehand skips the config files and leaves DBType as it is.
        /// </summary>
        public static string _connectString = "";
        /// <summary>
        /// Cached string from HrNetR.cfg; when empty, DBFile.Slave requests get the master string
        /// instead.
        /// </summary>
        public static string _slaveConnectString = "";
        /// <summary>
        /// Guards the first file read in LoadConnectString so that concurrent first callers read
        /// the files only once.
        /// </summary>
        private static readonly object ConnectStringLock = new object();

        /// <summary>
        /// Fallback folder for the config files, tried after the locations found by
        /// GetConfigFilePath.
        /// </summary>
        public static readonly string ConfigFilePath;
        /// <summary>
        /// ADO.NET measures CommandTimeout in seconds, so 9000 gives every command up to 2.5 hours.
        /// </summary>
        private const int CommandTimeout = 9000;

        /// <summary>
        /// Process-wide driver choice read by every switch in this class; ReadConnectString
        /// overwrites it when a config file has a known prefix, and a file without one leaves the
        /// current value, MSSQL by default.
        /// </summary>
        public static DBType DBType = DBType.MSSQL;

        /// <summary>
        /// Picks the fallback config folder once per process: a fixed Windows-style path, replaced
        /// on Linux, while other platforms keep the Windows path.
        /// </summary>
        static THRDAL()
        {
            ConfigFilePath = "C:\\HRCONFIG\\";

            if (IsLinux())
            {
                ConfigFilePath = "/home/HRCONFIG/";
            }
        }

        #endregion 内部变量定义

        #region 类的构造及析构

        /// <summary>
        /// The connection string is loaded before the chained constructor runs, so a prefix in
        /// HrNet.cfg has already set DBType when CreateDbConnection picks the driver.
        /// </summary>
        public THRDAL() : this(GetConnectString2())
        {
        }

        /// <summary>
        /// Uses the given string with whatever DBType holds now, so the string must suit that
        /// driver; the connection is only created here, not opened.
        /// </summary>
        public THRDAL(string connectString)
        {
            _errorInformation = "HrDAL.";
            _fException = null;
            _connectionPublic = CreateDbConnection(connectString);
        }

        /// <summary>
        /// Same as the parameterless form, but DBFile.Slave takes the HrNetR.cfg string when one
        /// was found.
        /// </summary>
        public THRDAL(DBFile dbFile) : this(LoadConnectString(dbFile))
        {
        }

        /// <summary>
        /// Used by the static constructor to choose the fallback config folder.
        /// </summary>
        public static bool IsLinux()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        }

        public static bool IsWindows()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }
        #endregion 类的构造及析构

        #region 公共属性区

        /// <summary>
        /// Holds the error from the latest failed call; since later successes do not clear it, it
        /// is meaningful right after a call that returned false or null.
        /// </summary>
        public Exception LastException => _fException;

        #endregion 公共属性区

        /// <summary>
        /// MSSQL and every kind without its own case here (Oracle, Access, Sybase, DB2, Informix)
        /// get a SqlConnection.
        /// </summary>
        private DbConnection CreateDbConnection(string connectString)
        {
            DbConnection dbConnection;
            switch (DBType)
            {
                case DBType.MySQL:
                    dbConnection = new MySqlConnection(connectString);
                    break;
                case DBType.Dm:
                    dbConnection = new DmConnection(connectString);
                    break;
                case DBType.Kingbase:
                    dbConnection = new KdbndpConnection(connectString);
                    break;
                default:
                    dbConnection = new SqlConnection(connectString);
                    break;
            }

            return dbConnection;
        }

        /// <summary>
        /// Each case casts to its own driver command, which matches the command from GetDbCommand
        /// because both switches read the same DBType.
        /// </summary>
        private DbDataAdapter CreateDbDataAdapter(DbCommand dbCommand)
        {
            DbDataAdapter dbDataAdapter;
            switch (DBType)
            {
                case DBType.MySQL:
                    dbDataAdapter = new MySqlDataAdapter((MySqlCommand) dbCommand);
                    break;
                case DBType.Dm:
                    dbDataAdapter = new DmDataAdapter((DmCommand) dbCommand);
                    break;
                case DBType.Kingbase:
                    dbDataAdapter = new KdbndpDataAdapter((KdbndpCommand) dbCommand);
                    break;
                default:
                    dbDataAdapter = new SqlDataAdapter((SqlCommand) dbCommand);
                    break;
            }

            return dbDataAdapter;
        }

        #region 交易有关的公共方法

        /// <summary>
        ///     开始一个transaction
        /// </summary>
        public void BeginTransaction()
        {
            // The connection is opened if needed and left open, so later Execute calls find it
            // open, skip their own close and share this transaction; an Open failure is thrown,
            // not stored.
            if (_connectionPublic.State == ConnectionState.Closed)
            {
                _connectionPublic.Open();
            }

            _tstPublic = _connectionPublic.BeginTransaction();
        }

        /// <summary>
        ///     开始一个transaction
        /// </summary>
        public void BeginTransaction(IsolationLevel iso)
        {
            // Same as BeginTransaction(), with the isolation level passed on to the driver.
            if (_connectionPublic.State == ConnectionState.Closed)
            {
                _connectionPublic.Open();
            }

            _tstPublic = _connectionPublic.BeginTransaction(iso);
        }

        /// <summary>
        ///     开始一个transaction
        /// </summary>
        public void BeginTransaction(string transactionName)
        {
            if (_connectionPublic.State == ConnectionState.Closed)
            {
                _connectionPublic.Open();
            }

            _tstPublic = _connectionPublic.BeginTransaction();
        }

        /// <summary>
        ///     开始一个transaction
        /// </summary>
        public void BeginTransaction(IsolationLevel iso, string transactionName)
        {
            if (_connectionPublic.State == ConnectionState.Closed)
            {
                _connectionPublic.Open();
            }

            _tstPublic = _connectionPublic.BeginTransaction(iso);
        }


        //
        //change this connection to database ,on connected database
        //
        public bool ChangeDatabase(string database)
        {
            // The connection stays open afterwards; an Open failure is thrown, and only an error
            // from ChangeDatabase itself becomes false plus LastException.
            if (_connectionPublic.State == ConnectionState.Closed)
            {
                _connectionPublic.Open();
            }

            try
            {
                _connectionPublic.ChangeDatabase(database);
                return true;
            }
            catch (Exception x)
            {
                _fException = x;
                return false;
            }
        }

        //
        //close this connection
        //
        public void Close()
        {
            // Does nothing when the connection is already closed.
            if (_connectionPublic.State != ConnectionState.Closed)
            {
                _connectionPublic.Close();
            }
        }

        /// <summary>
        /// Runs through an IDisposable reference such as a using statement; a direct Dispose() call
        /// on a THRDAL variable binds to Component.Dispose instead and does not reach this method.
        /// </summary>
        void IDisposable.Dispose()
        {
            Close();
        }

        /// <summary>
        ///     提交当前transaction
        /// </summary>
        /// 当前transaction必须处于activity状态
        public bool Commit()
        {
            // Returns false without recording an error when no transaction was begun; on failure
            // the exception goes to LastException, and the connection stays open either way.
            if (_tstPublic != null)
            {
                try
                {
                    _tstPublic.Commit();
                    return true;
                }
                catch (Exception x)
                {
                    _fException = x;
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        #endregion 交易有关的公共方法

        /// <summary>
        /// MySQL, Dm and Kingbase commands are built from the SqlCommand by their handle classes;
        /// for MSSQL and every other kind the caller's SqlCommand itself is run.
        /// </summary>
        private DbCommand GetDbCommand(SqlCommand sqlCommand)
        {
            DbCommand dbCommand;
            switch (DBType)
            {
                case DBType.MySQL:
                    dbCommand = MySqlHandle.GetMySqlCommand(sqlCommand);
                    break;
                case DBType.Dm:
                    dbCommand = DmHandle.GetDmCommand(sqlCommand);
                    break;
                case DBType.Kingbase:
                    dbCommand = KingbaseHandle.GetKdbndpCommand(sqlCommand);
                    break;
                default:
                    dbCommand = sqlCommand;
                    break;
            }

            return dbCommand;
        }

        /// <summary>
        /// Copies non-input parameter values back to the caller's SqlCommand. Names are matched
        /// without their '@', '?' or ':' prefix, which the DM and Kingbase names no longer have.
        /// </summary>
        private void SetOutputParameterValue(SqlCommand sqlCommand, DbCommand dbCommand)
        {
            // For MSSQL the driver ran the caller's own SqlCommand, so its output values are
            // already in place.
            if (DBType == DBType.MSSQL)
            {
                return; // 如果是走原来SQLSERVER的，则不用进来
            }
            // 循环新SqlCommand中的参数集合
            foreach (SqlParameter tmpSqlParameter in sqlCommand.Parameters)
            {
                // 如果参数集合中参数的方向不是Input
                if (tmpSqlParameter.Direction != ParameterDirection.Input)
                {
                    // 循环原参数集合参数
                    foreach (DbParameter tmpDbParameter in dbCommand.Parameters)
                    {
                        // 如果原参数集合中的参数和新参数集合中的参数名称相同，则将原参数集合中参数的值赋值给新参数集合中的参数
                        if (tmpDbParameter.ParameterName.TrimStart('@', '?', ':') == tmpSqlParameter.ParameterName.TrimStart('@'))
                        {
                            // Every driver parameter whose trimmed name matches is copied, so with
                            // duplicates the last match wins; for example driver ":total" or
                            // "?total" fills caller "@total".
                            tmpSqlParameter.Value = tmpDbParameter.Value;
                        }
                    }
                }
            }
        }
        #region 对数据库执行有返回结果的方法，如查询等返回DataSet或查询单个结果集的值等

        //
        //exec current sqlCommand and return true.if fail then return false.
        //
        public bool ExecuteNonQuery(SqlCommand sqlCommand)
        {
            // The conversion runs before the try, so an error in GetDbCommand is thrown to the
            // caller instead of becoming false.
            var dbCommand = GetDbCommand(sqlCommand);
            // True only when this call opens the connection; only then does the finally block
            // close it, so a connection opened by Open or BeginTransaction survives the call.
            var bNeedClose = (_connectionPublic.State == ConnectionState.Closed);
            try
            {
                if (bNeedClose)
                {
                    _connectionPublic.Open();
                }

                dbCommand.Connection = _connectionPublic;
                dbCommand.CommandTimeout = CommandTimeout;
                // SqlClient rejects a command without its Transaction set while a transaction is
                // pending on the connection.
                if (_tstPublic != null)
                {
                    dbCommand.Transaction = _tstPublic;
                }

                // Runs after Connection is set and before execution because it may rewrite
                // CommandText.
                SetNoCountOn(dbCommand);
                dbCommand.ExecuteNonQuery();

                // Runs only after success, once the driver has filled its output parameters.
                SetOutputParameterValue(sqlCommand, dbCommand);
                return true;
            }
            catch (Exception x)
            {
                // A message containing "try restarting transaction" is replaced by a fixed
                // retry-later message for callers, while the log still gets the original text.
                _fException = x.Message.Contains("try restarting transaction") ? new Exception("当前网络繁忙，请稍后重试") : x;

                LogRecord.LogError(_errorInformation + "ExecuteNonQuery(" + dbCommand.CommandText + ")出错" + x.Message);
                return false;
            }
            finally
            {
                if (bNeedClose)
                {
                    _connectionPublic.Close();
                }
            }
        }

        //exec current sqlCommand and return true.if fail then return false.
        //
        public bool ExecuteNonQuery(THRCommand aTHRCommand)
        {
            return ExecuteNonQuery(aTHRCommand.SqlCommand);
        }

        /// <summary>
        /// Wraps the text in a THRCommand and runs its SqlCommand through the overloads above.
        /// </summary>
        public bool ExecuteNonQuery(string aCommandText)
        {
            var aTHRCommand = new THRCommand(aCommandText);
            return ExecuteNonQuery(aTHRCommand);
        }

        /// <summary>
        /// Same steps as ExecuteNonQuery on a thread-pool task, but the raw exception is stored
        /// without the retry-later replacement; a GetDbCommand error faults the task instead of
        /// returning false.
        /// </summary>
        public Task<bool> ExecuteNonQueryAysnc(SqlCommand sqlCommand)
        {
            return Task.Run(async () =>
            {
                var dbCommand = GetDbCommand(sqlCommand);
                var bNeedClose = (_connectionPublic.State == ConnectionState.Closed);
                try
                {
                    if (bNeedClose)
                    {
                        _connectionPublic.Open();
                    }

                    dbCommand.Connection = _connectionPublic;
                    dbCommand.CommandTimeout = CommandTimeout;
                    if (_tstPublic != null)
                    {
                        dbCommand.Transaction = _tstPublic;
                    }

                    SetNoCountOn(dbCommand);
                    await dbCommand.ExecuteNonQueryAsync();

                    SetOutputParameterValue(sqlCommand, dbCommand);

                    return true;
                }
                catch (Exception x)
                {
                    _fException = x;
                    LogRecord.LogError(_errorInformation + "ExecuteNonQuery(" + dbCommand.CommandText + ")出错" + x.Message);
                    return false;
                }
                finally
                {
                    if (bNeedClose)
                    {
                        _connectionPublic.Close();
                    }
                }
            });
        }

        /// <summary>
        /// Forwards the wrapped SqlCommand to ExecuteNonQueryAysnc.
        /// </summary>
        public Task<bool> ExecuteNonQueryAsync(THRCommand aTHRCommand)
        {
            return ExecuteNonQueryAysnc(aTHRCommand.SqlCommand);
        }

        //
        //exec current sqlCommand and return dataReader.if fail then return null.
        //only choose ReadOnly
        //
        public DbDataReader ExecuteReader(SqlCommand sqlCommand)
        {
            // No output values are copied back and nothing closes the connection on success; the
            // caller reads the reader, disposes it, then calls Close on this object.
            var dbCommand = GetDbCommand(sqlCommand);
            // A connection opened here stays open for the reader, and is closed again on failure.
            var bNeedClose = (_connectionPublic.State == ConnectionState.Closed);
            try
            {
                if (bNeedClose)
                {
                    _connectionPublic.Open();
                }

                dbCommand.Connection = _connectionPublic;
                dbCommand.CommandTimeout = CommandTimeout;
                if (_tstPublic != null)
                {
                    dbCommand.Transaction = _tstPublic;
                }

                SetNoCountOn(dbCommand);
                // No CommandBehavior is given, so disposing the reader alone leaves the connection
                // open.
                return dbCommand.ExecuteReader();
            }
            catch (Exception x)
            {
                _fException = x;
                LogRecord.LogError(_errorInformation + "ExecuteReader(" + dbCommand.CommandText + ")出错" + x.Message);
                if (bNeedClose)
                {
                    _connectionPublic.Close();
                }
                return null;
            }
        }

        //exec current sqlCommand and return dataReader.if fail then return null.
        //only choose ReadOnly
        //
        public DbDataReader ExecuteReader(THRCommand aTHRCommand)
        {
            return ExecuteReader(aTHRCommand.SqlCommand);
        }

        public DbDataReader ExecuteReader(string aCommandText)
        {
            var aTHRCommand = new THRCommand(aCommandText);
            return ExecuteReader(aTHRCommand);
        }

        /// <summary>
        /// Errors raised after the task starts are not caught here; they surface when the task is
        /// awaited. An earlier failure gives a task whose result is null.
        /// </summary>
        public Task<DbDataReader> ExecuteReaderAsync(SqlCommand sqlCommand)
        {
            // GetDbCommand runs outside the try in a method that is not async, so its errors are
            // thrown synchronously, not wrapped in a task.
            var dbCommand = GetDbCommand(sqlCommand);
            // A connection opened here stays open for the reader, and is closed again on failure.
            var bNeedClose = (_connectionPublic.State == ConnectionState.Closed);
            try
            {
                if (bNeedClose)
                {
                    _connectionPublic.Open();
                }

                dbCommand.Connection = _connectionPublic;
                dbCommand.CommandTimeout = CommandTimeout;
                if (_tstPublic != null)
                {
                    dbCommand.Transaction = _tstPublic;
                }

                SetNoCountOn(dbCommand);
                return dbCommand.ExecuteReaderAsync();
            }
            catch (Exception x)
            {
                _fException = x;
                LogRecord.LogError(_errorInformation + "ExecuteReader(" + dbCommand.CommandText + ")出错" + x.Message);
                if (bNeedClose)
                {
                    _connectionPublic.Close();
                }
                return Task.FromResult<DbDataReader>(null);
            }
        }

        public Task<DbDataReader> ExecuteReaderAsync(THRCommand aTHRCommand)
        {
            return ExecuteReaderAsync(aTHRCommand.SqlCommand);
        }

        //
        //exec current sqlCommand and return a object.if fail then return null.
        //
        public object ExecuteScalar(SqlCommand sqlCommand)
        {
            var dbCommand = GetDbCommand(sqlCommand);
            var bNeedClose = (_connectionPublic.State == ConnectionState.Closed);
            try
            {
                if (bNeedClose)
                {
                    _connectionPublic.Open();
                }

                dbCommand.Connection = _connectionPublic;
                dbCommand.CommandTimeout = CommandTimeout;
                if (_tstPublic != null)
                {
                    dbCommand.Transaction = _tstPublic;
                }

                SetNoCountOn(dbCommand);
                // In ADO.NET this is the first column of the first row: null when there are no
                // rows, DBNull.Value for a SQL NULL; failure also returns null, so the two cases
                // look alike.
                var result = dbCommand.ExecuteScalar();
                SetOutputParameterValue(sqlCommand, dbCommand);
                return result;
            }
            catch (Exception x)
            {
                _fException = x;
                LogRecord.LogError(_errorInformation + "ExecuteScalar(" + dbCommand.CommandText + ")出错" + x.Message);
                return null;
            }
            finally
            {
                if (bNeedClose)
                {
                    _connectionPublic.Close();
                }
            }
        }

        //
        //exec current sqlCommand and return a object.if fail then return null.
        public object ExecuteScalar(THRCommand aTHRCommand)
        {
            return ExecuteScalar(aTHRCommand.SqlCommand);
        }

        public object ExecuteScalar(string aCommandText)
        {
            var aTHRCommand = new THRCommand(aCommandText);
            return ExecuteScalar(aTHRCommand);
        }


        /// <summary>
        /// Task.Run variant of ExecuteScalar; like ExecuteNonQueryAysnc it stores the raw exception
        /// and yields null on failure.
        /// </summary>
        public Task<object> ExecuteScalarAsync(SqlCommand sqlCommand)
        {
            return Task.Run(async () =>
            {
                var dbCommand = GetDbCommand(sqlCommand);
                var bNeedClose = (_connectionPublic.State == ConnectionState.Closed);
                try
                {
                    if (bNeedClose)
                    {
                        _connectionPublic.Open();
                    }

                    dbCommand.Connection = _connectionPublic;
                    dbCommand.CommandTimeout = CommandTimeout;
                    if (_tstPublic != null)
                    {
                        dbCommand.Transaction = _tstPublic;
                    }

                    SetNoCountOn(dbCommand);
                    var result = await dbCommand.ExecuteScalarAsync();
                    SetOutputParameterValue(sqlCommand, dbCommand);
                    return result;
                }
                catch (Exception x)
                {
                    _fException = x;
                    LogRecord.LogError(_errorInformation + "ExecuteScalar(" + dbCommand.CommandText + ")出错" + x.Message);
                    return null;
                }
                finally
                {
                    if (bNeedClose)
                    {
                        _connectionPublic.Close();
                    }
                }
            });
        }

        public Task<object> ExecuteScalarAsync(THRCommand aTHRCommand)
        {
            return ExecuteScalarAsync(aTHRCommand.SqlCommand);
        }

        //
        //exec current sqlCommand and return dataSet.if fail then return null.
        //
        public DataSet ExecuteWithQuery(SqlCommand sqlCommand)
        {
            var dbCommand = GetDbCommand(sqlCommand);
            var bNeedClose = (_connectionPublic.State == ConnectionState.Closed);
            try
            {
                if (bNeedClose)
                {
                    _connectionPublic.Open();
                }

                dbCommand.Connection = _connectionPublic;
                dbCommand.CommandTimeout = CommandTimeout;
                if (_tstPublic != null)
                {
                    dbCommand.Transaction = _tstPublic;
                }

                SetNoCountOn(dbCommand);
                // Fill puts each result set of the batch into its own table, named Table, Table1
                // and so on.
                var aDataSet = new DataSet();
                var dbDataAdapter = CreateDbDataAdapter(dbCommand);
                // Fill finds the connection already open and leaves it so; the finally block alone
                // decides on closing.
                dbDataAdapter.Fill(aDataSet);
                return aDataSet;
            }
            catch (Exception x)
            {
                // Same retry-later replacement as in ExecuteNonQuery.
                _fException = x.Message.Contains("try restarting transaction") ? new Exception("当前网络繁忙，请稍后重试") : x;

                LogRecord.LogError(_errorInformation + "ExecuteWithQuery(" + dbCommand.CommandText + ")出错" + x.Message);
                return null;
            }
            finally
            {
                if (bNeedClose)
                {
                    _connectionPublic.Close();
                }
            }
        }

        //exec current sqlCommand and return dataSet.if fail then return null.
        // 
        public DataSet ExecuteWithQuery(THRCommand aTHRCommand)
        {
            return ExecuteWithQuery(aTHRCommand.SqlCommand);
        }

        public DataSet ExecuteWithQuery(string aCommandText)
        {
            var aTHRCommand = new THRCommand(aCommandText);
            return ExecuteWithQuery(aTHRCommand);
        }


        public Task<DataSet> ExecuteWithQueryAsync(SqlCommand sqlCommand)
        {
            // Runs the synchronous ExecuteWithQuery on the thread pool, so it keeps that method's
            // message replacement and null result on failure.
            return Task.Run(() => ExecuteWithQuery(sqlCommand));
        }

        public Task<DataSet> ExecuteWithQueryAsync(THRCommand aTHRCommand)
        {
            return ExecuteWithQueryAsync(aTHRCommand.SqlCommand);
        }
        #endregion 对数据库执行有返回结果的方法，如查询等返回DataSet或查询单个结果集的值等

        #region 对数据库执行无返回结果的方法，如插入,delete，或过程返回值为整型（decimal or int）或过程无无返回值等

        /// <summary>
        /// Prefixes SQL Server text batches with SET NOCOUNT ON, which suppresses row-count
        /// messages; for example "select * from t" becomes "SET NOCOUNT ON;select * from t".
        /// </summary>
        private void SetNoCountOn(DbCommand command)
        {
            //MySql not support SET NOCOUNT ON;
            if (DBType == DBType.MySQL)
            {
                return;
            }

            if (DBType == DBType.Dm)
            {
                return;
            }

            if (DBType == DBType.Kingbase)
            {
                return;
            }

            // A stored procedure's CommandText is a procedure name, not a batch, so no prefix can
            // go in front of it.
            if (command.CommandType == CommandType.StoredProcedure)
            {
                return;
            }

            // For MSSQL the caller's own SqlCommand is rewritten, so without this check a second
            // run of the same command would add the prefix again; the check is case-sensitive and
            // uses the untrimmed text.
            if (command.CommandText.StartsWith("SET NOCOUNT ON;"))
            {
                return;
            }

            // The checks below use the trimmed, upper-cased text, so "  create table x" matches
            // "CREATE ".
            var testText = command.CommandText.TrimStart().ToUpper();
            if (testText.StartsWith("--")) //以注解开头时不处理
            {
                return;
            }

            if (testText.StartsWith("/*")) //以注解开头时不处理
            {
                return;
            }

            // SQL Server requires statements such as CREATE PROCEDURE or CREATE VIEW to begin
            // their batch, so a prefix would break them.
            if (testText.StartsWith("CREATE ") || testText.StartsWith("ALTER ")) //以create和alter开头时不处理
            {
                return;
            }

            command.CommandText = "SET NOCOUNT ON;" + command.CommandText;
        }

        private string GetConnectString()
        {
            return GetConnectString2();
        }

        /// <summary>
        /// Looks for fileName in the application base directory, then in an HRConfig folder one
        /// level up, then two levels up, and returns the first existing path or an empty string.
        /// </summary>
        public static string GetConfigFilePath(string fileName)
        {
            var strExeDir = AppDomain.CurrentDomain.BaseDirectory; //原点
            var f1 = strExeDir + fileName; //如果是Debug模式，或是没有发布模式跑进来的，一般只会在本地
            if (File.Exists(f1))
            {
                return f1;
            }

            // With a base directory of /srv/site/bin/, the first GetDirectoryName gives
            // /srv/site/bin and the second /srv/site, so f2 is /srv/site/HRConfig/fileName and f3
            // is /srv/HRConfig/fileName.
            var pos1 = Path.GetDirectoryName(strExeDir);
            pos1 = Path.GetDirectoryName(pos1);
            var f2 = pos1 + Path.DirectorySeparatorChar + "HRConfig" + Path.DirectorySeparatorChar + fileName;
            if (File.Exists(f2))
            {
                return f2;
            }

            pos1 = Path.GetDirectoryName(strExeDir);
            pos1 = Path.GetDirectoryName(pos1);
            pos1 = Path.GetDirectoryName(pos1);
            var f3 = pos1 + Path.DirectorySeparatorChar + "HRConfig" + Path.DirectorySeparatorChar + fileName;
            if (File.Exists(f3))
            {
                return f3;
            }

            return string.Empty;
        }

        /// <summary>
        /// Public entry to the master string; the first use may read files and throw.
        /// </summary>
        public static string GetConnectString2()
        {
            return LoadConnectString(DBFile.Master);
        }

        public static string GetConnectString2(DBFile dbFile)
        {
            return LoadConnectString(dbFile);
        }

        private static string LoadConnectString(DBFile dbFile)
        {
            // Fast path without the lock once the master string is cached; Slave falls back to the
            // master string when no HrNetR.cfg string was found.
            if (!string.IsNullOrEmpty(_connectString))
            {
                if (dbFile == DBFile.Slave && !string.IsNullOrEmpty(_slaveConnectString))
                {
                    return _slaveConnectString;
                }

                return _connectString;
            }

            // The master string is set last, so no caller sees it before the slave string.
            lock (ConnectStringLock)
            {
                // Re-checked inside the lock so that a thread which waited does not read the files
                // again.
                if (string.IsNullOrEmpty(_connectString))
                {
                    var connectString = ReadConnectString("HrNet.cfg");
                    if (string.IsNullOrEmpty(connectString))
                    {
                        // Nothing is cached on this path, so every later load retries the files;
                        // the slave file is optional and may stay empty.
                        throw new Exception("不存在数据库配置文件");
                    }
                    _slaveConnectString = ReadConnectString("HrNetR.cfg");
                    _connectString = connectString;
                }

                if (dbFile == DBFile.Slave && !string.IsNullOrEmpty(_slaveConnectString))
                {
                    return _slaveConnectString;
                }

                return _connectString;
            }
        }

        /// <summary>
        /// Reads a whole file as text, with addPrePath putting ConfigFilePath in front; a missing
        /// file throws, and disposing the reader also closes fileStream.
        /// </summary>
        private static string GetFileInfo(string filePath, bool addPrePath)
        {
            if (addPrePath)
            {
                filePath = ConfigFilePath + filePath;
            }

            var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            using (var sr = new StreamReader(fileStream))
            {
                return sr.ReadToEnd();
            }
        }

        #region 开，关闭连接

        private static string ReadConnectString(string hrNetFileName)
        {
            string strInfo;

            // Search order is the locations from GetConfigFilePath, then ConfigFilePath; an empty
            // result means a missing master file to LoadConnectString, or no slave string for
            // HrNetR.cfg.
            var f1 = GetConfigFilePath(hrNetFileName);
            if (!string.IsNullOrEmpty(f1))
            {
                strInfo = GetFileInfo(f1, false);
            }
            else
            {
                var filePath = ConfigFilePath + hrNetFileName;
                if (!File.Exists(filePath))
                {
                    return string.Empty;
                }
                strInfo = GetFileInfo(filePath, false);
            }

            string ret;
            // Each prefix is cut off by its length (7 for "MYSQL||", 4 for "DM||", 10 for
            // "KINGBASE||") and the rest goes to MyBASE64.Decode64; since both files pass through
            // here, the last prefixed file read sets DBType.
            if (strInfo.StartsWith("MYSQL||"))
            {
                DBType = DBType.MySQL;
                // Extra MySql.Data connection options are appended, so the decoded text must end with
                // ';'.
                ret = MyBASE64.Decode64(strInfo[7..]) + "allowuservariables=True;OldGuids=true;";
            }
            else if (strInfo.StartsWith("DM||"))
            {
                DBType = DBType.Dm;
                ret = MyBASE64.Decode64(strInfo[4..]);
            }
            else if (strInfo.StartsWith("KINGBASE||"))
            {
                DBType = DBType.Kingbase;
                ret = MyBASE64.Decode64(strInfo[10..]);
            }
            else
            {
                // Text without a known prefix is decoded whole and leaves DBType unchanged.
                ret = MyBASE64.Decode64(strInfo);
            }

            return ret;
        }

        /// <summary>
        ///     打开数据库连接
        /// </summary>
        public void Open()
        {
            // Opening before several Execute calls keeps one connection across them, since each
            // call then finds it open and skips its own close; an Open failure is thrown.
            if (_connectionPublic.State == ConnectionState.Closed)
            {
                _connectionPublic.Open();
            }
        }

        //
        //rollback transaction
        //
        public bool RollBack()
        {
            // Like Commit: false when no transaction was begun, errors go to LastException, and
            // the connection stays open.
            if (_tstPublic != null)
            {
                try
                {
                    _tstPublic.Rollback();
                    return true;
                }
                catch (Exception x)
                {
                    _fException = x;
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        #endregion 开，关闭连接
        #endregion 对数据库执行无返回结果的方法，如插入,delete，或过程返回值为整型（decimal or int）或过程无无返回值等
    }
}
