/*
 * Describes one fault-table entry of a system: id, class, three origin strings, troubleshooting
 * text and a raw FIM string. Entries are built from an XML node, from the full constructor or by
 * Clone. The FIM string is split on demand into distinct FIM_Info items through
 * FIM_Info.FIMPattern, and FIM_Str joins them with ", " for display. Equality and hashing use only
 * FaultId and TroubleShutingText.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MathCore.EF7.Enities.Base;

namespace BSTO.Domain.MSInfo
{
    /// <summary>Информация о задержках</summary>
    public class MS_FaultInfo : Entity, ICloneable
    {
        /// <summary>ID задержки</summary>
        public Int32 FaultId { get; set; }

        /// <summary>Совет по устранению неисправности</summary>
        public String TroubleShutingText { get; set; }

        /// <summary>Класс</summary>
        public String Class { get; set; }

        /// <summary>Тип источника</summary>
        public String Origin1Type { get; set; }

        /// <summary>Код источника</summary>
        public String Origin2Type { get; set; }

        /// <summary>Подсистема источника</summary>
        public String Origin3Type { get; set; }

        /// <summary>FIM коды задержки</summary>
        public String FIM { get; set; }

        /// <summary>FIM коды</summary>
        [NotMapped, JsonIgnore]
        public IEnumerable<FIM_Info> FIMs => string.IsNullOrWhiteSpace(FIM) ? Enumerable.Empty<FIM_Info>() : GetFIMStrings(FIM).Distinct().Select(fim => new FIM_Info(fim));
        /// <summary>FIM коги в строковом формате</summary> 
        [NotMapped, JsonIgnore]
        public String FIM_Str => String.Join(", ", FIMs.Select(fim => fim.FIMStr));

        /// <summary>
        /// Returns the text of each FIMPattern match in order. FIMs then drops repeated strings
        /// with Distinct, and an empty or whitespace FIM skips matching, which makes FIM_Str an
        /// empty string.
        /// </summary>
        private static IEnumerable<String> GetFIMStrings(String FIM) => FIM_Info.FIMPattern.Matches(FIM).Cast<Match>().Select(fim_match => fim_match.Value);

        /// <summary>
        /// Explicit XAttribute casts: a missing faultID throws ArgumentNullException on the Int32
        /// cast, and missing string attributes become null. FIM is not read from the node and stays
        /// null.
        /// </summary>
        public MS_FaultInfo(XElement Node) : this(
            (Int32)Node.Attribute("faultID"),
            (String)Node.Attribute("faultClass"),
            (String)Node.Attribute("origin1Type"),
            (String)Node.Attribute("origin2Type"),
            (String)Node.Attribute("origin3Type"),
            (String)Node.Attribute("troubleShootingText") )
        { }

        public MS_FaultInfo() { }

        /// <summary>
        /// Copy constructor behind Clone; unlike the XML path, it carries FIM over.
        /// </summary>
        private MS_FaultInfo(MS_FaultInfo source) : this(source.FaultId, source.Class, source.Origin1Type, source.Origin2Type, source.Origin3Type, source.TroubleShutingText, source.FIM) { }

        public MS_FaultInfo(Int32 ID, String FaultClass, String origin1Type, String origin2Type, String origin3Type, String troubleShutingText, String fIM = null)
        {
            FaultId = ID;
            Class = FaultClass;
            Origin1Type = origin1Type;
            Origin2Type = origin2Type;
            Origin3Type = origin3Type;
            TroubleShutingText = troubleShutingText;
            FIM = fIM;
        }

        public MS_FaultInfo Clone() => new MS_FaultInfo(this);

        /// <summary>
        /// Shows only the two fields that define equality, for example { id = 5, TroubleShutingText
        /// = abc }.
        /// </summary>
        public override String ToString()
        {
            var sb = new StringBuilder();
            sb.Append("{ id = ");
            sb.Append(FaultId);
            sb.Append(", TroubleShutingText = ");
            sb.Append(TroubleShutingText);
            sb.Append(" }");
            return sb.ToString();
        }

        /// <summary>
        /// Entries are equal when FaultId and TroubleShutingText match; class, origins and FIM are
        /// ignored.
        /// </summary>
        public override Boolean Equals(Object value)
        {
            return value is MS_FaultInfo error &&
                   EqualityComparer<Int32>.Default.Equals(error.FaultId, FaultId) &&
                   EqualityComparer<String>.Default.Equals(error.TroubleShutingText, TroubleShutingText);
        }

        /// <summary>
        /// Combines the same two fields as Equals, so equal entries hash alike; a null text
        /// contributes 0 through EqualityComparer.
        /// </summary>
        public override Int32 GetHashCode()
        {
            var hashCode = 2049903426;
            hashCode = hashCode * -1521134295 + EqualityComparer<Int32>.Default.GetHashCode(FaultId);
            hashCode = hashCode * -1521134295 + EqualityComparer<String>.Default.GetHashCode(TroubleShutingText);
            return hashCode;
        }
        Object ICloneable.Clone() => Clone();
    }
}
