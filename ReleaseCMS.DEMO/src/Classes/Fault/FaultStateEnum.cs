/*
 * States a fault can be in: inactive, active, latched or indeterminate.
 */
namespace ReleaseCMS.DEMO.Classes.Fault;
public enum FaultStateEnum
{
    Inactive, 
    Active, 
    Latched, 
    Indeterminate
}
