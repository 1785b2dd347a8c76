namespace ACARS.Service.Enums;

/// <summary>Тип АРМС сообщения</summary>
public enum AcarsMessageTypeEnum
{
    /// <summary>Не определен</summary>
    UNKNOWN,

    /// <summary>Сообщение ACARS-ГРАЧ</summary>
    CFR,

    /// <summary>Сообщение ACARS-АПЧ</summary>
    CLR
}
