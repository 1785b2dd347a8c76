/*
 * Accepts and parses a SET script command, but Execute leaves the data set and pool unchanged.
 */
using System.Data;

namespace ReleaseCMS.DEMO.Commands.Scripts;

internal class BSTO_ScriptCommand_Set : BSTO_SriptCommand
{
    public BSTO_ScriptCommand_Set(string CommandStr) : base(CommandStr) { }
    public override void Execute(DataSet Data, Dictionary<string, DataTable> tables_pool, string FileExtension) { }
}
