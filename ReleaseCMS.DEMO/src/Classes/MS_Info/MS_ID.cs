namespace ReleaseCMS.DEMO.Classes.MS_Info;

/// <summary>Идентификатор системы и его порядковый номер</summary>
public struct MS_ID : IEquatable<MS_ID>, IEquatable<int>
{
    /// <summary>Уникальный идентификатор системы</summary>
    public readonly int ID;

    /// <summary>Системный индекс</summary>
    public readonly int SystemId;

    /// <summary>Системный номер</summary>
    public readonly int SystemNumber;

    /// <summary>Центральный блок гидросистемы (0x1128)</summary>
    public static readonly MS_ID HydraulicCentral = new(0x128, 1);

    /// <summary>Основной блок AFC (0x2128)</summary>
    public static readonly MS_ID AFCmain = new(0x128, 2);

    /// <summary>Конструктор упаковки идентификатора системы и её порядкового номера</summary>
    /// <param name="ID">Конвертилируемый из int идентификатор</param>
    public MS_ID(int ID) : this(ID & 0xfff, ID >> 0xc & 0xf) { }

    /// <summary>Конструктор упаковки идентификатора системы и её порядкового номера</summary>
    /// <param name="id">Номер системы</param>
    /// <param name="N">Порядковый номер системы</param>
    public MS_ID(int id, int N)
    {
        // SystemId and SystemNumber keep the arguments as given, without masking. Equals and
        // GetHashCode use these fields, so two values built from out-of-range arguments can
        // compare unequal even when their packed ID matches.
        SystemId = id;
        SystemNumber = N;
        // The low 12 bits hold the system number and bits 12–15 hold the sequence number. Anything
        // higher is dropped. For example, id 0x123 and N 2 give 0x2123 (8483), and the int
        // constructor unpacks 8483 back to 0x123 and 2.
        ID = (id & 0xfff) + ((N & 0xf) << 0xc);
    }

    /// <summary>Проверка равенства двух идентификаторов</summary>
    public bool Equals(MS_ID ID) => SystemId == ID.SystemId && SystemNumber == ID.SystemNumber;

    /// <summary>Проверка равноства двух идентификаторов</summary>
    public bool Equals(int ID) => Equals(new MS_ID(ID));

    /// <summary>Хеш-код</summary>
    public override int GetHashCode() => SystemId * 397 ^ SystemNumber;

    /// <summary>Текстовое представление идентификатора</summary>
    public override string ToString() => $"MsID:{ID}(id:{SystemId:x3}|#:{SystemNumber:D1})";

    /// <summary>Проверка равенства с динамическим объектом</summary>
    public override bool Equals(object? obj) => obj is MS_ID id && Equals(id);

    /// <summary>Проверка на равенство двух идентификаторов</summary>
    public static bool operator ==(MS_ID left, MS_ID right) => left.Equals(right);

    /// <summary>Проверка на неравенстро двух идентификаторов</summary>
    public static bool operator !=(MS_ID left, MS_ID right) => !left.Equals(right);

    /// <summary>Преобразователь к целочисленному значению</summary>
    public static implicit operator int(MS_ID ID) => (ID.SystemId & 0xfff) + ((ID.SystemNumber & 0xf) << 0xc);

    /// <summary>Преобразователь к типу структуры</summary>
    public static implicit operator MS_ID(int ID) => new(ID);
}
