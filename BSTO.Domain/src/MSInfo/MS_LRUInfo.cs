/*
 * Holds one LRU entry of a system: equipment id, ATA code and name, each set once through
 * init-only properties. Entries are read from an XML node, copied by Clone, and compared and
 * hashed by id and name.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text;
using System.Xml.Linq;
using BSTO.Domain.ComplexInfo;
using MathCore.EF7.Enities.Base;

namespace BSTO.Domain.MSInfo
{
    public class MS_LRUInfo : Entity, ICloneable
    {

        public Int32 LruIdent { get; init; }
        public String ATA { get; init; }
        public String Name { get; init; }

        public MS_LRUInfo(XElement Node)
        {
            LruIdent = (Int32)Node.Attribute("equipmentId");
            Name = Node.Attribute("lruName").StringOrDefault("<none>");
            ATA = Node.Attribute("ata").StringOrDefault("<none>");
        }

        /// <summary>
        /// Copy constructor behind Clone; being a constructor, it may set the init-only properties.
        /// </summary>
        private MS_LRUInfo(MS_LRUInfo source)
        {
            LruIdent = source.LruIdent;
            Name = source.Name;
            ATA = source.ATA;
        }
        public MS_LRUInfo() { }

        public MS_LRUInfo Clone() => new MS_LRUInfo(this);

        public override String ToString()
        {
            var sb = new StringBuilder();
            sb.Append("{ id ");
            sb.AppendFormat("id = {0}", LruIdent);
            sb.AppendFormat(", Name = {0}", Name);
            sb.Append(" }");
            return sb.ToString();
        }

        /// <summary>
        /// ATA does not take part, so entries that differ only in ATA code are equal.
        /// </summary>
        public override Boolean Equals(Object value)
        {
            return value is MS_LRUInfo b &&
                   System.Collections.Generic.EqualityComparer<Int32>.Default.Equals(b.LruIdent, LruIdent) &&
                   System.Collections.Generic.EqualityComparer<String>.Default.Equals(b.Name, Name);
        }

        /// <summary>
        /// Hashes LruIdent and Name, the same fields as Equals.
        /// </summary>
        public override Int32 GetHashCode()
        {
            var hashCode = 2049903426;
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<Int32>.Default.GetHashCode(LruIdent);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<String>.Default.GetHashCode(Name);
            return hashCode;
        }

        Object ICloneable.Clone() => Clone();
    }
}
