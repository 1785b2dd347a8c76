/*
 * Holds one CAS message for a flight: its ids, type, title, flight phase, start time, ATA code and
 * the FlightInfo it belongs to. It also carries an in-memory list of FaultRange items that is
 * neither mapped nor serialized, and HaveRangeData and RangeMaxLevel are computed from that list
 * on each read. Instances come from the field-by-field constructor or the parameterless one. The
 * DataRow constructor is marked obsolete with error set, so any code calling it fails to compile.
 */
using BSTO.Domain.Base.Interfaces;
using BSTO.Domain.Data;
using BSTO.Domain.Enums;
using BSTO.Domain.MSInfo;
using BSTO.Domain.Range;
using MathCore;
using MathCore.EF7.Enities.Base;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;

namespace BSTO.Domain.ComplexInfo
{
    /// <summary>Сводная информация об частной неисправности</summary>
    public class CasMessage : Entity, IFlightInfo
    {
        /// <summary>Сохраняет уникальный идентификатор</summary>
        [NotMapped]
        [JsonIgnore]
        public int Dataid { get; set; }

        /// <summary>Уникальный идентификатор CAS – сообщения</summary>
        public string CasID { get; set; }

        /// <summary>Тип неисправности</summary>
        public int Type { get; set; }

        /// <summary>Название частной информации</summary>
        public string Title { get; set; }

        /// <summary>На какой фазе полета произошла частная неисправность</summary>
        public FlightPhaseEnum FlightPhase { get; set; }

        /// <summary>Время начала неисправности</summary>
        public new DateTime Time { get; set; }

        /// <summary>Бортовой журнал с которым связанная неисправность</summary>
        public virtual FlightInfo Flight { get; set; }

        public string ATA { get; set; }
        [NotMapped]
        [JsonIgnore]
        public bool HaveRangeData => RangeCasFaults is { } && (RangeCasFaults?.Count > 0);
        [NotMapped]
        [JsonIgnore]
        public int RangeMaxLevel => RangeCasFaults is { } &&
                   RangeCasFaults.Count > 0
                ? RangeCasFaults.Max(r => r.Range)
                : 0;
        [NotMapped]
        [JsonIgnore]
        public ICollection<FaultRange> RangeCasFaults { get; set; } = new List<FaultRange>();
        public CasMessage(int id, string CASID, int type, string title, FlightPhaseEnum phase, DateTime date, FlightInfo header, string ata) : base()
        {
            this.Dataid = id;
            this.CasID = CASID;
            this.Type = type;
            this.Title = title;
            this.FlightPhase = phase;
            this.Time = date;
            this.Flight = header;
            ATA = ata;
        }
        public CasMessage() { }


        [Obsolete("Конструктор устарел, используйте другой способ инициализации", true)]
        public CasMessage(DictionaryKeySafe<string, string> CAS2Ata, FaultMessage[] faults, DataRow CasRow, Dictionary<int, DataRow> Header, MS_Base MsBase, ref bool? IsCmaLegCountExist, bool RangeCas, string ScriptFileNAme) : base()
        {
            Dataid = CasRow.Field<int>("CASIDAUTO");
            CasID = CasRow.Field<string>("CASID");
            Type = CasRow.Field<int>("TYPE");
            Title = CasRow.Field<string>("TITLE");
            FlightPhase = (FlightPhaseEnum)CasRow.Field<Int32>("FLIGHTPHASE");
            Time = CasRow.Field<DateTime>("STAMPINGTIME");
            // The ATA code is looked up by Title; a title missing from the map leaves ATA null.
            ATA = CAS2Ata.TryGetValue(Title, out var Cas2AtaValeus) ? Cas2AtaValeus : null;
            RangeCasFaults = new List<FaultRange>();
            var HeaderID = CasRow.Field<int>("HEADERID");
            // The header row is found by HEADERID through the indexer, so a missing id throws
            // KeyNotFoundException.
            Flight = new FlightInfo(Header[HeaderID]);
        }

    }
}
