/*
 * Describes one span in which a parameter is invalid, and stores the span's length and the
 * parameter's indexed value at its start.
 */
using FendeVel.ContainerCore;

namespace FendeVel.ContainerCore.Parameters.Invalid;

public record InvalidParameterRanges(Parameter Parameter, double TimeStart, double TimeEnd, InvalidParameterRangeType InvalidType)
{
  /// <summary>
  /// This is set once at construction, so a with-expression that changes TimeStart or TimeEnd keeps
  /// the old Duration.
  /// </summary>
  public double Duration { get; init; } = TimeEnd - TimeStart;

  public double InvalidValue { get; init; } = Parameter[TimeStart];
}
