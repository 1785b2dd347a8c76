using BSTO.Domain.Base.Interfaces;
using BSTO.Domain.EngineeringData;
using BSTO.Domain.EngineeringData.Lobs;
using BSTO.Domain.Fault;
using BSTO.Domain.MSInfo;
using BSTO.Domain.Origins;
using BSTO.Domain.Tasks;
using MathCore.Annotations;
using MathCore.EF7.Enities.Base;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Text;
using Entity = MathCore.EF7.Enities.Base.Entity;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;

namespace BSTO.Domain.ComplexInfo;
/// <summary>Модель сообщения отказа</summary>
public class FaultMessage : Entity, IFlightInfo
{
    /// <summary>
    /// Throws if Fault is null, as after the parameterless constructor.
    /// </summary>
    public DateTime Time => Fault.Time;

    /// <summary>Отказ</summary>
    public virtual FaultInfo Fault { get; init; }

    /// <summary>
    /// Part of IFlightInfo; compared in Equals and GetHashCode.
    /// </summary>
    public virtual FlightInfo Flight { get; init; }

    /// <summary>Внешний ключ первого источника отказа</summary>
    public int? Origin1STId { get; init; }
    /// <summary>Первый источник отказа</summary>
    [CanBeNull, ForeignKey(nameof(Origin1STId))]
    public virtual OriginInfo Origin1ST { get; init; }
    /// <summary>Внешний ключ второго источника отказа</summary>
    public int? Origin2NDId { get; init; }
    /// <summary>Второй источник отказа</summary>
    [CanBeNull, ForeignKey(nameof(Origin2NDId))]
    public virtual OriginInfo Origin2ND { get; init; }
    /// <summary>Внешний ключ третьего источника отказа</summary>
    public int? Origin3RTId { get; init; }
    /// <summary>Третий источник отказа</summary>
    [CanBeNull, ForeignKey(nameof(Origin3RTId))]
    public virtual OriginInfo Origin3RT { get; init; }

    /// <summary>
    /// Null when no LOBS entry matches or no data block was passed.
    /// </summary>
    [CanBeNull] public virtual Lobs LobsValue { get; init; }

    /// <summary>Ручные задачи</summary>
    [NotMapped, JsonIgnore]
    public virtual ICollection<ScheduledMaintenanceData> Tasks { get; set; } = new List<ScheduledMaintenanceData>();

    /// <summary>
    /// Tasks is not persisted, so after loading from the database this is false until tasks are
    /// filled in again.
    /// </summary>
    [NotMapped,JsonIgnore]
    public bool HaveTaskData => Tasks.Count > 0;

    /// <summary>Создаёт новый объект сообщения отказа</summary>
    public FaultMessage() { }
    /// <summary>Создаёт новый объект сообщения отказа</summary>
    /// <param name="fault">Отказ</param>
    /// <param name="header">Запись заголовка</param>
    /// <param name="Origin">Источники</param>
    public FaultMessage(FaultInfo fault, FlightInfo header, [CanBeNull] LobsBlock DataBlock, Dictionary<int, DataRow> Origin)
    {
        // Fault must be non-null: Time and every later step read it.
        Fault = fault;
        Flight = header;

        // Engineering data is matched first, then FDE (only if some LOBS id carries the same hex),
        // then the third, second and first origin ids, so a set third origin wins over the first.
        // Matching compares hex strings; the origin branches read that hex string as a decimal
        // int, as the script writes the id; one that is no decimal number matches nothing.
        if (fault.EngineeringData != null)
            LobsValue = DataBlock?.Lobs_Value?.FirstOrDefault(v => v.Lob_Ids.GetStringHexFromUlong() == fault.EngineeringData.GetStringHexFromUlong());
        else if (fault.FaultFDE != null && CheckFDE(fault.FaultFDE, DataBlock?.Lobs_Value?.Select(v => v.Lob_Ids)))
            LobsValue = DataBlock?.Lobs_Value?.FirstOrDefault(v => v.Lob_Ids.GetStringHexFromUlong() == fault.FaultFDE.GetStringHexFromUlong());
        else if (fault.FaultOrigin3rt.HasValue)
            LobsValue = DataBlock?.Lobs_Value?.FirstOrDefault(v => int.TryParse(v.Lob_Ids.GetStringHexFromUlong(), out var id) && id == fault.FaultOrigin3rt);
        else if (fault.FaultOrigin2nd.HasValue)
            LobsValue = DataBlock?.Lobs_Value?.FirstOrDefault(v => int.TryParse(v.Lob_Ids.GetStringHexFromUlong(), out var id) && id == fault.FaultOrigin2nd);
        else
            LobsValue = DataBlock?.Lobs_Value?.FirstOrDefault(v => int.TryParse(v.Lob_Ids.GetStringHexFromUlong(), out var id) && id == fault.FaultOrigin1st);

        // MSinfo may be null; origins are then built with a null ms and the message is not
        // registered anywhere.
        var ms = Fault.MSinfo;

        // A missing key in Origin throws KeyNotFoundException; it is caught and only printed, so
        // the message is still built with the origins assigned before the failure left null.
        try
        {
            Origin1ST = new OriginInfo(Origin[Fault.FaultOrigin1st], ms);

            if (Fault.FaultOrigin2nd.HasValue) Origin2ND = new OriginInfo(Origin[Fault.FaultOrigin2nd.Value], ms);
            if (Fault.FaultOrigin3rt.HasValue) Origin3RT = new OriginInfo(Origin[Fault.FaultOrigin3rt.Value], ms);
        }
        catch (Exception exception)
        {
            Console.WriteLine(exception);
        }

        // Registration happens last, after the fault, flight, LOBS value and origins are set, so
        // the registry never sees a message without its fault or flight.
        ms?.RegistredFaults.Add(this);
    }

