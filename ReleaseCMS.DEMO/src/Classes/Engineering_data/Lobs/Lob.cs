/*
 * Wraps one row of the primary lob table: the LOBID bytes, the DATAFIRST integer exposed as Size,
 * and two further byte columns. LobsBlock uses Size as the number of bytes to copy.
 */
using System.Data;

namespace ReleaseCMS.DEMO.Classes.Engineering_data.Lobs;

/// <summary>Лобы</summary>
public class Lob
{
    /// <summary>Лобы</summary>
    /// <param name="LobDataRow">Строка данных таблицы лобов</param>
    public Lob(DataRow LobDataRow)
    {
        Id = LobDataRow.Field<byte[]>("LOBID");
        Size = LobDataRow.Field<int>("DATAFIRST");
        Data_2 = LobDataRow.Field<byte[]>("DATASECOND");
        Data_3 = LobDataRow.Field<byte[]>("DATATHIRD");
    }

    public byte[] Id { get; }

    public int Size { get; }

    public byte[] Data_2 { get; }

    public byte[] Data_3 { get; }
}
