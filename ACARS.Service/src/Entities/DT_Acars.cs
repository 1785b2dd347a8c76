namespace ACARS.Service.Entities;

/// <summary>Дата АРМС</summary>
public class DT_Acars
{
    /// <summary>Инициализация нового экземпляра <see cref="DT_Acars"/></summary>
    public DT_Acars() { }

    /// <summary>
    /// Инициализация нового экземпляра <see cref="DT_Acars"/> на основе данных сообщения
    /// </summary>
    /// <param name="DT_row">Строка сообщения</param>
    public DT_Acars(string DT_row)
    {
        // Leaves all fields null unless the row starts with "DT" and has exactly five
        // space-separated tokens.
        if (string.IsNullOrWhiteSpace(DT_row) || !DT_row.StartsWith("DT")) return;

        var splited = DT_row.Split(' ');

        if (splited.Length != 5) return;

        Identifier = splited[0];
        Provider = splited[1];
        Station = splited[2];
        Date = splited[3];
        MessageSequenceNumberArnic618 = splited[4];
    }

    /// <summary>Тэг сообщения для идентификации типа сообщения</summary>
    public string Identifier { get; set; }

    /// <summary>Тэг провайдера</summary>
    public string Provider { get; set; }

    /// <summary>Тэг станции</summary>
    public string Station { get; set; }

    /// <summary>Дата</summary>
    public string Date { get; set; }

    /// <summary>Порядковый номер сообщения в соответствии с ARINC 618</summary>
    public string MessageSequenceNumberArnic618 { get; set; }
}