    /// <summary>Создаёт новый объект сообщения отказа</summary>
    /// <param name="FaultDataRow">Строка отказа</param>
    /// <param name="MsBase">База данных МС</param>
    /// <param name="Origin">Источники</param>
    [Obsolete("Конструктор устарел, используйте другой способ инициализации", true)]
    public FaultMessage(DataRow FaultDataRow, MS_Base MsBase, Dictionary<int, DataRow> Header, Dictionary<int, DataRow> Origin, [CanBeNull] LobsBlock DataBlock)
    {
        {
            var fault = new FaultInfo(FaultDataRow, MsBase);
            Fault = fault;
            // The flight header is looked up by the fault id, so Header must be keyed by FaultID;
            // a missing key throws here.
            Flight = new FlightInfo(Header[Fault.FaultID]);
            if (fault.EngineeringData != null)
                LobsValue = DataBlock?.Lobs_Value?.FirstOrDefault(v => v.Lob_Ids.GetStringHexFromUlong() == fault.EngineeringData.GetStringHexFromUlong());
            else if (fault.FaultFDE != null && CheckFDE(fault.FaultFDE, DataBlock?.Lobs_Value?.Select(v => v.Lob_Ids)))
                LobsValue = DataBlock?.Lobs_Value?.FirstOrDefault(v => v.Lob_Ids.GetStringHexFromUlong() == fault.FaultFDE.GetStringHexFromUlong());
            else if (fault.FaultOrigin3rt.HasValue)
                LobsValue = DataBlock?.Lobs_Value?.FirstOrDefault(v => int.Parse(v.Lob_Ids.GetStringHexFromUlong()) == fault.FaultOrigin3rt);
            else if (fault.FaultOrigin2nd.HasValue)
                LobsValue = DataBlock?.Lobs_Value?.FirstOrDefault(v => int.Parse(v.Lob_Ids.GetStringHexFromUlong()) == fault.FaultOrigin2nd);
            else
                LobsValue = DataBlock?.Lobs_Value?.FirstOrDefault(v => int.Parse(v.Lob_Ids.GetStringHexFromUlong()) == fault.FaultOrigin1st);
        }

        var ms = Fault.MSinfo;

        // Unlike the other constructor, a missing origin key is not caught here.
        Origin1ST = new OriginInfo(Origin[Fault.FaultOrigin1st], ms);

        if (Fault.FaultOrigin2nd.HasValue) Origin2ND = new OriginInfo(Origin[Fault.FaultOrigin2nd.Value], ms);
        if (Fault.FaultOrigin3rt.HasValue) Origin3RT = new OriginInfo(Origin[Fault.FaultOrigin3rt.Value], ms);
    }

    /// <summary>Проверка, что вхоодной массив можно найти в последовательности массивов</summary>
    private static bool CheckFDE(byte[] fde, IEnumerable<byte[]>? data)
    {
        // No LOBS block or no values means nothing can match, so FDE is skipped and origin
        // matching follows.
        if (data is null) return false;
        var fde_string = fde.GetStringHexFromUlong();
        return data.Any(d => d.GetStringHexFromUlong() == fde_string);
    }

    /// <summary>Строковое представление записи отказа</summary>
    /// <returns>Строковое представление записи отказа</returns>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append("{ Fault = ")
               .Append(Fault)
               .Append("{ LobsValue = ")
               .Append(LobsValue)
               .Append(", Flight = ")
               .Append(Flight)
               .Append(", Origin1ST = ")
               .Append(Origin1ST)
               .Append(", Origin2ND = ")
               .Append(Origin2ND)
               .Append(", Origin3RT = ")
               .Append(Origin3RT)
              .Append(" }");
        return builder.ToString();
    }

    /// <summary>Определяет, равен ли заданный объект текущему объекту.</summary>
    /// <param name="value">Объект для сравнения с текущим объектом.</param>
    /// <returns>
    /// true, если указанный объект равен текущему объекту; в противном случае — false.
    /// </returns>
    public override bool Equals(object value)
    {
        // Only fault, flight and origins count; LobsValue and Tasks are ignored, so two messages
        // that differ only in those are equal.
        var m = value as FaultMessage;
        return m != null && EqualityComparer<FaultInfo>.Default.Equals(m.Fault, Fault) && EqualityComparer<FlightInfo>.Default.Equals(m.Flight, Flight)
        && EqualityComparer<OriginInfo>.Default.Equals(m.Origin1ST, this.Origin1ST)
        && EqualityComparer<OriginInfo>.Default.Equals(m.Origin2ND, this.Origin2ND)
        && EqualityComparer<OriginInfo>.Default.Equals(m.Origin3RT, this.Origin3RT);
    }

    /// <summary>Служит хэш-функцией по умолчанию.</summary>
    /// <returns>Хэш-код для текущего объекта.</returns>
    public override int GetHashCode()
    {
        // Same fields as Equals, in the same order, so equal messages hash alike; the arithmetic
        // wraps around silently on overflow.
        var hashCode = 2049903426;
        hashCode = hashCode * -1521134295 + EqualityComparer<FaultInfo>.Default.GetHashCode(Fault);
        hashCode = hashCode * -1521134295 + EqualityComparer<FlightInfo>.Default.GetHashCode(Flight);
        hashCode = hashCode * -1521134295 + EqualityComparer<OriginInfo>.Default.GetHashCode(Origin1ST);
        hashCode = hashCode * -1521134295 + EqualityComparer<OriginInfo>.Default.GetHashCode(Origin2ND);
        hashCode = hashCode * -1521134295 + EqualityComparer<OriginInfo>.Default.GetHashCode(Origin3RT);
        return hashCode;
    }
}
