/*
 * Lists the kinds of fault source, with -1 for unknown; no member is named for 0, the default
 * value.
 */
namespace BSTO.Domain.Enums
{
    /// <summary>Тип источника(подисточника) отказа</summary>
    public enum OriginType
    {
        /// <summary>Неизвестен</summary>
        Unknown = -1,

        /// <summary>Внутренний отказ</summary>
        InternalFault = 1,

        IntraMSSourceFault = 2,

        IntraMSSourceSinkFeult = 3,
        IntraSinkFault = 4,
        ItersourceFault = 5,
    }
}
