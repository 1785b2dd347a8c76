namespace ReleaseCMS.DEMO;

/// <summary>Reading the values the maintenance database stores as bytes.</summary>
public static class ByteArrayExtensions
{
    /// <summary>
    /// The bytes as the ulong they hold (little-endian, as a .tgz script's BLOB value is stored), in
    /// hexadecimal: { 0x12, 0x01, 0, 0, 0, 0, 0, 0 } gives "112". Shorter arrays are padded with zeros.
    /// </summary>
    public static string GetStringHexFromUlong(this byte[] Bytes)
    {
        var value = new byte[8];
        Array.Copy(Bytes, value, Math.Min(Bytes.Length, 8));
        return BitConverter.ToUInt64(value).ToString("X");
    }

    /// <summary>
    /// Binary-coded decimal, first byte first, two digits a byte (high nibble first):
    /// { 0x00, 0x01, 0x23, 0x45 } gives 12345.
    /// </summary>
    public static int BcdToInt(this byte[] Bytes) => Bytes.Aggregate(0, (value, b) => value * 100 + (b >> 4) * 10 + (b & 0xF));
}
