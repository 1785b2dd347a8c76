/*
 * Parameter paired with its mean value over one flat range found by FlatRangeCalculation.
 */
namespace FendeVel.ExpressCore
{
    public struct FRCMeanValue
    {
        public ContainerCore.Parameter Param { get; set; }

        public double Value { get; set; }
    }
}
