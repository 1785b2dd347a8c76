/*
 * Wraps one row of the lob table keyed by FILE_ADDRESS. It also carries the matching primary-table
 * Lob when one is found, and the bytes read for that row from the archive. Both extras are null
 * when not supplied.
 */
using System.Data;

namespace ReleaseCMS.DEMO.Classes.Engineering_data.Lobs;

/// <summary>Лобы</summary>
public class Lobs
{
    public int Id { get; }

    public byte[] Data_1 { get; }

    public byte[] Data_2 { get; }

    public byte[] Lob_Ids { get; }

    public Lob LobIdsValue { get; }

    public byte[] LobsFileData { get; }

    public Lobs(DataRow DataRowLobs, Lob Lob_IdsContent = null, byte[] Data = null)
    {
        Id = DataRowLobs.Field<int>("FILE_ADDRESS");
        Data_1 = DataRowLobs.Field<byte[]>("DATAFIRST");
        Data_2 = DataRowLobs.Field<byte[]>("DATASECOND");
        Lob_Ids = DataRowLobs.Field<byte[]>("LOBID");
        LobIdsValue = Lob_IdsContent;
        LobsFileData = Data;
    }
}
