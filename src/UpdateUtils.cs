/*
 * Sets a log's level from an INI file, replacing any earlier level: errors, warnings and info
 * always, plus debug when EnableDebug in the Boot Control section is yes in any letter case.
 */
using System;
using VnlUtilsNET;

namespace SelfUpdaterLib
{
    public class UpdateUtils
    {
        public static void SetLogLevel(LogFile Log, string urlIniFile)
        {
            Log.Level = LogLevel.ERROR | LogLevel.WARNING | LogLevel.INFO;

            string debug = IniUtils.ReadValue("Boot Control", "EnableDebug", urlIniFile);
            if (debug.ToLower().CompareTo("yes") == 0)
            {
                Log.Level = Log.Level | LogLevel.DEBUG;
            }
        }
    }
}
