namespace BSTO.Domain.Enums;

/// <summary>Состояние отказа</summary>
public enum FaultStateEnum
{
    /// <summary>Неизвестен</summary>
    Unknown = -1,

    /// <summary>Неактивен</summary>
    Inactive = 0,

    /// <summary>Активен прямо сейчас</summary>
    Active = 1,

    /// <summary>Защелкнут (не забыт)</summary>
    Latched = 2,

    /// <summary>Неопределён</summary>
    Indeterminate = 3,
}
