/*
 * Adapts log4net loggers to ILog. GetLogger names each logger after a type, and every call passes
 * its arguments unchanged to the wrapped log4net logger, so levels, appenders and output are
 * whatever log4net has been configured with.
 */
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper
{
    /// <summary>
    /// Hands out loggers that write through log4net.
    /// </summary>
    public static class LogManager
    {
        public static ILog GetLogger(Type type)
        {
            // Each call builds a new wrapper, but log4net returns the same logger for the same
            // type.
            return new Log4NetLog(log4net.LogManager.GetLogger(type));
        }

        private class Log4NetLog : ILog
        {
            private readonly log4net.ILog log;

            public Log4NetLog(log4net.ILog log)
            {
                this.log = log;
            }

            public void Debug(object message) { log.Debug(message); }

            public void Info(object message) { log.Info(message); }

            public void Warn(object message) { log.Warn(message); }

            public void Warn(object message, Exception exception) { log.Warn(message, exception); }

            public void Error(object message) { log.Error(message); }

            public void Error(object message, Exception exception) { log.Error(message, exception); }
        }
    }
}
