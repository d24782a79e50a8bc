// Lists the updates in an INI file, marks one revision downloaded now, and prints the log level
// that the file's "Boot Control" section gives.
using System;
using SelfUpdaterLib;
using VnlUtilsNET;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <updates.ini> [revision]");
    return 2;
}
string iniFile = args[0];

foreach (Update update in new UpdateList(iniFile))
{
    Print(update);
}

if (args.Length > 1)
{
    Update update = UpdateList.GetUpdate(args[1], iniFile);
    if (update == null)
    {
        Console.WriteLine("No update has revision " + args[1]);
        return 1;
    }
    update.Downloaded = Update.UpdateStatus.Yes;
    update.DownloadedDate = DateTime.Now;
    Console.Write("Marked downloaded: ");
    Print(update);
}

LogFile log = new LogFile();
UpdateUtils.SetLogLevel(log, iniFile);
Console.WriteLine("Log level: " + log.Level);
return 0;

static void Print(Update u)
{
    Console.WriteLine("[{0}] Downloaded={1} DownloadedDate={2} Installed={3} InstallStep={4} InstallCount={5} LastError={6}",
        u.Section, u.Downloaded, u.DownloadedDate, u.Installed, u.InstallStep, u.InstallCount, u.LastError);
}
