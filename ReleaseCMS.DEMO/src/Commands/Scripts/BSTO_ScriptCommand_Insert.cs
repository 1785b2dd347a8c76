/*
 * Runs an INSERT script command by adding one row to a table in the pool. BLOCKS, LOBS and LOB_IDS
 * are created from fixed schemas when missing, and inserts into any other unknown table are
 * skipped. Parameters are matched to columns by position, unescaped, and parsed by column type.
 * Hex text for byte columns is read as one 64-bit number for .tgz files and as byte pairs
 * otherwise. A NULL in a non-nullable column drops the whole row.
 */
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ReleaseCMS.DEMO.Commands.Scripts;

internal class BSTO_ScriptCommand_Insert : BSTO_SriptCommand
{
    private static readonly Regex __UnicodeRegEx = new(@"\\u([0-9a-fA-F]{4})", RegexOptions.Compiled);

    public BSTO_ScriptCommand_Insert(string CommandStr) : base(CommandStr) { }

    public override void Execute(DataSet Data, Dictionary<string, DataTable> tables_pool, string FileExtension)
    {
        // The third term is the table name: "INSERT INTO BLOCKS VALUES(" splits into INSERT, INTO,
        // BLOCKS, VALUES.
        var tbl_name = this[2];
        if(!tables_pool.ContainsKey(tbl_name))
        {
            // The default case returns, so an unknown table never reaches the pool lookup below.
            switch (tbl_name)
            {
                default: return;
                case "BLOCKS": new BSTO_ScriptCommand_Create("CREATE MEMORY TABLE PUBLIC.BLOCKS(BLOCKS INTEGER NOT NULL,FILESIZE BLOB(1G),DATA BLOB(1G))").Execute(Data, tables_pool, FileExtension); break;
                case "LOBS": new BSTO_ScriptCommand_Create("CREATE MEMORY TABLE PUBLIC.LOBS(FILE_ADDRESS INTEGER NOT NULL PRIMARY KEY,DATAFIRST BLOB(1G),DATASECOND BLOB(1G),LOBID BLOB(1G),FOREIGN KEY(LOBID) REFERENCES PUBLIC.LOB_IDS(LOBID) ON DELETE CASCADE)").Execute(Data, tables_pool, FileExtension); break;
                case "LOB_IDS": new BSTO_ScriptCommand_Create("CREATE MEMORY TABLE PUBLIC.LOB_IDS(LOBID BLOB(1G) NOT NULL,DATAFIRST INTEGER NOT NULL,DATASECOND BLOB(1G),DATATHIRD BLOB(1G))").Execute(Data, tables_pool, FileExtension); break;
            }
        }

        var tbl = tables_pool[tbl_name];

        var columns_count = tbl.Columns.Count;
        var params_count = Parameters.Count;

        var Row = tbl.NewRow();

        var Invalid = false;

        // Extra parameters or extra columns are ignored; a column without a parameter keeps the
        // value NewRow gave it.
        for (var i = 0; i < columns_count && i < params_count; i++)
        {
            var __Column = tbl.Columns[i];
            var __Type = __Column.DataType;
            // Strips quotes and NUL characters from both ends, so 'ABC' becomes ABC.
            var value = Parameters[i].Trim('\'', '\0');
            if (!__Column.AllowDBNull && value.ToLower() == "null")
            {
                Invalid = true;
                break;
            }
            if (__Type == typeof(string) && __UnicodeRegEx.IsMatch(value))
                value = __UnicodeRegEx.Replace(value, m => ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber)).ToString(CultureInfo.InvariantCulture)).Trim('\0');
            // NULL for an int or DateTime column leaves the cell unset; non-nullable columns were
            // already handled above.
            if (__Type == typeof(int) && value.ToLower() is "null" ||
                __Type == typeof(DateTime) && value.ToLower() is "null")
                continue;

            if (__Type == typeof(byte[]))
            {
                if (value.ToUpper() == "NULL") continue;
                // With .tgz, "1A2B" is parsed as 0x1A2B and turned into 8 bytes in machine byte
                // order. Otherwise it becomes the two bytes 0x1A and 0x2B.
                var byte_value = FileExtension is ".tgz"
                    ? BitConverter.GetBytes(ulong.Parse(value, NumberStyles.HexNumber))
                    : Regex.Matches(value, @"[0-9a-fA-F]{2}").Cast<Match>().Select(m => m.Value).Select(s => (byte)int.Parse(s, NumberStyles.HexNumber)).ToArray();
                Row[i] = byte_value;
                continue;
            }

            // Doubles are read as the script writes them (a point), whatever the UI culture;
            // DateTime values with the current culture.
            Row[i] = __Type == typeof(int) ? int.Parse(value)
                   : __Type == typeof(double) ? double.Parse(value, CultureInfo.InvariantCulture)
                   : __Type == typeof(DateTime) ? DateTime.Parse(value)
                   : __Type == typeof(string) ? value
                   : TypeDescriptor.GetConverter(__Type).ConvertFromString(value);
        }

        // The row is added only when no NULL was found for a non-nullable column.
        if (!Invalid)
            tbl.Rows.Add(Row);
    }
}
