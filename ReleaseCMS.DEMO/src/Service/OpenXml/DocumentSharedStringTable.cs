/*
 * Wraps a workbook's shared string table so strings can be looked up by position and positions by
 * string, with each result cached in one of two dictionaries. The string indexer finds a string or
 * appends it, while GetIndex and Contains only search. Item access, Count and enumeration read the
 * live XML elements each time, so they see items added by the indexer. Clear empties both the XML
 * table and the caches together.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DocumentFormat.OpenXml.Spreadsheet;

using MathCore.Annotations;

namespace ReleaseCMS.DEMO.Service.OpenXml
{
    public class DocumentSharedStringTable : ExcelDocumentElement, IEnumerable<string>, IEnumerable<KeyValuePair<string, int>>
    {
        [NotNull] private readonly SharedStringTable _SharedStringTable;

        /// <summary>
        /// Lazy query over the table's child items; each use re-reads the current XML rather than a
        /// snapshot.
        /// </summary>
        [NotNull] private readonly IEnumerable<SharedStringItem> _Items;

        [NotNull]
        private readonly Dictionary<string, int> _StringIndexesDictionary = new Dictionary<string, int>(50);

        [NotNull]
        private readonly Dictionary<int, string> _IndexesDictionary = new Dictionary<int, string>(50);

        public int Count => _Items.Count();

        /// <summary>
        /// Scans for the string and, if absent, appends it; when the scan finishes without a match,
        /// index equals the number of items, which is the position the appended item takes.
        /// Example: three items and a new string give index 3. Only the string-to-index cache is
        /// filled here.
        /// </summary>
        public int this[string str]
        {
            get
            {
                if (_StringIndexesDictionary.TryGetValue(str, out var id)) return id;
                id = -1;
                var index = 0;
                foreach (var item in _Items)
                {
                    if (string.Equals(item.InnerText, str))
                    {
                        id = index;
                        break;
                    }

                    index++;
                }

                if (id >= 0)
                {
                    _StringIndexesDictionary.Add(str, id);
                    return id;
                }

                _SharedStringTable.AppendChild(new SharedStringItem(new Text(str)));
                _StringIndexesDictionary.Add(str, index);
                return index;
            }
        }

        public string this[int id]
        {
            get
            {
                if (_IndexesDictionary.TryGetValue(id, out var value)) return value;
                // The result, whatever it is, is cached so later calls with this id skip the scan.
                value = _Items.ElementAtOrDefault(id, item => item.InnerText);
                _IndexesDictionary.Add(id, value);
                return value;
            }
        }

        public DocumentSharedStringTable([NotNull] ExcelDocument document, [NotNull] SharedStringTable SharedStringTable) : base(document)
        {
            _SharedStringTable = SharedStringTable;
            _Items             = _SharedStringTable.Elements<SharedStringItem>();
        }

        public bool Contains(string str) => GetIndex(str) != -1;

        /// <summary>
        /// Unlike the string indexer, a miss adds nothing and is not cached, so a later search for
        /// the same string scans again.
        /// </summary>
        public int GetIndex(string str)
        {
            if (_StringIndexesDictionary.TryGetValue(str, out var id)) return id;

            id = _Items.FirstIndexOf(i => string.Equals(i.InnerText, str));
            if (id < 0) return id;
            _StringIndexesDictionary.Add(str, id);
            // The reverse cache may already hold this id from the integer indexer.
            if (!_IndexesDictionary.ContainsKey(id)) _IndexesDictionary.Add(id, str);
            return id;
        }

        public void Clear()
        {
            _SharedStringTable.RemoveAllChildren();
            // Both caches must be emptied with the XML, or they would return positions of removed
            // items.
            _IndexesDictionary.Clear();
            _StringIndexesDictionary.Clear();
        }

        IEnumerator<KeyValuePair<string, int>> IEnumerable<KeyValuePair<string, int>>.GetEnumerator() =>
            _Items.Select((s, i) => new KeyValuePair<string, int>(s.InnerText, i)).GetEnumerator();

        public IEnumerator<string> GetEnumerator() => _Items.Select(i => i.InnerText).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
