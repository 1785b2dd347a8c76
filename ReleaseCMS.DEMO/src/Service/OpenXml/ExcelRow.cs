/*
 * Wraps one spreadsheet row so its cells can be read by column or enumerated. Column lookups are
 * cached per row wrapper, including lookups that found no cell. Enumeration and Values wrap the
 * live cell elements anew on each pass.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DocumentFormat.OpenXml.Spreadsheet;

using MathCore.Annotations;

// ReSharper disable PossibleMultipleEnumeration
namespace ReleaseCMS.DEMO.Service.OpenXml
{
    public class ExcelRow : IEnumerable<ExcelCell>
    {
        [NotNull] private readonly ExcelSheet _Sheet;

        [NotNull] private readonly Row _Row;

        [NotNull] private readonly IEnumerable<Cell> _Cells;

        [NotNull]
        private readonly Dictionary<int, ExcelCell> _CellsDictionary = new Dictionary<int, ExcelCell>(50);

        [NotNull] public ExcelSheet Sheet => _Sheet;

        [NotNull] public Row XmlRow => _Row;

        public int Index => (int)_Row.RowIndex.Value;

        public int CellCount => _Cells.Count();

        /// <summary>
        /// Takes the first cell whose column is at or past the requested one; if that column is
        /// larger, the column has no cell and null is returned. Example: cells in columns 1 and 3,
        /// request 2 gives null. This relies on cells being in column order, and a null result
        /// stays cached.
        /// </summary>
        public ExcelCell this[int Index]
        {
            get
            {
                if (_CellsDictionary.TryGetValue(Index, out var cell)) return cell;
                cell = _Cells
                   .Select(c => new
                    {
                        cell = c,
                        column = ExcelCell.ColumnIndex(c.CellReference.Value)
                    })
                   .Where(cc => cc.column >= Index)
                   .Select(cc => cc.column > Index ? null : new ExcelCell(this, cc.cell))
                   .FirstOrDefault();
                _CellsDictionary.Add(Index, cell);
                return cell;
            }
        }

        public ExcelRow([NotNull] ExcelSheet Sheet, [NotNull] Row row)
        {
            _Sheet = Sheet;
            _Row   = row;
            _Cells = _Row.Elements<Cell>();
        }

        public IEnumerable<string> Values() => this.Select(cell => cell.SharedStringValue);

        public override string ToString() => $"Row[{Index}]:{{{this.ToSeparatedStr(",")}}}";

        /// <summary>
        /// Creates fresh wrappers on each pass; they are not taken from the column cache.
        /// </summary>
        public IEnumerator<ExcelCell> GetEnumerator() => _Cells.Select(c => new ExcelCell(this, c)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
