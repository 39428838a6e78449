/*
 * Forwards log messages to the Android log at a matching priority. Any message whose priority
 * compares below the static Level, which all instances share, is dropped.
 */
using DORVIREN.MINDASuite.Core.Services;

namespace DORVIREN.MINDASuite.Core.Android.Services
{
	public class LogService : ILogService
	{
		public static LogPriority Level = LogPriority.Info;

		public void Write(LogPriority level, string area, string format, params string[] args)
		{
			// Formats first, so a format string with more placeholders than args throws
			// FormatException here.
			Write(level, area, string.Format(format, args));
		}

		public void Write(LogPriority level, string area, string message)
		{
		    if (level < Level)
		    {
		        return;
		    }

		    switch (level)
		    {
		        case LogPriority.Error:
		            global::Android.Util.Log.Error(area, message);
		            break;
		        case LogPriority.Warn:
		            global::Android.Util.Log.Warn(area, message);
		            break;
		        case LogPriority.Verbose:
		            global::Android.Util.Log.Verbose(area, message);
		            break;
		        case LogPriority.Debug:
		            global::Android.Util.Log.Debug(area, message);
		            break;
		        // Info, and any priority without its own case, goes to Log.Info.
		        default:
		            global::Android.Util.Log.Info(area, message);
		            break;
		    }
		}
	}
}
