/*
 * One piece of a message body; Faults defaults to an empty array, so parts returned before fault
 * parsing enumerate none.
 */
using BSTO.Domain.Enums;

namespace ACARS.Service.Entities;

public class MessagePart
{
    public Entities.CFR.Acars_CAS Cas { get; set; }

    public DateTime? Date { get; set; }

    public FlightPhaseEnum? FlightPhase { get; set; }

    public bool Incomplete { get; set; }

    public IEnumerable<Entities.CFR.Acars_Fault> Faults { get; set; } = Array.Empty<Entities.CFR.Acars_Fault>();
}
