/*
 * Holds one flight header record with registration, start and end times, flight number, airports
 * and a ground-leg flag, filled from a header DataRow by column name. Equality and the hash code
 * use only registration, flight number and the two times, so records that differ only in airports
 * or leg count as equal.
 */
using System.Data;
using System.Text;
using Entity = MathCore.EF7.Enities.Base.Entity;

namespace BSTO.Domain.ComplexInfo;

public class FlightInfo : Entity
{
    public string RegistrationNo { get; init; }

    public DateTime StartTime { get; init; }

    public DateTime EndTime { get; init; }

    public string FlightNo { get; init; }

    public string Departure { get; init; }

    public string Destination { get; init; }

    public bool IsGroundLeg { get; init; }

    public FlightInfo() { }
    /// <summary>
    /// The column names must match the header table; Field&lt;T&gt; throws InvalidCastException
    /// when a DateTime or int column holds DBNull, while string columns give null.
    /// </summary>
    public FlightInfo(DataRow HeaderRow)
    {
        RegistrationNo = HeaderRow.Field<string>("REGISTRATIONNO");
        StartTime = HeaderRow.Field<DateTime>("STARTDATEANDTIME");
        EndTime = HeaderRow.Field<DateTime>("ENDDATEANDTIME");
        FlightNo = HeaderRow.Field<string>("FLIGHTNO");
        Departure = HeaderRow.Field<string>("DEPARTUREAIRPORT");
        Destination = HeaderRow.Field<string>("DESTINATIONAIRPORT");
        var leg = HeaderRow.Field<int>("LEGNO");
        // Only leg number 128 marks a ground leg; for example, 1 or 129 give false.
        IsGroundLeg = leg == 128;
    }

    /// <summary>
    /// IsGroundLeg is left out of the text.
    /// </summary>
    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.Append("{");
        sb.Append("RegistrationNo = ");
        sb.Append(RegistrationNo);
        sb.Append(", StartTime = ");
        sb.Append(StartTime);
        sb.Append(", EndTime = ");
        sb.Append(EndTime);
        sb.Append(", FlightNo = ");
        sb.Append(FlightNo);
        sb.Append(", Departure = ");
        sb.Append(Departure);
        sb.Append(", Destination = ");
        sb.Append(Destination);
        sb.Append(" }");
        return sb.ToString();
    }

    public override bool Equals(object value)
    {
        var TypeString = EqualityComparer<string>.Default;
        var TypeTimeStep = EqualityComparer<DateTime>.Default;

        return value is FlightInfo t &&
               TypeString.Equals(t.RegistrationNo, RegistrationNo) &&
               TypeTimeStep.Equals(t.StartTime, StartTime) &&
               TypeTimeStep.Equals(t.EndTime, EndTime) &&
               TypeString.Equals(t.FlightNo, FlightNo);
    }

    /// <summary>
    /// Combines the same four fields as Equals, so equal records get equal hashes; in the default
    /// unchecked context an overflowing multiplication wraps.
    /// </summary>
    public override int GetHashCode()
    {
        var TypeString = EqualityComparer<string>.Default;
        var TypeTime = EqualityComparer<DateTime>.Default;

        var hashCode = 2049903426;
        hashCode = hashCode * -1521134295 + TypeString.GetHashCode(RegistrationNo);
        hashCode = hashCode * -1521134295 + TypeTime.GetHashCode(StartTime);
        hashCode = hashCode * -1521134295 + TypeTime.GetHashCode(EndTime);
        hashCode = hashCode * -1521134295 + TypeString.GetHashCode(FlightNo);
        return hashCode;
    }
}
