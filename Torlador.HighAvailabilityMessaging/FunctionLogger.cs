/*
 * Logs a call as name(a, b) at debug level, only when debug is enabled, writing null arguments as
 * the word null.
 */
using System;
using System.Linq;
using log4net;

namespace Torlador.HighAvailabilityMessaging
{
    public static class FunctionLogger
    {
        public static void Log(ILog log, string functionName, params object[] args)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("{0}({1})", functionName, string.Join(", ", args.Select(arg => arg == null ? "null" : arg.ToString())));
        }
    }
}
