/*
 * Adapts a fault record to the common CAS/fault row shape. Identity, time, codes and text come
 * from the fault, and leg and route data come from its header.
 */
using System;
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Interfaces;

namespace ReleaseCMS.DEMO.ViewModels.CasFault;

internal class CASFaultFaultViewModel(FaultComplexInfo Fault) : CASFaultViewModel
{
    private readonly FaultComplexInfo _FaultInfo = Fault;

    public override IHeaderedInfo Item => _FaultInfo;
    public override string ItemType => "Fault";
    public override int ID => _FaultInfo.Fault.ID;
    public override DateTime Time => _FaultInfo.Fault.Time;
    public override string LegID => _FaultInfo.Header.LegNo.ToString();
    public override string TailNumber => _FaultInfo.Header.FlightNo;
    public override string Takeoff => _FaultInfo.Header.Departure;
    public override string Landing => _FaultInfo.Header.Destination;
    /// <summary>
    /// ATA comes from the fault's FIM code and is null when the fault has no MS entry.
    /// </summary>
    public override string ATA => _FaultInfo.Fault.MS?.FIMCode;
    /// <summary>
    /// The fault's ID is converted to text for the shared string column.
    /// </summary>
    public override string FaultID => _FaultInfo.Fault.FaultID.ToString();
    public override string FailText => _FaultInfo.Fault.TroubleShutingText;

    public override string ToString() => $"Fault:{_FaultInfo}";
}
