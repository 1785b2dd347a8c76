using System.Formats.Tar;
using System.IO.Compression;
using System.Text;

using FendeVel.Utilities.Finder;
using FendeVel.Utilities.IO.Compression;

namespace ReleaseCMS.Tests;

public class UtilitiesTests
{
    // A .tgz holds the script and the .lobs file; LobsBlock picks the .lobs entry by its name
    // and reads its data after the archive is closed.
    [Fact]
    public void TarGZip_Open_gives_the_files_of_the_archive_readable_after_it_is_closed()
    {
        var path = Path.Combine(Path.GetTempPath(), $"utilities-{Guid.NewGuid():N}.tgz");
        try
        {
            using (var file = File.Create(path))
            using (var gzip = new GZipStream(file, CompressionLevel.Fastest))
            using (var tar = new TarWriter(gzip, TarEntryFormat.Pax))
            {
                tar.WriteEntry(new PaxTarEntry(TarEntryType.Directory, "Demo/"));
                foreach (var (name, text) in new[] { ("Demo/Demo.script", "CREATE SCHEMA PUBLIC"), ("Demo/Demo.LOBS", "lob bytes") })
                    tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(Encoding.ASCII.GetBytes(text)) });
            }

            var entries = TarGZip.Open(path);
            File.Delete(path);

            Assert.Equal(["Demo/Demo.script", "Demo/Demo.LOBS"], entries.Select(e => e.Name));
            var lobs = entries.First(e => e.Name.EndsWith(".lobs", StringComparison.InvariantCultureIgnoreCase));
            Assert.Equal(9, lobs.Data.Length);
            Assert.Equal("lob bytes", new StreamReader(lobs.Data).ReadToEnd());
        }
        finally
        {
            File.Delete(path);
        }
    }

    // The search: the search text is a regular expression matched inside the field, case
    // counting (callers upper-case both sides); text that is no valid expression is looked for as
    // it stands; a missing field matches nothing.
    [Fact]
    public void Regular_FindString_matches_inside_the_text()
    {
        Assert.True(Regular.FindString("A32", "A320-214"));
        Assert.True("^21-3.*".FindString("21-31-00"));
        Assert.False(Regular.FindString("a32", "A320-214"));
        Assert.True(Regular.FindString("C++(", "SYS C++( FAULT"));
        Assert.False(Regular.FindString("C++(", "SYS C FAULT"));
        Assert.False(Regular.FindString("A32", null));
    }
}
