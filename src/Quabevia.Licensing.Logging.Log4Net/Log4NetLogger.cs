/*
 * Adapts one log4net logger to the Microsoft ILogger interface. Each instance looks up its log4net
 * logger once, by repository and name, and turns each enabled call into a log4net LoggingEvent.
 * Scopes carry no data: BeginScope returns a shared do-nothing disposable.
 */
using System;
using Microsoft.Extensions.Logging;
using log4net;
using log4net.Core;

namespace Quabevia.Licensing.Logging.Log4Net
{
    public class Log4NetLogger : Microsoft.Extensions.Logging.ILogger
    {
        private readonly log4net.Core.ILogger m_Log;

        public Log4NetLogger(string loggerRepository, string name)
        {
            m_Log = LogManager.GetLogger(loggerRepository, name).Logger;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return NullScope.Instance;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            // None is rejected before conversion, and the remaining check uses log4net's effective
            // level for this logger, so the root level set by the builder or by a config file
            // decides.
            return logLevel != LogLevel.None && m_Log.IsEnabledFor(logLevel.ToLog4NetLevel());
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }
            if (formatter == null)
            {
                throw new ArgumentNullException(nameof(formatter));
            }

            var message = formatter(state, exception);
            // A call with an empty message and no exception is dropped, while an exception alone
            // is still logged with an empty message.
            if (!string.IsNullOrEmpty(message) || exception != null)
            {
                var log4NetLevel = logLevel.ToLog4NetLevel();
                // The first argument is log4net's caller stack boundary type, which log4net uses
                // to find the calling frame when it builds location information.
                var loggingEvent = new LoggingEvent(typeof(Microsoft.Extensions.Logging.LoggerExtensions), m_Log.Repository, m_Log.Name, log4NetLevel, message, exception);
                m_Log.Log(loggingEvent);
            }
        }

        private class NullScope : IDisposable
        {
            public static NullScope Instance { get; } = new NullScope();

            private NullScope()
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
