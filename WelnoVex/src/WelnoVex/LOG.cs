/*
 * Routes logging through one log4net logger behind the static LOG methods, and bridges
 * System.Diagnostics trace output into it at Debug level. Setup configures log4net in code: unless
 * disabled, it adds a size-rolling file appender under the user's local app data and a memory
 * appender to the root logger, then sets the root level from a text setting. Setup should run once
 * before logging, since each call adds another pair of appenders and another trace listener.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace WelnoVex
{
    public class Log4NetTraceListener : System.Diagnostics.TraceListener
    {
        public Log4NetTraceListener() { }

        /// <summary>
        /// Write and WriteLine both log the whole text as one Debug entry, so the pieces of a line
        /// written in parts become separate entries.
        /// </summary>
        public override void Write(string message)
        {
            LOG.Debug(message);
        }

        public override void WriteLine(string message)
        {
            LOG.Debug(message);
        }
    }

    public static class LOG
    {
        /// <summary>
        /// The logger is named after LOG's own type, so all messages share one logger name.
        /// </summary>
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static void Setup(string enableLogging = "off")
        {
            // Null or "off" returns before any appender is added, so LOG calls produce no output
            // from this setup.
            if (enableLogging == null || enableLogging == "off")
                return;

            var hierarchy = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();
            var patternLayout = new log4net.Layout.PatternLayout
            {
                ConversionPattern = "%date [%thread] %-5level - %message%newline"
            };
            patternLayout.ActivateOptions();
            log4net.Appender.RollingFileAppender roller = new log4net.Appender.RollingFileAppender();
            // The log file is overwritten on each start instead of being appended to.
            roller.AppendToFile = false;
            roller.File = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\AppData\\Local\\Vasco\\log.txt";
            roller.Layout = patternLayout;
            // Size rolling keeps up to 5 backups of at most 1GB beside the current file, so about
            // 6GB on disk at most.
            roller.MaxSizeRollBackups = 5;
            roller.MaximumFileSize = "1GB";
            roller.RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Size;
            roller.StaticLogFileName = true;
            roller.ActivateOptions();
            hierarchy.Root.AddAppender(roller);
            // Trace output arrives at Debug, so it shows only when the level is Debug or All.
            Log4NetTraceListener t = new Log4NetTraceListener();
            System.Diagnostics.Trace.Listeners.Add(t);
            log4net.Appender.MemoryAppender memoryAppender = new log4net.Appender.MemoryAppender();
            memoryAppender.ActivateOptions();
            hierarchy.Root.AddAppender(memoryAppender);
            // Only these exact strings choose a level and anything else, for example "on", falls
            // back to Info; "Level.Critical" sits above Error, so Error and Warn messages are
            // dropped but Fatal ones kept.
            switch (enableLogging)
            {
                case "Level.All":
                    hierarchy.Root.Level = log4net.Core.Level.All;
                        break;
                case "Level.Critical":
                    hierarchy.Root.Level = log4net.Core.Level.Critical;
                    break;
                case "Level.Error":
                    hierarchy.Root.Level = log4net.Core.Level.Error;
                    break;
                case "Level.Debug":
                    hierarchy.Root.Level = log4net.Core.Level.Debug;
                    break;
                case "Level.Info":
                    hierarchy.Root.Level = log4net.Core.Level.Info;
                    break;
                default:
                    hierarchy.Root.Level = log4net.Core.Level.Info;
                    break;
            }
            // Marks the repository as configured so the appenders and level set in code take
            // effect.
            hierarchy.Configured = true;

        }

        public static void Info(Object message)
        {
            log.Info(message);
        }
        public static void Info(Object message, Exception exception)
        {
            log.Info(message, exception);
        }

        public static void Error(Object message)
        {
            log.Error(message);
        }
        public static void Error(Object message, Exception exception)
        {
            log.Error(message, exception);
        }

        public static void Debug(Object message)
        {
            log.Debug(message);
        }
        public static void Debug(Object message, Exception exception)
        {
            log.Debug(message, exception);
        }

        public static void Fatal(Object message)
        {
            log.Fatal(message);
        }
        public static void Fatal(Object message, Exception exception)
        {
            log.Fatal(message, exception);
        }

        public static void Warn(Object message)
        {
            log.Warn(message);
        }
        public static void Warn(Object message, Exception exception)
        {
            log.Warn(message, exception);
        }
    }
}
