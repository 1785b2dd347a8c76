/*
 * Groups three settable sequences of fault, CAS and CAS-fault data into one object.
 */
using System.Collections.Generic;

using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.ViewModels.CasFault;

namespace ReleaseCMS.DEMO.Report.Base;

public class BstoReportModel
{
    public IEnumerable<FaultComplexInfo> Faults { get; set; }

    public IEnumerable<CASComplexInfo> CAS { get; set; }

    public IEnumerable<CASFaultViewModel> CasFaults { get; set; }
}
