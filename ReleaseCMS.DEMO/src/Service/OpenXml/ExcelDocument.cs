using DocumentFormat.OpenXml.Packaging;

using MathCore.Annotations;

namespace ReleaseCMS.DEMO.Service.OpenXml;

/// <summary>
/// Root of the xlsx wrappers: the open spreadsheet package with its shared strings and cell
/// styles.
/// </summary>
public class ExcelDocument
{
    [NotNull] public SpreadsheetDocument XmlDocument { get; }

    private DocumentSharedStringTable _SharedStringTable;

    /// <summary>
    /// Made on first use, as only a workbook that holds strings has a shared strings part.
    /// </summary>
    [NotNull]
    public DocumentSharedStringTable SharedStringTable =>
        _SharedStringTable ??= new(this, XmlDocument.WorkbookPart.SharedStringTablePart.SharedStringTable);

    private StyleCollection _Styles;

    [NotNull] public StyleCollection Styles => _Styles ??= new(this);

    public ExcelDocument([NotNull] SpreadsheetDocument Document) => XmlDocument = Document;
}
