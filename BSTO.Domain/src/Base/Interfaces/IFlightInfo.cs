/*
 * Gives access to the flight record that an implementing object belongs to.
 */
using BSTO.Domain.ComplexInfo;

namespace BSTO.Domain.Base.Interfaces;

public interface IFlightInfo
{
    /// <summary>Данные о полете</summary>
    FlightInfo Flight { get; }
}
