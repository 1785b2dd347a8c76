/*
 * One flat time range, with its index, bounds, averages and the parameter that stopped its growth.
 * Duration is computed from the bounds.
 */
namespace FendeVel.ExpressCore
{
    public struct FRCResult
    {
        public FRCMeanValue[] MeanValues { get; set; }

        public int Number { get; set; }

        public ContainerCore.Parameter ParameterThatLimitedRange { get; set; }

        public double TimeBeg { get; set; }

        public double TimeFin { get; set; }

        public double Duration => TimeFin - TimeBeg;
    }
}
