/*
 * Declares the range logic contract. It holds observable collections of Ata logic, practice ranges
 * and simple Ata entries, plus a time period. It loads these from XML and Excel files and saves
 * them to XML. It also selects and ranges faults against a CAS entry.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using MathCore.Annotations;

using ReleaseCMS.DEMO.Classes;
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Classes.Fault.Range;
using ReleaseCMS.DEMO.Classes.Fault.Range.Base;

namespace ReleaseCMS.DEMO.Service.Interfaces.Range
{
    public interface IRangeLogic
    {
        ObservableCollection<RangeAtaLogic> AtaLogic { get; set; }

        ObservableCollection<RangePractics> PracticeRange { get; set; }

        int TimePeriod { get; set; }

        ObservableCollection<RangeSimpleAta> SimpleAtaList { get; set; }

        /// <summary>
        /// Takes both an XML and an Excel path in one call.
        /// </summary>
        void LoadingRangeLogicData(string logicXmlFileName, string logicExcelFileName);

        List<RangeAtaLogic> LoadDataFromExcel(string logicExcelFileName);

        void SaveRangeLogicData(string logicXmlFileName);

        IEnumerable<FaultComplexInfo> GetCurrentFlightsFaults(IEnumerable<FaultComplexInfo> Faults, HeaderInfo Header);

        /// <summary>
        /// CurrentFlightFaults may be omitted, and then it defaults to null.
        /// </summary>
        IEnumerable<FaultRange> GetRangeInTimePeriodSecond(IEnumerable<FaultComplexInfo> AllFaults, CASComplexInfo Cas, IEnumerable<FaultComplexInfo> CurrentFlightFaults = null);

        /// <summary>
        /// Both arguments are annotated NotNull, so callers must not pass null.
        /// </summary>
        IEnumerable<FaultRange> GetRangedFaults([NotNull] FaultComplexInfo[] faults, [NotNull] CASComplexInfo cas);

        bool IsInBestPractice(FaultComplexInfo CurrentFault, IEnumerable<FaultComplexInfo> AllFaults, string Message);

        bool CheckLogic(FaultComplexInfo CurrentFault, IEnumerable<FaultComplexInfo> AllFaults, string ata);

    }
}
