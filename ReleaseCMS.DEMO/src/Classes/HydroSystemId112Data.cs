/*
 * Splits a fixed-size byte block into twelve 4-byte slices and turns each slice into an integer
 * counter with BcdToInt, in a fixed order: power cycles, runtimes, flight time, BIT counter and
 * pump cycles. Both constructors share this step. One takes raw bytes and an id. The other takes
 * the bytes and id from a fault's lobs value and also records the fault's MS id.
 */
namespace ReleaseCMS.DEMO.Classes;

public class HydroSystemId112Data
{
    private const int CountOfCounter = 12;
    private const int ByteCount = 4;

    public int HSCUPowerCycle { get; }
    public int HSCURuntime { get; }
    public int AircraftFlightTime { get; }

    public int DCMP2RunTime { get; }

    public int ACMP1RunTime { get; }

    public int ACMP2RunTime { get; }

    public int ACMP3RunTime { get; }

    public int DCMP2BITCounter { get; }

    public int DCMP2PumpCycle { get; }

    public int ACMP1PumpCycle { get; }

    public int ACMP2PumpCycle { get; }

    public int ACMP3PumpCycle { get; }

    public int MS_ID { get; }
    public int? DataId { get; }

    /// <summary>
    /// In this constructor MS_ID stays 0 and DataId is the id passed in.
    /// </summary>
    public HydroSystemId112Data(byte[] data, int LobsValueId)
    {
        // This uses integer division: 48 bytes give 12 and pass, while 44 or 52 bytes give 11 or
        // 13 and throw.
        if (data.Length / ByteCount != CountOfCounter)
            throw new ArgumentException("Not valid data");

        DataId = LobsValueId;

        var parts = new List<byte[]>();
        // For 48 bytes the step is 4, so the slices start at offsets 0, 4, and so on up to 44, and
        // each fills its own 4-byte buffer.
        var lenght = data.Length / CountOfCounter;
        for (var i = 0; i < data.Length; i += lenght)
        {
            var mass_Src = new byte[ByteCount];
            Array.Copy(data, i, mass_Src, 0, lenght);
            parts.Add(mass_Src);
        }

        // Properties are tied to slices by position, so reordering these lines changes which
        // counter each property holds.
        HSCUPowerCycle = parts[0].BcdToInt();
        HSCURuntime = parts[1].BcdToInt();
        AircraftFlightTime = parts[2].BcdToInt();
        DCMP2RunTime = parts[3].BcdToInt();
        ACMP1RunTime = parts[4].BcdToInt();
        ACMP2RunTime = parts[5].BcdToInt();
        ACMP3RunTime = parts[6].BcdToInt();
        DCMP2BITCounter = parts[7].BcdToInt();
        DCMP2PumpCycle = parts[8].BcdToInt();
        ACMP1PumpCycle = parts[9].BcdToInt();
        ACMP2PumpCycle = parts[10].BcdToInt();
        ACMP3PumpCycle = parts[11].BcdToInt();
    }

    /// <summary>
    /// Throws InvalidOperationException when the fault has no lobs value, the value has no data, or
    /// the length check fails.
    /// </summary>
    public HydroSystemId112Data(ComplexInfo.FaultComplexInfo HsFault)
    {
        var data = HsFault.LobsValue?.LobsFileData ?? throw new InvalidOperationException("Not valid data");
        if (data.Length / ByteCount != CountOfCounter)
            throw new InvalidOperationException("Not valid data");

        MS_ID = HsFault.Fault.MsID.ID;
        // LobsValue is non-null at this point, because the first line of the constructor throws
        // otherwise.
        DataId = HsFault.LobsValue?.Id;

        var parts = new List<byte[]>();
        var lenght = data.Length / CountOfCounter;
        for (var i = 0; i < data.Length; i += lenght)
        {
            var mass_Src = new byte[ByteCount];
            Array.Copy(data, i, mass_Src, 0, lenght);
            parts.Add(mass_Src);
        }

        HSCUPowerCycle = parts[0].BcdToInt();
        HSCURuntime = parts[1].BcdToInt();
        AircraftFlightTime = parts[2].BcdToInt();
        DCMP2RunTime = parts[3].BcdToInt();
        ACMP1RunTime = parts[4].BcdToInt();
        ACMP2RunTime = parts[5].BcdToInt();
        ACMP3RunTime = parts[6].BcdToInt();
        DCMP2BITCounter = parts[7].BcdToInt();
        DCMP2PumpCycle = parts[8].BcdToInt();
        ACMP1PumpCycle = parts[9].BcdToInt();
        ACMP2PumpCycle = parts[10].BcdToInt();
        ACMP3PumpCycle = parts[11].BcdToInt();
    }
}
