using System.ComponentModel;

namespace BSTO.Domain.Enums;

/// <summary>Фаза полёта</summary>
public enum FlightPhaseEnum
{
    /// <summary>Неопределено</summary>
    [Description("--")]
    Unknown = 0,

    /// <summary>Выезд от шлюза</summary>
    [Description("Gate departure")]
    GateDeparture = 1,

    /// <summary>Руление</summary>
    [Description("Taxi out")]
    TaxiOut = 2,

    /// <summary>Отрыв от ВПП</summary>
    [Description("Initial Take-Off")]
    InitialTakeOff = 3,

    /// <summary>Взлёт</summary>
    [Description("Take-Off")]
    TakeOff = 4,

    /// <summary>При удалении от аэропорта</summary>
    [Description("Departure")]
    Departure = 5,

    /// <summary>Крейсерский полёт</summary>
    [Description("Cruise")]
    Cruise = 6,

    /// <summary>При приближении к аэропорту</summary>
    [Description("Approach")]
    Approach = 7,

    /// <summary>Посадка</summary>
    [Description("Landing")]
    Landing = 8,

    /// <summary>Руление</summary>
    [Description("Taxi in")]
    TaxiIn = 9,

    /// <summary>Подъезд к шлюзу</summary>
    [Description("Gate arrival")]
    GateArrival = 10,

    /// <summary>
    /// A second unknown value, -1, kept apart from Unknown = 0; both mean no phase, with different
    /// display text.
    /// </summary>
    [Description("-")]
    Unknown2 = -1,
}
