using System.Diagnostics;
using System.IO;

using Microsoft.Win32;

using FendeVel.Utilities.WPF.Notifications;

namespace FendeVel.Utilities;

/// <summary>Programs of other makers that the product starts.</summary>
public static class ExternalPrograms
{
    public static ExternalProgramInfo AcrobatReaderInfo { get; } = new("Adobe Acrobat Reader", "Acrobat.exe", "AcroRd32.exe");

    /// <summary>
    /// Starts the program with the given command line. A program that is not installed (no file)
    /// is reported to the user, and null is returned.
    /// </summary>
    public static Process Execute(this FileInfo ExecFile, string Arguments)
    {
        if (ExecFile is not { Exists: true })
        {
            Notifier.Show("The program is not installed", NotifyType.Warning, ExecFile?.FullName);
            return null;
        }
        return Process.Start(new ProcessStartInfo(ExecFile.FullName, Arguments) { UseShellExecute = false });
    }
}

public class ExternalProgramInfo
{
    public string Name { get; }

    /// <summary>The executable's file names, in the order they are looked for.</summary>
    public IReadOnlyList<string> ExecFileNames { get; }

    public ExternalProgramInfo(string Name, params string[] ExecFileNames)
    {
        this.Name = Name;
        this.ExecFileNames = ExecFileNames;
    }

    /// <summary>
    /// The installed executable, found under Windows' "App Paths" registration (the user's, then the
    /// machine's); null when the program is not installed.
    /// </summary>
    public FileInfo GetExecFile()
    {
        foreach (var file_name in ExecFileNames)
            foreach (var root in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using var key = root.OpenSubKey($@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\{file_name}");
                if (key?.GetValue(null) is string path && File.Exists(path = path.Trim('"')))
                    return new FileInfo(path);
            }
        return null;
    }
}
