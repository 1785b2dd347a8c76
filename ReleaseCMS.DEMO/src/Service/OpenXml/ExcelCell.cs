/*
 * Wraps one OpenXml spreadsheet cell together with the row it belongs to, exposing its address,
 * column, value, data type, formula and style. Reads and writes go straight to the underlying XML
 * cell. Shared-string values are resolved through the document's shared string table, reached via
 * the row's sheet. Style data comes from the document's style collection, indexed by the cell's
 * style index. Static helpers convert between letter column names and zero-based column indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Spreadsheet;
using MathCore.Annotations;
using System.Windows.Media;

namespace ReleaseCMS.DEMO.Service.OpenXml;

public sealed class ExcelCell([NotNull] ExcelRow Row, [NotNull] DocumentFormat.OpenXml.Spreadsheet.Cell cell)
{
    public static int ColumnIndex(string Name)
    {
        if (string.IsNullOrWhiteSpace(Name)) return 0;
        // Letters are read as base-26 digits with A=1, then one is subtracted: "AB3" gives a=1,
        // b=2, 1*26+2=28, so the result is 27. The first non-letter stops the scan, so a full cell
        // address can be passed.
        return Name.ToLower().TakeWhile(char.IsLetter).Aggregate(0, (v, c) => v * 26 + (c - 'a') + 1) - 1;
    }

    [NotNull]
    public static string ColumnName(int index)
    {
        // Works one-based so each step can take (index-1)%26. For 27: index becomes 28, (27%26)=1
        // gives 'B', index becomes 27/26=1, then 0 gives 'A'. The stack returns the last pushed
        // letter first, so the result is "AB".
        index++;
        var chars = new Stack<char>(10);
        do
        {
            var c = (char)((index - 1) % 26 + 'A');
            chars.Push(c);
            index = (index - 1) / 26;
        } while (index > 0);

        return new(chars.ToArray());
    }

    [NotNull] private readonly ExcelRow _DocumentRow = Row;
    [NotNull] private readonly DocumentFormat.OpenXml.Spreadsheet.Cell _XmlCell = cell;

    #region Properties            

    [NotNull] public string Address => _XmlCell.CellReference;

    private DocumentSharedStringTable StringTable => Row.Sheet.Document.SharedStringTable;

    private int StyleIndex => (int)_XmlCell.StyleIndex.Value;

    public ExcellStyle Style => Row.Sheet.Document.Styles[StyleIndex];

    public System.Windows.Media.Color? BackgroundColor => Style.BackgroundColor;

    public bool Bold => Style.FontBold;

    [NotNull]
    public string ColName
    {
        get
        {
            var address = Address;
            var i = 0;
            // Counts the leading letters of the address, so "AB3" yields "AB".
            for (var l = address.Length; i < l && char.IsLetter(address[i]); i++) ;
            return address[..i];
        }
    }

    public int ColIndex => ColumnIndex(Address);

    public string Value
    {
        get => _XmlCell.CellValue?.Text;
        // A missing CellValue is created first. For shared-string cells, the stored text is
        // whatever the string table's indexer returns for the given value, converted to text. For
        // other cell types the value is stored as given.
        set => (_XmlCell.CellValue ??= new()).Text = ValueType == CellValues.SharedString ? StringTable[value].ToString() : value;
    }

    /// <summary>
    /// For shared-string cells the stored text is parsed with int.Parse as an index into the table,
    /// which throws on non-numeric text. Other types return the text unchanged.
    /// </summary>
    public string SharedStringValue => Value switch
    {
        null => null,
        { } text when ValueType == CellValues.SharedString => StringTable[int.Parse(text)],
        { } text => text
    };

    public bool IsEmpty => _XmlCell.CellValue is null;

    public CellValues ValueType
    {
        // A cell without a data type is reported as String.
        get => _XmlCell.DataType?.Value ?? CellValues.String;
        set => _XmlCell.DataType = value;
    }

    public string Formula
    {
        get => _XmlCell.CellFormula.Text;
        set => _XmlCell.CellFormula.Text = value;
    }

    public ExcelRow Row => _DocumentRow;

    #endregion

    /// <summary>
    /// For shared strings, both the stored index and the resolved text are shown.
    /// </summary>
    public override string ToString() => ValueType == CellValues.SharedString
        ? $"{Address}:({ValueType}[{Value}]){SharedStringValue}"
        : $"{Address}:({ValueType}){Value}";
}
