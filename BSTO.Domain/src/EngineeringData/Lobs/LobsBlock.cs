/*
 * Builds one block record from a DataRow and fills its Lobs collection from two row dictionaries.
 * When the script path names an existing file, the constructor waits on the async reader, which
 * opens the file with TarGZip, reads the first .lobs entry in 1024-byte chunks and slices each
 * row's bytes from the chunk at its FILE_ADDRESS. Any exception there sets FileException and falls
 * back to GetData, which builds each Lobs from its row alone. Each row is paired with its Lob by
 * comparing LOBID bytes as hex strings.
 */
using MathCore.Annotations;
using MathCore.EF7.Enities.Base;
using FendeVel.Utilities.IO.Compression;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BSTO.Domain.EngineeringData.Lobs
{
    /// <summary> Класс с данными об блоке</summary>
    public class LobsBlock : Entity
    {
        public string ScriptFileName { get; set; }
        /// <summary>Количество собственно отказов</summary>
        public int ParentFileRowCount { get; set; }

        /// <summary>Размер массива данных</summary>
        public byte[] ParentFileSize { get; set; } = System.Array.Empty<byte>();

        /// <summary>Сами данные</summary>
        public byte[] Data { get; set; } = System.Array.Empty<byte>();

        /// <summary>Коллекция объектов отказов</summary>
        public virtual ICollection<Lobs> Lobs_Value { get; set; } = new List<Lobs>();

        public bool FileException { get; set; } = false;

        public LobsBlock() { }
        /// <summary>Инициализация нового экземпляра класса <see cref="LobsBlock"/> 
        /// из элемента данных</summary>
        /// <param name="Blocks">Обрабатываемый элемент данных</param>
        /// <exception cref="InvalidOperationException">Если блок данных не определён при обработке</exception>
        /// <remarks>Метод перегружен и используется при обработке информации из файла</remarks> 
        public LobsBlock([NotNull] DataRow Blocks, Dictionary<int, DataRow> lobs_dict,
            Dictionary<byte[], DataRow> LobIds, string Script) : base()
        {
            // This runs before the null check on Blocks; a null Script gives a null name here.
            ScriptFileName = Path.GetFileNameWithoutExtension(Script);
            // A null row throws InvalidOperationException, with the parameter name as the message,
            // before any column is read.
            if (Blocks == null) throw new InvalidOperationException(nameof(Blocks));
            ParentFileRowCount = Blocks.Field<int>("BLOCKS");
            ParentFileSize = Blocks.Field<byte[]>("FILESIZE");
            Data = Blocks.Field<byte[]>("DATA");

            if (Script.IsNotNullOrEmpty() && System.IO.File.Exists(Script))
            {
                try
                {
                    // .Result blocks the constructor until the read finishes; a failure inside the
                    // task surfaces as an AggregateException, which the catch below takes.
                    Lobs_Value = GetDataFromFileAsync(lobs_dict, LobIds, Script).Result;
                }
                catch (Exception)
                {
                    // The flag records that the file read failed; the data then comes from the
                    // rows only, just as when no file exists.
                    FileException = true;
                    Lobs_Value = GetData(lobs_dict, LobIds);
                }
            }
            else
            {
                Lobs_Value = GetData(lobs_dict, LobIds);
            }
        }
        [NotNull]
        private static Lobs[] GetData([NotNull] Dictionary<int, DataRow> lobs_dict, Dictionary<byte[], DataRow> LobIds)
        {
            List<Lobs> lobs = new();
            // Each row in lobs_dict yields one Lobs, in dictionary order; the keys are ignored.
            foreach (var (_, row) in lobs_dict)
            {
                Lob? lob_ids_value = null;
                // A key lookup in LobIds would compare byte[] keys by reference, so the entries
                // are scanned and LOBID values are compared as hex strings. The first match wins.
                // With no match the default pair has a null Value, the pattern fails and the Lob
                // stays null.
                if (LobIds.FirstOrDefault(v => v.Value.Field<byte[]>("LOBID").
                    GetStringHexFromUlong() == row.Field<byte[]>("LOBID").
                    GetStringHexFromUlong()) is (_, { } lobdata))
                    lob_ids_value = new Lob(lobdata);

                lobs.Add(new Lobs(row, lob_ids_value));
            }
            return lobs.ToArray();
        }
        [ItemCanBeNull]
        private async Task<Lobs[]> GetDataFromFileAsync(Dictionary<int, DataRow> lobs_dict, Dictionary<byte[], DataRow> LobIds, string file_path)
        {
            List<Lobs> bloks_list = new();
            // Only the first entry whose name ends in ".lobs", ignoring case, is used; with none,
            // the rows are loaded without file data.
            var lobs = TarGZip.Open(file_path).FirstOrDefault(e => e.Name.EndsWith(".lobs", StringComparison.InvariantCultureIgnoreCase));
            if (lobs is null)
                return GetData(lobs_dict, LobIds);

            // Only an initial capacity: a 5000-byte entry gives 4 here, though 5 chunks are read.
            var file_data = new List<byte[]>((int)(lobs.Data.Length / 1024));

            var buffer = new byte[1024];
            int readed;

            // A short read leaves the rest of that chunk zero, because every chunk is a fresh
            // array. A chunk's index in file_data is its position in the entry: chunk 3 starts at
            // byte 3072.
            while ((readed = await lobs.Data.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
            {
                file_data.Add(buffer);
                // A new buffer is needed after each Add, because the list stores the array
                // reference and reusing it would overwrite earlier chunks.
                buffer = new byte[1024];
            }
            foreach (var row in lobs_dict.Values)
            {
                try
                {
                    var lobid = LobIds.Values.FirstOrDefault(v =>
                    v.Field<byte[]>("LOBID").GetStringHexFromUlong()
                    == row.Field<byte[]>("LOBID").GetStringHexFromUlong());
                    if (lobid is null)
                    {
                        // A row with no matching LOBID still appears, without a Lob and with null
                        // file data.
                        bloks_list.Add(new(DataRowLobs: row));
                        continue;
                    }
                    var lob = new Lob(lobid);

                    var lob_len = lob.Size;
                    var lobsfiledata = new byte[lob_len];

                    var address = row.Field<int>("FILE_ADDRESS");
                    // FILE_ADDRESS is used as a chunk index, not a byte offset. An address past
                    // the last chunk, or a Size over 1024, throws, and the catch skips that row.
                    Array.Copy(file_data[address], 0, lobsfiledata, 0, lob_len);

                    bloks_list.Add(new(DataRowLobs: row, Lob_IdsContent: lob, Data: lobsfiledata));
                }
                catch (Exception)
                {
                    // A row whose copy fails is left out entirely, so the result can be shorter
                    // than lobs_dict.
                    continue;
                }
            }

            return bloks_list.ToArray();
        }
    }
}
