using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace DORVIREN.MINDASuite.Core.Utilities
{
    /// <summary>
    /// Times the block it wraps (using) and logs the elapsed time when disposed.
    /// </summary>
    public sealed class LoggingStopwatch : IDisposable
    {
        private readonly string _name;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public LoggingStopwatch([CallerMemberName] string name = "")
        {
            _name = name;
        }

        public void Dispose()
        {
            _stopwatch.Stop();
            LogHelper.Verbose("LoggingStopwatch", "{0} took {1} ms", _name, _stopwatch.ElapsedMilliseconds);
        }
    }
}
