/*
 * Holds the id, name and ATA of an equipment entry, read once from an XML element and never
 * changed afterwards. Equality and hashing use only the id and name, so the ATA plays no part in
 * comparisons. Clone returns a copy through the private copy constructor.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace ReleaseCMS.DEMO.Classes.MS_Info;

public class MS_LRUInfo : ICloneable
{
    private readonly int _ID;
    private readonly string _Name;
    private readonly string _ATA;
    public int id => _ID;
    public string ATA => _ATA;
    public string Name => _Name;

    public MS_LRUInfo(XElement Node)
    {
        // The explicit int conversion throws if equipmentId is missing or not an integer; the !
        // only silences the nullable warning.
        _ID = (int)Node.Attribute("equipmentId")!;
        _Name = Node.Attribute("lruName").StringOrDefault("<none>");
        _ATA = Node.Attribute("ata").StringOrDefault("<none>");
    }
    private MS_LRUInfo(MS_LRUInfo source)
    {
        _ID = source._ID;
        _Name = source._Name;
        _ATA = source._ATA;
    }
    public MS_LRUInfo Clone() => new(this);

    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();

        // With this prefix the text reads like "{ id id = 5, Name = X }"; the ATA is not included.
        sb.Append("{ id ");

        sb.AppendFormat("id = {0}", _ID);
        sb.AppendFormat(", Name = {0}", _Name);

        sb.Append(" }");

        return sb.ToString();
    }

    public override bool Equals(object value)
    {
        if (value is not MS_LRUInfo info)
            return false;

        // Two entries with the same id and name but different ATA values count as equal.
        return EqualityComparer<int>.Default.Equals(info._ID, _ID)
               && EqualityComparer<string>.Default.Equals(info._Name, _Name);
    }

    public override int GetHashCode()
    {
        // The hash combines the same two fields used by Equals, keeping equal objects on equal
        // hashes.
        var hashCode = 2049903426;
        hashCode = -1521134295 * hashCode + EqualityComparer<int>.Default.GetHashCode(_ID);
        return -1521134295 * hashCode + EqualityComparer<string>.Default.GetHashCode(_Name);
    }

    object ICloneable.Clone() => Clone();
}
