/*
 * Writes hand-built ACARS dumps to temp files and reads them back with AcarsReaderService. The
 * tests then check which messages are kept, their FI header fields, and the fault and CAS records
 * that MapAcarsFault and MapAcarsCas derive from them. What the reader must skip, such as stray
 * bytes, an end before any start or a short body, is put into the input itself.
 */
using System.Text;

using ACARS.Service;
using ACARS.Service.Enums;

using BSTO.Domain.Enums;

namespace ReleaseCMS.Tests;

public class AcarsTests
{
    private static string WriteDump(string text)
    {
        var path = Path.GetTempFileName();
        // Latin1 writes each character below 256 as one byte, so the STX (0x02) and ETX (0x03)
        // control characters reach the file unchanged.
        File.WriteAllBytes(path, Encoding.Latin1.GetBytes(text));
        return path;
    }

    /// <summary>
    /// Wraps a body in STX/ETX after three header lines; the FI line's two halves, split at the
    /// slash, are expected back as FlightNumber and AircraftNumber.
    /// </summary>
    private static string Message(string body) => $"\x02QU ANYSTATION\r\nFI SU1234/RA-89001\r\nDT DDL MOW 011223 M01\r\n{body}\r\n\x03";

    [Fact]
    public async Task ReadsCfrAndClrMessagesAndMapsTheirFaultsAndCas()
    {
        // Noise before the first STX, a message of an unlisted type and a message with no DT line
        // or body are mixed in. Only the CFR and CLR messages are expected back, in file order.
        var path = WriteDump(
            "noise" +
            Message("CFR01122310304506#CAS0001230070112800702128@00141128") +
            Message("CLR#02122311450007CAS0004560070112800300141128012@0212231200000800FF2128001") +
            Message("XYZ SOMETHING ELSE") +
            "\x02QU ANY\r\nFI SU1/RA-1\r\n\x03");

        var messages = (await new AcarsReaderService().ReadAcarsData(path)).ToArray();

        Assert.Equal([AcarsMessageTypeEnum.CFR, AcarsMessageTypeEnum.CLR], messages.Select(m => m.Message.Type));
        Assert.All(messages, m => Assert.Equal(("SU1234", "RA-89001"), (m.FI.FlightNumber, m.FI.AircraftNumber)));

        // The CFR message is expected to give three faults with no Occurrence and one shared date
        // and phase. The CLR message gives three with counts, the last with its own later date and
        // phase.
        var faults = messages.MapAcarsFault().Select(f => (f.FaultId, f.MsId, f.Occurrence, f.Date, f.FlightPhase)).ToArray();
        Assert.Equal(
            [
                (112, 0x1128, (int?)null, (DateTime?)new DateTime(2023, 12, 1, 10, 30, 45), (FlightPhaseEnum?)FlightPhaseEnum.Cruise),
                (112, 0x2128, null, new DateTime(2023, 12, 1, 10, 30, 45), FlightPhaseEnum.Cruise),
                (20, 0x1128, null, new DateTime(2023, 12, 1, 10, 30, 45), FlightPhaseEnum.Cruise),
                (112, 0x1128, 3, new DateTime(2023, 12, 2, 11, 45, 0), FlightPhaseEnum.Approach),
                (20, 0x1128, 12, new DateTime(2023, 12, 2, 11, 45, 0), FlightPhaseEnum.Approach),
                (255, 0x2128, 1, new DateTime(2023, 12, 2, 12, 0, 0), FlightPhaseEnum.Landing),
            ],
            faults);

        var cas = messages.MapAcarsCas().Select(c => (c.CasId, c.Date, c.FlightPhase, c.MessageType)).ToArray();
        Assert.Equal(
            [
                ("CAS000123", (DateTime?)new DateTime(2023, 12, 1, 10, 30, 45), (FlightPhaseEnum?)FlightPhaseEnum.Cruise, AcarsMessageTypeEnum.CFR),
                ("CAS000456", new DateTime(2023, 12, 2, 11, 45, 0), FlightPhaseEnum.Approach, AcarsMessageTypeEnum.CLR),
            ],
            cas);
    }

    [Fact]
    public async Task AMessageEndBeforeAnyStartIsSkipped()
    {
        var path = WriteDump("\x03" + Message("CFR01122310304506@00141128"));

        var messages = await new AcarsReaderService().ReadAcarsData(path);

        Assert.Equal(AcarsMessageTypeEnum.CFR, Assert.Single(messages).Message.Type);
    }

    [Fact]
    public async Task AMessageWithABodyOfFewerThanThreeCharactersIsDropped()
    {
        var path = WriteDump(Message("OK") + Message("CFR01122310304506@00141128"));

        var messages = await new AcarsReaderService().ReadAcarsData(path);

        Assert.Equal(AcarsMessageTypeEnum.CFR, Assert.Single(messages).Message.Type);
    }
}
