/*
 * Represents a named set of ATA sections 1 to 99 as a flag dictionary. XML serialization carries
 * that set through Values, as a list of two-digit strings, because SimpleData itself is ignored.
 */
using System.Xml.Serialization;

namespace ReleaseCMS.DEMO.Classes.Fault.Range.Base;

public class RangeSimpleAta
{
    public string Name { get; set; }

    public string Description { get; set; }

    public string[] Values
    {
        // Only flags that are set are listed, padded to two digits: keys 5 and 12 give "05" and
        // "12".
        get => this.SimpleData.Where(v => v.Value).Select(v => v.Key >= 10 ? $"{v.Key}" : $"0{v.Key}").ToArray();
        set => SimpleData = GenerateSimpleSectionFromString(value);
    }

    /// <summary>
    /// Strings that do not parse or fall outside 1 to 99 are ignored; "07" and "7" both set key 7.
    /// </summary>
    public static Dictionary<int, bool> GenerateSimpleSectionFromString(IEnumerable<string> values) =>
        Enumerable.Range(1, 99).ToDictionary(i => i, i => values.Any(c => int.TryParse(c, out var v) && v == i));

    public static Dictionary<int, bool> GenerateSimpleSectionFromInt(IEnumerable<int> values) =>
        Enumerable.Range(1, 99).ToDictionary(i => i, i => values.Any(c => c == i));

    #region Section

    [XmlIgnore]
    public Dictionary<int, bool> SimpleData { get; set; } = Enumerable.Range(1, 99).ToDictionary(i => i, _ => false);

    #endregion
}
