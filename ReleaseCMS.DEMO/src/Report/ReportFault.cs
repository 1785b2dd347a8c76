/*
 * Flattens a FaultComplexInfo into plain string and scalar properties for a report. The
 * constructor stores the source and calls Generate at once, which copies fault, flight header and
 * origin data and turns each timestamp into culture-formatted short date or time strings. Null
 * strings become empty strings, so report bindings never see null text. Each nested task becomes a
 * ReportFaultTask, and nothing reads the source again after construction.
 */
using System.Linq;

using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Classes.Fault;
using FlightPhaseEnum = BSTO.Domain.Enums.FlightPhaseEnum;

namespace ReleaseCMS.DEMO.Report;

internal class ReportFault
{
    public ReportFaultTask[] Tasks { get; set; }

    public string ScriptFileName { get; set; }

    public int ID { get; set; }

    public int HeaderID { get; set; }

    public string Date { get; set; }

    public string Time { get; set; }

    public string FlightNo { get; set; }

    public string StartTime { get; set; }

    public string EndTime { get; set; }

    public string Departure { get; set; }

    public string Destination { get; set; }

    public string MSName { get; set; }

    public string ATACode { get; set; }

    public int FaultID { get; set; }

    public string FIMs { get; set; }

    public string TroubleShutingText { get; set; }

    public FaultStateEnum FaultState { get; set; }

    public FlightPhaseEnum FlightPhase { get; set; }

    public int Occurrence { get; set; }

    public string Origin1STName { get; set; }

    public string Origin2NDName { get; set; }

    public string Origin3RTName { get; set; }

    private readonly FaultComplexInfo _Fault;

    public ReportFault(FaultComplexInfo fault)
    {
        _Fault = fault;
        // Generate runs inside the constructor, so a null fault, or one without Fault or Header,
        // throws NullReferenceException here.
        Generate();
    }

    private void Generate()
    {
        ScriptFileName = _Fault.ScriptFileName;
        ID = _Fault.Fault.ID;
        HeaderID = _Fault.Fault.HeaderID;
        // Date and Time both come from the same fault timestamp and use the current culture's
        // short formats.
        Date = _Fault.Fault.Time.ToShortDateString();
        Time = _Fault.Fault.Time.ToShortTimeString();
        FlightNo = _Fault.Header.FlightNo ?? string.Empty;
        StartTime = _Fault.Header.StartTime.ToShortTimeString();
        EndTime = _Fault.Header.EndTime.ToShortTimeString();
        Departure = _Fault.Header.Departure ?? string.Empty;
        Destination = _Fault.Header.Destination ?? string.Empty;
        MSName = _Fault.Fault.MSName ?? string.Empty;
        // ATACode is taken from the linked MS object's FIMCode and is empty when MS is null.
        ATACode = _Fault.Fault.MS?.FIMCode ?? string.Empty;
        FaultID = _Fault.Fault.FaultID;
        // Each FIMStr gets ", \n" appended, then TrimEnd removes trailing commas, spaces and
        // newlines, so "A" and "B" give "A, \nB". A null Info gives an empty string.
        FIMs = (_Fault.Fault.Info?.FIMs.Aggregate(string.Empty, (current, s) => current + s.FIMStr + ", \n") ?? string.Empty).TrimEnd(',', ' ', '\n');
        TroubleShutingText = _Fault.Fault.TroubleShutingText ?? string.Empty;
        FaultState = _Fault.Fault.FaultState;
        FlightPhase = _Fault.Fault.FlightPhase;
        Occurrence = _Fault.Fault.Occurrence;

        Origin1STName = _Fault.Origin1ST?.Name ?? string.Empty;
        Origin2NDName = _Fault.Origin2ND?.Name ?? string.Empty;
        Origin3RTName = _Fault.Origin3RT?.Name ?? string.Empty;

        // ToArray builds the task list once, so Tasks keeps the same objects on every read.
        Tasks = _Fault.Tasks.Select(data => new ReportFaultTask(data)).ToArray();
    }
}
