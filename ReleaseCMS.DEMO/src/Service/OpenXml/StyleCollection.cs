/*
 * Gives a cell's style by its format index: the indexer finds that cell format in the stylesheet,
 * read once at construction, and pairs it with the font, fill and border its ids select.
 */
using DocumentFormat.OpenXml.Spreadsheet;

using MathCore.Annotations;

namespace ReleaseCMS.DEMO.Service.OpenXml;

/// <summary>
/// The workbook's cell formats by index (a cell's StyleIndex), each with its font, fill and
/// border.
/// </summary>
public class StyleCollection : ExcelDocumentElement
{
    [NotNull] private readonly Stylesheet _Stylesheet;

    public ExcellStyle this[int Index]
    {
        get
        {
            var format = _Stylesheet.CellFormats.Elements<CellFormat>().ElementAt(Index);
            // A format without a font, fill or border id takes entry 0 of that list.
            return new(
                this,
                format,
                _Stylesheet.Fonts.Elements<Font>().ElementAt((int)(format.FontId?.Value ?? 0)),
                _Stylesheet.Fills.Elements<Fill>().ElementAt((int)(format.FillId?.Value ?? 0)),
                _Stylesheet.Borders.Elements<Border>().ElementAt((int)(format.BorderId?.Value ?? 0)));
        }
    }

    public StyleCollection([NotNull] ExcelDocument Document) : base(Document) =>
        _Stylesheet = Document.XmlDocument.WorkbookPart.WorkbookStylesPart.Stylesheet;
}
