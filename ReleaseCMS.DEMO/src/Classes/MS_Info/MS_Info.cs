/*
 * View model for one MS built from an XML node: its id, number N, name, and the LRU, fault and
 * link tables found under that node. FIMCode and RegistredFaults are mutable and raise change
 * notification through Set. ID pairs id with N and is the key MS_Base uses. Clone deep-copies the
 * tables but does not copy FIMCode or the registered faults.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using ReleaseCMS.DEMO.Classes.ComplexInfo;

using System.ComponentModel.DataAnnotations;
using MathCore.WPF.ViewModels;

namespace ReleaseCMS.DEMO.Classes.MS_Info
{
    public sealed class MS_Info : ViewModel, ICloneable
    {
        private readonly int _id;
        private readonly int _N;
        private readonly string _Name;
        private readonly IEnumerable<MS_LRUInfo> _LRU;
        private readonly Dictionary<int, MS_FaultInfo> _FaultsDict;
        private readonly IEnumerable<MS_LinkInfo> _Link;
        private string _FIMCode;

        /// <summary>
        /// A new MS_ID is built on each read from id and N.
        /// </summary>
        public MS_ID ID => new MS_ID(id, N);
        public int id => _id;
        public int N => _N;

        [Required]
        public string Name => _Name;

        public IEnumerable<MS_LRUInfo> LRU => _LRU;
        /// <summary>
        /// Re-sorted by fault id on every enumeration; the dictionary itself has no order.
        /// </summary>
        public IEnumerable<MS_FaultInfo> Faults => _FaultsDict.Values.OrderBy(f => f.id);
        /// <summary>
        /// Exposes the live dictionary, so additions such as SetFIMs placeholders appear in Faults.
        /// </summary>
        public Dictionary<int, MS_FaultInfo> FaultsDict => _FaultsDict;
        public IEnumerable<MS_LinkInfo> Link => _Link;

        public string FIMCode { get => _FIMCode; set => Set(ref _FIMCode, value); }

        public int RegistredFaultsCount => _RegistredFaults.Count;

        private ObservableCollection<FaultComplexInfo> _RegistredFaults = new ObservableCollection<FaultComplexInfo>();
        public ObservableCollection<FaultComplexInfo> RegistredFaults
        {
            get => _RegistredFaults;
            // Replacing the whole collection raises a change notification; changes inside it are
            // reported by the collection itself.
            set => Set(ref _RegistredFaults, value);
        }

        public MS_Info(XElement Node) : base(true)
        {
            _id = (int)Node.Attribute("msID");
            _N = (int)Node.Attribute("msNumber");
            _Name = (string)Node.Attribute("msName");
            _LRU = Node.Descendants("msLRUs").Select(lruNode => new MS_LRUInfo(lruNode)).ToArray();
            // Descendants also finds nested faultTable elements, and a repeated faultID makes
            // ToDictionary throw.
            _FaultsDict = Node.Descendants("faultTable").Select(f => new MS_FaultInfo(f)).ToDictionary(f => f.id);
            _Link = Node.Descendants("msLinkTable").Select(l => new MS_LinkInfo(l)).ToArray();
        }

        private MS_Info(MS_Info source) : base(true)
        {
            this._id = source._id;
            _N = source._N;
            _Name = source._Name;
            _LRU = source._LRU.Select(lru => lru.Clone()).ToArray();
            // Each fault is cloned, including its FIM, while FIMCode stays null and
            // RegistredFaults starts empty.
            _FaultsDict = source.Faults.Select(f => f.Clone()).ToDictionary(f => f.id);
            _Link = source._Link.Select(l => l.Clone()).ToArray();
        }

        public MS_Info Clone() => new MS_Info(this);

        public override string ToString()
        {
            var str = new StringBuilder();
            str.Append("{ ");
            str.AppendFormat("id = {0}", _id);
            str.AppendFormat(", N = {0}", _N);
            str.AppendFormat(", Name = {0}", _Name);
            _ = str.Append(" }");
            return str.ToString();
        }

        public override bool Equals(object value) =>
            value is MS_Info info &&
                   EqualityComparer<int>.Default.Equals(info._id, _id) &&
                   EqualityComparer<int>.Default.Equals(info._N, _N) &&
                   EqualityComparer<string>.Default.Equals(info._Name, _Name);

        public override int GetHashCode()
        {
            int hashCode = 2049903426;
            hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(_id);
            hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(_N);
            return hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_Name);
        }

        object ICloneable.Clone() => Clone();
    }
}
