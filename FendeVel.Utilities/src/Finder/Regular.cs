using System.Text.RegularExpressions;

namespace FendeVel.Utilities.Finder;

public static class Regular
{
    /// <summary>
    /// Whether <paramref name="Text"/> holds a match of <paramref name="Pattern"/>. The pattern is a
    /// regular expression; one that is not a valid expression ("C++", "(") is looked for as plain
    /// text. Case counts. A null text or pattern matches nothing.
    /// </summary>
    public static bool FindString(this string Pattern, string Text)
    {
        if (Pattern is null || Text is null) return false;
        try
        {
            return Regex.IsMatch(Text, Pattern);
        }
        catch (ArgumentException)
        {
            return Text.Contains(Pattern, StringComparison.Ordinal);
        }
    }
}
