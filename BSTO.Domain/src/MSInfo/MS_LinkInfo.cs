/*
 * Holds one link from a system to another: a mnemonic and the linked system's id. Links are read
 * from an XML node, copied by Clone, and compared and hashed by both fields.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using BSTO.Domain.ComplexInfo;
using MathCore.EF7.Enities.Base;

namespace BSTO.Domain.MSInfo
{
    public class MS_LinkInfo : Entity, ICloneable
    {
        public String Mnemonic { get; set; }    // : null
        public Int32 MSId { get; set; }         // -1

        /// <summary>
        /// Missing attributes are handled by StringOrDefault and Int32OrDefault, with -1 given
        /// explicitly as the id fallback.
        /// </summary>
        public MS_LinkInfo(XElement LinkNode)
        {
            Mnemonic = LinkNode.Attribute("mnemonic").StringOrDefault();
            MSId = LinkNode.Attribute("msLinkID").Int32OrDefault(-1);
        }

        /// <summary>
        /// Copy constructor behind Clone; both fields are a string and an Int32, so the copy shares
        /// nothing mutable with its source.
        /// </summary>
        private MS_LinkInfo(MS_LinkInfo source)
        {
            Mnemonic = source.Mnemonic;
            MSId = source.MSId;
        }

        public MS_LinkInfo() { }

        public MS_LinkInfo Clone() => new MS_LinkInfo(this);

        public override String ToString()
        {
            var sb = new StringBuilder();
            sb.Append("{ ");
            sb.AppendFormat("Mnemonic = {0}", Mnemonic);
            sb.AppendFormat(", MSId = {0}", MSId);
            sb.Append(" }");
            return sb.ToString();
        }

        /// <summary>
        /// Equal when both Mnemonic and MSId match; a null Mnemonic equals only another null.
        /// </summary>
        public override Boolean Equals(Object value)
        {
            return value is MS_LinkInfo b &&
                   EqualityComparer<String>.Default.Equals(b.Mnemonic, Mnemonic) &&
                   EqualityComparer<Int32>.Default.Equals(b.MSId, MSId);
        }

        public override Int32 GetHashCode()
        {
            var hashCode = 2049903426;
            hashCode = hashCode * -1521134295 + EqualityComparer<String>.Default.GetHashCode(Mnemonic);
            hashCode = hashCode * -1521134295 + EqualityComparer<Int32>.Default.GetHashCode(MSId);
            return hashCode;
        }
        Object ICloneable.Clone() => Clone();
    }
}
