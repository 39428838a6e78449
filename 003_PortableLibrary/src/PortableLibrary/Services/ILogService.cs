/*
 * Defines log levels and a logging contract taking a level, an area tag and a message or format
 * with arguments.
 */
namespace DORVIREN.MINDASuite.Core.Services
{
    /// <summary>
    /// Values 2 to 7 follow the numbering of Android's Log priority constants.
    /// </summary>
    public enum LogPriority
    {
        Verbose = 2,
        Debug = 3,
        Info = 4,
        Warn = 5,
        Error = 6,
        Assert = 7,
    }

    public interface ILogService
    {
        void Write(LogPriority level, string area, string format, params string[] args);
        void Write(LogPriority level, string area, string str);
    }
}
