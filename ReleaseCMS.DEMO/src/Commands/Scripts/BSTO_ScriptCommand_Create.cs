using System.Data;

namespace ReleaseCMS.DEMO.Commands.Scripts;

/// <summary>
/// Executes a CREATE line. <c>CREATE [MEMORY|CACHED] TABLE PUBLIC.T(COL TYPE [NOT NULL],...)</c> adds
/// table T, registered under its name without the schema; other CREATE lines (schema, user,
/// sequence, index) change nothing in the data. Constraint entries (PRIMARY KEY(...), FOREIGN
/// KEY(...), ...) are not columns.
/// </summary>
internal class BSTO_ScriptCommand_Create : BSTO_SriptCommand
{
    private static readonly string[] __Constraints = ["PRIMARY", "FOREIGN", "CONSTRAINT", "UNIQUE", "CHECK"];

    public BSTO_ScriptCommand_Create(string CommandStr) : base(CommandStr) { }

    public override void Execute(DataSet Data, Dictionary<string, DataTable> tables_pool, string FileExtension)
    {
        var terms = CommandStr[..(CommandStr.IndexOf('(') is >= 0 and var i ? i : CommandStr.Length)].Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (!terms.Any(t => t.Equals("TABLE", StringComparison.OrdinalIgnoreCase))) return;

        var name = terms[^1].Split('.')[^1].Trim('"');
        var table = new DataTable(name);
        foreach (var column in Parameters.Select(p => p.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)))
        {
            if (column.Length < 2 || __Constraints.Contains(column[0].ToUpperInvariant())) continue;
            var definition = string.Join(' ', column).ToUpperInvariant();
            table.Columns.Add(new DataColumn(column[0].Trim('"'), GetType(column[1]))
            {
                AllowDBNull = !definition.Contains("NOT NULL") && !definition.Contains("PRIMARY KEY"),
            });
        }

        tables_pool[name] = table;
        Data.Tables.Add(table);
    }

    /// <summary>The column's type from its SQL type: INTEGER(s), DOUBLE/DECIMAL, TIMESTAMP/DATE, BLOB/BINARY; the rest is text.</summary>
    private static Type GetType(string SqlType) => SqlType.ToUpperInvariant().Split('(')[0] switch
    {
        "INTEGER" or "INT" or "SMALLINT" or "TINYINT" or "BIGINT" => typeof(int),
        "DOUBLE" or "FLOAT" or "REAL" or "DECIMAL" or "NUMERIC" => typeof(double),
        "TIMESTAMP" or "DATE" or "DATETIME" => typeof(DateTime),
        "BLOB" or "BINARY" or "VARBINARY" or "LONGVARBINARY" => typeof(byte[]),
        _ => typeof(string),
    };
}
