/*
 * Maps Microsoft.Extensions.Logging levels to log4net levels, with the non-nullable overload
 * forwarding to the nullable one.
 */
using Microsoft.Extensions.Logging;
using log4net.Core;

namespace Quabevia.Licensing.Logging.Log4Net
{
    internal static class Log4NetExtensions
    {
        internal static Level ToLog4NetLevel(this LogLevel logLevel)
        {
            return ToLog4NetLevel((LogLevel?) logLevel);
        }

        internal static Level ToLog4NetLevel(this LogLevel? logLevel)
        {
            // Null maps to Info, and None maps to Off. A LogLevel value outside the listed members
            // matches no arm, so the switch expression throws SwitchExpressionException.
            return logLevel switch
            {
                LogLevel.Critical  => Level.Critical,
                LogLevel.Trace     => Level.Trace,
                LogLevel.Debug     => Level.Debug,
                LogLevel.Information     => Level.Info,
                LogLevel.Error     => Level.Error,
                LogLevel.Warning   => Level.Warn,
                LogLevel.None      => Level.Off,
                null               => Level.Info
            };
        }
    }
}
