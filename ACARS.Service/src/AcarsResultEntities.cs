using ACARS.Service.Enums;

using BSTO.Domain.Enums;

namespace ACARS.Service;

/// <summary>Результат чтения отказа АРМС</summary>
public class AcarsFault
{
    /// <summary>Код отказа</summary>
    public int FaultId { get; set; }

    /// <summary>Код МС</summary>
    public int MsId { get; set; }

    /// <summary>Дата</summary>
    public DateTime? Date { get; set; }

    /// <summary>Этап полета</summary>
    public FlightPhaseEnum? FlightPhase { get; set; }

    /// <summary>Сообщение неполное</summary>
    public bool Incomplete { get; set; }

    /// <summary>Количество</summary>
    public int? Occurrence { get; set; }

    /// <summary>Номер рейса</summary>
    public string FlightNumber { get; set; }

    /// <summary>Номер судна</summary>
    public string AircraftNumber { get; set; }

    /// <summary>Тип сообщения</summary>
    public AcarsMessageTypeEnum MessageType { get; set; }
}

/// <summary>Результат чтения контекстных кодов АРМС</summary>
public class AcarsCas
{
    /// <summary>Код отказа</summary>
    public string CasId { get; set; }

    /// <summary>Дата</summary>
    public DateTime? Date { get; set; }

    /// <summary>Этап полета</summary>
    public FlightPhaseEnum? FlightPhase { get; set; }

    /// <summary>Сообщение неполное</summary>
    public bool Incomplete { get; set; }

    /// <summary>Номер рейса</summary>
    public string FlightNumber { get; set; }

    /// <summary>Номер судна</summary>
    public string AircraftNumber { get; set; }

    /// <summary>Тип сообщения</summary>
    public AcarsMessageTypeEnum MessageType { get; set; }
}
