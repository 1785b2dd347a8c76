// Stand-in for ClosedXML.Report (package not served here): XLTemplate, written from its callers in
// ReleaseCMS.DEMO (Report/Base/ReportBase.cs, Report/TaskReport.cs); ClosedXML reads and writes the workbook.
//
// The template form Generate understands:
// - Variables: AddVariable(obj) makes each public property (or field) of obj a variable of that name.
// - Expressions: {{path}} in a cell's text, where path is a variable name followed by property names, all
//   dot-separated: {{Name}}, {{Date}}, {{item.Fault.FaultID}}. A cell that holds exactly one {{path}} gets the
//   value with its type (number, date, bool; text otherwise; empty for null); in other text each {{path}} is
//   replaced by the value's text. An unknown name fails the generation. Cells with formulas are left alone.
// - Repeated rows: a defined name (workbook or sheet scope) on a range of rows whose name is the path of a
//   collection, e.g. a name "Faults" on rows 5:6. Those whole rows are written once per item, each copy
//   under the one before, with their styles, heights and merged cells; in them {{item.X}} is property X of
//   the item (the other variables stay visible). An empty (or null) collection removes the rows. A defined
//   name that is not the path of a collection is not a block.
// - Nesting: a defined name whose rows lie inside a block's rows is a block of each item; its name is the
//   path from that item: "Tasks" inside "Faults" repeats per fault over the fault's Tasks, and in those rows
//   {{item.X}} is the task.
// The defined names of blocks, and those inside them, are removed from the result.
using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;

using ClosedXML.Excel;

namespace ClosedXML.Report;

public partial class XLTemplate
{
    private readonly List<object> _Variables = [];

    /// <summary>Opens the template; FileNotFoundException when there is no such file</summary>
    public XLTemplate(string TemplateFilePath) => Workbook = new XLWorkbook(TemplateFilePath);

    public XLWorkbook Workbook { get; }

    public void AddVariable(object Value) => _Variables.Add(Value);

    public void Generate()
    {
        var names = Workbook.DefinedNames.Select(n => (Names: Workbook.DefinedNames, Name: n)).ToList();
        foreach (var sheet in Workbook.Worksheets.ToArray())
        {
            var blocks = names
                .Concat(sheet.DefinedNames.Select(n => (Names: sheet.DefinedNames, Name: n)))
                .Where(n => !n.Name.Name.StartsWith("_xlnm.", StringComparison.Ordinal))
                .SelectMany(n => n.Name.Ranges.Where(r => r.Worksheet == sheet).Take(1)
                    .Select(r => new Block(n.Names, n.Name.Name, r.RangeAddress.FirstAddress.RowNumber, r.RangeAddress.LastAddress.RowNumber)))
                .ToList();
            var last_row = sheet.LastRowUsed(XLCellsUsedOptions.All)?.RowNumber() ?? 0;
            Render(sheet, 1, 1, last_row, Block.Tree(blocks), null);
            foreach (var block in blocks.Where(b => b.Remove)) block.Names.Delete(block.Name);
        }
    }

    public void SaveAs(string FilePath) => Workbook.SaveAs(FilePath);

    /// <summary>
    /// Fills the template rows First..Last, which now begin at sheet row Start: first the rows outside the
    /// blocks, then the blocks from the lowest up, so the rows a block adds move only rows already done.
    /// </summary>
    private void Render(IXLWorksheet Sheet, int Start, int First, int Last, List<Block> Blocks, object Item)
    {
        for (var row = First; row <= Last; row++)
            if (!Blocks.Any(b => b.First <= row && row <= b.Last))
                foreach (var cell in Sheet.Row(Start + row - First).CellsUsed())
                    Fill(cell, Item);

        foreach (var block in Blocks.OrderByDescending(b => b.First))
        {
            var start = Start + block.First - First;
            // The name of a block inside another block is a path from the item, else from the variables
            if (!(Item is not null && TryGetValue("item." + block.Name, Item, out var value) || TryGetValue(block.Name, Item, out value))
                || value is not (null or IEnumerable and not string))
            {
                Render(Sheet, start, block.First, block.Last, block.Blocks, Item);
                continue;
            }

            block.SetRemove();
            var items = (value as IEnumerable)?.Cast<object>().ToArray() ?? [];
            var height = block.Last - block.First + 1;
            if (items.Length == 0)
            {
                Sheet.Rows(start, start + height - 1).Delete();
                continue;
            }

            if (items.Length > 1)
            {
                Sheet.Row(start + height - 1).InsertRowsBelow((items.Length - 1) * height);
                var columns = Sheet.LastColumnUsed(XLCellsUsedOptions.All)?.ColumnNumber() ?? 1;
                var rows = Sheet.Range(start, 1, start + height - 1, columns);
                var merged = Sheet.MergedRanges.Select(m => m.RangeAddress)
                    .Where(m => m.FirstAddress.RowNumber >= start && m.LastAddress.RowNumber < start + height).ToArray();
                for (var i = 1; i < items.Length; i++)
                {
                    rows.CopyTo(Sheet.Cell(start + i * height, 1));
                    for (var r = 0; r < height; r++)
                        Sheet.Row(start + i * height + r).Height = Sheet.Row(start + r).Height;
                    foreach (var m in merged)
                        Sheet.Range(m.FirstAddress.RowNumber + i * height, m.FirstAddress.ColumnNumber,
                            m.LastAddress.RowNumber + i * height, m.LastAddress.ColumnNumber).Merge();
                }
            }

            for (var i = items.Length - 1; i >= 0; i--)
                Render(Sheet, start + i * height, block.First, block.Last, block.Blocks, items[i]);
        }
    }

