/*
 * Tests how per-revision update records are kept in an INI file. Each test works on its own
 * temporary file under a new GUID name, and Dispose deletes it afterwards. The tests check that
 * property setters write their key at once unless EnableAutoWrite is false, in which case Write
 * stores them. They also check that UpdateList keeps file order and that Add persists, that
 * GetUpdate gives null for an unknown revision, how SetLogLevel reads "Boot Control", and how
 * status and date strings parse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelfUpdaterLib;
using VnlUtilsNET;
using Xunit;
using static SelfUpdaterLib.Update;

namespace SelfUpdaterLib.Tests
{
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets a fresh path and no
        /// test sees another's file.
        /// </summary>
        private readonly string ini = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");

        public void Dispose()
        {
            File.Delete(ini);
        }

        /// <summary>
        /// Every property gets a value other than its default, and each date has distinct fields,
        /// so a key that is dropped, swapped or misformatted fails AssertAllRead.
        /// </summary>
        private static void SetAll(Update u)
        {
            u.Downloaded = UpdateStatus.Yes;
            u.DownloadedDate = new DateTime(2024, 3, 5, 14, 7, 9);
            u.Installed = UpdateStatus.Failed;
            u.InstalledDate = new DateTime(2024, 3, 6, 1, 2, 3);
            u.InstallStep = 4;
            u.InstallCount = 2;
            u.LastError = "disk full";
            u.PidFile = "updater.pid";
            u.LogFile = "update.log";
            u.LogFileUploaded = UpdateStatus.InProgress;
            u.LogFileUploadedDate = new DateTime(2024, 3, 7, 23, 59, 58);
        }

        private void AssertAllRead(string section)
        {
            // A new Update on the same section holds none of the set values, so they can only come
            // from the file.
            Update u = new Update(section, ini);
            u.Read();
            Assert.Equal(UpdateStatus.Yes, u.Downloaded);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9), u.DownloadedDate);
            Assert.Equal(UpdateStatus.Failed, u.Installed);
            Assert.Equal(new DateTime(2024, 3, 6, 1, 2, 3), u.InstalledDate);
            Assert.Equal(4, u.InstallStep);
            Assert.Equal(2, u.InstallCount);
            Assert.Equal("disk full", u.LastError);
            Assert.Equal("updater.pid", u.PidFile);
            Assert.Equal("update.log", u.LogFile);
            Assert.Equal(UpdateStatus.InProgress, u.LogFileUploaded);
            Assert.Equal(new DateTime(2024, 3, 7, 23, 59, 58), u.LogFileUploadedDate);
        }

        [Fact]
        public void SettersWriteEachKeyAtOnce()
        {
            SetAll(new Update("r1", ini));
            AssertAllRead("r1");
        }

        [Fact]
        public void WithoutAutoWriteNothingIsWrittenUntilWrite()
        {
            // The file holds just the header, so the exact text compare after SetAll proves no
            // setter wrote anything.
            File.WriteAllText(ini, "[r1]\n");
            Update u = new Update("r1", ini) { EnableAutoWrite = false };
            SetAll(u);
            Assert.Equal("[r1]\n", File.ReadAllText(ini));

            u.Write();
            AssertAllRead("r1");
        }

        [Fact]
        public void UpdateListLoadsSectionsInFileOrderAndAddWrites()
        {
            // The sections are not in name order (r2, r1, r3), so the expected order shows the
            // list follows the file rather than sorting.
            File.WriteAllText(ini, "[r2]\nInstalled=Yes\n[r1]\nInstalled=No\n[r3]\nInstallStep=7\n");
            UpdateList list = new UpdateList(ini);

            Assert.Equal(3, list.Count);
            Assert.Equal(UpdateStatus.Yes, list[0].Installed);
            Assert.Equal(7, list[2].InstallStep);
            List<string> sections = new List<string>();
            foreach (Update u in list)
            {
                sections.Add(u.Section);
            }
            Assert.Equal(new[] { "r2", "r1", "r3" }, sections);

            // The initializer turns off EnableAutoWrite before setting InstallCount, so the 5 seen
            // after reloading must have been written by Add.
            Update added = new Update("r4", ini) { EnableAutoWrite = false, InstallCount = 5 };
            list.Add(added);
            Assert.Same(added, list[3]);
            UpdateList reloaded = new UpdateList(ini);
            Assert.Equal("r4", reloaded[3].Section);
            Assert.Equal(5, reloaded[3].InstallCount);
        }

        [Fact]
        public void GetUpdateFindsTheRevisionOrGivesNull()
        {
            File.WriteAllText(ini, "[r1]\nInstallStep=1\n[r2]\nInstallStep=2\n");

            Assert.Equal(2, UpdateList.GetUpdate("r2", ini).InstallStep);
            Assert.Null(UpdateList.GetUpdate("r9", ini));
        }

        [Theory]
        [InlineData("", LogLevel.ERROR | LogLevel.WARNING | LogLevel.INFO)]
        [InlineData("EnableDebug=YeS\n", LogLevel.ERROR | LogLevel.WARNING | LogLevel.INFO | LogLevel.DEBUG)]
        public void SetLogLevelAddsDebugOnlyWhenEnabled(string bootControl, LogLevel expected)
        {
            File.WriteAllText(ini, "[Boot Control]\n" + bootControl);
            // Level starts as DEBUG alone, and the expected values show SetLogLevel replaces it.
            // An empty section gives ERROR|WARNING|INFO, and EnableDebug=YeS, in any case, adds
            // DEBUG.
            LogFile log = new LogFile { Level = LogLevel.DEBUG };

            UpdateUtils.SetLogLevel(log, ini);

            Assert.Equal(expected, log.Level);
        }

        [Theory]
        [InlineData("Y", UpdateStatus.Yes)]
        [InlineData("YES", UpdateStatus.Yes)]
        [InlineData("n", UpdateStatus.No)]
        [InlineData("No", UpdateStatus.No)]
        [InlineData("f", UpdateStatus.Failed)]
        [InlineData("FAILED", UpdateStatus.Failed)]
        [InlineData("inProgress", UpdateStatus.InProgress)]
        [InlineData("", UpdateStatus.Undefined)]
        public void ToUpdateStatusParsesNamesAndShortForms(string value, UpdateStatus expected)
        {
            // Full names and first letters are accepted in any case; an empty string gives
            // Undefined.
            Assert.Equal(expected, ToUpdateStatus(value));
        }

        [Fact]
        public void ToDateTimeParsesFourteenDigitsElseGivesTheDefaultStoredAsEmpty()
        {
            Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9), ToDateTime("20240305140709"));
            Assert.Equal(new DateTime(), ToDateTime(""));
            // Month 13 makes this 14-digit yyyyMMddHHmmss string invalid, so it also yields the
            // default DateTime.
            Assert.Equal(new DateTime(), ToDateTime("20241305140709"));

            Update u = new Update("r1", ini);
            u.InstalledDate = ToDateTime("");
            // The default date is stored as an empty value, and reading it back gives the default
            // again.
            Assert.Contains("InstalledDate=", File.ReadAllLines(ini));
            u.Read();
            Assert.Equal(new DateTime(), u.InstalledDate);
        }

        [Fact]
        public void NonNumericInstallStepReadsAsZero()
        {
            File.WriteAllText(ini, "[r1]\nInstallStep=abc\nInstallCount=3\n");
            // InstallStep is set to 5 before Read, so the 0 afterwards shows that unparsable text
            // reads as zero instead of keeping the old value.
            Update u = new Update("r1", ini) { EnableAutoWrite = false, InstallStep = 5 };

            u.Read();

            Assert.Equal(0, u.InstallStep);
            Assert.Equal(3, u.InstallCount);
        }

        [Fact]
        public void MissingFileGivesEmptyUpdateList()
        {
            // The temporary path was never created, so the list loads from a missing file.
            Assert.Equal(0, new UpdateList(ini).Count);
        }
    }
}
