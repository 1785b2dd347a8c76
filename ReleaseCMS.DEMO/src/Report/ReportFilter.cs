/*
 * Turns a FilterConfigurationModel into report-ready strings. The constructor stores the model and
 * fills every property once through Generate. Nullable values become an empty string when absent
 * and their ToString text when present. Only FaultDate uses the culture's short date format.
 */
using ReleaseCMS.DEMO.ViewModels.Filter;

namespace ReleaseCMS.DEMO.Report;

internal class ReportFilter
{
    public int FilterId { get; set; }

    public string FaultLegID { get; set; }

    public string FaultDate { get; set; }

    public string FaultTime { get; set; }

    public string FlightNo { get; set; }

    public string StartTime { get; set; }

    public string EndTime { get; set; }

    public string Departure { get; set; }

    public string Destination { get; set; }

    public string MSName { get; set; }

    public string ATACode { get; set; }

    public string FaultID { get; set; }

    public string TroubleShutingText { get; set; }

    public string FaultState { get; set; }

    public string OriginSTName { get; set; }

    public string FlightPhases { get; set; }

    private readonly FilterConfigurationModel _Filter;

    public ReportFilter(FilterConfigurationModel filter)
    {
        _Filter = filter;
        Generate();
    }

    private void Generate()
    {
        FilterId = _Filter.FilterID;
        // FaultLegID is converted directly with no HasValue check, unlike the optional fields
        // below.
        FaultLegID = _Filter.FaultLegID.ToString();
        FaultDate = _Filter.FaultDate.HasValue ? _Filter.FaultDate.Value.ToShortDateString() : string.Empty;
        // FaultTime, StartTime and EndTime use the value's default ToString, not a short format as
        // FaultDate does.
        FaultTime = _Filter.FaultTime.HasValue ? _Filter.FaultTime.Value.ToString() : string.Empty;
        FlightNo = _Filter.FlightNo ?? string.Empty;
        StartTime = _Filter.StartTime.HasValue ? _Filter.StartTime.Value.ToString() : string.Empty;
        EndTime = _Filter.EndTime.HasValue ? _Filter.EndTime.Value.ToString() : string.Empty;
        Departure = _Filter.Departure ?? string.Empty;
        Destination = _Filter.Destination ?? string.Empty;
        MSName = _Filter.MSName ?? string.Empty;
        ATACode = _Filter.ATACode ?? string.Empty;
        // A missing FaultID gives an empty string rather than "0", so an unset value stays
        // distinguishable from a zero ID.
        FaultID = _Filter.FaultID.HasValue ? _Filter.FaultID.Value.ToString() : string.Empty;
        TroubleShutingText = _Filter.TroubleShutingText ?? string.Empty;
        FaultState = _Filter.FaultState.HasValue ? _Filter.FaultState.Value.ToString() : string.Empty;
        OriginSTName = _Filter.OriginSTName ?? string.Empty;
        // The phases text comes entirely from GetActivePhases on the filter's FlightPhase value.
        FlightPhases = _Filter.FlightPhase.GetActivePhases();
    }
}
