// Stand-in for OpenXmlEx (package not served here): EasyWriter, written from its caller in
// ReleaseCMS.DEMO (AcarsViewModel's report); DocumentFormat.OpenXml writes the .xlsx.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

using OpenXmlEx.Styles;
using OpenXmlEx.SubClasses;

namespace OpenXmlEx;

/// <summary>
/// Writes a workbook sheet by sheet: AddNewSheet starts a sheet, the calls after it act on that sheet.
/// Rows and their cells are added in ascending order. Dispose saves the file.
/// </summary>
public class EasyWriter : IDisposable
{
    private readonly SpreadsheetDocument _Document;
    private readonly Sheets _Sheets;
    private Worksheet _Worksheet;
    private SheetData _SheetData;
    private Row _Row;

    /// <summary>Creates (or overwrites) the file with the given styles</summary>
    public EasyWriter(string FilePath, OpenXmlExStyles Styles)
    {
        _Document = SpreadsheetDocument.Create(FilePath, SpreadsheetDocumentType.Workbook);
        var workbook_part = _Document.AddWorkbookPart();
        workbook_part.Workbook = new Workbook(_Sheets = new Sheets());
        workbook_part.AddNewPart<WorkbookStylesPart>().Stylesheet = Styles.CreateStylesheet();
    }

    public void AddNewSheet(string Name)
    {
        var part = _Document.WorkbookPart.AddNewPart<WorksheetPart>();
        part.Worksheet = _Worksheet = new Worksheet(_SheetData = new SheetData());
        _Row = null;
        _Sheets.Append(new Sheet
        {
            Id = _Document.WorkbookPart.GetIdOfPart(part),
            SheetId = (uint)_Sheets.ChildElements.Count + 1,
            Name = Name,
        });
    }

    /// <summary>Row groups of the sheet have their summary row above them and summary column left of them</summary>
    public void SetGrouping() =>
        _Worksheet.PrependChild(new SheetProperties(new OutlineProperties { SummaryBelow = false, SummaryRight = false }));

    public void SetWidth(List<WidthOpenXmlEx> Widths) =>
        _Worksheet.InsertBefore(
            new Columns(Widths.Select(w => new Column { Min = w.First, Max = w.Last, Width = w.Width, CustomWidth = true })),
            _SheetData);

    /// <summary>Starts the row (1-based)</summary>
    public void AddRow(uint Row) => _SheetData.Append(_Row = new Row { RowIndex = Row });

    /// <summary>
    /// Adds the cell at the column and row (1-based) with the style's index in the workbook's styles.
    /// A String cell holds the text; a cell of another type holds the text as its value (for Number, the
    /// number's invariant text).
    /// </summary>
    public void AddCell(string Text, uint Column, uint Row, uint Style, CellValues Type)
    {
        if (_Row?.RowIndex?.Value != Row) AddRow(Row);
        var cell = new Cell { CellReference = Reference(Column, Row), StyleIndex = Style };
        if (Type == CellValues.String)
        {
            cell.DataType = CellValues.InlineString;
            cell.InlineString = new InlineString(new Text(Text ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve });
        }
        else
        {
            cell.DataType = Type;
            cell.CellValue = new CellValue(Text ?? string.Empty);
        }
        _Row.Append(cell);
    }

    /// <summary>Auto filter over the columns FirstColumn..LastColumn from the header row to the last row pos</summary>
    public void SetFilter(uint FirstColumn, uint LastColumn, uint row, uint pos) =>
        _Worksheet.InsertAfter(new AutoFilter { Reference = $"{Reference(FirstColumn, row)}:{Reference(LastColumn, pos)}" }, _SheetData);

    public void Dispose()
    {
        _Document.Save();
        _Document.Dispose();
    }

    /// <summary>"A1" reference of the column and row (1-based)</summary>
    private static string Reference(uint Column, uint Row)
    {
        var name = string.Empty;
        for (; Column > 0; Column = (Column - 1) / 26) name = (char)('A' + (Column - 1) % 26) + name;
        return name + Row;
    }
}
