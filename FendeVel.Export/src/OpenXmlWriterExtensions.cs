using System.Globalization;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace FendeVel.Export;

/// <summary>
/// Worksheet parts written through <see cref="OpenXmlWriter"/>. The worksheet schema fixes their
/// order: SetGrouping, SetWidth, then sheetData (rows and cells by Add and PrintEmptyCells), then
/// SetFilter, then SetMergedList.
/// </summary>
public static class OpenXmlWriterExtensions
{
    /// <summary>
    /// Sheet outline settings: the summary row stands above its group, and the row outline goes two
    /// levels deep (see <see cref="OpenXmlWriterHelper.GetCollapsedAttributes"/>).
    /// </summary>
    public static void SetGrouping(this OpenXmlWriter writer)
    {
        writer.WriteElement(new SheetProperties(new OutlineProperties { SummaryBelow = false }));
        writer.WriteElement(new SheetFormatProperties { DefaultRowHeight = 15, OutlineLevelRow = 2 });
    }

    /// <summary>Column widths: each entry gives a 1-based inclusive column range and its width.</summary>
    public static void SetWidth(this OpenXmlWriter writer, List<(uint first_column, uint last_column, double width)> Widths)
    {
        writer.WriteStartElement(new Columns());
        foreach (var (first_column, last_column, width) in Widths)
            writer.WriteElement(new Column { Min = first_column, Max = last_column, Width = width, CustomWidth = true });
        writer.WriteEndElement();
    }

    /// <summary>
    /// An auto filter over the given columns and rows (1-based, inclusive). The worksheet's filter
    /// element holds no sheet name, so SheetName is not written.
    /// </summary>
    public static void SetFilter(this OpenXmlWriter writer, OpenXmlWriterHelper helper, string SheetName, int FirstColumn, int LastColumn, uint FirstRow, uint LastRow) =>
        writer.WriteElement(new AutoFilter { Reference = helper.RangeReference(FirstColumn, FirstRow, LastColumn, LastRow) });

    public static void SetMergedList(this OpenXmlWriter writer, List<MergeCell> MergedCells)
    {
        writer.WriteStartElement(new MergeCells { Count = (uint)MergedCells.Count });
        foreach (var merge in MergedCells)
            writer.WriteElement(merge);
        writer.WriteEndElement();
    }

    /// <summary>A text cell.</summary>
    public static void Add(this OpenXmlWriter writer, OpenXmlWriterHelper helper, string Text, int Column, uint Row, uint StyleIndex) =>
        writer.Add(helper, Text, Column, Row, StyleIndex, CellValues.InlineString);

    /// <summary>
    /// A cell at Column (1-based) of Row in the style of that index. CellValues.Number writes a
    /// number when Text is one; any other text is written as text, and an empty or null Text
    /// leaves the cell without a value.
    /// </summary>
    public static void Add(this OpenXmlWriter writer, OpenXmlWriterHelper helper, string Text, int Column, uint Row, uint StyleIndex, CellValues Type)
    {
        var cell = new Cell { CellReference = helper.CellReference(Column, Row), StyleIndex = StyleIndex };
        if (Type == CellValues.Number && double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
        {
            cell.DataType = CellValues.Number;
            cell.CellValue = new CellValue(Text);
        }
        else if (!string.IsNullOrEmpty(Text))
        {
            cell.DataType = CellValues.InlineString;
            cell.InlineString = new InlineString(new Text(Text) { Space = SpaceProcessingModeValues.Preserve });
        }
        writer.WriteElement(cell);
    }

    /// <summary>
    /// Empty cells in the data format over columns From to To (1-based, inclusive) of Row: they
    /// fill the parts of merged areas, so the areas keep their borders.
    /// </summary>
    public static void PrintEmptyCells(this OpenXmlWriter writer, OpenXmlWriterHelper helper, int From, int To, uint Row)
    {
        for (var column = From; column <= To; column++)
            writer.WriteElement(new Cell { CellReference = helper.CellReference(column, Row), StyleIndex = OpenXmlWriterHelper.DataStyleIndex });
    }
}
