/*
 * Describes one fault origin read from a DataRow and names it using the owning MS. For
 * interface-source origins the name is the mnemonic of the MS link whose MSId equals MSLINKID. For
 * other origins it is the LRU whose id equals LRUIDENT, which also supplies ATA. Equality and
 * hashing cover ID, type and the three nullable references, not Name or ATA.
 */
using System.Linq;
using System.Data;
using System.Text;
using System.Collections.Generic;

using ReleaseCMS.DEMO.Classes.MS_Info;

namespace ReleaseCMS.DEMO.Classes.Origins
{
    public class OriginInfo
    {
        public int ID { get; }
        public string Name { get; }
        public OriginType OrignType { get; }
        public int? LruIdent { get; }
        public int? MSLinkID { get; }

        public int? ConnectorPinID { get; }
        public string ATA { get; }

        /// <summary>
        /// Leaves every property at its default: zero IDs, nulls and the zero OriginType.
        /// </summary>
        public OriginInfo() { }
        public OriginInfo(DataRow OriginRow, Classes.MS_Info.MS_Info MS)
        {
            ID = OriginRow.Field<int>("ORIGINID");
            // The column value is cast to the enum unchecked, so an unknown number still becomes
            // an OriginType.
            OrignType = (OriginType)OriginRow.Field<int>("ORIGINTYPE");
            if (OrignType == OriginType.ItersourceFault)
                Name = MS?.Link.Where(l => l.MSId == OriginRow.Field<int?>("MSLINKID"))
                    .Select(l => l.Mnemonic).FirstOrDefault();
            else
            {
                LruIdent = OriginRow.Field<int?>("LRUIDENT");

                // A null MS, null LRUIDENT or no matching LRU leaves both Name and ATA null.
                if (MS?.LRU != null)
                    if (LruIdent.HasValue)
                    {
                        var lru = MS.LRU.FirstOrDefault(l => l.id == LruIdent);
                        if (lru != null)
                        {
                            Name = lru.Name;
                            ATA = lru.ATA;
                        }
                    }
            }

            // Read for both origin types, after the name lookup.
            MSLinkID = OriginRow.Field<int?>("MSLINKID");
            ConnectorPinID = OriginRow.Field<int?>("CONNECTORPINID");
        }


        public override string ToString()
        {
            var str = new StringBuilder();

            str.Append("{ ID = ");
            str.Append(ID);

            str.Append(", OrignType = ");
            str.Append(OrignType);

            str.Append(", LruIdent = ");
            str.Append(LruIdent);

            str.Append(", MSLinkID = ");
            str.Append(MSLinkID);

            str.Append(", ConnectorPinID = ");
            str.Append(ConnectorPinID);
            str.Append(" }");

            return str.ToString();
        }

        public override bool Equals(object value) =>
            value is OriginInfo info &&
                   EqualityComparer<int>.Default.Equals(info.ID, ID) &&
                   EqualityComparer<OriginType>.Default.Equals(info.OrignType, OrignType) &&
                   EqualityComparer<int?>.Default.Equals(info.LruIdent, LruIdent) &&
                   EqualityComparer<int?>.Default.Equals(info.MSLinkID, MSLinkID) &&
                   EqualityComparer<int?>.Default.Equals(info.ConnectorPinID, ConnectorPinID);

        /// <summary>
        /// Mixes the same five fields that Equals compares, in the same order.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 2049903426;
            hashCode = hashCode * -1521134295 + EqualityComparer<int>.Default.GetHashCode(ID);
            hashCode = hashCode * -1521134295 + EqualityComparer<OriginType>.Default.GetHashCode(OrignType);
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(LruIdent);
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(MSLinkID);
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(ConnectorPinID);
            return hashCode;
        }
    }
}
