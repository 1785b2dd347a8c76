/*
 * Kinds of fault origin, each with a fixed integer code from one to five.
 */
namespace ReleaseCMS.DEMO.Classes.Origins;

public enum OriginType : int
{
    InternalFault = 1,
    IntraMSSourceFault = 2,
    IntraMSSourceSinkFeult = 3,
    IntraSinkFault = 4,
    ItersourceFault = 5
}
