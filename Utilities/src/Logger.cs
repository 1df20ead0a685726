/*
 * Wraps one NLog logger that writes every level from Trace up to a text file in the per-user data
 * folder from ApplicationInfo. The constructor builds a fresh configuration, attaches a single
 * file target, installs it process-wide and only then fetches the named logger. Each public method
 * forwards its message, format arguments or exception unchanged to that logger.
 */
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Utilities
{
    public class Logger : ILogger
    {
        #region Private Fields

        /// <summary>
        /// Fetched after the configuration is installed, so its events go through the file rule.
        /// </summary>
        private readonly NLog.Logger _innerLogger;

        private const string LoggerName = "UploaderLog";
        private const string LogFileName = "UploaderLog.txt";

        #endregion

        #region Public Constructor

        /// <summary>
        /// Assigning LogManager.Configuration replaces the whole process's NLog setup, so each new
        /// Logger discards any configuration installed before it.
        /// </summary>
        public Logger()
        {
            var configuration = new LoggingConfiguration();
            var applicationInfo = new ApplicationInfo();

            SetUpLoggerTarget(configuration, applicationInfo);

            LogManager.Configuration = configuration;
            _innerLogger = LogManager.GetLogger(LoggerName);
        }

        private void SetUpLoggerTarget(LoggingConfiguration config, ApplicationInfo applicationInfo)
        {
            var fileTarget = CreateFileLoggerTarget(applicationInfo, LogFileName);

            config.AddTarget(LoggerName, fileTarget);

            // The rule's name pattern is the literal logger name, so only loggers fetched under
            // that name reach the file; Trace as the minimum level lets every level through.
            config.LoggingRules.Add(new LoggingRule(LoggerName, LogLevel.Trace, fileTarget));
        }

        private FileTarget CreateFileLoggerTarget(IApplicationInfo applicationInfo, string filename)
        {
            // The path joins the data folder and file name with a backslash, and getting that
            // folder also creates it. The layout writes the uppercase level, long date and
            // message, and, only for events carrying an exception, adds that exception's message
            // and type name on new lines.
            var target = new FileTarget
            {
                FileName = string.Format(@"{0}\{1}", applicationInfo.GetJallenexAppDataPath(), filename),
                Layout = "[${level:uppercase=true}] [${longdate}] ${message}${onexception:inner=${newline}${exception:format=message}${newline}${exception:format=type}}"
            };

            return target;
        }
        #endregion

        #region Public Methods

        public void Trace(string message)
        {
            _innerLogger.Trace(message);
        }

        /// <summary>
        /// args fill the placeholders in message using NLog's formatting.
        /// </summary>
        public void Trace(string message, params object[] args)
        {
            _innerLogger.Trace(message, args);
        }

        public void Trace(string message, System.Exception exception)
        {
            _innerLogger.Trace(message, exception);
        }

        public void Info(string message)
        {
            _innerLogger.Info(message);
        }

        public void Info(string message, params object[] args)
        {
            _innerLogger.Info(message, args);
        }

        public void Info(string message, System.Exception exception)
        {
            _innerLogger.Info(message, exception);
        }

        public void Debug(string message)
        {
            _innerLogger.Debug(message);
        }

        public void Debug(string message, params object[] args)
        {
            _innerLogger.Debug(message, args);
        }

        public void Debug(string message, System.Exception exception)
        {
            _innerLogger.Debug(message, exception);
        }

        public void Warn(string message)
        {
            _innerLogger.Warn(message);
        }

        public void Warn(string message, params object[] args)
        {
            _innerLogger.Warn(message, args);
        }

        public void Warn(string message, System.Exception exception)
        {
            _innerLogger.Warn(message, exception);
        }

        public void Error(string message)
        {
            _innerLogger.Error(message);
        }

        public void Error(string message, params object[] args)
        {
            _innerLogger.Error(message, args);
        }

        public void Error(string message, System.Exception exception)
        {
            _innerLogger.Error(message, exception);
        }

        public void Fatal(string message)
        {
            _innerLogger.Fatal(message);
        }

        public void Fatal(string message, params object[] args)
        {
            _innerLogger.Fatal(message, args);
        }

        public void Fatal(string message, System.Exception exception)
        {
            _innerLogger.Fatal(message, exception);
        }
        #endregion
    }
}
