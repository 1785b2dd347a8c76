using System.Formats.Tar;
using System.IO;
using System.IO.Compression;

namespace FendeVel.Utilities.IO.Compression;

/// <summary>A file taken out of a .tar.gz (.tgz) archive.</summary>
public class TarGZipEntry
{
    /// <summary>The path inside the archive.</summary>
    public string Name { get; }

    /// <summary>The file's bytes, in memory, at position 0.</summary>
    public Stream Data { get; }

    public TarGZipEntry(string Name, Stream Data)
    {
        this.Name = Name;
        this.Data = Data;
    }
}

public static class TarGZip
{
    /// <summary>
    /// Reads every file of the archive into memory, in archive order; directories and links are
    /// left out. The archive is closed when this returns.
    /// </summary>
    public static TarGZipEntry[] Open(string FilePath)
    {
        using var file = File.OpenRead(FilePath);
        using var gzip = new GZipStream(file, CompressionMode.Decompress);
        using var tar = new TarReader(gzip);

        var entries = new List<TarGZipEntry>();
        while (tar.GetNextEntry() is { } entry)
        {
            if (entry.EntryType is not (TarEntryType.RegularFile or TarEntryType.V7RegularFile or TarEntryType.ContiguousFile))
                continue;

            var data = new MemoryStream();
            entry.DataStream?.CopyTo(data);
            data.Position = 0;
            entries.Add(new(entry.Name, data));
        }

        return entries.ToArray();
    }
}
