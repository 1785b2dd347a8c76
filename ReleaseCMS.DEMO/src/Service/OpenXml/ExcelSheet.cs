/*
 * Wraps one workbook sheet entry, giving access to its name, relationship id and rows. Building it
 * resolves the worksheet part through the id and creates the row collection once. Remove detaches
 * the entry from the workbook and flags the wrapper.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

using MathCore.Annotations;

namespace ReleaseCMS.DEMO.Service.OpenXml
{
    public sealed class ExcelSheet : ExcelDocumentElement
    {
        [NotNull] private readonly Sheet _Sheet;

        [NotNull] internal Sheet XmlSheet => _Sheet;

        [NotNull] private readonly ExcelRowCollection _Rows;

        [CanBeNull]
        public string Name
        {
            get => _Sheet.Name;
            set => _Sheet.Name = value;
        }

        [NotNull] public string Id => _Sheet.Id.Value;

        internal bool Removed { get; private set; }

        [NotNull] public ExcelRowCollection Rows => _Rows;

        internal ExcelSheet([NotNull] ExcelDocument Document, [NotNull] Sheet Sheet) : base(Document)
        {
            _Sheet = Sheet;
            // The sheet entry holds only a relationship id; the worksheet with its rows lives in
            // this separate part.
            var wsp = (WorksheetPart)_Document.XmlDocument.WorkbookPart.GetPartById(_Sheet.Id);
            _Rows = new ExcelRowCollection(this, wsp.Worksheet);
        }

        public bool Remove()
        {
            // The flag makes a second call a no-op that returns false.
            if (Removed) return false;
            _Sheet.Remove();
            return Removed = true;
        }

        public override string ToString() => Name;
    }
}
