/*
 * Exception that carries the catalog name as an extra property and writes that name into
 * serialization data under "CatalogName".
 */
using System;
using System.Runtime.Serialization;

namespace FendeVel.ExpressCore
{
    [Serializable]
    public class ExpressInterpreterCatalogException : Exception
    {
        public string CatalogName { get; set; }
        public ExpressInterpreterCatalogException() { }
        public ExpressInterpreterCatalogException(string message) : base(message) { }
        public ExpressInterpreterCatalogException(string message, Exception inner) : base(message, inner) { }
        protected ExpressInterpreterCatalogException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <inheritdoc />
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("CatalogName", CatalogName);
        }
    }
}
