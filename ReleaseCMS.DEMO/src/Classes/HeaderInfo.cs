/*
 * Builds a header record for a flight leg, either from an ACARS fault or CAS message or from a
 * DataRow read by fixed column names. Equality and hashing use registration, start and end time,
 * flight number, departure and destination only. Two headers that differ only in ID, CMA_ID, LegNo
 * or cMaleCount therefore compare equal and hash alike. The DataRow constructor takes a
 * caller-owned ref flag, so the check for the optional leg-count column is made once and then
 * reused for later rows.
 */
using System.Data;
using System.Text;
using ACARS.Service;

namespace ReleaseCMS.DEMO.Classes;

public sealed class HeaderInfo
{
    public int ID { get; }
    public string? RegistrationNo { get; }
    public int CMA_ID { get; }
    public DateTime StartTime { get; }
    public DateTime EndTime { get; }
    public int LegNo { get; }
    public string? FlightNo { get; }
    public string? Departure { get; }
    public string? Destination { get; }
    public int cMaleCount { get; }

    /// <summary>
    /// Only registration and flight number are set here; ID, times, LegNo and the airports keep
    /// their defaults, for example DateTime.MinValue for the times.
    /// </summary>
    public HeaderInfo(AcarsFault fault)
    {
        RegistrationNo = fault.AircraftNumber;
        FlightNo = fault.FlightNumber;
    }

    public HeaderInfo(AcarsCas cas)
    {
        RegistrationNo = cas.AircraftNumber;
        FlightNo = cas.FlightNumber;
    }

    public HeaderInfo(DataRow HeaderRow, MS_Info.MS_Base MsBase, ref bool? IsCmaLegCountExist)
    {
        var registrationNo = HeaderRow.Field<string>("REGISTRATIONNO");
        // A value that is blank or made only of dashes is kept as it is, and any other value is
        // replaced by DEMO: "---" stays "---", "ABC" becomes "DEMO". The next three fields follow
        // the same rule.
        RegistrationNo = registrationNo.Trim('-').IsNullOrWhiteSpace() ? registrationNo : "DEMO";
        var flightNo = HeaderRow.Field<string>("FLIGHTNO");
        FlightNo = flightNo.Trim('-').IsNullOrWhiteSpace() ? flightNo : "DEMO";
        var departure = HeaderRow.Field<string>("DEPARTUREAIRPORT");
        Departure = departure.Trim('-').IsNullOrWhiteSpace() ? departure : "DEMO";
        var destination = HeaderRow.Field<string>("DESTINATIONAIRPORT");
        Destination = destination.Trim('-').IsNullOrWhiteSpace() ? destination : "DEMO";
        ID = HeaderRow.Field<int>("HEADERID");
        CMA_ID = HeaderRow.Field<int>("CMAID");
        StartTime = HeaderRow.Field<DateTime>("STARTDATEANDTIME");
        EndTime = HeaderRow.Field<DateTime>("ENDDATEANDTIME");
        LegNo = HeaderRow.Field<int>("LEGNO");
        // The first call with a null flag stores whether the table has a CMALEGCOUNT column, and
        // later calls reuse that answer, so one flag should serve rows of one table. Without the
        // column, cMaleCount stays 0.
        if (!(IsCmaLegCountExist ??= HeaderRow.Table.Columns["CMALEGCOUNT"] != null)) return;
        cMaleCount = HeaderRow.Field<int>("CMALEGCOUNT");
    }

    /// <summary>
    /// Lists every property, including the ones that Equals ignores.
    /// </summary>
    public override string ToString()
    {
        var sb = new StringBuilder();

        sb.Append("{ ID = ");
        sb.Append(ID);
        sb.Append(", RegistrationNo = ");
        sb.Append(RegistrationNo);
        sb.Append(", CMA_ID = ");
        sb.Append(CMA_ID);
        sb.Append(", StartTime = ");
        sb.Append(StartTime);
        sb.Append(", EndTime = ");
        sb.Append(EndTime);
        sb.Append(", LegNo = ");
        sb.Append(LegNo);
        sb.Append(", FlightNo = ");
        sb.Append(FlightNo);
        sb.Append(", Departure = ");
        sb.Append(Departure);
        sb.Append(", Destination = ");
        sb.Append(Destination);
        sb.Append(", cMaleCount = ");
        sb.Append(cMaleCount);
        sb.Append(" }");

        return sb.ToString();
    }

    /// <summary>
    /// Compares the same six fields that GetHashCode combines, so equal headers always give equal
    /// hashes.
    /// </summary>
    public override bool Equals(object? value)
    {
        var bool_comparer = EqualityComparer<string?>.Default;
        var dateTime_comparer = EqualityComparer<DateTime>.Default;
        return value is HeaderInfo info
&& bool_comparer.Equals(info.RegistrationNo, RegistrationNo) && dateTime_comparer.Equals(info.StartTime, StartTime) && dateTime_comparer.Equals(info.EndTime, EndTime) &&
                bool_comparer.Equals(info.FlightNo, FlightNo) && bool_comparer.Equals(info.Departure, Departure) && bool_comparer.Equals(info.Destination, Destination);
    }

    public override int GetHashCode()
    {
        int hashCode = 2049903426;
        var bool_comparer = EqualityComparer<string?>.Default;
        hashCode = hashCode * -1521134295 + bool_comparer.GetHashCode(RegistrationNo);
        var dateTime_comparer = EqualityComparer<DateTime>.Default;
        hashCode = hashCode * -1521134295 + dateTime_comparer.GetHashCode(StartTime);
        hashCode = hashCode * -1521134295 + dateTime_comparer.GetHashCode(EndTime);
        hashCode = hashCode * -1521134295 + bool_comparer.GetHashCode(FlightNo);
        hashCode = hashCode * -1521134295 + bool_comparer.GetHashCode(Departure);
        hashCode = hashCode * -1521134295 + bool_comparer.GetHashCode(Destination);
        return hashCode;
    }
}
