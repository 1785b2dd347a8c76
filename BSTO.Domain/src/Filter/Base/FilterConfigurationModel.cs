/*
 * Holds one set of criteria for filtering processing tasks, such as type, fault date and time, a
 * start and end time window, flight, airports, system, ATA code, fault id and text, state and
 * flight phase. Each of the three nullable TimeSpan values has an Int64 twin that reads and writes
 * the same value as a tick count. The twins carry NotMapped, JsonIgnore and XmlIgnore, so the
 * database mapping and both serializers skip them and handle only the TimeSpan. Clone copies the
 * stored properties and clones FlightPhase through its own Clone, so source and copy never share a
 * flight-phase object. The twins need no copying because they only read and write the TimeSpan
 * fields.
 */
using BSTO.Domain.Enums;
using MathCore.EF7.Enities.Base;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace BSTO.Domain.Filter.Base
{
    /// <summary>Фильтр заданий на обработку</summary>
    public class FilterConfigurationModel : Entity, ICloneable
    {
        /// <summary>Тип фильтруемого задания</summary>
        [Required] public Byte Type { get; set; }
        /// <summary>Фильтр Даты</summary>
        public DateTime? FaultDate { get; set; }
        /// <summary>Фильтр Времени</summary>
        public TimeSpan? FaultTime { get; set; }
        /// <summary>
        /// FaultTime expressed in ticks of 100 ns: the getter gives null when FaultTime is null,
        /// otherwise its Ticks, so one hour reads as 36 000 000 000.
        /// </summary>
        [NotMapped, JsonIgnore, XmlIgnore]
        public Int64? FaultTimeSpan
        {
            get => FaultTime?.Ticks;
            set
            {
                // The early return is needed because value.Value throws on null; a non-null 36 000
                // 000 000 sets FaultTime to 01:00:00.
                if (value is null) { FaultTime = null; return; }
                FaultTime = TimeSpan.FromTicks(value.Value);
            }
        }
        /// <summary>Номер борта</summary>
        public String FlightNo { get; set; }
        /// <summary>Фильтр Даты (начало периода)</summary>
        public TimeSpan? StartTime { get; set; }
        /// <summary>
        /// Same tick view for StartTime with the same null handling; for example 9 000 000 000
        /// ticks is 900 s × 10 000 000 ticks and gives 00:15:00.
        /// </summary>
        [NotMapped, JsonIgnore, XmlIgnore]
        public Int64? StartTimeSpan
        {
            get => StartTime?.Ticks;
            set
            {
                if (value is null) { StartTime = null; return; }
                StartTime = TimeSpan.FromTicks(value.Value);
            }
        }
        /// <summary>Конец периода фильтрации</summary>
        public TimeSpan? EndTime { get; set; }
        /// <summary>
        /// Tick view for EndTime; it is set on its own, independently of StartTime.
        /// </summary>
        [NotMapped, JsonIgnore, XmlIgnore]
        public Int64? EndTimeSpan
        {
            get => EndTime?.Ticks;
            set
            {
                if (value is null) { EndTime = null; return; }
                EndTime = TimeSpan.FromTicks(value.Value);
            }
        }
        /// <summary>Аэропорт отправления</summary>
        public String Departure { get; set; }
        /// <summary>Аэропорт назначения</summary>
        public String Destination { get; set; }
        /// <summary>Название системы или LRU</summary>
        public String MSName { get; set; }
        /// <summary>Код ATA</summary>
        public String ATACode { get; set; }
        /// <summary>Код проблеммы</summary>
        public Int32? FaultID { get; set; }
        /// <summary>Текст неисправности</summary>
        public String TroubleShutingText { get; set; }
        /// <summary>Состояния неисправности</summary>
        public virtual FaultStateEnum? FaultState { get; set; }
        /// <summary>Фаза полёта</summary>
        public virtual FilterFlightPhaseModel FlightPhase { get; set; }
        /// <summary>Рабочая станция</summary>
        public String OriginSTName { get; set; }
        /// <summary>Статус</summary>
        public Boolean FilterStatus { get; set; }
        /// <summary>Описание</summary>
        public String Description { get; set; }
        /// <summary> Клонирование  </summary>
        public FilterConfigurationModel Clone() =>
            new FilterConfigurationModel
            {
                Type = this.Type,
                ATACode = this.ATACode,
                Departure = this.Departure,
                Destination = this.Destination,
                EndTime = this.EndTime,
                FaultID = this.FaultID,
                FaultState = this.FaultState,
                FaultTime = this.FaultTime,
                FaultDate = this.FaultDate,
                FilterStatus = this.FilterStatus,
                FlightNo = this.FlightNo,
                MSName = this.MSName,
                FlightPhase = this.FlightPhase?.Clone(),
                OriginSTName = this.OriginSTName,
                StartTime = this.StartTime,
                TroubleShutingText = this.TroubleShutingText,
                Description = this.Description,
            };

        /// <summary>
        /// Explicit ICloneable member forwards to the typed Clone, so both paths produce the same
        /// copy; a filter without FlightPhase gives a copy without it.
        /// </summary>
        Object ICloneable.Clone() => Clone();
    }
}
