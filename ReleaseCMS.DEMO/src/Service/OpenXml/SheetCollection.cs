/*
 * Wraps the workbook's Sheets element of an OpenXml spreadsheet as an enumerable collection of
 * ExcelSheet wrappers tied to one ExcelDocument. Lookups by position or by name build wrappers on
 * demand and keep them in two weak-reference caches, which are checked before each scan of the
 * sheets. The creation methods add a worksheet part with empty sheet data, build a Sheet entry
 * that points to it, and insert that entry beside an existing sheet. Because insertion order sets
 * the order of the Sheets children, it also decides the indexes. Enumeration builds fresh wrappers
 * every time and bypasses the caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using MathCore.Annotations;

namespace ReleaseCMS.DEMO.Service.OpenXml;

public class SheetCollection : ExcelDocumentElement, IEnumerable<ExcelSheet>, IEquatable<SheetCollection>
{
    [NotNull] private readonly Sheets _Sheets;
    [NotNull] public Sheets XmlSheets => _Sheets;

    /// <summary>
    /// Re-read from the XML on each use, so Count, both indexers and enumeration always see the
    /// current children; Count walks every child on each call.
    /// </summary>
    [NotNull] protected IEnumerable<Sheet> SheetsEnum => _Sheets.Elements<Sheet>();

    public int Count => SheetsEnum.Count();

    public ExcelSheet this[int Index]
    {
        get
        {
            // Cached wrappers are held weakly so the cache does not keep them alive. A dead or
            // removed or moved entry is dropped and the sheets are scanned again.
            if (_SheetIndexesDictionary.ContainsKey(Index))
            {
                var sheet_weak_ref = _SheetIndexesDictionary[Index];
                var sheet          = sheet_weak_ref.IsAlive ? (ExcelSheet)sheet_weak_ref.Target : null;
                // The reference check catches shifted positions: if a sheet is inserted at the
                // front, the wrapper cached for index 1 no longer matches the element now at index
                // 1, so it is rebuilt.
                if (sheet is { Removed: false } && ReferenceEquals(sheet.XmlSheet, SheetsEnum.Skip(Index).FirstOrDefault())) return sheet;

                _SheetIndexesDictionary.Remove(Index);
            }

            // An Index past the end yields null and nothing is cached; under Skip a negative Index
            // acts like zero and returns the first sheet.
            var result = SheetsEnum
               .Skip(Index)
               .Select(s => new ExcelSheet(_Document, s))
               .FirstOrDefault();

            if (result != null) _SheetIndexesDictionary.Add(Index, new(result));

            return result;
        }
    }

    public ExcelSheet this[[NotNull] string Name]
    {
        get
        {
            if (_SheetNamesDictionary.ContainsKey(Name))
            {
                var sheet_weak_ref = _SheetNamesDictionary[Name];
                var sheet          = sheet_weak_ref.IsAlive ? (ExcelSheet)sheet_weak_ref.Target : null;
                // Only liveness and the Removed flag are checked here, not whether the wrapped
                // element still carries this name.
                if (sheet is { Removed: false }) return sheet;

                _SheetNamesDictionary.Remove(Name);
            }

            // Names are compared case-sensitively with ordinal equality, and the first match wins.
            var result = SheetsEnum.Where(s => s.Name == Name)
               .Select(s => new ExcelSheet(_Document, s))
               .FirstOrDefault();

            if (result != null) _SheetNamesDictionary.Add(Name, new(result));

            return result;
        }
    }

    private readonly Dictionary<string, WeakReference> _SheetNamesDictionary = new(50);
    private readonly Dictionary<int, WeakReference>    _SheetIndexesDictionary = new(50);

    /// <summary>
    /// Takes the first Sheets child of the workbook, so the WorkbookPart and its Workbook must
    /// already exist.
    /// </summary>
    public SheetCollection([NotNull] ExcelDocument Document) : base(Document) => _Sheets = Document.XmlDocument.WorkbookPart.Workbook.GetFirstChild<Sheets>();

    [NotNull]
    private Sheet CreateSheetStructure(string SheetName = null)
    {
        // The new SheetId is one above the current maximum; for example, ids 1, 2 and 5 give 6.
        // With no sheets, DefaultIfEmpty supplies 0, so the first id is 1.
        var last_sheet_id = SheetsEnum.Select(s => s.SheetId.Value).DefaultIfEmpty().Max() + 1;
        if (string.IsNullOrWhiteSpace(SheetName))
            SheetName = $"Лист {last_sheet_id}";
        var worksheet_part = _Document.XmlDocument.WorkbookPart.AddNewPart<WorksheetPart>();
        // The part is created first so that GetIdOfPart can return the relationship id that links
        // the new Sheet entry to its worksheet.
        worksheet_part.Worksheet = new Worksheet(new SheetData());
        return new()
        {
            Id      = _Document.XmlDocument.WorkbookPart.GetIdOfPart(worksheet_part),
            SheetId = last_sheet_id,
            Name    = SheetName,
        };
    }

    [NotNull]
    public ExcelSheet CreateSheetAfter(string NewSheetName, string ExistSheetName)
    {
        var exist_sheet = SheetsEnum.FirstOrDefault(s => s.Name == ExistSheetName);
        if (exist_sheet == null)
            throw new ArgumentException($"Лист \"{ExistSheetName}\" в книге не найден", nameof(ExistSheetName));

        var new_sheet = CreateSheetStructure(NewSheetName);
        // The returned wrapper is not put into either cache; later indexer calls create their own.
        _Sheets.InsertAfter(new_sheet, exist_sheet);
        return new(_Document, new_sheet);
    }

    [NotNull]
    public ExcelSheet CreateSheetAfter(string NewSheetName, ExcelSheet ExistSheet)
    {
        // Comparing documents ensures ExistSheet.XmlSheet is a child of this collection's Sheets
        // element before inserting next to it.
        if (_Document != ExistSheet.Document)
            throw new ArgumentException("Попытка добалвения листа после листа другого документа", nameof(ExistSheet));
        var new_sheet = CreateSheetStructure(NewSheetName);
        _Sheets.InsertAfter(new_sheet, ExistSheet.XmlSheet);
        return new(_Document, new_sheet);
    }

    [NotNull]
    public ExcelSheet CreateSheetBefore(string NewSheetName, string ExistSheetName)
    {
        var exist_sheet = SheetsEnum.FirstOrDefault(s => s.Name == ExistSheetName);
        if (exist_sheet == null)
            throw new ArgumentException($"Лист \"{ExistSheetName}\" в книге не найден", nameof(ExistSheetName));

        var new_sheet = CreateSheetStructure(NewSheetName);
        _Sheets.InsertBefore(new_sheet, exist_sheet);
        return new(_Document, new_sheet);
    }

    [NotNull]
    public ExcelSheet CreateSheetBefore(string NewSheetName, ExcelSheet ExistSheet)
    {
        if (_Document != ExistSheet.Document)
            throw new ArgumentException("Попытка добалвения до листа другого документа", nameof(ExistSheet));
        var new_sheet = CreateSheetStructure(NewSheetName);
        _Sheets.InsertBefore(new_sheet, ExistSheet.XmlSheet);
        return new(_Document, new_sheet);
    }

    /// <summary>Удаление листа из документа</summary>
    /// <param name="sheet">Удаляемый лист</param>
    /// <returns>True - лист был удалён</returns>
    public bool Remove(ExcelSheet sheet) => Document == sheet.Document && sheet.Remove();

    /// <summary>
    /// Each pass builds new wrappers, so they are not the same objects that the indexers return.
    /// </summary>
    public IEnumerator<ExcelSheet> GetEnumerator() => SheetsEnum.Select(s => new ExcelSheet(_Document, s)).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    #region Equals

    /// <summary>
    /// Two collections are equal when they wrap the very same Sheets element.
    /// </summary>
    public bool Equals(SheetCollection other) => other != null && ReferenceEquals(_Sheets, other._Sheets);

    public override bool Equals(object obj) => Equals(obj as SheetCollection);

    public override int GetHashCode() => base.GetHashCode() ^ _Sheets.GetHashCode();

    public override string ToString() => $"Количество листов: {Count}";

    /// <summary>
    /// The static object.Equals handles null on either side before it calls the overridden Equals.
    /// </summary>
    public static bool operator ==(SheetCollection left, SheetCollection right) => Equals(left, right);

    public static bool operator !=(SheetCollection left, SheetCollection right) => !Equals(left, right);

    #endregion
}
