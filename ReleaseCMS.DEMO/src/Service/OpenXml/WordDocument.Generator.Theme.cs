/*
 * Builds a fixed DrawingML theme in memory and installs it as the root element of the given theme
 * part. The method assembles the tree in pieces: a theme-family element, the theme root, and the
 * theme elements holding the color, font and format schemes. It then appends those pieces to the
 * root in schema order and assigns the result to the part. Nothing is read from the part and no
 * state is shared, so every call builds the same tree. Types are written out in full because
 * several imported namespaces, among them Wordprocessing and Drawing, each define a type named
 * Hyperlink, and the parameter itself is named Theme.
 */
using System;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Linq;
using A = DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Office2013.Word;
using DocumentFormat.OpenXml.Math;
using DocumentFormat.OpenXml.Office2019.Drawing;
using DocumentFormat.OpenXml.Office.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Presentation;
using DocumentFormat.OpenXml.Office2010.ExcelAc;
using DocumentFormat.OpenXml.Office2010.Excel;
using System.IO.Packaging;

namespace ReleaseCMS.DEMO.Service.OpenXml;

public partial class WordDocument : IDisposable
{
    public static partial class Generator
    {
        // Generates content of themePart.
        private static void GenerateTheme(ThemePart Theme)
        {
            // Theme-family metadata with a display name and two fixed GUID identifiers. It is
            // created first but attached last: it enters the tree only inside the
            // OfficeStyleSheetExtension that the final Append builds, so it has no parent until
            // then.
            var themeFamily1 = new DocumentFormat.OpenXml.Office2013.Theme.ThemeFamily() { Name = "Office Theme", Id = "{62F939B6-93AF-4DB8-9C6B-D6C7DFDC589F}", Vid = "{4A3C46E8-61CC-4603-A589-7422A47A8E4A}" };
            // Declares the thm15 prefix on the family element itself. The element sits inside the
            // theme's extension list rather than at the root, where only the a prefix is declared.
            // The namespace URI has to match exactly, or the element is no longer in that
            // namespace.
            themeFamily1.AddNamespaceDeclaration("thm15", "http://schemas.microsoft.com/office/thememl/2012/main");

            // Root element of the theme part. Its Name, like the Name values on the color, font
            // and format schemes below, is only a stored label, and nothing in this method reads
            // it.
            var theme1 = new DocumentFormat.OpenXml.Drawing.Theme() { Name = "Тема Office" };
            // Binds the a prefix to the DrawingML main namespace on the root, so all Drawing
            // elements appended beneath it can be written with that prefix from this single
            // declaration.
            theme1.AddNamespaceDeclaration("a", "http://schemas.openxmlformats.org/drawingml/2006/main");

            // The children stay in schema order: color scheme, then font scheme, then format
            // scheme. dk1 and lt1 are system colors, with LastColor holding an RGB value. The
            // other ten slots are literal hex RGB, so accent1 resolves to 5B9BD5. Major (heading)
            // and minor (body) fonts share 30 script overrides; they differ in the Latin typeface
            // and the Jpan, Arab, Hebr, Thai, Khmr and Viet entries. Format styles use PhColor,
            // the color of the referencing style. Percentages are thousandths (Tint 67000 = 67%),
            // angles are 60000ths of a degree (5400000 = 90°), and widths are EMU (12700 = 1 pt).
            var themeElements1 = new DocumentFormat.OpenXml.Drawing.ThemeElements(
                    new DocumentFormat.OpenXml.Drawing.ColorScheme(
                            new DocumentFormat.OpenXml.Drawing.Dark1Color(
                                new DocumentFormat.OpenXml.Drawing.SystemColor() { Val = DocumentFormat.OpenXml.Drawing.SystemColorValues.WindowText, LastColor = "000000" }
                            ),
                            new DocumentFormat.OpenXml.Drawing.Light1Color(
                                new DocumentFormat.OpenXml.Drawing.SystemColor() { Val = DocumentFormat.OpenXml.Drawing.SystemColorValues.Window, LastColor = "FFFFFF" }
                            ),
                            new DocumentFormat.OpenXml.Drawing.Dark2Color(
                                new DocumentFormat.OpenXml.Drawing.RgbColorModelHex() { Val = "44546A" }
                            ),
                            new DocumentFormat.OpenXml.Drawing.Light2Color(
                                new DocumentFormat.OpenXml.Drawing.RgbColorModelHex() { Val = "E7E6E6" }
                            ),
                            new DocumentFormat.OpenXml.Drawing.Accent1Color(
                                new DocumentFormat.OpenXml.Drawing.RgbColorModelHex() { Val = "5B9BD5" }
                            ),
                            new DocumentFormat.OpenXml.Drawing.Accent2Color(
                                new DocumentFormat.OpenXml.Drawing.RgbColorModelHex() { Val = "ED7D31" }
                            ),
                            new DocumentFormat.OpenXml.Drawing.Accent3Color(
                                new DocumentFormat.OpenXml.Drawing.RgbColorModelHex() { Val = "A5A5A5" }
                            ),
                            new DocumentFormat.OpenXml.Drawing.Accent4Color(
                                new DocumentFormat.OpenXml.Drawing.RgbColorModelHex() { Val = "FFC000" }
                            ),
                            new DocumentFormat.OpenXml.Drawing.Accent5Color(
                                new DocumentFormat.OpenXml.Drawing.RgbColorModelHex() { Val = "4472C4" }
                            ),
                            new DocumentFormat.OpenXml.Drawing.Accent6Color(
                                new DocumentFormat.OpenXml.Drawing.RgbColorModelHex() { Val = "70AD47" }
                            ),
                            new DocumentFormat.OpenXml.Drawing.Hyperlink(
                                new DocumentFormat.OpenXml.Drawing.RgbColorModelHex() { Val = "0563C1" }
                            ),
                            new DocumentFormat.OpenXml.Drawing.FollowedHyperlinkColor(
                                new DocumentFormat.OpenXml.Drawing.RgbColorModelHex() { Val = "954F72" }
                            )
                        )
                        { Name = "Стандартная" },
                        new DocumentFormat.OpenXml.Drawing.FontScheme(
                                new DocumentFormat.OpenXml.Drawing.MajorFont(
                                        new DocumentFormat.OpenXml.Drawing.LatinFont() { Typeface = "Calibri Light", Panose = "020F0302020204030204" },
                                        new DocumentFormat.OpenXml.Drawing.EastAsianFont() { Typeface = "" },
                                        new DocumentFormat.OpenXml.Drawing.ComplexScriptFont() { Typeface = "" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Jpan", Typeface = "ＭＳ ゴシック" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Hang", Typeface = "맑은 고딕" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Hans", Typeface = "宋体" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Hant", Typeface = "新細明體" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Arab", Typeface = "Times New Roman" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Hebr", Typeface = "Times New Roman" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Thai", Typeface = "Angsana New" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Ethi", Typeface = "Nyala" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Beng", Typeface = "Vrinda" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Gujr", Typeface = "Shruti" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Khmr", Typeface = "MoolBoran" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Knda", Typeface = "Tunga" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Guru", Typeface = "Raavi" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Cans", Typeface = "Euphemia" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Cher", Typeface = "Plantagenet Cherokee" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Yiii", Typeface = "Microsoft Yi Baiti" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Tibt", Typeface = "Microsoft Himalaya" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Thaa", Typeface = "MV Boli" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Deva", Typeface = "Mangal" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Telu", Typeface = "Gautami" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Taml", Typeface = "Latha" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Syrc", Typeface = "Estrangelo Edessa" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Orya", Typeface = "Kalinga" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Mlym", Typeface = "Kartika" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Laoo", Typeface = "DokChampa" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Sinh", Typeface = "Iskoola Pota" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Mong", Typeface = "Mongolian Baiti" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Viet", Typeface = "Times New Roman" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Uigh", Typeface = "Microsoft Uighur" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Geor", Typeface = "Sylfaen" }
                                    ),
                                new DocumentFormat.OpenXml.Drawing.MinorFont(
                                        new DocumentFormat.OpenXml.Drawing.LatinFont() { Typeface = "Calibri", Panose = "020F0502020204030204" },
                                        new DocumentFormat.OpenXml.Drawing.EastAsianFont() { Typeface = "" },
                                        new DocumentFormat.OpenXml.Drawing.ComplexScriptFont() { Typeface = "" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Jpan", Typeface = "ＭＳ 明朝" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Hang", Typeface = "맑은 고딕" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Hans", Typeface = "宋体" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Hant", Typeface = "新細明體" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Arab", Typeface = "Arial" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Hebr", Typeface = "Arial" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Thai", Typeface = "Cordia New" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Ethi", Typeface = "Nyala" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Beng", Typeface = "Vrinda" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Gujr", Typeface = "Shruti" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Khmr", Typeface = "DaunPenh" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Knda", Typeface = "Tunga" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Guru", Typeface = "Raavi" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Cans", Typeface = "Euphemia" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Cher", Typeface = "Plantagenet Cherokee" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Yiii", Typeface = "Microsoft Yi Baiti" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Tibt", Typeface = "Microsoft Himalaya" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Thaa", Typeface = "MV Boli" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Deva", Typeface = "Mangal" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Telu", Typeface = "Gautami" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Taml", Typeface = "Latha" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Syrc", Typeface = "Estrangelo Edessa" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Orya", Typeface = "Kalinga" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Mlym", Typeface = "Kartika" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Laoo", Typeface = "DokChampa" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Sinh", Typeface = "Iskoola Pota" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Mong", Typeface = "Mongolian Baiti" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Viet", Typeface = "Arial" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Uigh", Typeface = "Microsoft Uighur" },
                                        new DocumentFormat.OpenXml.Drawing.SupplementalFont() { Script = "Geor", Typeface = "Sylfaen" }
                                    )
                            )
                            { Name = "Стандартная" },
                            new DocumentFormat.OpenXml.Drawing.FormatScheme(
                                new DocumentFormat.OpenXml.Drawing.FillStyleList(
                            new DocumentFormat.OpenXml.Drawing.SolidFill(
                                new DocumentFormat.OpenXml.Drawing.SchemeColor() { Val = DocumentFormat.OpenXml.Drawing.SchemeColorValues.PhColor }),
                            new DocumentFormat.OpenXml.Drawing.GradientFill(
                                new DocumentFormat.OpenXml.Drawing.GradientStopList(
                                    new DocumentFormat.OpenXml.Drawing.GradientStop(
                                        new DocumentFormat.OpenXml.Drawing.SchemeColor(
                                            new DocumentFormat.OpenXml.Drawing.LuminanceModulation() { Val = 110000 },
                                            new DocumentFormat.OpenXml.Drawing.SaturationModulation() { Val = 105000 },
                                            new DocumentFormat.OpenXml.Drawing.Tint() { Val = 67000 })
                                        { Val = DocumentFormat.OpenXml.Drawing.SchemeColorValues.PhColor })
                                    { Position = 0 },
                                    new DocumentFormat.OpenXml.Drawing.GradientStop(
                                        new DocumentFormat.OpenXml.Drawing.SchemeColor(
                                            new DocumentFormat.OpenXml.Drawing.LuminanceModulation() { Val = 105000 },
                                            new DocumentFormat.OpenXml.Drawing.SaturationModulation() { Val = 103000 },
                                            new DocumentFormat.OpenXml.Drawing.Tint() { Val = 73000 })
                                        { Val = DocumentFormat.OpenXml.Drawing.SchemeColorValues.PhColor })
                                    { Position = 50000 },
                                    new DocumentFormat.OpenXml.Drawing.GradientStop(
                                        new DocumentFormat.OpenXml.Drawing.SchemeColor(
                                            new DocumentFormat.OpenXml.Drawing.LuminanceModulation() { Val = 105000 },
                                            new DocumentFormat.OpenXml.Drawing.SaturationModulation() { Val = 109000 },
                                            new DocumentFormat.OpenXml.Drawing.Tint() { Val = 81000 })
                                        { Val = DocumentFormat.OpenXml.Drawing.SchemeColorValues.PhColor })
                                    { Position = 100000 }
                                )
                                { },
                                new DocumentFormat.OpenXml.Drawing.LinearGradientFill()
                                { Angle = 5400000, Scaled = false }
                            )
                            { RotateWithShape = true },
                            new DocumentFormat.OpenXml.Drawing.GradientFill(
                                new DocumentFormat.OpenXml.Drawing.GradientStopList(
                                    new DocumentFormat.OpenXml.Drawing.GradientStop(
                                        new DocumentFormat.OpenXml.Drawing.SchemeColor(
                                            new DocumentFormat.OpenXml.Drawing.SaturationModulation() { Val = 103000 },
                                            new DocumentFormat.OpenXml.Drawing.LuminanceModulation() { Val = 102000 },
                                            new DocumentFormat.OpenXml.Drawing.Tint() { Val = 94000 })
                                        { Val = DocumentFormat.OpenXml.Drawing.SchemeColorValues.PhColor })
                                    { Position = 0 },
                                    new DocumentFormat.OpenXml.Drawing.GradientStop(
                                        new DocumentFormat.OpenXml.Drawing.SchemeColor(
                                            new DocumentFormat.OpenXml.Drawing.SaturationModulation() { Val = 110000 },
                                            new DocumentFormat.OpenXml.Drawing.LuminanceModulation() { Val = 100000 },
                                            new DocumentFormat.OpenXml.Drawing.Shade() { Val = 100000 })
                                        { Val = DocumentFormat.OpenXml.Drawing.SchemeColorValues.PhColor })
                                    { Position = 50000 },
                                    new DocumentFormat.OpenXml.Drawing.GradientStop(
                                        new DocumentFormat.OpenXml.Drawing.SchemeColor(
                                            new DocumentFormat.OpenXml.Drawing.LuminanceModulation() { Val = 99000 },
                                            new DocumentFormat.OpenXml.Drawing.SaturationModulation() { Val = 120000 },
                                            new DocumentFormat.OpenXml.Drawing.Shade() { Val = 78000 })
                                        { Val = DocumentFormat.OpenXml.Drawing.SchemeColorValues.PhColor })
                                    { Position = 100000 }
                                )
                                { },
                                new DocumentFormat.OpenXml.Drawing.LinearGradientFill()
                                { Angle = 5400000, Scaled = false }
                            )
                            { RotateWithShape = true }
                                ),
                            new DocumentFormat.OpenXml.Drawing.LineStyleList(
                                new DocumentFormat.OpenXml.Drawing.Outline(
                                    new DocumentFormat.OpenXml.Drawing.SolidFill(
                                        new DocumentFormat.OpenXml.Drawing.SchemeColor() { Val = DocumentFormat.OpenXml.Drawing.SchemeColorValues.PhColor }),
                                    new DocumentFormat.OpenXml.Drawing.PresetDash()
                                    { Val = DocumentFormat.OpenXml.Drawing.PresetLineDashValues.Solid },
                                    new DocumentFormat.OpenXml.Drawing.Miter()
                                    { Limit = 800000 }
                                )
                                { Width = 6350, CapType = DocumentFormat.OpenXml.Drawing.LineCapValues.Flat, CompoundLineType = DocumentFormat.OpenXml.Drawing.CompoundLineValues.Single, Alignment = DocumentFormat.OpenXml.Drawing.PenAlignmentValues.Center },
                                new DocumentFormat.OpenXml.Drawing.Outline(
                                    new DocumentFormat.OpenXml.Drawing.SolidFill(
                                        new DocumentFormat.OpenXml.Drawing.SchemeColor() { Val = DocumentFormat.OpenXml.Drawing.SchemeColorValues.PhColor }),
                                    new DocumentFormat.OpenXml.Drawing.PresetDash()
                                    { Val = DocumentFormat.OpenXml.Drawing.PresetLineDashValues.Solid },
                                    new DocumentFormat.OpenXml.Drawing.Miter()
                                    { Limit = 800000 }
                                )
                                { Width = 12700, CapType = DocumentFormat.OpenXml.Drawing.LineCapValues.Flat, CompoundLineType = DocumentFormat.OpenXml.Drawing.CompoundLineValues.Single, Alignment = DocumentFormat.OpenXml.Drawing.PenAlignmentValues.Center },
                                new DocumentFormat.OpenXml.Drawing.Outline(
                                    new DocumentFormat.OpenXml.Drawing.SolidFill(
                                        new DocumentFormat.OpenXml.Drawing.SchemeColor() { Val = DocumentFormat.OpenXml.Drawing.SchemeColorValues.PhColor }),
                                    new DocumentFormat.OpenXml.Drawing.PresetDash()
                                    { Val = DocumentFormat.OpenXml.Drawing.PresetLineDashValues.Solid },
                                    new DocumentFormat.OpenXml.Drawing.Miter()
                                    { Limit = 800000 }
                                )
                                { Width = 19050, CapType = DocumentFormat.OpenXml.Drawing.LineCapValues.Flat, CompoundLineType = DocumentFormat.OpenXml.Drawing.CompoundLineValues.Single, Alignment = DocumentFormat.OpenXml.Drawing.PenAlignmentValues.Center }
                                ),
                            new DocumentFormat.OpenXml.Drawing.EffectStyleList(
                                new DocumentFormat.OpenXml.Drawing.EffectStyle(
                                    new DocumentFormat.OpenXml.Drawing.EffectList()
                                ),
                                new DocumentFormat.OpenXml.Drawing.EffectStyle(
                                    new DocumentFormat.OpenXml.Drawing.EffectList()
                                ),
                                new DocumentFormat.OpenXml.Drawing.EffectStyle(
                                    new DocumentFormat.OpenXml.Drawing.EffectList(
                                        new DocumentFormat.OpenXml.Drawing.OuterShadow(
                                            new DocumentFormat.OpenXml.Drawing.RgbColorModelHex(
                                                new DocumentFormat.OpenXml.Drawing.Alpha() { Val = 63000 })
                                            { Val = "000000" }
                                            )
                                        { BlurRadius = 57150L, Distance = 19050L, Direction = 5400000, Alignment = DocumentFormat.OpenXml.Drawing.RectangleAlignmentValues.Center, RotateWithShape = false }
                                    )
                                )
                            ),
                            new DocumentFormat.OpenXml.Drawing.BackgroundFillStyleList(
                                new DocumentFormat.OpenXml.Drawing.SolidFill(
                                    new DocumentFormat.OpenXml.Drawing.SchemeColor() { Val = DocumentFormat.OpenXml.Drawing.SchemeColorValues.PhColor }),
                                new DocumentFormat.OpenXml.Drawing.SolidFill(
                                    new DocumentFormat.OpenXml.Drawing.SchemeColor(
                                        new DocumentFormat.OpenXml.Drawing.Tint() { Val = 95000 },
                                        new DocumentFormat.OpenXml.Drawing.SaturationModulation() { Val = 170000 })
                                    { Val = DocumentFormat.OpenXml.Drawing.SchemeColorValues.PhColor }),
                                new DocumentFormat.OpenXml.Drawing.GradientFill(
                                    new DocumentFormat.OpenXml.Drawing.GradientStopList(
                                        new DocumentFormat.OpenXml.Drawing.GradientStop(
                                            new DocumentFormat.OpenXml.Drawing.SchemeColor(
                                                new DocumentFormat.OpenXml.Drawing.Tint() { Val = 93000 },
                                                new DocumentFormat.OpenXml.Drawing.SaturationModulation() { Val = 150000 },
                                                new DocumentFormat.OpenXml.Drawing.Shade() { Val = 98000 },
                                                new DocumentFormat.OpenXml.Drawing.LuminanceModulation() { Val = 102000 })
                                            { Val = DocumentFormat.OpenXml.Drawing.SchemeColorValues.PhColor })
                                        { Position = 0 },
                                        new DocumentFormat.OpenXml.Drawing.GradientStop(
                                            new DocumentFormat.OpenXml.Drawing.SchemeColor(
                                                new DocumentFormat.OpenXml.Drawing.Tint() { Val = 98000 },
                                                new DocumentFormat.OpenXml.Drawing.SaturationModulation() { Val = 130000 },
                                                new DocumentFormat.OpenXml.Drawing.Shade() { Val = 90000 },
                                                new DocumentFormat.OpenXml.Drawing.LuminanceModulation() { Val = 103000 })
                                            { Val = DocumentFormat.OpenXml.Drawing.SchemeColorValues.PhColor })
                                        { Position = 50000 },
                                        new DocumentFormat.OpenXml.Drawing.GradientStop(
                                            new DocumentFormat.OpenXml.Drawing.SchemeColor(
                                                new DocumentFormat.OpenXml.Drawing.Shade() { Val = 63000 },
                                                new DocumentFormat.OpenXml.Drawing.SaturationModulation() { Val = 120000 })
                                            { Val = DocumentFormat.OpenXml.Drawing.SchemeColorValues.PhColor })
                                        { Position = 100000 }
                                    )
                                    { },
                                    new DocumentFormat.OpenXml.Drawing.LinearGradientFill()
                                    { Angle = 5400000, Scaled = false }
                                )
                                { RotateWithShape = true }
                                )
                            )
                            { Name = "Стандартная" }
            );

            // Appends the four children in the sequence the theme schema expects: theme elements,
            // object defaults, extra color scheme list, extension list. Append keeps the argument
            // order, so reordering these arguments would produce a theme that no longer matches
            // the schema. The object defaults and extra color scheme list are added empty. The
            // extension list is the only place where the family element built at the start is
            // attached, under the fixed Uri given here.
            theme1.Append(
                themeElements1,
                new DocumentFormat.OpenXml.Drawing.ObjectDefaults(),
                new DocumentFormat.OpenXml.Drawing.ExtraColorSchemeList(),
                new DocumentFormat.OpenXml.Drawing.OfficeStyleSheetExtensionList(
                    new DocumentFormat.OpenXml.Drawing.OfficeStyleSheetExtension(themeFamily1)
                    { Uri = "{05A4C25C-085E-4340-85A3-A5531E510DB2}" }
                )
            );

            // Assigning the tree as the part's root element is the only step that touches the
            // part. If an exception is thrown while the tree is being built, the part is left
            // unchanged. The argument must be a non-null ThemePart, or this property set throws a
            // NullReferenceException.
            Theme.Theme = theme1;
        }


    }
}
