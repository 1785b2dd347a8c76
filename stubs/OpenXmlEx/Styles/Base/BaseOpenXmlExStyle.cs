// Stand-in for OpenXmlEx (package not served here): BaseOpenXmlExStyle, written from its caller in
// ReleaseCMS.DEMO (AcarsViewModel's report). One cell style: font, fill, borders, alignment.
using Color = System.Drawing.Color;

using DocumentFormat.OpenXml.Spreadsheet;

namespace OpenXmlEx.Styles.Base;

public class BaseOpenXmlExStyle
{
    public string FontName { get; set; } = "Calibri";
    public double FontSize { get; set; } = 11;
    /// <summary>Color.Empty: the default font color</summary>
    public Color FontColor { get; set; }
    public bool IsBoldFont { get; set; }
    /// <summary>Color.Empty: no fill</summary>
    public Color FillColor { get; set; }
    /// <summary>Color.Empty: the default border color</summary>
    public Color BorderColor { get; set; }
    /// <summary>null: no border on that side</summary>
    public BorderStyleValues? LeftBorderStyle { get; set; }
    public BorderStyleValues? RightBorderStyle { get; set; }
    public BorderStyleValues? TopBorderStyle { get; set; }
    public BorderStyleValues? BottomBorderStyle { get; set; }
    /// <summary>null: the default alignment</summary>
    public HorizontalAlignmentValues? HorizontalAlignment { get; set; }
}
