using System.IO;

namespace FendeVel.Utilities.Extensions;

public static class FileInfoExtensions
{
    /// <summary>
    /// Whether another process holds the file, so it cannot be opened with no sharing
    /// at all. A file that does not exist is not locked.
    /// </summary>
    public static bool IsLocked(this FileInfo File)
    {
        File.Refresh();
        if (!File.Exists) return false;
        try
        {
            using var stream = File.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            return false;
        }
        catch (IOException)
        {
            return true;
        }
    }
}
