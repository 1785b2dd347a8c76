/*
 * Holds a text value that ToString returns unchanged, plus one shared compiled regex matching,
 * anywhere in a string, text shaped like 12-34-56-789-012.
 */
using System.Text.RegularExpressions;

namespace ReleaseCMS.DEMO.Classes;

public struct FIM_Info
{
    public static readonly Regex FIMPattern = new(c_FIM_RegExpPattern, c_RegExpPatternOptions);

    private const string c_FIM_RegExpPattern = @"(\d{2}-){3}\d{3}-\d{3}";
    private const RegexOptions c_RegExpPatternOptions = RegexOptions.Compiled;

    public string FIMStr { get; set; }

    public FIM_Info(string FIM_str) => FIMStr = FIM_str;

    public override string ToString() => FIMStr;
}
