/*
 * Keeps the progress of one update as a set of keys in one section of an INI file, and moves it
 * between that file and memory. Read loads every key through the static parsers ToUpdateStatus and
 * ToDateTime. Write saves every key, and each property setter saves its own key at once while
 * EnableAutoWrite is true. Dates are stored as fourteen digits in DATE_TIME_FORMAT, and a default
 * DateTime is stored as an empty value, which ToDateTime turns back into the default. The
 * constructor reads nothing, so a new instance holds defaults until Read is called.
 */
using System;
using VnlUtilsNET;

namespace SelfUpdaterLib
{
    public class Update
    {
        //
        //  Members
        //

        public static readonly string DOWNLOADED = "Downloaded";
        public static readonly string DOWNLOADED_DATE = "DownloadedDate";
        public static readonly string INSTALLED = "Installed";
        public static readonly string INSTALLED_DATE = "InstalledDate";
        public static readonly string INSTALL_STEP = "InstallStep";
        public static readonly string INSTALL_COUNT = "InstallCount";
        public static readonly string LAST_ERROR = "LastError";
        public static readonly string PID_FILE = "PidFile";
        public static readonly string LOG_FILE = "LogFile";
        public static readonly string LOG_UPLOADED = "LogUploaded";
        public static readonly string LOG_UPLOADED_DATE = "LogUploadedDate";
        /// <summary>
        /// The layout is fourteen digits with the year first. ToDateTime reads values back by fixed
        /// character positions in this layout, so changing the format means changing ToDateTime
        /// too.
        /// </summary>
        public static readonly string DATE_TIME_FORMAT = "yyyyMMddHHmmss";
        /// <summary>
        /// Statuses are stored by their ToString name. ToUpdateStatus maps those names back
        /// case-insensitively, also accepts y, n and f, and turns anything else into Undefined.
        /// </summary>
        public enum UpdateStatus
        {
            Yes, No, Failed, InProgress, Undefined
        };

        /// <summary>
        /// When true, every setter writes its key to the file immediately. Set it to false to
        /// change several values in memory and then save them together with Write.
        /// </summary>
        private bool enableAutoWrite = true;
        private string section;
        private string iniFile;
        /// <summary>
        /// Until Read or a setter changes them, status fields start as No, dates as the default
        /// DateTime (year 1), numbers as 0 and strings as null.
        /// </summary>
        private UpdateStatus downloaded = UpdateStatus.No;
        private DateTime downloadedDate;
        private UpdateStatus installed = UpdateStatus.No;
        private DateTime installedDate;
        private int installStep;
        private int installCount;
        private string lastError;
        private string pidFile;
        private string logFile;
        private UpdateStatus logFileUploaded = UpdateStatus.No;
        private DateTime logFileUploadedDate;

        //
        //  Constructors
        //

        public Update(string section, string iniFile)
        {
            // Section and file fix where every later read and write goes. Nothing is loaded here,
            // so call Read to pick up stored values.
            this.section = section;
            this.iniFile = iniFile;
        }

        //
        //  Public Properties
        //

