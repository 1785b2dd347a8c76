using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace FendeVel
{
    /// <summary>
    /// Class for XML-file operations
    /// </summary>
    public static class Xml
    {
        /// <summary>
        /// No XML declaration and indented output, so the result is a bare fragment.
        /// </summary>
        private static readonly XmlWriterSettings __WriterSettings = new XmlWriterSettings
        {
            OmitXmlDeclaration = true,
            Indent             = true
        };

        /// <summary>
        /// An empty prefix and namespace suppress the default xsi and xsd namespace declarations on
        /// the root element.
        /// </summary>
        private static readonly XmlSerializerNamespaces __Namespaces =
            new XmlSerializerNamespaces(new[] {new XmlQualifiedName("", "")});

        /// <summary>
        /// Function for XML-serialization.
        /// </summary>
        /// <param name="obj">Object for serialization</param>
        /// <returns>Returns a string containing XML-code or null.</returns>
        public static string Serialize(object obj)
        {
            return obj == null ? null : DoSerialize(obj);
        }

        private static string DoSerialize(object obj)
        {
            using (var strm = new StringWriter())
            {
                using (var wtr = XmlWriter.Create(strm, __WriterSettings))
                {
                    // The runtime type is used, so a derived object serializes with all its own
                    // members.
                    new XmlSerializer(obj.GetType()).Serialize(wtr, obj, __Namespaces);
                    // Read while the writer is still open; the string may lack content the writer
                    // has not yet flushed.
                    return strm.ToString();
                }
            }
        }

        /// <summary>
        /// Function for XML-deserialization.
        /// </summary>
        /// <param name="data">String containing XML-code.</param>
        /// <param name="type">Type of deserialized object.</param>
        /// <returns>Returns deserialized from XML-code object or null.</returns>
        public static object Deserialize(string data, Type type)
        {
            // Both null and empty text return null without parsing.
            return string.IsNullOrEmpty(data) ? null : DoDeserialize(data, type);
        }

        private static object DoDeserialize(string data, Type type)
        {
            using (var strm = new StringReader(data))
            {
                return type.GetXmlSerializer().Deserialize(strm);
            }
        }
    }
}
