/*
 * Base of the script commands. Create picks a subclass from the first word of the text. The
 * constructor splits the text before the first '(' into space-separated terms, and the text
 * between that '(' and the last ')' into parameters. Subclasses read this[i] and Parameters in
 * Execute, which applies the command to a data set and a pool of tables keyed by name.
 */
using System.Collections.ObjectModel;
using System.Data;
using MathCore.Annotations;
using ReleaseCMS.DEMO.Properties;

namespace ReleaseCMS.DEMO.Commands.Scripts;

public abstract class BSTO_SriptCommand
{
    protected readonly string _CommandStr;
    public string CommandStr => _CommandStr;

    private readonly string _Header;
    public string Header => _Header;

    private readonly string[] _Terms;
    public string this[int i] => _Terms[i];

    private readonly string[] _Parameters;
    /// <summary>
    /// Each call wraps the same array in a new read-only view.
    /// </summary>
    public ReadOnlyCollection<string> Parameters => Array.AsReadOnly(_Parameters);

    public abstract void Execute([NotNull] DataSet Data, [NotNull] Dictionary<string, DataTable> tables_pool, string FileExtension);


    /// <summary>
    /// The header is the text before the first space and is matched ignoring case. Text without a
    /// space makes IndexOf return -1, and the range then throws ArgumentOutOfRangeException.
    /// </summary>
    public static BSTO_SriptCommand Create(string CommandStr)
    {
        var blank = CommandStr.IndexOf(' ');
        var header = CommandStr[..blank];
        return header.ToLower() switch
        {
            "insert" => new BSTO_ScriptCommand_Insert(CommandStr),
            "create" => new BSTO_ScriptCommand_Create(CommandStr),
            "alter" => new BSTO_ScriptCommand_Alter(CommandStr),
            "grant" => new BSTO_ScriptCommand_Grant(CommandStr),
            "set" => new BSTO_ScriptCommand_Set(CommandStr),
            _ => throw new NotSupportedException(string.Format(Resources.str_ExceptionCommand__NotSuported, header)),
        };
    }

    protected BSTO_SriptCommand(string CommandStr)
    {
        _CommandStr = CommandStr;

        var open_bracket_idx = CommandStr.IndexOf('(');
        string terms_str, parameters_str;
        if (open_bracket_idx == -1)
        {
            terms_str = CommandStr;
            parameters_str = string.Empty;
        }
        else
        {
            terms_str = CommandStr[..open_bracket_idx];
            // LastIndexOf keeps inner brackets in the values: VALUES(1,'a(b)') gives the
            // parameters 1 and 'a(b)'.
            var close_bracket_idx = CommandStr.LastIndexOf(')');
            if (close_bracket_idx == -1)
                throw new FormatException(string.Format(Resources.str_ExceptionClosingBracketOfCommand__IsMissing, CommandStr));

            parameters_str = CommandStr.Substring(open_bracket_idx + 1, close_bracket_idx - open_bracket_idx - 1);
        }

        // Double spaces produce empty terms, which shifts indexes such as this[2].
        _Terms = terms_str.Split(' ');
        _Header = _Terms[0];

        // The split is on commas outside single-quoted values, so a quoted value keeps its commas.
        // With no brackets the result is a single empty parameter.
        _Parameters = SplitParameters(parameters_str);
    }

    /// <summary>
    /// The text 1,'a,b',NULL gives 1, 'a,b' and NULL, with the quotes kept. A doubled quote toggles
    /// the state twice and leaves it unchanged.
    /// </summary>
    private static string[] SplitParameters(string str)
    {
        var result = new List<string>();
        var in_quotes = false;
        var start = 0;
        for (var i = 0; i < str.Length; i++)
            switch (str[i])
            {
                case '\'':
                    in_quotes = !in_quotes;
                    break;
                case ',' when !in_quotes:
                    result.Add(str[start..i]);
                    start = i + 1;
                    break;
            }
        result.Add(str[start..]);
        return result.ToArray();
    }
}