        public string Section
        {
            get
            {
                return section;
            }
        }
        public bool EnableAutoWrite
        {
            get
            {
                return enableAutoWrite;
            }
            set
            {
                enableAutoWrite = value;
            }
        }
        public UpdateStatus Downloaded
        {
            get
            {
                return downloaded;
            }
            set
            {
                downloaded = value;
                if (enableAutoWrite)
                {
                    // The enum name is written, for example InProgress, which ToUpdateStatus reads
                    // back to the same status after lowercasing.
                    IniUtils.WriteValue(section, DOWNLOADED, downloaded.ToString(), iniFile);
                }
            }
        }
        public DateTime DownloadedDate
        {
            get
            {
                return downloadedDate;
            }
            set
            {
                downloadedDate = value;
                if (enableAutoWrite)
                {
                    // Year 1 marks the default DateTime, meaning no date. It is saved as an empty
                    // value so that ToDateTime in Read falls back to the default again. The other
                    // date setters and Write follow the same rule.
                    if (downloadedDate.Year != 1)
                    {
                        IniUtils.WriteValue(section, DOWNLOADED_DATE, downloadedDate.ToString(DATE_TIME_FORMAT), iniFile);
                    }
                    else
                    {
                        IniUtils.WriteValue(section, DOWNLOADED_DATE, "", iniFile);
                    }
                }
            }
        }
        public UpdateStatus Installed
        {
            get
            {
                return installed;
            }
            set
            {
                installed = value;
                if (enableAutoWrite)
                {
                    IniUtils.WriteValue(section, INSTALLED, installed.ToString(), iniFile);
                }
            }
        }
        public DateTime InstalledDate
        {
            get
            {
                return installedDate;
            }
            set
            {
                installedDate = value;
                if (enableAutoWrite)
                {
                    if (installedDate.Year != 1)
                    {
                        IniUtils.WriteValue(section, INSTALLED_DATE, installedDate.ToString(DATE_TIME_FORMAT), iniFile);
                    }
                    else
                    {
                        IniUtils.WriteValue(section, INSTALLED_DATE, "", iniFile);
                    }
                }
            }
        }
        public int InstallStep
        {
            get
            {
                return installStep;
            }
            set
            {
                installStep = value;
                if (enableAutoWrite)
                {
                    IniUtils.WriteValue(section, INSTALL_STEP, installStep.ToString(), iniFile);
                }
            }
        }
        public int InstallCount
        {
            get
            {
                return installCount;
            }
            set
            {
                installCount = value;
                if (enableAutoWrite)
                {
                    IniUtils.WriteValue(section, INSTALL_COUNT, installCount.ToString(), iniFile);
                }
            }
        }
        public string LastError
        {
            get
            {
                return lastError;
            }
            set
            {
                lastError = value;
                if (enableAutoWrite)
                {
                    IniUtils.WriteValue(section, LAST_ERROR, lastError, iniFile);
                }
            }
        }
        public string PidFile
        {
            get
            {
                return pidFile;
            }
            set
            {
                pidFile = value;
                if (enableAutoWrite)
                {
                    IniUtils.WriteValue(section, PID_FILE, pidFile, iniFile);
                }
            }
        }
        public UpdateStatus LogFileUploaded
        {
            get
            {
                return logFileUploaded;
            }
            set
            {
                logFileUploaded = value;
                if (enableAutoWrite)
                {
                    IniUtils.WriteValue(section, LOG_UPLOADED, logFileUploaded.ToString(), iniFile);
                }
            }
        }
        public DateTime LogFileUploadedDate
        {
            get
            {
                return logFileUploadedDate;
            }
            set
            {
                logFileUploadedDate = value;
                if (enableAutoWrite)
                {
                    if (logFileUploadedDate.Year != 1)
                    {
                        IniUtils.WriteValue(section, LOG_UPLOADED_DATE, logFileUploadedDate.ToString(DATE_TIME_FORMAT), iniFile);
                    }
                    else
                    {
                        IniUtils.WriteValue(section, LOG_UPLOADED_DATE, "", iniFile);
                    }
                }
            }
        }
        public string LogFile
        {
            get
            {
                return logFile;
            }
            set
            {
                logFile = value;
                if (enableAutoWrite)
                {
                    IniUtils.WriteValue(section, LOG_FILE, logFile, iniFile);
                }
            }
        }

        //
        //  Public Methods
        //

        public void Read()
        {
            // Fields are assigned directly rather than through the setters, so reading never
            // writes anything back to the file, even with EnableAutoWrite on.
            downloaded = ToUpdateStatus(IniUtils.ReadValue(section, DOWNLOADED, iniFile));
            downloadedDate = ToDateTime(IniUtils.ReadValue(section, DOWNLOADED_DATE, iniFile));

            installed = ToUpdateStatus(IniUtils.ReadValue(section, INSTALLED, iniFile));
            installedDate = ToDateTime(IniUtils.ReadValue(section, INSTALLED_DATE, iniFile));

            // Resetting first means an empty, non-numeric or out-of-range value leaves 0.
            // Convert.ToInt32 throws on the latter two, and the exception is swallowed.
            installStep = 0;
            string str = IniUtils.ReadValue(section, INSTALL_STEP, iniFile);
            if (str.Length > 0)
            {
                try
                {
                    installStep = Convert.ToInt32(str);
                }
                catch (Exception)
                {
                }
            }

            // Uses the same fallback to 0 as InstallStep when the stored text cannot be parsed.
            installCount = 0;
            str = IniUtils.ReadValue(section, INSTALL_COUNT, iniFile);
            if (str.Length > 0)
            {
                try
                {
                    installCount = Convert.ToInt32(str);
                }
                catch (Exception)
                {
                }
            }

            // Strings are kept exactly as read, with no parsing or defaulting.
            lastError = IniUtils.ReadValue(section, LAST_ERROR, iniFile);
            pidFile = IniUtils.ReadValue(section, PID_FILE, iniFile);
            logFile = IniUtils.ReadValue(section, LOG_FILE, iniFile);

            logFileUploaded = ToUpdateStatus(IniUtils.ReadValue(section, LOG_UPLOADED, iniFile));
            logFileUploadedDate = ToDateTime(IniUtils.ReadValue(section, LOG_UPLOADED_DATE, iniFile));
        }

