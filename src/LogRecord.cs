/*
 * Wraps a log4net logger configured from log4net.config. When the type loads, it reads the
 * NoLogError value from the WebParams table through THRDAL; when that value is 1, LogError calls
 * are dropped while LogInfo still writes.
 */
using log4net;
using log4net.Repository.Hierarchy;
using System;
using System.IO;
using System.Reflection;

namespace MyHRDAL
{
    public class LogRecord
    {
        private static ILog _logger;
        public static bool NoLogError { get; private set; }
        /// <summary>
        /// Runs once per process before first use, so a later change to WebParams only takes effect
        /// after a restart; if the query throws, the type fails to initialise and every later use
        /// throws TypeInitializationException.
        /// </summary>
        static LogRecord()
        {
            _logger = CreateLogger(typeof(LogRecord));

            THRDAL thrDal = new THRDAL();
            object obj = thrDal.ExecuteScalar("Select ParamValue From WebParams Where ParamName='NoLogError'");
            if (obj != null && obj.ToString() == "1") NoLogError = true;
        }
        public static void LogError(string logInfo) {
            if (NoLogError) return;
            _logger.Error(logInfo);
        }
        public static void LogInfo(string logInfo)
        {
            _logger.Info(logInfo);
        }         
        public static ILog CreateLogger(Type type)
        {
            // CreateRepository hands back the repository already made for the same assembly, so
            // both overloads configure one repository.
            var repository = LogManager.CreateRepository(type.GetTypeInfo().Assembly, typeof(Hierarchy));

            FileInfo fileInfo = new FileInfo(THRDAL.GetConfigFilePath("log4net.config"));

           
            log4net.Config.XmlConfigurator.Configure(repository, fileInfo);
            return LogManager.GetLogger(repository.Name, type);
        }
        public static ILog CreateLogger(string name)
        {
            var repository = LogManager.CreateRepository(typeof(LogRecord).GetTypeInfo().Assembly, typeof(Hierarchy));

            // The relative path resolves against the current working directory; its full path is
            // written to WebLog, with quotes doubled, before the repository is configured.
            FileInfo fileInfo = new FileInfo("log4net.config");
            string memo =fileInfo.FullName;
            string sqlCommandText = "Insert Into WebLog(Memo,AddTime)Values('" + memo.Replace("'", "''") + "',getdate())";
            THRDAL thrDal = new THRDAL();
            thrDal.ExecuteNonQuery(sqlCommandText);

            log4net.Config.XmlConfigurator.Configure(repository, fileInfo);
            return LogManager.GetLogger(repository.Name, name);
        }
    }
}
