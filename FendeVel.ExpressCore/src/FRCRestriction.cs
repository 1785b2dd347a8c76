/*
 * Parameter with the tolerance limit used when searching for flat ranges.
 */
namespace FendeVel.ExpressCore
{
    public struct FRCRestriction
    {
        public ContainerCore.Parameter Param { get; set; }
        public double Tolerance { get; set; }
    }
}
