/*
 * Holds a mnemonic and a link id read from an XML element's mnemonic and msLinkID attributes,
 * never changed afterwards. Equality and the hash both cover the two fields, and Clone copies them
 * through a private constructor. ToString formats the pair for display, for example "{ Mnemonic =
 * ABC, MSId = 12 }".
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace ReleaseCMS.DEMO.Classes.MS_Info;

public class MS_LinkInfo : ICloneable
{
    private readonly int _MSId;
    private readonly string _Mnemonic;
    public string Mnemonic => _Mnemonic;

    public int MSId => _MSId;

    public MS_LinkInfo(XElement LinkNode)
    {
        _Mnemonic = LinkNode.Attribute("mnemonic").StringOrDefault();
        // -1 is passed as the default for a missing or unreadable msLinkID, so -1 can appear as
        // the id here.
        _MSId = LinkNode.Attribute("msLinkID").Int32OrDefault(-1);
    }
    private MS_LinkInfo(MS_LinkInfo source)
    {
        _Mnemonic = source._Mnemonic;
        _MSId = source._MSId;
    }
    public MS_LinkInfo Clone() => new(this);

    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();

        sb.Append("{ ");

        sb.AppendFormat("Mnemonic = {0}", _Mnemonic);
        sb.AppendFormat(", MSId = {0}", _MSId);

        sb.Append(" }");

        return sb.ToString();
    }

    public override bool Equals(object value)
    {
        if (value is not MS_LinkInfo info)
            return false;


        // The mnemonic comparison is ordinal and case-sensitive, so "abc" and "ABC" make the two
        // links unequal.
        return EqualityComparer<string>.Default.Equals(info._Mnemonic, _Mnemonic)
               && EqualityComparer<int>.Default.Equals(info._MSId, _MSId);
    }

    public override int GetHashCode()
    {
        var hashCode = 2049903426;
        // Each step multiplies the running hash by the constant and adds the next field's hash,
        // the same scheme as in MS_LRUInfo.
        hashCode = -1521134295 * hashCode + EqualityComparer<string>.Default.GetHashCode(_Mnemonic);
        hashCode = -1521134295 * hashCode + EqualityComparer<int>.Default.GetHashCode(_MSId);
        return hashCode;
    }

    /// <summary>
    /// The untyped interface clone forwards to the typed Clone.
    /// </summary>
    object ICloneable.Clone() => Clone();
}