    [GeneratedRegex(@"\{\{\s*([^{}]+?)\s*\}\}")]
    private static partial Regex ExpressionRegex();

    private void Fill(IXLCell Cell, object Item)
    {
        if (Cell.HasFormula || !Cell.Value.IsText) return;
        var text = Cell.Value.GetText();
        if (!text.Contains("{{")) return;

        if (ExpressionRegex().Match(text) is { Success: true } whole && whole.Length == text.Length)
        {
            Cell.Value = ToCellValue(GetValue(whole.Groups[1].Value, Item));
            return;
        }
        Cell.Value = ExpressionRegex().Replace(text, m => GetValue(m.Groups[1].Value, Item)?.ToString() ?? string.Empty);
    }

    private static XLCellValue ToCellValue(object Value) => Value switch
    {
        null => Blank.Value,
        bool b => b,
        DateTime d => d,
        TimeSpan t => t,
        Enum e => e.ToString(),
        sbyte or byte or short or ushort or int or uint or long or ulong or float or double or decimal => Convert.ToDouble(Value),
        _ => Value.ToString(),
    };

    private object GetValue(string Path, object Item) =>
        TryGetValue(Path, Item, out var value) ? value : throw new InvalidOperationException($"Template expression {{{{{Path}}}}}: unknown name");

    /// <summary>
    /// The value of the dotted path: its first name is "item" (the current item) or a variable, then each name
    /// is a property or field of the value before; a null on the way gives null. False when a name is unknown.
    /// </summary>
    private bool TryGetValue(string Path, object Item, out object Value)
    {
        var names = Path.Split('.');
        var found = false;
        Value = null;
        if (names[0] == "item" && Item is not null)
            (Value, found) = (Item, true);
        else
            for (var i = _Variables.Count - 1; i >= 0 && !found; i--)
                found = TryGetMember(_Variables[i], names[0], out Value);

        for (var i = 1; i < names.Length && found && Value is not null; i++)
            found = TryGetMember(Value, names[i], out Value);
        return found;
    }

    private static bool TryGetMember(object Obj, string Name, out object Value)
    {
        const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
        var type = Obj.GetType();
        if (type.GetProperty(Name, flags) is { } property && property.GetIndexParameters().Length == 0)
        {
            Value = property.GetValue(Obj);
            return true;
        }
        if (type.GetField(Name, flags) is { } field)
        {
            Value = field.GetValue(Obj);
            return true;
        }
        Value = null;
        return false;
    }

    /// <summary>A defined name on the rows First..Last (sheet rows of the template) and the names inside it</summary>
    private sealed class Block(IXLDefinedNames Names, string Name, int First, int Last)
    {
        public IXLDefinedNames Names { get; } = Names;
        public string Name { get; } = Name;
        public int First { get; } = First;
        public int Last { get; } = Last;
        public List<Block> Blocks { get; } = [];
        /// <summary>Set when the name was found to be a collection, for it and the names inside it</summary>
        public bool Remove { get; private set; }

        public void SetRemove()
        {
            Remove = true;
            Blocks.ForEach(b => b.SetRemove());
        }

        /// <summary>The outermost blocks, each holding the blocks whose rows lie inside its own</summary>
        public static List<Block> Tree(IEnumerable<Block> Blocks)
        {
            var roots = new List<Block>();
            var open = new Stack<Block>();
            foreach (var block in Blocks.OrderBy(b => b.First).ThenByDescending(b => b.Last))
            {
                while (open.Count > 0 && open.Peek().Last < block.First) open.Pop();
                (open.Count > 0 ? open.Peek().Blocks : roots).Add(block);
                open.Push(block);
            }
            return roots;
        }
    }
}
