/*
 * Log priorities with explicit values 2 to 7, rising from Verbose to Assert.
 */
namespace DORVIREN.MINDASuite.Core.Utilities;

public enum LogPriority
{
    Verbose = 2,
    Debug = 3,
    Info = 4,
    Warn = 5,
    Error = 6,
    Assert = 7
}
