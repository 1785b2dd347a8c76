using ACARS.Service.Enums;

namespace ACARS.Service.Entities.CFR;

/// <summary>Ошибка кода ACARS</summary>
public class Acars_CAS
{
    /// <summary>Код доп. информации (CAS)</summary>
    public string CasId { get; set; }

    /// <summary>Инициализация нового экземпляра <see cref="Acars_CAS"/></summary>
    /// <param name="data">Данные сообщения АРМС</param>
    /// <param name="type">Тип сообщения ACARS wireless</param>
    public Acars_CAS(string data, AcarsMessageTypeEnum type)
    {
        // Both message types currently store the code the same way, with the marker and spaces
        // trimmed.
        switch (type)
        {
            case AcarsMessageTypeEnum.CFR:
                this.CasId = data.Trim('#', ' ');
                break;
            case AcarsMessageTypeEnum.CLR:
                CasId = data.Trim('#', ' ');
                break;
        }
    }
}
