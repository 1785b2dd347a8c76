namespace ACARS.Service.Entities;

/// <summary>Тип полета АРМС</summary>
public class FI_Acars
{
    /// <summary>Инициализация нового экземпляра <see cref="FI_Acars"/></summary>
    public FI_Acars() { }

    /// <summary>
    /// Инициализация нового экземпляра <see cref="FI_Acars"/> на основе данных сообщения
    /// </summary>
    /// <param name="FI_row">Строка сообщения</param>
    public FI_Acars(string FI_row)
    {
        // Both fields stay null unless the row starts with "FI" and has exactly one '/'.
        if (string.IsNullOrWhiteSpace(FI_row) || !FI_row.StartsWith("FI")) return;

        var splited = FI_row.Trim().Split('/');

        if (splited.Length != 2) return;

        // Takes the second space-separated token before '/'. If that part has no space, this
        // indexing throws.
        FlightNumber = splited[0].Split(' ')[1];
        AircraftNumber = splited[1];
    }

    /// <summary>Номер рейса</summary>
    public string FlightNumber { get; set; }

    /// <summary>Регистрационный номер воздушного судна</summary>
    public string AircraftNumber { get; set; }
}
