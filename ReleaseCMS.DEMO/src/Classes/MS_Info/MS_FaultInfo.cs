/*
 * Holds one fault row of an MS: a read-only ID, fault class and three origin types, plus a
 * settable FIM string and troubleshooting text. FIMs extracts the FIM codes by running
 * FIM_Info.FIMPattern over the FIM string; FimsSeparatedRows and FIM_Str format them for display.
 * Equality looks only at id and the troubleshooting text.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ReleaseCMS.DEMO.Classes.MS_Info
{
    public class MS_FaultInfo : ICloneable
    {
        private readonly int _ID;
        private readonly string _FaultClass;
        private readonly string _Origin1Type;
        private readonly string _Origin2Type;
        private readonly string _Origin3Type;

        public int id => _ID;
        public string Class => _FaultClass;
        public string Origin1Type => _Origin1Type;
        public string Origin2Type => _Origin2Type;
        public string Origin3Type => _Origin3Type;
        public string FIM { get; set; }
        /// <summary>
        /// Recomputed lazily on every access. A blank or null FIM gives an empty sequence, and
        /// repeated codes appear once.
        /// </summary>
        public IEnumerable<FIM_Info> FIMs
        {
            get
            {
                if (!FIM.IsNullOrWhiteSpace())
                    return GetFIMStrings(FIM).Distinct().Select(fim => new FIM_Info(fim));
                else return Enumerable.Empty<FIM_Info>();
            }
        }

        public string TroubleShutingText { get; set; }
        /// <summary>
        /// Each code is followed by ", \n", then the tail is trimmed. For matches "A" and "B" this
        /// gives "A, \nB".
        /// </summary>
        public string FimsSeparatedRows =>
            FIMs?.Aggregate(string.Empty, (current, s) => current + s.FIMStr + ", \n").TrimEnd(',', ' ', '\n') ?? string.Empty;
        /// <summary>
        /// Comma-joined on one line; the same matches give "A, B".
        /// </summary>
        public string FIM_Str => FIMs != null ? string.Join(", ", FIMs.Select(fim => fim.FIMStr)) : string.Empty;

        private static IEnumerable<string> GetFIMStrings(string Fim)
            => FIM_Info.FIMPattern.Matches(Fim).Cast<Match>().Select(fim_match => fim_match.Value);

        /// <summary>
        /// The int cast throws if faultID is missing, while the string casts give null. FIM is not
        /// read here; it stays null until SetFIMs sets it.
        /// </summary>
        public MS_FaultInfo(XElement Node) : this(
            ID: (int)Node.Attribute("faultID"),
            FaultClass: (string)Node.Attribute("faultClass"),
            Origin1Type: (string)Node.Attribute("origin1Type"),
            Origin2Type: (string)Node.Attribute("origin2Type"),
            Origin3Type: (string)Node.Attribute("origin3Type"),
            TroubleShutingText: (string)Node.Attribute("troubleShootingText"))
        { }

        /// <summary>
        /// The copy carries FIM as well as the fields read from XML.
        /// </summary>
        private MS_FaultInfo(MS_FaultInfo source) : this(
            source._ID,
                    source._FaultClass,
                    source._Origin1Type,
                    source._Origin2Type,
                    source._Origin3Type,
                    source.TroubleShutingText,
                    source.FIM)
        { }

        public MS_FaultInfo(int ID, string FaultClass, string Origin1Type, string Origin2Type, string Origin3Type, string TroubleShutingText, string FIM = null)
        {
            _ID = ID;
            _FaultClass = FaultClass;
            _Origin1Type = Origin1Type;
            _Origin2Type = Origin2Type;
            _Origin3Type = Origin3Type;
            this.TroubleShutingText = TroubleShutingText;
            this.FIM = FIM;
        }

        public MS_FaultInfo Clone() => new MS_FaultInfo(this);

        public override string ToString()
        {
            var str = new StringBuilder();
            str.Append("{ id = ");
            str.Append(id);
            str.Append(", TroubleShutingText = ");
            str.Append(TroubleShutingText);
            str.Append(" }");
            return str.ToString();
        }

        /// <summary>
        /// Only id and TroubleShutingText count; class, origins and FIM are ignored.
        /// </summary>
        public override bool Equals(object value) =>
            value is MS_FaultInfo info &&
                           EqualityComparer<int>.Default.Equals(info.id, id) &&
                           EqualityComparer<string>.Default.Equals(info.TroubleShutingText, TroubleShutingText);

        /// <summary>
        /// Combines the same two fields as Equals, so equal objects hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 2049903426;
            hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(id);
            return hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(TroubleShutingText);
        }

        object ICloneable.Clone() => Clone();
    }
}
