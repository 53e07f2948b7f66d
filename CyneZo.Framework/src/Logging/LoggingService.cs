/*
 * Sends each log call to the registered loggers whose AcceptLevels contain the call's level. Short
 * and long method names (D/Debug, E/Error, I/Info, W/Warning, L/Log) all end in the same filter.
 * One shared instance comes from Unique, and loggers arrive through RegisterLogger, which
 * ServiceRepository.Register forwards to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneZo.Framework.Logging
{
    public class LoggingService
    {
        /// <summary>
        /// Created through Unique, which needs the single private constructor below.
        /// </summary>
        public static readonly LoggingService Instance = Unique.GetInstance<LoggingService>();

        /// <summary>
        /// Registered loggers in registration order; this class never removes one.
        /// </summary>
        private List<ILogger> loggers = new List<ILogger>();

        private LoggingService()
        {
        }

        public string ApplicationName
        {
            get;
            set;
        }

        [Obsolete("Use ServiceRepository.Register instead.")]
        public void RegisterLogger(ILogger logger)
        {
            // A logger is refused if it is null or if Contains finds an equal instance already
            // listed. Two separate loggers of one type therefore both register, unless the type
            // overrides Equals.
            if(logger == null)
                throw new NullReferenceException("Logger instance can not be null.");

            if(loggers.Contains(logger))
                throw new Exception(string.Format("A logger with type [{0}] exists already.", logger.GetType()));

            loggers.Add(logger);
        }

        /// <summary>
        /// D and Debug make the same call.
        /// </summary>
        public void D(string category, string formatmessage, params object[] args)
        {
            this.L(category, LogLevel.Debug, formatmessage, args);
        }

        public void Debug(string category, string formatmessage, params object[] args)
        {
            this.L(category, LogLevel.Debug, formatmessage, args);
        }

        /// <summary>
        /// Logs the full exception text, including the stack trace, as the only format argument,
        /// so braces in it are not read as a format.
        /// </summary>
        public void E(string category, Exception ex)
        {
            this.L(category, LogLevel.Error, "{0}", ex.ToString());
        }

        public void Error(string category, Exception ex)
        {
            this.L(category, LogLevel.Error, "{0}", ex.ToString());
        }

        public void E(string category, string format, params object[] args)
        {
            this.L(category, LogLevel.Error, format, args);
        }

        public void Error(string category, string format, params object[] args)
        {
            this.L(category, LogLevel.Error, format, args);
        }

        public void I(string category, string format, params object[] args)
        {
            this.L(category, LogLevel.Info, format, args);
        }

        public void Info(string category, string format, params object[] args)
        {
            this.L(category, LogLevel.Info, format, args);
        }

        public void L(string category, LogLevel level, string format, params object[] args)
        {
            // A logger takes the call only if every bit of level is set in its AcceptLevels:
            // accepting Error | Warning passes Warning but not Debug. If no logger matches,
            // nothing is written.
            var lgs = loggers.Where(x => (x.AcceptLevels & level) == level);
            if(lgs.Count() > 0)
                lgs.ForEach(x => x.WriteLog(category, level, format, args));
        }

        public void Log(string category, LogLevel level, string format, params object[] args)
        {
            // Behaves exactly like L.
            var lgs = loggers.Where(x => (x.AcceptLevels & level) == level);
            if(lgs.Count() > 0)
                lgs.ForEach(x => x.WriteLog(category, level, format, args));
        }

        public void Log(LogLevel level, string format, params object[] args)
        {
            // Uses ApplicationName as the category, which is null if it was never set.
            this.L(ApplicationName, level, format, args);
        }

        public void W(string category, Exception ex)
        {
            // Logs the full exception text for warnings, as E does for errors.
            this.L(category, LogLevel.Warning, "{0}", ex.ToString());
        }

        public void Warning(string category, Exception ex)
        {
            this.L(category, LogLevel.Warning, "{0}", ex.ToString());
        }

        public void W(string category, string format, params object[] args)
        {
            this.L(category, LogLevel.Warning, format, args);
        }

        public void Warning(string category, string format, params object[] args)
        {
            this.L(category, LogLevel.Warning, format, args);
        }
    }
}
