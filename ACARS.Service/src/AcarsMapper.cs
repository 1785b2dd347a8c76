using ACARS.Service.Entities;

using BSTO.Domain.Enums;

namespace ACARS.Service;

/// <summary>Маппер результатов чтения АРМС</summary>
public static class AcarsMapper
{
    /// <summary>Коллекция отказов из сообщений АРМС</summary>
    /// <param name="messages">Коллекция сообщений</param>
    /// <returns>Коллекция отказов</returns>
    public static IEnumerable<AcarsFault> MapAcarsFault(this IEnumerable<AcarsMessage> messages)
    {
        // Flattens every fault of every part into one row carrying the part's date and phase and
        // the message's flight data. Parts whose Faults is null are skipped, and Distinct keeps
        // only the first row for each fault (FaultId with its MsId) within one message, so a
        // repeated fault in later parts of that message is dropped.
        return messages
           .SelectMany(
                s =>
                    s.Message.MessageParts
                       .Where(p => p.Faults != null)
                       .SelectMany(p => p.Faults.Select(f =>
                                                            new AcarsFault
                                                            {
                                                                FaultId = f.FaultId,
                                                                MsId = f.MS_ID,
                                                                Occurrence = f.Occurrence,
                                                                Date = p.Date,
                                                                FlightPhase = p.FlightPhase,
                                                                FlightNumber = s.FI.FlightNumber,
                                                                AircraftNumber = s.FI.AircraftNumber,
                                                                Incomplete = p.Incomplete,
                                                                MessageType = s.Message.Type
                                                            }))
                       .Distinct(f => (f.FaultId, f.MsId)));
    }

    /// <summary>Коллекция контекстные кодов из сообщений АРМС</summary>
    /// <param name="messages">Коллекция сообщений</param>
    /// <returns>Коллекция контекстные кодов</returns>
    public static IEnumerable<AcarsCas> MapAcarsCas(this IEnumerable<AcarsMessage> messages)
    {
        // Produces at most one row per part, and only for parts that carry a context code. Codes
        // are not deduplicated, so the same CasId may appear several times.
        return messages
           .SelectMany(
                s =>
                    s.Message.MessageParts
                       .Where(p => p.Cas != null)
                       .Select(p => new AcarsCas
                                    {
                                        CasId = p.Cas.CasId,
                                        Date = p.Date,
                                        FlightPhase = p.FlightPhase,
                                        Incomplete = p.Incomplete,
                                        FlightNumber = s.FI.FlightNumber,
                                        AircraftNumber = s.FI.AircraftNumber,
                                        MessageType = s.Message.Type
                                    }));
    }
}
