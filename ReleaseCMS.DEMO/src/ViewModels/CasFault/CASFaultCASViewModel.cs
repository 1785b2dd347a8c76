/*
 * Adapts a CAS record to the common CAS/fault row shape, reading its fields from the record and
 * its header. CAS records carry no fault ID, so that column is null.
 */
using System;
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Interfaces;

namespace ReleaseCMS.DEMO.ViewModels.CasFault;

internal class CASFaultCASViewModel(CASComplexInfo CAS) : CASFaultViewModel
{
    private readonly CASComplexInfo _CAS = CAS;

    public override IHeaderedInfo Item => this._CAS;
    public override string ItemType => "CAS";
    public override int ID => _CAS.id;
    public override DateTime Time => _CAS.Time;
    /// <summary>
    /// The header's leg number is converted to text.
    /// </summary>
    public override string LegID => _CAS.Header.LegNo.ToString();
    public override string TailNumber => _CAS.Header.FlightNo;
    public override string Takeoff => _CAS.Header.Departure;
    public override string Landing => _CAS.Header.Destination;
    public override string ATA => _CAS.ATA;
    public override string FaultID => null;
    /// <summary>
    /// The record's title serves as the failure text.
    /// </summary>
    public override string FailText => _CAS.Title;

    public override string ToString() => $"CAS:{_CAS}";
}
