// Stand-in for MathCore (package not served here): linear interpolation, as this product's files call it.
namespace MathCore.Interpolation;

public static class Linear
{
    /// <summary>Value at x of the straight line through (x1, y1) and (x2, y2)</summary>
    public static double Interpolate(double x, double x1, double y1, double x2, double y2) =>
        y1 + (x - x1) * (y2 - y1) / (x2 - x1);
}
