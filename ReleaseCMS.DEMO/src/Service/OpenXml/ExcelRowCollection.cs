/*
 * Exposes a worksheet's rows as wrappers, looked up by zero-based position or added and inserted
 * by one-based row number. Wrappers found by position are held through weak references keyed by
 * row number, so unused ones can be collected and are rebuilt on demand. FirstRow and LastRow read
 * the row number of the first or last XML child and go through the same cache. Add and InsertRow
 * change the XML directly and return wrappers that are not cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DocumentFormat.OpenXml.Spreadsheet;

using MathCore.Annotations;

namespace ReleaseCMS.DEMO.Service.OpenXml
{
    public class ExcelRowCollection : IEnumerable<ExcelRow>
    {
        [NotNull] private readonly ExcelSheet _Sheet;

        [NotNull] private readonly IEnumerable<Row> _Rows;

        [NotNull] private readonly SheetData _SheetData;

        /// <summary>
        /// Keys are one-based row numbers, not the zero-based positions passed to the indexer.
        /// </summary>
        [NotNull]
        private readonly Dictionary<int, WeakReference> _RowIndexesDictionary = new Dictionary<int, WeakReference>(50);

        [NotNull] public ExcelSheet Sheet => _Sheet;

        public int Count => _Rows.Count();

        public ExcelRow this[int Index]
        {
            get
            {
                // Converts the zero-based argument to a row number: this[0] looks for row 1. A row
                // number with no row element gives null.
                Index++;
                if (_RowIndexesDictionary.ContainsKey(Index))
                {
                    var r = _RowIndexesDictionary[Index];
                    if (r.IsAlive) return (ExcelRow)r.Target;
                    // The wrapper was collected, so its entry is dropped before a new one is built
                    // and added.
                    _RowIndexesDictionary.Remove(Index);
                }
                var row = _Rows.FirstOrDefault(rr => rr.RowIndex.Value == Index);
                if (row is null) return null;
                var exrow = new ExcelRow(_Sheet, row);
                _RowIndexesDictionary.Add(Index, new WeakReference(exrow));
                return exrow;
            }
        }

        public ExcelRow FirstRow
        {
            get
            {
                var c = _SheetData.FirstChild;
                if (c is null) return null;
                var index = (int)((Row)c).RowIndex.Value;
                if (!_RowIndexesDictionary.ContainsKey(index))
                    return this[index - 1];
                var r = _RowIndexesDictionary[index];
                if (!r.IsAlive) return this[index - 1];
                return (ExcelRow)r.Target;
            }
        }

        public ExcelRow LastRow
        {
            get
            {
                var c = _SheetData.LastChild;
                if (c is null) return null;
                var index = (int)((Row)c).RowIndex.Value;
                if (!_RowIndexesDictionary.ContainsKey(index))
                    return this[index - 1];
                var r = _RowIndexesDictionary[index];
                if (!r.IsAlive) return this[index - 1];
                return (ExcelRow)r.Target;
            }
        }

        public ExcelRowCollection([NotNull] ExcelSheet Sheet, [NotNull] Worksheet SheetData)
        {
            _Sheet     = Sheet;
            _SheetData = SheetData.GetFirstChild<SheetData>();
            _Rows      = _SheetData.Elements<Row>();
        }

        [NotNull]
        public ExcelRow Add()
        {
            // The new number follows the last child's number, not the count of rows. Example: last
            // row 7 gives row 8; an empty sheet gives row 1.
            var r = (Row)_SheetData.LastChild;
            var row = new Row
            {
                RowIndex = r is null ? 1u : r.RowIndex.Value + 1u,
            };
            _SheetData.AppendChild(row);
            return new ExcelRow(_Sheet, row);
        }

        [NotNull]
        public ExcelRow InsertRow(int index)
        {
            var prev_row = _Rows.TakeWhile(r => r.RowIndex.Value <= index).LastOrDefault();
            // An existing row with this number is returned unchanged rather than duplicated.
            if (prev_row != null && prev_row.RowIndex.Value == index)
                return new ExcelRow(_Sheet, prev_row);
            var row = new Row
            {
                RowIndex = (uint)index,
            };
            // With no earlier row the new row is prepended, which places it before any rows with
            // higher indexes.
            if (prev_row is null)
                _SheetData.PrependChild(row);
            else
                _SheetData.InsertAfter(row, prev_row);
            return new ExcelRow(_Sheet, row);
        }

        public IEnumerator<ExcelRow> GetEnumerator() => _Rows.Select(r => new ExcelRow(_Sheet, r)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => $"Sheet[{_Sheet.Name}](Row count:{Count})";
    }
}
