/*
 * Parses the body row of a frame: its first three characters choose CFR or CLR, and the rest is
 * cut by SplitMessages at each '#' or '@' into pieces that GetCfrPart or GetClrPart turn into
 * MessageParts. A CFR row has one date and flight phase that every piece inherits, while each CLR
 * piece carries its own. Fields are read as fixed-width slices, and a length that leaves a partial
 * fault group marks the part Incomplete. On an unknown type or a CFR date that fails to parse,
 * MessageParts stays null.
 */
using System.Globalization;

using ACARS.Service.Enums;
using ACARS.Service.Reader;
using BSTO.Domain.Enums;

using MathCore.Annotations;

namespace ACARS.Service.Entities;

public class MessageBody
{
    /// <summary>Тип сообщения</summary>
    public AcarsMessageTypeEnum Type { get; set; }

    public string BaseMessageRow { get; set; }

    public IEnumerable<MessagePart> MessageParts { get; private set; }

    public MessageBody() { }

    public MessageBody(string row_message)
    {
        BaseMessageRow = row_message;

        // Trimming lets the type code start at index 0.
        var message = row_message.Trim(' ', '-', '\r');

        // A trimmed row shorter than 3 characters keeps the default type.
        if (message.Length >= 3 && Enum.TryParse(message[..3], true, out AcarsMessageTypeEnum type)) Type = type;

        // UNKNOWN matches no case, so MessageParts stays null.
        switch (Type)
        {
            case AcarsMessageTypeEnum.CFR:

                if (message.Length < 24) return;

                // Characters 3 to 14 hold the date as ddMMyyHHmmss and characters 15 and 16 hold
                // the phase code.
                var date_string = message[3..15].Trim();

                DateTime? datetime;

                try
                {
                    datetime = DateTime.ParseExact(date_string, "ddMMyyHHmmss", CultureInfo.InstalledUICulture);
                }
                catch (Exception)
                {
                    return;
                }

                FlightPhaseEnum? FlightPhase;

                try
                {
                    FlightPhase = GetFlightPhaseEnum(message[15..17].Trim());
                }
                catch (Exception)
                {
                    return;
                }

                // Each piece gets the same date and phase read from the header.
                MessageParts = ACARS_Reader.SplitMessages(message[17..])
                   .Select(message => GetCfrPart(message, datetime.Value, FlightPhase.Value))
                   .Where(m => m != null)
                   .ToArray();
                break;

            case AcarsMessageTypeEnum.CLR:

                // The "CLR" prefix stays in the first piece; GetClrPart returns null for it when
                // it is under 13 characters or its start does not parse as a date.
                var messages = ACARS_Reader.SplitMessages(message);
                MessageParts = messages.Select(GetClrPart)
                   .Where(m => m != null)
                   .ToArray();

                break;
        }

    }

    /// <summary>
    /// A blank or non-numeric code yields 0; any integer is cast as is, even without a named
    /// member.
    /// </summary>
    private static FlightPhaseEnum GetFlightPhaseEnum(string phase)
    {
        if (string.IsNullOrWhiteSpace(phase)) return 0;
        if (!int.TryParse(phase, out var phase_code)) return 0;
        return (FlightPhaseEnum)phase_code;
    }

    private static MessagePart GetCfrPart(string message, DateTime date, FlightPhaseEnum phase)
    {
        var part = new MessagePart { FlightPhase = phase, Date = date };

        // A '#' piece starts with a 10-character CAS followed by 8-character fault groups; any
        // other piece is read as a single fault.
        var cas_signed = message[0] == '#';
        var lenght = message.Length;

        var faults = new List<Entities.CFR.Acars_Fault>();

        if (cas_signed)
        {
            // Such a part keeps the empty default Faults.
            if (lenght < 10)
            {
                part.Incomplete = true;
                return part;
            }

            part.Cas = new Entities.CFR.Acars_CAS(message.Substring(0, 10), AcarsMessageTypeEnum.CFR);

            var countSymbols = lenght - 10;

            if (countSymbols % 8 != 0)
            {
                // Example: length 30 leaves 20 symbols, which rounds down to 16, so two faults are
                // read and the part is Incomplete.
                countSymbols = (int)Math.Round(countSymbols / 8.0, MidpointRounding.ToZero) * 8;
                part.Incomplete = true;
            }

            var countFaults = countSymbols / 8;

            for (var i = 0; i < countFaults; i++)
            {
                faults.Add(new Entities.CFR.Acars_Fault(message.Substring(10 + i * 8, 8), AcarsMessageTypeEnum.CFR));
            }
        }
        else
        {
            // The piece is only flagged here; it is still parsed as a fault.
            if (message.Trim(' ', '@').Length < 8) part.Incomplete = true;
            faults.Add(new Entities.CFR.Acars_Fault(message, AcarsMessageTypeEnum.CFR));
        }

        part.Faults = faults;
        return part;
    }

    /// <summary>Получить сообщение об отказе</summary>
    /// <param name="message">Сообщение отказов</param>
    /// <returns>Коллекция отказов</returns>
    private static MessagePart GetClrPart(string message)
    {
        var part = new MessagePart();

        // A piece needs its marker plus a 12-digit date.
        if (message.Length < 13)
        {
            return null;
        }

        try
        {
            part.Date = DateTime.ParseExact(message.Substring(0, 13).Trim('#', '@'), "ddMMyyHHmmss", CultureInfo.InstalledUICulture);
        }
        catch (Exception)
        {
            part.Incomplete = true;
            // A piece whose date does not parse is dropped by the caller's null filter.
            return null;
        }

        try
        {
            part.FlightPhase = GetFlightPhaseEnum(message.Substring(13, 2).Trim());
        }
        catch (Exception)
        {
            part.Incomplete = true;
            return part;
        }

        var cas_signed = message[0] == '#';
        var lenght = message.Length;

        if (lenght < 24)
        {
            part.Incomplete = true;
            return part;
        }

        // Marker, date and phase take 15 characters; a '#' piece then has a 9-character CAS, so
        // its faults start at 24. Each fault is 11 characters: Example: '#' with length 46 gives
        // 22 symbols, two faults.
        var countSymbols = cas_signed ? lenght - 24 : lenght - 15;

        if (countSymbols % 11 != 0)
        {
            countSymbols = (int)Math.Round(countSymbols / 11.0, MidpointRounding.ToZero) * 11;
            part.Incomplete = true;
        }

        var countFaults = countSymbols / 11;

        var faults = new List<Entities.CFR.Acars_Fault>();

        try
        {
            if (cas_signed)
            {
                part.Cas = new Entities.CFR.Acars_CAS(message.Substring(15, 9), AcarsMessageTypeEnum.CLR);
                for (var i = 0; i < countFaults; i++)
                {
                    faults.Add(new Entities.CFR.Acars_Fault(message.Substring(24 + i * 11, 11), AcarsMessageTypeEnum.CLR));
                }
            }
            else
            {
                for (var i = 0; i < countFaults; i++)
                {
                    faults.Add(new Entities.CFR.Acars_Fault(message.Substring(15 + i * 11, 11), AcarsMessageTypeEnum.CLR));
                }
            }
        }
        catch (Exception e)
        {
            // Faults parsed before the exception are kept in the part.
            Console.WriteLine(e);
        }

        part.Faults = faults;
        return part;
    }
}
