/*
 * Static logging front end: each Verbose, Info and Error overload passes a priority, an area tag
 * and the text to an ILogService. Once an IoC container is set, the service comes from the
 * container; until then it is whatever SetService stored, and if that is null the message is
 * dropped silently. The formatted overloads turn every argument into a string first, writing null
 * as "null", and then hand the format and arguments to the service.
 */
using System;
using System.Linq;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Services;

namespace DORVIREN.MINDASuite.Core.Utilities
{
    public class LogHelper
    {
        private static ILogService _service;

        /// <summary>
        /// Used only while no IoC container is set; once one is, the container's service is used
        /// instead.
        /// </summary>
        public static void SetService(ILogService service)
        {
            _service = service;
        }

        public static void Verbose(string area, string message)
        {
            Log(LogPriority.Verbose, area, message);
        }

        public static void Verbose(string area, string messageFormat, params object[] args)
        {
            Log(LogPriority.Verbose, area, messageFormat, args);
        }

        public static void Info(string area, string message)
        {
            Log(LogPriority.Info, area, message);
        }

        public static void Info(string area, string messageFormat, params object[] args)
        {
            Log(LogPriority.Info, area, messageFormat, args);
        }

        public static void Error(string area, string message)
        {
            Log(LogPriority.Error, area, message);
        }

        public static void Error(string area, string messageFormat, params object[] args)
        {
            Log(LogPriority.Error, area, messageFormat, args);
        }

        public static void Error(string area, Exception exception)
        {
            // A null exception is logged as the text "null".
            Log(LogPriority.Error, area, exception?.ToString() ?? "null");
        }

        private static ILogService GetLogService()
        {
            var logService = IoC.ContainerSet() ? IoC.Get<ILogService>() : _service;

            // When a container is present, a missing registration throws instead of dropping the
            // message silently.
            if (IoC.ContainerSet() && logService == null) throw new Exception("Could not resolve ILogService implementation");
            return logService;
        }

        private static void Log(LogPriority priority, string area, string message)
        {
            ILogService logger = GetLogService();
            if (logger != null)
                logger.Write(priority, area, message);
        }

        private static void Log(LogPriority priority, string area, string messageFormat, object[] args)
        {
            ILogService logger = GetLogService();
            if (logger != null)
                GetLogService().Write(priority, area, messageFormat, args.Select(a => a != null ? a.ToString() : "null").ToArray());
        }
    }
}
