/*
 * Entity for one fault record, filled from a DataRow with the fault id, MS id, classification and
 * origin codes, time, byte data, state, occurrence and flight phase. Its MS_Info and MS_FaultInfo
 * navigations are resolved during construction, either through an MS_Base lookup or from values
 * passed in; only the second path also sets the foreign-key ids. MSName and TroubleShutingText
 * read through those navigations with fallbacks. Equals compares the fields by value and the byte
 * arrays by content, while GetHashCode hashes only array lengths, so objects that are equal also
 * hash alike.
 */
using BSTO.Domain.Base;
using BSTO.Domain.Enums;
using MathCore.Annotations;
using MathCore.EF7.Enities.Base;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text;
using BSTO.Domain.MSInfo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BSTO.Domain.Fault
{
    /// <summary>Класс текущей информации об отказе</summary>
    public class FaultInfo : Entity
    {
        public new int FaultID { get; init; }
        public new int? MsIDId { get; init; }

        [JsonIgnore]
        [ForeignKey("MsIDId")]
        [CanBeNull]
        public virtual MS_ID MsID { get; init; }
        public int? MSinfoId { get; init; }

        [JsonIgnore]
        [ForeignKey("MSinfoId")]
        [CanBeNull]
        public virtual MS_Info MSinfo { get; init; }

        /// <summary>
        /// Uses MSinfo's Name when it has non-whitespace text; otherwise wraps the MsID text in
        /// braces, and a null MsID gives {}.
        /// </summary>
        public string MSName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(MSinfo?.Name))
                    return MSinfo.Name;
                return $"{{{MsID}}}";
            }
        }
        public int? MS_FaultInfoId { get; init; }
        [JsonIgnore]
        [ForeignKey("MS_FaultInfoId")]
        [CanBeNull]
        public virtual MS_FaultInfo MS_FaultInfo { get; init; }

        /// <summary>
        /// Returns an empty string, never null here, when no MS_FaultInfo was resolved.
        /// </summary>
        public string TroubleShutingText
        {
            get
            {
                if (MS_FaultInfo != null)
                    return MS_FaultInfo.TroubleShutingText;
                return "";

            }
        }
        /// <summary>
        /// This and the next five codes are kept in memory only: the entity mapping does not store
        /// them and JSON skips them, yet Equals and GetHashCode still use them.
        /// </summary>
        [JsonIgnore]
        [NotMapped]
        public byte[] FaultFDE { get; init; } = System.Array.Empty<byte>();

        /// <summary>Классификация CMS</summary>
        [JsonIgnore]
        [NotMapped]
        public int FaultClass { get; init; }

        /// <summary>Режим отказа (Failure mode)</summary>
        [JsonIgnore]
        [NotMapped]
        public int? FaultMode { get; init; }

        [JsonIgnore]
        [NotMapped]
        public int FaultOrigin1st { get; init; }

        [JsonIgnore]
        [NotMapped]
        public int? FaultOrigin2nd { get; init; }

        [JsonIgnore]
        [NotMapped]
        public int? FaultOrigin3rt { get; init; }

        /// <summary>Время возникновения</summary>
        public new System.DateTime Time { get; init; }
        /// <summary>
        /// Unlike FaultFDE, this array is mapped and serialized.
        /// </summary>
        public byte[] EngineeringData { get; init; } = System.Array.Empty<byte>();
        public virtual FaultStateEnum FaultState { get; init; }
        public int Occurrence { get; init; }
        public virtual FlightPhaseEnum FlightPhase { get; init; }


        /// <summary>
        /// Leaves the navigations and keys null and the arrays empty.
        /// </summary>
        public FaultInfo() : base()
        {

        }

        /// <summary>
        /// Resolves MSinfo through the MsBase indexer but leaves MsIDId, MSinfoId and
        /// MS_FaultInfoId null, unlike the constructor below.
        /// </summary>
        public FaultInfo(DataRow FaultDataRow, MS_Base MsBase) : base()
        {
            FaultID = FaultDataRow.Field<int>("FAULTID");
            // The integer column becomes an MS_ID through that type's explicit conversion.
            MsID = (MS_ID)FaultDataRow.Field<int>("MSID");
            MSinfo = MsBase[MsID];
            // The first fault description whose FaultId equals FAULTID; null when MSinfo is null
            // or nothing matches.
            MS_FaultInfo = MSinfo?.FautsInfo.FirstOrDefault(f => f.FaultId == FaultID);
            FaultFDE = FaultDataRow.Field<byte[]>("FAULTFDE");
            FaultClass = FaultDataRow.Field<int>("FAULTCLASS");
            // FaultMode and the second and third origins are read as int?, so a DBNull becomes
            // null. The int columns throw InvalidCastException on DBNull instead.
            FaultMode = FaultDataRow.Field<int?>("FAULTMODE");
            FaultOrigin1st = FaultDataRow.Field<int>("FAULTORIGIN1ST");
            FaultOrigin2nd = FaultDataRow.Field<int?>("FAULTORIGIN2ND");
            FaultOrigin3rt = FaultDataRow.Field<int?>("FAULTORIGIN3RT");
            Time = FaultDataRow.Field<DateTime>("STAMPINGTIME");
            EngineeringData = FaultDataRow.Field<byte[]>("ENGINEERINGDATA");
            FaultState = (FaultStateEnum)FaultDataRow.Field<int>("FAULTSTATE");
            Occurrence = FaultDataRow.Field<int>("OCCURRENCE");
            FlightPhase = (FlightPhaseEnum)FaultDataRow.Field<int>("FLIGHTPHASE");
        }

        /// <summary>
        /// Takes the MS objects directly and copies their Id values into the foreign keys, so a
        /// null ms_id or ms_info leaves that key null.
        /// </summary>
        public FaultInfo(DataRow FaultDataRow, MS_ID ms_id, MS_Info ms_info) : base() {

            FaultID = FaultDataRow.Field<int>("FAULTID");
            MsID = ms_id;
            MsIDId = ms_id?.Id;
            MSinfo = ms_info;
            MSinfoId = ms_info?.Id;
            MS_FaultInfo = MSinfo?.FautsInfo.FirstOrDefault(f => f.FaultId == FaultID);
            // The key follows the resolved description, so it is null when no FaultId matched.
            MS_FaultInfoId = MS_FaultInfo?.Id;
            FaultFDE = FaultDataRow.Field<byte[]>("FAULTFDE");
            FaultClass = FaultDataRow.Field<int>("FAULTCLASS");
            FaultMode = FaultDataRow.Field<int?>("FAULTMODE");
            FaultOrigin1st = FaultDataRow.Field<int>("FAULTORIGIN1ST");
            FaultOrigin2nd = FaultDataRow.Field<int?>("FAULTORIGIN2ND");
            FaultOrigin3rt = FaultDataRow.Field<int?>("FAULTORIGIN3RT");
            Time = FaultDataRow.Field<DateTime>("STAMPINGTIME");
            EngineeringData = FaultDataRow.Field<byte[]>("ENGINEERINGDATA");
            FaultState = (FaultStateEnum)FaultDataRow.Field<int>("FAULTSTATE");
            Occurrence = FaultDataRow.Field<int>("OCCURRENCE");
            FlightPhase = (FlightPhaseEnum)FaultDataRow.Field<int>("FLIGHTPHASE");
        }

        /// <summary>Строковое представление информации об отказе</summary>
        /// <returns>Строковое представление информации об отказе</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("{ MsID = ");
            sb.Append((int)MsID);
            sb.Append(", ID = ");
            sb.Append(FaultID);
            sb.Append(", FaultFDE = ");
            // Append(object) is used for the arrays, so they print as their type name, not their
            // bytes.
            sb.Append(FaultFDE);
            sb.Append(", FaultClass = ");
            sb.Append(FaultClass);
            sb.Append(", FaultMode = ");
            sb.Append(FaultMode);
            sb.Append(", FaultOrigin1st = ");
            sb.Append(FaultOrigin1st);
            sb.Append(", FaultOrigin2nd = ");
            sb.Append(FaultOrigin2nd);
            sb.Append(", FaultOrigin3rt = ");
            sb.Append(FaultOrigin3rt);
            sb.Append(", Time = ");
            sb.Append(Time);
            sb.Append(", EngineeringData = ");
            sb.Append(EngineeringData);
            sb.Append(", FaultState = ");
            sb.Append(FaultState);
            sb.Append(", Occurrence = ");
            sb.Append(Occurrence);
            sb.Append(", FlightPhase = ");
            sb.Append(FlightPhase);
            sb.Append(" }");
            return sb.ToString();
        }

        /// <summary>Проверка объектов на равенство</summary>
        /// <param name="value">Объект, с которым происходит сравнение</param>
        /// <returns>True - если объекты полностью совпадают</returns>
        public override bool Equals(object value) => value is FaultInfo info
            && EqualityComparer<MS_ID>.Default.Equals(info.MsID, MsID)
            && EqualityComparer<int>.Default.Equals(info.FaultID, FaultID)
            && BytesEqual(info.FaultFDE, FaultFDE)
            && EqualityComparer<int>.Default.Equals(info.FaultClass, FaultClass)
            && EqualityComparer<int?>.Default.Equals(info.FaultMode, FaultMode)
            && EqualityComparer<int>.Default.Equals(info.FaultOrigin1st, FaultOrigin1st)
            && EqualityComparer<int?>.Default.Equals(info.FaultOrigin2nd, FaultOrigin2nd)
            && EqualityComparer<int?>.Default.Equals(info.FaultOrigin3rt, FaultOrigin3rt)
            && EqualityComparer<System.DateTime>.Default.Equals(info.Time, Time)
            && BytesEqual(info.EngineeringData, EngineeringData)
            && EqualityComparer<FaultStateEnum>.Default.Equals(info.FaultState, FaultState)
            && EqualityComparer<int>.Default.Equals(info.Occurrence, Occurrence)
            && EqualityComparer<FlightPhaseEnum>.Default.Equals(info.FlightPhase, FlightPhase)
        ;

        /// <summary>
        /// The same reference, including both null, counts as equal; exactly one null does not;
        /// otherwise the bytes are compared in order. For example, {1,2} against {1,2} gives true
        /// and {1,2} against null gives false.
        /// </summary>
        private static bool BytesEqual(byte[] a, byte[] b) =>
            ReferenceEquals(a, b) || a != null && b != null && a.SequenceEqual(b);

        /// <summary>Код хеширования объекта</summary>
        /// <returns>Уникальный код объекта</returns>
        public override int GetHashCode()
        {
            // Each step multiplies and adds; in the default unchecked context the overflow wraps
            // around instead of throwing.
            var hashCode = 2049903426;
            hashCode = hashCode * -1521134295 + EqualityComparer<MS_ID>.Default.GetHashCode(MsID);
            hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(FaultID);
            // The arrays add only their length: content-equal arrays have equal lengths, so this
            // agrees with BytesEqual. A null array adds 0, the same as an empty one.
            hashCode = hashCode * -1521134295 + (FaultFDE?.Length ?? 0);
            hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(FaultClass);
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(FaultMode);
            hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(FaultOrigin1st);
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(FaultOrigin2nd);
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(FaultOrigin3rt);
            hashCode = hashCode * -1521134295 + EqualityComparer<System.DateTime>.Default.GetHashCode(Time);
            hashCode = hashCode * -1521134295 + (EngineeringData?.Length ?? 0);
            hashCode = hashCode * -1521134295 + EqualityComparer<FaultStateEnum>.Default.GetHashCode(FaultState);
            hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(Occurrence);
            hashCode = hashCode * -1521134295 + EqualityComparer<FlightPhaseEnum>.Default.GetHashCode(FlightPhase);
            return hashCode;
        }
    }
}
