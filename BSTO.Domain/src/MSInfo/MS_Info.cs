/*
 * Describes one system: id, number and name, the LRUs it contains, its fault table and its links
 * to other systems. It also holds a runtime list of registered fault messages, which is excluded
 * from mapping and JSON. Instances are read from an XML node whose descendants supply the child
 * entries, or are copied by Clone, which clones each child. MSID builds a new MS_ID from SystemId
 * and SystemNumber on every read, and equality uses id, number and name.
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
    /// <summary> Информация о системе бсто </summary>
    public class MS_Info : Entity, ICloneable
    {
        /// <summary> Id информации о МС </summary>
        [NotMapped, JsonIgnore]
        public MS_ID MSID => new MS_ID(SystemId, SystemNumber);

        /// <summary> ID системы </summary>
        public Int32 SystemId { get; set; }

        /// <summary> Порядковый номер </summary>
        public Int32 SystemNumber { get; set; }

        /// <summary> Наименование системы </summary>
        public String Name { get; set; }

        /// <summary> Коллекция LRU текущей системы </summary>
        public virtual ICollection<MS_LRUInfo> LRU { get; set; } = new List<MS_LRUInfo>();

        /// <summary> Коллекция текущих задержек</summary>
        public virtual ICollection<MS_FaultInfo> FautsInfo { get; set; } = new List<MS_FaultInfo>();

        /// <summary> Коллекция связанных систем</summary>
        public virtual ICollection<MS_LinkInfo> Link { get; set; } = new List<MS_LinkInfo>();

        /// <summary> FIM-коды системы</summary>
        public String FIMCode { get; set; }

        /// <summary> Счётчик зарегистрированных задержек</summary>
        [NotMapped, JsonIgnore]
        public Int32 RegistredFaultsCount => RegistredFaults.Count;

        /// <summary>Коллекция зарегистрированных задержек</summary>
        [NotMapped, JsonIgnore] 
        public virtual ICollection<FaultMessage> RegistredFaults { get; set; } = new List<FaultMessage>();

        public MS_Info() { }

        /// <summary>
        /// Casting a missing msID or msNumber attribute to Int32 throws ArgumentNullException; a
        /// missing msName leaves Name null.
        /// </summary>
        public MS_Info(XElement Node)
        {
            SystemId = (Int32)Node.Attribute("msID");
            SystemNumber = (Int32)Node.Attribute("msNumber");
            Name = (String)Node.Attribute("msName");

            // Descendants searches the whole subtree, so every element with these names at any
            // depth becomes one entry. Faults are sorted by FaultId, while LRUs and links stay in
            // document order as arrays.
            LRU = Node.Descendants("msLRUs").Select(lruNode => new MS_LRUInfo(lruNode)).ToArray();
            FautsInfo = Node.Descendants("faultTable").Select(f => new MS_FaultInfo(f)).OrderBy(f => f.FaultId).ToList();
            Link = Node.Descendants("msLinkTable").Select(l => new MS_LinkInfo(l)).ToArray();
        }
        /// <summary>
        /// Deep copy in which every LRU, fault and link entry is cloned and the faults are sorted
        /// again by FaultId. FIMCode is not copied, and RegistredFaults starts as the empty list
        /// from its initializer.
        /// </summary>
        private MS_Info(MS_Info source) : base()
        {
            SystemId = source.SystemId;
            SystemNumber = source.SystemNumber;
            Name = source.Name;
            LRU = source.LRU.Select(lru => lru.Clone()).ToArray();
            FautsInfo = source.FautsInfo.Select(f => f.Clone()).OrderBy(f => f.FaultId).ToList();
            Link = source.Link.Select(l => l.Clone()).ToArray();
        }
        public MS_Info Clone() => new MS_Info(this);

        public override String ToString()
        {
            var sb = new StringBuilder();
            sb.Append("{ ");
            sb.AppendFormat("id = {0}", SystemId);
            sb.AppendFormat(", N = {0}", SystemNumber);
            sb.AppendFormat(", Name = {0}", Name);
            sb.Append(" }");
            return sb.ToString();
        }

        /// <summary>
        /// Child collections, FIMCode and registered faults are ignored, so two systems with the
        /// same id, number and name are equal even when their tables differ.
        /// </summary>
        public override Boolean Equals(Object value)
        {
            return value is MS_Info b &&
                   EqualityComparer<Int32>.Default.Equals(b.SystemId, SystemId) &&
                   EqualityComparer<Int32>.Default.Equals(b.SystemNumber, SystemNumber) &&
                   EqualityComparer<String>.Default.Equals(b.Name, Name);
        }

        /// <summary>
        /// Hashes the same three fields as Equals, so equal systems hash alike.
        /// </summary>
        public override Int32 GetHashCode()
        {
            var hashCode = 2049903426;
            hashCode = hashCode * -1521134295 + EqualityComparer<Int32>.Default.GetHashCode(SystemId);
            hashCode = hashCode * -1521134295 + EqualityComparer<Int32>.Default.GetHashCode(SystemNumber);
            hashCode = hashCode * -1521134295 + EqualityComparer<String>.Default.GetHashCode(Name);
            return hashCode;
        }
        Object ICloneable.Clone() => Clone();
    }
}
