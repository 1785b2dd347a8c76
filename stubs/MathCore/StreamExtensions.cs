// Stand-in for MathCore's stream extensions (package not served here), written from their callers.
namespace System.IO;

public static class StreamExtensions
{
    /// <summary>Reads the stream from its position to its end</summary>
    public static byte[] ReadToEnd(this Stream stream)
    {
        using var result = new MemoryStream();
        stream.CopyTo(result);
        return result.ToArray();
    }
}
