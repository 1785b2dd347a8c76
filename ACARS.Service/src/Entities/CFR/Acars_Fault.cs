using ACARS.Service.Enums;

namespace ACARS.Service.Entities.CFR;

/// <summary>Ошибка кода ACARS</summary>
public class Acars_Fault
{
    /// <summary>Код отказа (FID)</summary>
    public int FaultId { get; set; }

    /// <summary>Код бортовой системы (МС)</summary>
    public int MS_ID { get; set; }

    /// <summary>Код системного этапа полета к которому относится отказ</summary>
    public int? Occurrence { get; set; }

    /// <summary>Инциализация нового экземпляра <see cref="Acars_Fault"/></summary>
    /// <param name="message">Данные сообщения АРМС</param>
    /// <param name="type">Тип сообщения ACARS wireless</param>
    public Acars_Fault(string message, AcarsMessageTypeEnum type)
    {
        switch (type)
        {
            case AcarsMessageTypeEnum.CFR:
                ReadCFR(message);
                break;
            case AcarsMessageTypeEnum.CLR:
                ReadCLR(message);
                break;
        }
    }

    /// <summary>Прочитать CFR сообщение АРМС</summary>
    /// <param name="message">Данные сообщения АРМС</param>
    private void ReadCFR(string message)
    {
        // The first 8 chars after trimming are two 4-digit hex fields. For example, "001A00FF"
        // gives FaultId 26 and MS_ID 255. Invalid hex throws a FormatException.
        var s = message.Trim('@', '#');
        var first_number = s.Substring(0, 4);
        FaultId = Convert.ToInt32(first_number, 16);
        var second_number = s.Substring(4, 4);
        MS_ID = Convert.ToInt32(second_number, 16);
    }

    /// <summary>Прочитать CLR сообщение АРМС</summary>
    /// <param name="message">Данные сообщения АРМС</param>
    private void ReadCLR(string message)
    {
        var m = message.Trim('@', '#');
        var first_number = m.Substring(0, 4);
        FaultId = Convert.ToInt32(first_number, 16);
        var second_number = m.Substring(4, 4);
        MS_ID = Convert.ToInt32(second_number, 16);

        // The 3 characters after the two hex fields are decimal. Non-numeric text leaves
        // Occurrence null, but a string shorter than 11 characters makes Substring throw.
        if (int.TryParse(m.Substring(8, 3), out var occurence)) Occurrence = occurence;
    }
}
