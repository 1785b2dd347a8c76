using System.Text;

namespace ReleaseCMS.Tests;

/// <summary>
/// Writes small ARINC 717 test inputs into a temp folder: a TAB .cfg catalogue and a recording of
/// subframes of WordsInSubframe little-endian words (sync word in word 0, data in the low 12 bits).
/// </summary>
internal static class ContainerFixture
{
    /// <summary>Sync words of subframes 1..4</summary>
    public static readonly ushort[] SyncWords = [0x0247, 0x05B8, 0x0A47, 0x0DB8];

    /// <summary>A new empty folder under the temp folder</summary>
    public static string NewFolder()
    {
        var path = Path.Combine(Path.GetTempPath(), "ReleaseCMS.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>
    /// One catalogue row (columns 0..15 of the .cfg format); Words are 1-based ("3", "7,8" or "9(2)"),
    /// Plot is "c=#RRGGBB, min=X, max=Y"
    /// </summary>
    public static string Row(int Id, int Group, string Type, string NameRus, string NameEng, bool Signed, string Subframes,
        int Lsb, int Bits, string Words, string Resolution = "1", string Unit = "", string Plot = "", string Mark = "") =>
        string.Join('\t', Id, Group, Type, NameRus, "Комментарий " + NameRus, NameEng, "Comment " + NameEng,
            Signed ? "S" : "U", Subframes, Lsb, Bits, Words, Resolution, Unit, Plot, Mark);

    /// <summary>Writes a .cfg catalogue: options line, group names (Russian, English), a header line, the rows</summary>
    public static string WriteCatalogue(string Path, int WordsInSubframe, string[] GroupsRus, string[] GroupsEng, params string[] Rows)
    {
        var lines = new List<string>
        {
            $"WordsInSubframe={WordsInSubframe},Comment=test",
            "GroupNames=" + string.Join(',', GroupsRus),
            "GroupNamesEng=" + string.Join(',', GroupsEng),
            "ID\tGroup\tType\tNameRus\tCommentRus\tNameEng\tCommentEng\tSign\tSubframes\tLSB\tBits\tWords\tResolution\tUnit",
        };
        lines.AddRange(Rows);
        File.WriteAllLines(Path, lines, Encoding.UTF8);
        return Path;
    }

    /// <summary>
    /// Writes SubframesCount subframes (subframe i has sync word i % 4); Word(i, w) gives word w (w >= 1) of
    /// subframe i, of which the low 12 bits are kept. RoseWords, if given, are two words written before each subframe.
    /// </summary>
    public static string WriteRecording(string Path, int WordsInSubframe, int SubframesCount, Func<int, int, int> Word, ushort[] RoseWords = null)
    {
        using var writer = new BinaryWriter(File.Create(Path));
        for (var i = 0; i < SubframesCount; i++)
        {
            if (RoseWords is not null) foreach (var w in RoseWords) writer.Write(w);
            writer.Write(SyncWords[i % 4]);
            for (var w = 1; w < WordsInSubframe; w++)
                writer.Write((ushort)(Word(i, w) & 0xFFF));
        }
        return Path;
    }
}
