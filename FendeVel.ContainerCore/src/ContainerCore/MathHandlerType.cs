/*
 * Enumerates the selectable math handlers; None is zero, which is the enum's default value.
 */
namespace FendeVel.ContainerCore
{
    public enum MathHandlerType
    {
        None,
        MovingAverage,
        MovingAverageWeights,
        MovingMedian
    }
}
