// Stand-in for the maker's VnlUtilsNET library: only the log level that SelfUpdaterLib sets.
using System;

namespace VnlUtilsNET
{
    [Flags]
    public enum LogLevel
    {
        ERROR = 1,
        WARNING = 2,
        INFO = 4,
        DEBUG = 8
    }

    public class LogFile
    {
        public LogLevel Level { get; set; }
    }
}
