/*
 * Holds the faults with ID 112 from the hydraulic central and AFC main units, together with data
 * built from each fault's LOBS file data, and tracks which fault and which data are selected. The
 * constructor filters the incoming faults and then fills HydroSystemData as a parallel array,
 * where entry i belongs to Faults[i]. Setting SelectedFault also looks up the matching data entry.
 * Reset clears the selection and the flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ReleaseCMS.DEMO.Classes;
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Commands.Scripts;

namespace ReleaseCMS.DEMO.ViewModels
{
    public class HsFaultViewModel : MathCore.ViewModels.ViewModel
    {
        private FaultComplexInfo[] _Faults = [];
        public FaultComplexInfo[] Faults
        {
            get => _Faults;
            set => Set(ref _Faults, value);
        }

        private FaultComplexInfo _SelectedFault;

        public FaultComplexInfo SelectedFault
        {
            get => _SelectedFault;
            set
            {
                Set(ref _SelectedFault, value);
                // Picks the data whose DataId matches the fault's LobsValue.Id; null when nothing
                // is selected, the fault has no LOBS entry or no entry matches.
                SelectedDataFault = value?.LobsValue != null ? HydroSystemData.FirstOrDefault(f => f?.DataId == value.LobsValue.Id) : null;
            }
        }

        public HydroSystemId112Data[] HydroSystemData { get; } = [];

        private HydroSystemId112Data _SelectedDataFault;

        public HydroSystemId112Data SelectedDataFault { get => _SelectedDataFault; set => Set(ref _SelectedDataFault, value); }
        private string _ScriptFileName;
        public string ScriptFileName { get => _ScriptFileName; set => Set(ref _ScriptFileName, value); }

        public bool FileException { get; private set; }
        public bool Initialize { get; private set; }

        public HsFaultViewModel() : base(true) { }

        /// <summary>
        /// Script and Script.File must not be null, because the file's full name is read straight
        /// away.
        /// </summary>
        public HsFaultViewModel([MathCore.Annotations.NotNull] IEnumerable<FaultComplexInfo> ComplexFaults, BSTO_Script Script, bool exeption) : base(true)
        {
            if (ComplexFaults is null) throw new ArgumentNullException(nameof(ComplexFaults));
            ScriptFileName = Script.File.FullName;
            FileException = exeption;

            // Reuses the sequence as-is when it is already an array, so the faults are not copied
            // a second time.
            var faults = ComplexFaults is FaultComplexInfo[] faults_array ? faults_array : [.. ComplexFaults];

            // Keeps a fault only when its FaultID is 112 and it comes from the HydraulicCentral
            // unit or the AFCmain unit.
            Faults = faults.Length > 0 ? [.. faults.Where(f
                     => (f.Fault.MsID == Classes.MS_Info.MS_ID.HydraulicCentral && f.Fault.FaultID == 112) ||
                        (f.Fault.MsID == Classes.MS_Info.MS_ID.AFCmain && f.Fault.FaultID == 112))
                    .Select(f => f)] : [];
            // Has the same length as Faults, so each index lines up with the fault at that index.
            HydroSystemData = new HydroSystemId112Data[Faults.Length];

            for (var i = 0; i < Faults.Length; i++)
            {
                var lobsdata = Faults[i].LobsValue?.LobsFileData;
                // Stores null for a fault with no LOBS file data; the lookup in SelectedFault
                // skips these entries through f?.DataId.
                HydroSystemData[i] = lobsdata is not null ? new HydroSystemId112Data(Faults[i]) : null;
            }

            // Becomes true only once both arrays are built; the parameterless constructor leaves
            // it false.
            Initialize = true;
        }
        public void Reset()
        {
            // Clears Faults but leaves HydroSystemData alone, because that property has only a
            // getter.
            Faults = null;
            // Setting this to null also sets SelectedDataFault to null through the SelectedFault
            // setter.
            SelectedFault = null;
            Initialize = false;
            FileException = false;
            ScriptFileName = null;
        }
    }
}
