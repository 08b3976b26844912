/*
 * Logging calls the code writes through, where warnings and errors may carry an exception;
 * LogManager supplies the implementation.
 */
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper
{
    public interface ILog
    {
        void Debug(object message);

        void Info(object message);

        void Warn(object message);

        void Warn(object message, Exception exception);

        void Error(object message);

        void Error(object message, Exception exception);
    }
}