        /// <summary>
        /// Saves every key of the section whatever EnableAutoWrite is, matching Read key for key so
        /// that a Write followed by a Read restores the same values. UpdateList.Add uses it to
        /// store a newly added update.
        /// </summary>
        public void Write()
        {
            IniUtils.WriteValue(section, DOWNLOADED, downloaded.ToString(), iniFile);
            if (downloadedDate.Year != 1)
            {
                IniUtils.WriteValue(section, DOWNLOADED_DATE, downloadedDate.ToString(DATE_TIME_FORMAT), iniFile);
            }
            else
            {
                IniUtils.WriteValue(section, DOWNLOADED_DATE, "", iniFile);
            }

            IniUtils.WriteValue(section, INSTALLED, installed.ToString(), iniFile);
            if (installedDate.Year != 1)
            {
                IniUtils.WriteValue(section, INSTALLED_DATE, installedDate.ToString(DATE_TIME_FORMAT), iniFile);
            }
            else
            {
                IniUtils.WriteValue(section, INSTALLED_DATE, "", iniFile);
            }
            IniUtils.WriteValue(section, INSTALL_STEP, installStep.ToString(), iniFile);
            IniUtils.WriteValue(section, INSTALL_COUNT, installCount.ToString(), iniFile);
            IniUtils.WriteValue(section, LAST_ERROR, lastError, iniFile);
            IniUtils.WriteValue(section, PID_FILE, pidFile, iniFile);
            IniUtils.WriteValue(section, LOG_FILE, logFile, iniFile);

            IniUtils.WriteValue(section, LOG_UPLOADED, logFileUploaded.ToString(), iniFile);
            if (logFileUploadedDate.Year != 1)
            {
                IniUtils.WriteValue(section, LOG_UPLOADED_DATE, logFileUploadedDate.ToString(DATE_TIME_FORMAT), iniFile);
            }
            else
            {
                IniUtils.WriteValue(section, LOG_UPLOADED_DATE, "", iniFile);
            }
        }

        //
        //  Static Methods
        //

        public static UpdateStatus ToUpdateStatus(string str)
        {
            // Lowercasing makes the match case-insensitive, so stored text such as Failed or
            // FAILED both give Failed.
            str = str.ToLower();

            if (str == "yes" || str == "y")
            {
                return UpdateStatus.Yes;
            }
            else if (str == "no" || str == "n")
            {
                return UpdateStatus.No;
            }
            else if (str == "failed" || str == "f")
            {
                return UpdateStatus.Failed;
            }
            else if (str == "inprogress")
            {
                return UpdateStatus.InProgress;
            }
            else
            {
                // This branch covers the stored name Undefined itself as well as empty or
                // unrecognised text.
                return UpdateStatus.Undefined;
            }
        }

        /// <summary>
        /// Parses the DATE_TIME_FORMAT layout by fixed positions: characters 0 to 3 are the year,
        /// followed by two each for month, day, hour, minute and second. Any characters after the
        /// fourteenth are ignored.
        /// </summary>
        public static DateTime ToDateTime(string str)
        {
            try
            {
                int year = Convert.ToInt32(str.Substring(0, 4));
                int month = Convert.ToInt32(str.Substring(4, 2));
                int day = Convert.ToInt32(str.Substring(6, 2));
                int hour = Convert.ToInt32(str.Substring(8, 2));
                int minute = Convert.ToInt32(str.Substring(10, 2));
                int second = Convert.ToInt32(str.Substring(12, 2));
                return new DateTime(year, month, day, hour, minute, second);
            }
            catch
            {
                // All failures end here. A string shorter than fourteen characters makes Substring
                // throw, non-digits make Convert.ToInt32 throw, and an impossible value such as
                // month 13 makes the DateTime constructor throw. Each returns the default
                // DateTime, whose Year is 1, which the setters and Write treat as no date.
                return new DateTime();
            }
        }
    }
}
