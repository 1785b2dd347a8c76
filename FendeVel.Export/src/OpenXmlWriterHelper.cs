using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace FendeVel.Export;

/// <summary>
/// Stylesheet, cell addresses, merges and row outline attributes for worksheets written through
/// <see cref="OpenXmlWriter"/> (see <see cref="OpenXmlWriterExtensions"/>).
/// </summary>
/// <remarks>
/// Cell formats of <see cref="GenerateStyleSheet"/> by index: 0 default; 9 data (thin border, text
/// wrapped, centred vertically); 26 green, 27 purple, 28 red, 29 orange (other), 30 white: bold,
/// thin border, text wrapped and centred, on that fill (headers and range levels). The other
/// indexes up to 30 are the default format.
/// </remarks>
public class OpenXmlWriterHelper
{
    /// <summary>The data format: also given to the empty cells that fill merged areas.</summary>
    internal const uint DataStyleIndex = 9;

    /// <summary>Fill colours (ARGB) of the cell formats 26 to 30, in that order.</summary>
    private static readonly string[] __FillColors = ["FF00B050", "FFCC99FF", "FFFF0000", "FFFFC000", "FFFFFFFF"];

    private const uint __FirstFilledStyleIndex = 26;

    public Stylesheet GenerateStyleSheet()
    {
        var fills = new Fills(
            new Fill(new PatternFill { PatternType = PatternValues.None }),
            new Fill(new PatternFill { PatternType = PatternValues.Gray125 }));
        foreach (var color in __FillColors)
            fills.Append(new Fill(new PatternFill(new ForegroundColor { Rgb = color }) { PatternType = PatternValues.Solid }));
        fills.Count = (uint)fills.ChildElements.Count;

        var formats = new CellFormats();
        for (var i = 0U; i < __FirstFilledStyleIndex + __FillColors.Length; i++)
            formats.Append(i switch
            {
                DataStyleIndex => new CellFormat(new Alignment { Vertical = VerticalAlignmentValues.Center, WrapText = true })
                {
                    FontId = 0, FillId = 0, BorderId = 1, FormatId = 0, ApplyBorder = true, ApplyAlignment = true,
                },
                >= __FirstFilledStyleIndex => new CellFormat(new Alignment { Horizontal = HorizontalAlignmentValues.Center, Vertical = VerticalAlignmentValues.Center, WrapText = true })
                {
                    FontId = 1, FillId = i - __FirstFilledStyleIndex + 2, BorderId = 1, FormatId = 0,
                    ApplyFont = true, ApplyFill = true, ApplyBorder = true, ApplyAlignment = true,
                },
                _ => new CellFormat { FontId = 0, FillId = 0, BorderId = 0, FormatId = 0 },
            });
        formats.Count = (uint)formats.ChildElements.Count;

        return new Stylesheet(
            new Fonts(
                new Font(new FontSize { Val = 11 }, new FontName { Val = "Calibri" }),
                new Font(new Bold(), new FontSize { Val = 11 }, new FontName { Val = "Calibri" })) { Count = 2 },
            fills,
            new Borders(
                new Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder()),
                new Border(
                    new LeftBorder { Style = BorderStyleValues.Thin },
                    new RightBorder { Style = BorderStyleValues.Thin },
                    new TopBorder { Style = BorderStyleValues.Thin },
                    new BottomBorder { Style = BorderStyleValues.Thin },
                    new DiagonalBorder())) { Count = 2 },
            new CellStyleFormats(new CellFormat { FontId = 0, FillId = 0, BorderId = 0 }) { Count = 1 },
            formats,
            new CellStyles(new CellStyle { Name = "Normal", FormatId = 0, BuiltinId = 0 }) { Count = 1 });
    }

    /// <summary>
    /// Attributes of row RowIndex on an outline level: its index (OpenXmlWriter.WriteStartElement
    /// writes the attributes given in place of the row's own), and for a level above 0 that level
    /// and hidden, so the group starts collapsed under the row above it.
    /// </summary>
    public IEnumerable<OpenXmlAttribute> GetCollapsedAttributes(int OutlineLevel, uint RowIndex) => OutlineLevel <= 0
        ? [new("r", string.Empty, RowIndex.ToString())]
        : [new("r", string.Empty, RowIndex.ToString()), new("outlineLevel", string.Empty, OutlineLevel.ToString()), new("hidden", string.Empty, "1")];

    /// <summary>A merge over columns StartColumn to EndColumn (1-based, inclusive) in one row.</summary>
    public MergeCell MergeCells(int StartColumn, uint Row, int EndColumn) => MergeCells(StartColumn, Row, EndColumn, Row);

    public MergeCell MergeCells(int StartColumn, uint StartRow, int EndColumn, uint EndRow) =>
        new() { Reference = RangeReference(StartColumn, StartRow, EndColumn, EndRow) };

    /// <summary>"A1:C2" style reference of a range.</summary>
    internal string RangeReference(int StartColumn, uint StartRow, int EndColumn, uint EndRow) =>
        $"{CellReference(StartColumn, StartRow)}:{CellReference(EndColumn, EndRow)}";

    /// <summary>"C2" style reference of a cell: Column is 1-based (1 = A).</summary>
    internal string CellReference(int Column, uint Row)
    {
        var name = string.Empty;
        for (; Column > 0; Column = (Column - 1) / 26)
            name = (char)('A' + (Column - 1) % 26) + name;
        return $"{name}{Row}";
    }
}
