/*
 * Holds one aircraft system fault record, built either from an ACARS fault packet or from a
 * database row, and links it to reference data. Each constructor looks up the system in MS_Base by
 * MsID, then the fault description in that system's FaultsDict by FaultID. Either lookup may find
 * nothing, and MSName and TroubleShutingText supply fallbacks in that case. All values are set in
 * the constructors and only read afterwards. Equality and hashing compare the recorded fault
 * fields, not ID or the reference data.
 */
using System.Linq;
using System.Data;
using System.Collections.Generic;
using BSTO.Domain.Enums;

namespace ReleaseCMS.DEMO.Classes.Fault
{
    public class FaultInfo
    {
        /// <summary>
        /// _MS is null when MS_Base returns nothing for MsID, and _MS_FaultInfo stays null when
        /// either the system or the fault key is not found; the MSName fallback prints MsID in
        /// braces.
        /// </summary>
        private readonly MS_Info.MS_Info      _MS;
        private readonly MS_Info.MS_FaultInfo _MS_FaultInfo;

        /// <summary>Уникальный идентификатор записи о неисправности в БД</summary>
        public int ID { get; }

        /// <summary>Уникальный идентификатор неисправности в системе</summary>
        public int FaultID { get; }

        /// <summary>Идентификатор системы воздушного судна (MS)</summary>
        public MS_Info.MS_ID MsID { get; }

        /// <summary>Система воздушного судна</summary>
        public MS_Info.MS_Info MS => _MS;

        /// <summary>Название системы</summary>
        public string MSName => !string.IsNullOrWhiteSpace(_MS?.Name) ? _MS.Name : $"{{{MsID}}}";

        /// <summary>Общая информация о проблеме</summary>
        public MS_Info.MS_FaultInfo Info => _MS_FaultInfo;

        /// <summary>Информация о неисправности из ссылочного описания</summary>
        public string TroubleShutingText => _MS_FaultInfo != null ? _MS_FaultInfo.TroubleShutingText : "";

        /// <summary>FDE (Fault Data Extract) — часть данных, записываемых в момент возникновения проблемы</summary>
        public byte[] FaultFDE { get; }

        /// <summary>Класст неисправности</summary>
        public int FaultClass { get; }

        /// <summary>Режим функционирования системы, в котором произошла неисправность</summary>
        public int? FaultMode { get; }

        /// <summary>Основная причина</summary>
        public int FaultOrigin1st { get; }

        /// <summary>Вторая причина</summary>
        public int? FaultOrigin2nd { get; }

        /// <summary>Третья причина</summary>
        public int? FaultOrigin3rt { get; }

        /// <summary>Дата и время</summary>
        public System.DateTime Time { get; }

        /// <summary>Массив запомненных параметров в момент возникновения проблемы</summary>
        public byte[] EngineeringData { get; }

        /// <summary>Текущий статус проблемы</summary>
        public FaultStateEnum FaultState { get; }

        /// <summary>Номер случая в течении данного полета</summary>
        public int Occurrence { get; }

        /// <summary>Фаза полета</summary>
        public FlightPhaseEnum FlightPhase { get; }

        public int FaultHistory { get; }

        /// <summary>Уникальный код заголовка FDE блока данных полетной задачи, связанного с этой неисправностью</summary>
        public int HeaderID { get; }

        /// <summary>Конструктор информационного класса неисправности из пакета из системы ACARS</summary>
        /// <param name="fault">Пакет информации о неисправнсти из системы ACARS</param>
        /// <param name="MsBase">Базавая информация о системах воздушного судна</param>
        public FaultInfo(ACARS.Service.AcarsFault fault, MS_Info.MS_Base MsBase)
        {
            // An ACARS packet fills only the identifiers, time, flight phase and occurrence. ID,
            // FDE, class, mode, origins, engineering data, state, history and header keep their
            // defaults: zero, null or the enum's zero value.
            FaultID = fault.FaultId;
            MsID = (MS_Info.MS_ID)fault.MsId;
            _MS = MsBase[MsID];
            // TryGetValue writes the readonly field directly, which a constructor may do, and it
            // stores null when the key is missing.
            _MS?.FaultsDict.TryGetValue(FaultID, out _MS_FaultInfo);
             
            // A missing optional value leaves the default; for example, with no date, Time stays
            // DateTime.MinValue.
            if (fault.Date.HasValue)
                Time = fault.Date.Value;
            if (fault.FlightPhase.HasValue)
                FlightPhase = fault.FlightPhase.Value;
            if (fault.Occurrence.HasValue)
                Occurrence = fault.Occurrence.Value;
        }

        /// <summary>Конструктор информационного класса неисправности из строки данных о неисправности из базы данных</summary>
        /// <param name="FaultDataRow">Строка данных из базы данных, описывающая неисправность</param>
        /// <param name="MsBase">Базова информация о системах воздушного судна</param>
        public FaultInfo(DataRow FaultDataRow, MS_Info.MS_Base MsBase)
        {
            // Field<int> throws on DBNull, so these columns must hold values. FAULTMODE and the
            // second and third origins are read as int? and may be null.
            ID           = FaultDataRow.Field<int>("FAULTIDAUTO");
            FaultID      = FaultDataRow.Field<int>("FAULTID");
            MsID         = (MS_Info.MS_ID)FaultDataRow.Field<int>("MSID");
            _MS          = MsBase[MsID];
            _MS?.FaultsDict.TryGetValue(FaultID, out _MS_FaultInfo);
            // Byte-array columns come back null when the cell is DBNull.
            FaultFDE     = FaultDataRow.Field<byte[]>("FAULTFDE");
            FaultClass   = FaultDataRow.Field<int>("FAULTCLASS");
            FaultMode    = FaultDataRow.Field<int?>("FAULTMODE");
            FaultOrigin1st   = FaultDataRow.Field<int>("FAULTORIGIN1ST");
            FaultOrigin2nd   = FaultDataRow.Field<int?>("FAULTORIGIN2ND");
            FaultOrigin3rt   = FaultDataRow.Field<int?>("FAULTORIGIN3RT");
            Time             = FaultDataRow.Field<System.DateTime>("STAMPINGTIME");
            EngineeringData  = FaultDataRow.Field<byte[]>("ENGINEERINGDATA");
            // Casting an int to an enum does no range check, so an unknown code is kept as its raw
            // number.
            FaultState   = (FaultStateEnum)FaultDataRow.Field<int>("FAULTSTATE");
            Occurrence   = FaultDataRow.Field<int>("OCCURRENCE");
            FlightPhase  = (FlightPhaseEnum)FaultDataRow.Field<int>("FLIGHTPHASE");
            FaultHistory = FaultDataRow.Field<int>("FAULTHISTORY");
            HeaderID     = FaultDataRow.Field<int>("HEADERID");
        }

