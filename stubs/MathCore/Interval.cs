// Stand-in for MathCore (package not served here): Interval, only the members this product's files call.
namespace MathCore;

/// <summary>Numeric interval [Min, Max]</summary>
public readonly record struct Interval(double Min, double Max);
