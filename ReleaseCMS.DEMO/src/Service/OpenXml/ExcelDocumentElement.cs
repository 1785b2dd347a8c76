/*
 * Base for objects tied to one ExcelDocument; it keeps that document and takes its hash code from
 * it.
 */
using MathCore.Annotations;

namespace ReleaseCMS.DEMO.Service.OpenXml
{
    public abstract class ExcelDocumentElement
    {
        [NotNull] protected readonly ExcelDocument _Document;

        [NotNull] public ExcelDocument Document => _Document;

        protected ExcelDocumentElement([NotNull] ExcelDocument Document)
        {
            _Document = Document;
        }

        /// <summary>
        /// Every element of one document gets the same hash; Equals is not overridden here.
        /// </summary>
        public override int GetHashCode() => _Document.GetHashCode();
    }
}
