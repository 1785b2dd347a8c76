/*
 * Loads one block record and turns each row of a lob dictionary into a Lobs object, pairing it
 * with the primary-table row whose LOBID matches. When the script archive path exists on disk, the
 * .lobs entry of that tar.gz archive is read into 1024-byte chunks. Each row then gets bytes
 * copied from the chunk at its FILE_ADDRESS. Otherwise, or when that read throws, rows are built
 * without file data, and FileException records that the read failed.
 */
using System.Data;
using System.IO;

using MathCore.Annotations;

using FendeVel.Utilities.IO.Compression;

namespace ReleaseCMS.DEMO.Classes.Engineering_data.Lobs;

/// <summary>Блоки лобов</summary>
public class LobsBlock
{
    public Lobs[] Lobs_Value { get; }
    public int ParentFileRowCount { get; }
    public byte[] ParentFileSize { get; }
    public byte[] Data { get; }
    public bool FileException { get; }

    /// <summary>Блоки лобов</summary>
    /// <param name="Blocks">Строка данных таблицы блоков</param>
    /// <param name="lobs_dict">Словарь лобов</param>
    /// <param name="LobIds">Словарь лобов из первичной таблицы лобов</param>
    /// <param name="Script">Архив с файлом .lobs</param>
    public LobsBlock([NotNull] DataRow Blocks, Dictionary<int, DataRow> lobs_dict, Dictionary<byte[], DataRow> LobIds, string Script)
    {
        // A null row raises InvalidOperationException before any column is read.
        var Block = Blocks ?? throw new InvalidOperationException(nameof(Blocks));
        ParentFileRowCount = Block.Field<int>("BLOCKS");
        ParentFileSize = Block.Field<byte[]>("FILESIZE");
        Data = Block.Field<byte[]>("DATA");

        if (Script.IsNotNullOrEmpty() && File.Exists(Script))
        {
            try
            {
                // Blocks synchronously on the async read. If the archive has no .lobs entry,
                // the rows are loaded without file data.
                Lobs_Value = GetDataFromFileAsync(lobs_dict, LobIds, Script).Result;
            }
            catch (Exception)
            {
                FileException = true;
                Lobs_Value = GetData(lobs_dict, LobIds);
            }
        }
        else
            Lobs_Value = GetData(lobs_dict, LobIds);
    }

    [NotNull]
    private static Lobs[] GetData([NotNull] Dictionary<int, DataRow> lobs_dict, Dictionary<byte[], DataRow> LobIds)
    {
        var blocks_list = new List<Lobs>();
        foreach (var (id, row) in lobs_dict)
        {
            Lob Lob_Ids = null;

            // LOBID arrays are compared through their hex string form rather than by reference.
            // With no match, FirstOrDefault yields a default pair whose row is null, so the Lobs
            // is built without a Lob.
            if (LobIds.FirstOrDefault(v => v.Value.Field<byte[]>("LOBID").GetStringHexFromUlong() == row.Field<byte[]>("LOBID").GetStringHexFromUlong()) is var (_, dataRow) && dataRow != null)
                Lob_Ids = new Lob(dataRow);

            blocks_list.Add(
                new Lobs(row, Lob_Ids)
                );
        }

        return blocks_list.ToArray();
    }

    [ItemCanBeNull]
    private async Task<Lobs[]> GetDataFromFileAsync(Dictionary<int, DataRow> lobs_dict, Dictionary<byte[], DataRow> LobIds, string file_path)
    {
        var bloks_list = new List<Lobs>();
        var lobs = TarGZip
           .Open(file_path)
           .FirstOrDefault(e => e.Name.EndsWith(".lobs", StringComparison.InvariantCultureIgnoreCase));

        // An archive without a .lobs entry falls back to rows without file data.
        if (lobs is null)
            return GetData(lobs_dict, LobIds);

        var file_data = new List<byte[]>((int)(lobs.Data.Length / 1024));

        var buffer = new byte[1024];
        while (await lobs.Data.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false) > 0)
        {
            file_data.Add(buffer);
            // Allocating a new array after each add keeps every stored chunk from being
            // overwritten by the next read.
            buffer = new byte[1024];
        }

        foreach (var row in lobs_dict.Values)
        {
            try
            {
                // A row with no matching primary-table row is kept, but without data.
                if (LobIds.Values.FirstOrDefault(v => v.Field<byte[]>("LOBID").GetStringHexFromUlong() == row.Field<byte[]>("LOBID").GetStringHexFromUlong()) is not { } lob_ids_row)
                {
                    bloks_list.Add(new Lobs(row));
                    continue;
                }

                var Lob_Ids = new Lob(lob_ids_row);
                var size = Lob_Ids.Size;
                var block_data = new byte[size];
                // FILE_ADDRESS indexes the chunk list and is not a byte offset: address 3 copies
                // the first Size bytes of the fourth 1024-byte chunk. If Size is over 1024 or the
                // address is past the list, the copy throws inside the try, and that row is left
                // out of the result.
                var offset = row.Field<int>("FILE_ADDRESS");
                Array.Copy(file_data[offset], 0, block_data, 0, size);
                bloks_list.Add(new Lobs(row, Lob_Ids, block_data));
            }
            catch (Exception) { }
        }

        return bloks_list.ToArray();
    }
}
