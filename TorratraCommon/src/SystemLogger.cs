/*
 * Sets up NLog in the static constructor, which runs on first use of the class and replaces
 * LogManager.Configuration with its own. The configuration sends Error and Fatal messages from
 * every logger to a size-archived text file in the errors folder under the machine-wide
 * application data folder. The per-level helpers take a logger name and a message. Exception
 * formats an exception's details and logs them at Fatal, and callers pass it the location text
 * that MemberLocation builds.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using NLog.Targets.Wrappers;

namespace Torratra.Common
{
    public static class SystemLogger
    {
        public static string LogDirectory { get; private set; }

        static SystemLogger()
        {
            LogDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                Path.Combine("CYMENEX", "errors"));

            _errorFile = Path.Combine(
                LogDirectory,
                string.Format("{0}.txt", "errors"));

            // NLog fills the {######} placeholder with a six-digit archive number, for example
            // errors_000001.txt.
            _archiveFileName = Path.Combine(
                LogDirectory,
                string.Format("{0}_{1}.txt", "errors", "{######}"));

            // The configuration is built here and assigned to LogManager.Configuration.
            LoggingConfiguration config = new LoggingConfiguration();
            Target errorTarget = BuildFileTarget();
            config.AddTarget("file", errorTarget);
            LoggingRule rule = BuildRule(errorTarget);
            config.LoggingRules.Add(rule);
            LogManager.Configuration = config;
        }

        private static LoggingRule BuildRule(Target target)
        {
            // "*" matches every logger name.
            LoggingRule errorRule = new LoggingRule("*", target);
            // Enables the Error and Fatal levels; Warn and the others are not matched by this
            // rule.
            errorRule.EnableLoggingForLevel(LogLevel.Error);
            errorRule.EnableLoggingForLevel(LogLevel.Fatal);
            return errorRule;
        }

        private static Target BuildFileTarget()
        {
            // Once the file is over 100000 bytes it is archived under the next sequence number.
            // KeepFileOpen false means the file is opened and closed on each write.
            FileTarget fileTarget = new FileTarget
            {
                Name = "File Target",
                FileName = _errorFile,
                Layout = Layout.FromString("${longdate} ${logger} ${message}"),
                ArchiveFileName = _archiveFileName,
                ArchiveAboveSize = 100000,
                ArchiveNumbering = ArchiveNumberingMode.Sequence,
                ConcurrentWrites = true,
                KeepFileOpen = false
            };
            // Writes go through a queue on a background thread. Once 500 messages are waiting,
            // further ones are discarded rather than making the caller wait.
            AsyncTargetWrapper asyncWrapper = new AsyncTargetWrapper
            {
                WrappedTarget = fileTarget,
                QueueLimit = 500,
                OverflowAction = AsyncTargetWrapperOverflowAction.Discard
            };

            return asyncWrapper;
        }
        public static string MemberLocation([CallerMemberName] string memberName = null, [CallerLineNumber] int lineNumber = 0)
        {
            return string.Format("{0} {1}", memberName, lineNumber);
        }
        public static string MemberMessage(string message, [CallerMemberName] string memberName = null, [CallerLineNumber] int lineNumber = 0)
        {
            return string.Format("{0} {1} {2}", memberName, lineNumber, message);
        }

        /// <summary>
        /// Under this configuration, Trace, Debug, Info and Warn messages match no rule and are not
        /// written.
        /// </summary>
        public static void Trace(string logger, string message)
        {
            Logger errorLog = LogManager.GetLogger(logger);
            errorLog.Trace(message);
        }
        public static void Debug(string logger, string message)
        {
            Logger errorLog = LogManager.GetLogger(logger);
            errorLog.Debug(message);
        }
        public static void Info(string logger, string message)
        {
            Logger errorLog = LogManager.GetLogger(logger);
            errorLog.Info(message);
        }
        public static void Warn(string logger, string message)
        {
            Logger errorLog = LogManager.GetLogger(logger);
            errorLog.Warn(message);
        }

        public static void Fatal(string logger, string message)
        {
            // Any exception raised while logging is discarded, so a logging failure doesn't reach
            // the caller.
            try
            {
                Logger errorLog = LogManager.GetLogger(logger);
                errorLog.Fatal(message);
            }
            catch (Exception)
            {
                // ignored
            }
        }
        public static void Error(string logger, string message)
        {
            Logger errorLog = LogManager.GetLogger(logger);
            errorLog.Error(message);
        }
        public static void Exception(string logger, string message, Exception ex)
        {
            // The inner exception is formatted through its ToString, so its type, message and
            // stack are included. A null inner exception formats as empty.
            string mess = string.Format("Exception: {0}\nLocation {1}\n Trace: {2} \nInnerException: {3}",
                ex.Message, message, ex.StackTrace, ex.InnerException);
            Fatal(logger, mess);
        }

        private static readonly string _errorFile;
        private static readonly string _archiveFileName;
    }
}
