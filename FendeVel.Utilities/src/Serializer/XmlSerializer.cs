using System.IO;

namespace FendeVel.Utilities.Serializer;

/// <summary>Writes a <typeparamref name="T"/> to an XML file and reads it back (System.Xml.Serialization).</summary>
public static class XmlSerializer<T>
{
    /// <summary>The file is created, or overwritten when it exists.</summary>
    public static void Serialize(string FileName, T Value)
    {
        var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
        using var stream = File.Create(FileName);
        serializer.Serialize(stream, Value);
    }

    public static void Deserialize(string FileName, out T Value)
    {
        var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
        using var stream = File.OpenRead(FileName);
        Value = (T)serializer.Deserialize(stream);
    }
}
