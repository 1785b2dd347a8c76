/*
 * Contract for a fault filter configuration: identifier, MSName, ATA code, optional fault ID and
 * state, flight phase, origin name, status flag and description.
 */
using ReleaseCMS.DEMO.Classes.Fault;

namespace ReleaseCMS.DEMO.ViewModels.Filter;

public interface IBaseFilterConfigurationModel
{
    int FilterID { get; set; }

    string MSName { get; set; }

    string ATACode { get; set; }

    int? FaultID { get; set; }

    string TroubleShutingText { get; set; }

    FaultStateEnum? FaultState { get; set; }

    FilterFlightPhaseModel FlightPhase { get; set; }

    string OriginSTName { get; set; }

    bool FilterStatus { get; set; }

    string Description { get; set; }
}
