using System.Data;

using FendeVel.Utilities.IO.Compression;

namespace ReleaseCMS.DEMO.Commands.Scripts;

/// <summary>
/// A recorded maintenance database: an HSQLDB-style <c>.script</c> text file, or a <c>.tgz</c> archive
/// holding the <c>.script</c> and the <c>.lobs</c> file of its engineering data. Each line of the
/// script is one command (CREATE, INSERT, ALTER, GRANT, SET) run into a DataSet.
/// </summary>
public class BSTO_Script
{
    public FileInfo File { get; }

    public BSTO_Script(FileInfo File) => this.File = File;

    /// <summary>Runs the script's lines into tables named as in the script (PUBLIC.FAULT → FAULT).</summary>
    public DataSet Read(IProgress<double> Progress = null, CancellationToken Cancel = default)
    {
        var extension = File.Extension.ToLowerInvariant();
        using var stream = extension == ".tgz"
            ? TarGZip.Open(File.FullName).First(e => e.Name.EndsWith(".script", StringComparison.OrdinalIgnoreCase)).Data
            : File.OpenRead();
        using var reader = new StreamReader(stream);

        var data = new DataSet(Path.GetFileNameWithoutExtension(File.Name));
        var tables = new Dictionary<string, DataTable>();
        while (reader.ReadLine() is { } line)
        {
            Cancel.ThrowIfCancellationRequested();
            if (line.IsNullOrWhiteSpace()) continue;
            BSTO_SriptCommand.Create(line).Execute(data, tables, extension);
            Progress?.Report((double)stream.Position / stream.Length);
        }
        return data;
    }
}
