/*
 * Picks the fault messages with FaultID 112 under two MsID values from a batch and parses the data
 * block attached to each into a HydroSystemId112Data record. The constructor filters the input and
 * then fills HydroSystemData as an array matched by index to Faults. Initialize becomes true only
 * when that constructor finishes and false again on Reset. The two selection properties are
 * excluded from mapping and JSON.
 */
using BSTO.Domain.ComplexInfo;
using MathCore.Annotations;
using MathCore.EF7.Enities.Base;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace BSTO.Domain.HydroSystem
{
    public class HsFault_112Model : Entity
    {
        [NotMapped, JsonIgnore] public virtual FaultMessage SelectedFault { get; set; }
        [NotMapped, JsonIgnore] public virtual HydroSystemId112Data SelectedDataFault { get; set; }
        public String ScriptFileName { get; set; }
        public Boolean FileException { get; set; }
        [NotMapped, JsonIgnore] public Boolean Initialize { get; private set; }

        public virtual ICollection<FaultMessage> Faults { get; set; } = new List<FaultMessage>();
        public virtual ICollection<HydroSystemId112Data> HydroSystemData { get; set; } = new List<HydroSystemId112Data>();

        public HsFault_112Model() { }

        /// <summary>
        /// A null sequence throws ArgumentNullException; an empty one gives empty Faults and
        /// HydroSystemData and still sets Initialize.
        /// </summary>
        public HsFault_112Model([NotNull] IEnumerable<FaultMessage> ComplexFaults, String scriptFileName, Boolean exeption)
        {
            if (ComplexFaults is null) throw new ArgumentNullException("ComplexFaults");

            ScriptFileName = scriptFileName;
            FileException = exeption;

            // Reuses the input when it is already an array, so the sequence is enumerated at most
            // once.
            var faults = ComplexFaults as FaultMessage[] ?? ComplexFaults.ToArray();
            // Keeps, in input order, faults with FaultID 112 whose MsID equals 0x1128 or 0x2128.
            Faults = faults.Length > 0
                ? faults.Where(f => (f.Fault.MsID == 0x1128 && f.Fault.FaultID == 112) || (f.Fault.MsID == 0x2128 && f.Fault.FaultID == 112)).Select(f => f).ToList()
                : new List<FaultMessage>();
            // The array is assigned before it is filled; both names refer to the same array, so
            // the loop fills HydroSystemData, entry k belonging to Faults entry k.
            var hydroSystemData = new HydroSystemId112Data[Faults.Count];
            HydroSystemData = hydroSystemData;
            var langArr = Faults.ToArray();
            for (Int32 k = 0; k < langArr.Length; k++)
            {
                var value = langArr[k].LobsValue?.LobsFileData;
                // A fault without LobsFileData yields a null entry; a block whose size fails the
                // check in HydroSystemId112Data throws InvalidOperationException out of this
                // constructor.
                hydroSystemData[k] = value is null ? null : new HydroSystemId112Data(langArr[k]);
            }
            Initialize = true;
        }

        /// <summary>
        /// After Reset, Faults is null rather than empty and Initialize is false, so Initialize
        /// tells whether Faults may be read.
        /// </summary>
        public void Reset()
        {
            Faults = null;
            SelectedFault = null;
            Initialize = false;
            FileException = default;
            ScriptFileName = null;
        }
    }
}