        /// <summary>Вывод строкового представления информации неисправности</summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            // FaultID is printed under the label ID, and the record's own ID is not printed. Byte
            // arrays go through object.ToString and show their type name, not their bytes; null
            // nullable values print as nothing.
            sb.Append("{ MsID = ").Append((int)MsID);
            sb.Append(", ID = ").Append(FaultID);
            sb.Append(", FaultFDE = ").Append(FaultFDE);
            sb.Append(", FaultClass = ").Append(FaultClass);
            sb.Append(", FaultMode = ").Append(FaultMode);
            sb.Append(", FaultOrigin1st = ").Append(FaultOrigin1st);
            sb.Append(", FaultOrigin2nd = ").Append(FaultOrigin2nd);
            sb.Append(", FaultOrigin3rt = ").Append(FaultOrigin3rt);
            sb.Append(", Time = ").Append(Time);
            sb.Append(", EngineeringData = ").Append(EngineeringData);
            sb.Append(", FaultState = ").Append(FaultState);
            sb.Append(", Occurrence = ").Append(Occurrence);
            sb.Append(", FlightPhase = ").Append(FlightPhase);
            sb.Append(", FaultHistory = ").Append(FaultHistory);
            sb.Append(", HeaderID = ").Append(HeaderID);
            sb.Append(" }");
            return sb.ToString();
        }

        /// <summary>
        /// Compares MsID, FaultID and every stored fault field except ID. The byte-array comparer
        /// checks references, so two records loaded separately with equal bytes differ unless both
        /// arrays are null.
        /// </summary>
        public override bool Equals(object value) =>
               value is FaultInfo info
            && EqualityComparer<MS_Info.MS_ID>.Default.Equals(info.MsID, MsID)
            && EqualityComparer<int>.Default.Equals(info.FaultID, FaultID)
            && EqualityComparer<byte[]>.Default.Equals(info.FaultFDE, FaultFDE)
            && EqualityComparer<int>.Default.Equals(info.FaultClass, FaultClass)
            && EqualityComparer<int?>.Default.Equals(info.FaultMode, FaultMode)
            && EqualityComparer<int>.Default.Equals(info.FaultOrigin1st, FaultOrigin1st)
            && EqualityComparer<int?>.Default.Equals(info.FaultOrigin2nd, FaultOrigin2nd)
            && EqualityComparer<int?>.Default.Equals(info.FaultOrigin3rt, FaultOrigin3rt)
            && EqualityComparer<System.DateTime>.Default.Equals(info.Time, Time)
            && EqualityComparer<FaultStateEnum>.Default.Equals(info.FaultState, FaultState)
            && EqualityComparer<int>.Default.Equals(info.Occurrence, Occurrence)
            && EqualityComparer<FlightPhaseEnum>.Default.Equals(info.FlightPhase, FlightPhase)
            && EqualityComparer<int>.Default.Equals(info.FaultHistory, FaultHistory)
            && EqualityComparer<int>.Default.Equals(info.HeaderID, HeaderID);

        /// <summary>
        /// Combines the same fields as Equals, so equal records hash alike. Arrays contribute by
        /// reference identity, and products that exceed int range wrap unless overflow checking is
        /// turned on.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 2049903426;
            hash = hash * -1521134295 + EqualityComparer<MS_Info.MS_ID>.Default.GetHashCode(MsID);
            hash = hash * -1521134295 + EqualityComparer<int>.Default.GetHashCode(FaultID);
            hash = hash * -1521134295 + EqualityComparer<byte[]>.Default.GetHashCode(FaultFDE);
            hash = hash * -1521134295 + EqualityComparer<int>.Default.GetHashCode(FaultClass);
            hash = hash * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(FaultMode);
            hash = hash * -1521134295 + EqualityComparer<int>.Default.GetHashCode(FaultOrigin1st);
            hash = hash * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(FaultOrigin2nd);
            hash = hash * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(FaultOrigin3rt);
            hash = hash * -1521134295 + EqualityComparer<System.DateTime>.Default.GetHashCode(Time);
            hash = hash * -1521134295 + EqualityComparer<FaultStateEnum>.Default.GetHashCode(FaultState);
            hash = hash * -1521134295 + EqualityComparer<int>.Default.GetHashCode(Occurrence);
            hash = hash * -1521134295 + EqualityComparer<FlightPhaseEnum>.Default.GetHashCode(FlightPhase);
            hash = hash * -1521134295 + EqualityComparer<int>.Default.GetHashCode(FaultHistory);
            hash = hash * -1521134295 + EqualityComparer<int>.Default.GetHashCode(HeaderID);
            return hash;
        }
    }
}
