// Stand-in for OpenXmlEx (package not served here): OpenXmlExStyles, written from its caller in
// ReleaseCMS.DEMO (AcarsViewModel's report); DocumentFormat.OpenXml does the work.

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

using OpenXmlEx.Styles.Base;

using Color = System.Drawing.Color;

namespace OpenXmlEx.Styles;

/// <summary>
/// The workbook's cell styles. Style (cell format) index 0 and 1 are the writer's own plain ones; the given
/// styles follow in their order from index 2.
/// </summary>
public class OpenXmlExStyles(BaseOpenXmlExStyle[] Styles)
{
    /// <summary>Index of the first given style</summary>
    public const uint FirstStyleIndex = 2;

    internal Stylesheet CreateStylesheet()
    {
        var fonts = new Fonts(new Font(new FontSize { Val = 11 }, new FontName { Val = "Calibri" }));
        // Fill 0 and 1 are the two fills every workbook must begin with
        var fills = new Fills(
            new Fill(new PatternFill { PatternType = PatternValues.None }),
            new Fill(new PatternFill { PatternType = PatternValues.Gray125 }));
        var borders = new Borders(new Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder()));
        var formats = new CellFormats(
            new CellFormat { FontId = 0, FillId = 0, BorderId = 0, FormatId = 0 },
            new CellFormat { FontId = 0, FillId = 0, BorderId = 0, FormatId = 0 });

        foreach (var style in Styles)
        {
            var font = new Font();
            if (style.IsBoldFont) font.Append(new Bold());
            font.Append(new FontSize { Val = style.FontSize });
            if (!style.FontColor.IsEmpty) font.Append(new DocumentFormat.OpenXml.Spreadsheet.Color { Rgb = Argb(style.FontColor) });
            font.Append(new FontName { Val = style.FontName });
            fonts.Append(font);

            var fill_id = 0u;
            if (!style.FillColor.IsEmpty)
            {
                fills.Append(new Fill(new PatternFill(new ForegroundColor { Rgb = Argb(style.FillColor) }) { PatternType = PatternValues.Solid }));
                fill_id = (uint)fills.ChildElements.Count - 1;
            }

            borders.Append(new Border(
                BorderSide(new LeftBorder(), style.LeftBorderStyle, style.BorderColor),
                BorderSide(new RightBorder(), style.RightBorderStyle, style.BorderColor),
                BorderSide(new TopBorder(), style.TopBorderStyle, style.BorderColor),
                BorderSide(new BottomBorder(), style.BottomBorderStyle, style.BorderColor),
                new DiagonalBorder()));

            var format = new CellFormat
            {
                FontId = (uint)fonts.ChildElements.Count - 1,
                FillId = fill_id,
                BorderId = (uint)borders.ChildElements.Count - 1,
                FormatId = 0,
                ApplyFont = true,
                ApplyFill = fill_id != 0,
                ApplyBorder = true,
            };
            if (style.HorizontalAlignment is { } alignment)
            {
                format.Append(new Alignment { Horizontal = alignment });
                format.ApplyAlignment = true;
            }
            formats.Append(format);
        }

        fonts.Count = (uint)fonts.ChildElements.Count;
        fills.Count = (uint)fills.ChildElements.Count;
        borders.Count = (uint)borders.ChildElements.Count;
        formats.Count = (uint)formats.ChildElements.Count;
        return new Stylesheet(
            fonts, fills, borders,
            new CellStyleFormats(new CellFormat { FontId = 0, FillId = 0, BorderId = 0 }) { Count = 1 },
            formats,
            new CellStyles(new CellStyle { Name = "Normal", FormatId = 0, BuiltinId = 0 }) { Count = 1 });
    }

    private static T BorderSide<T>(T side, BorderStyleValues? style, Color color) where T : BorderPropertiesType
    {
        if (style is not { } value) return side;
        side.Style = value;
        if (!color.IsEmpty) side.Append(new DocumentFormat.OpenXml.Spreadsheet.Color { Rgb = Argb(color) });
        return side;
    }

    private static HexBinaryValue Argb(Color color) => $"{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
}
