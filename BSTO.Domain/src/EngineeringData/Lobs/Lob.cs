/*
 * Entity built from one DataRow: it reads LOBID bytes, the DATAFIRST integer as Size and two more
 * byte columns. The parameterless constructor leaves the arrays empty and Size zero.
 */
using MathCore.EF7.Enities.Base;
using System;
using System.Data;

namespace BSTO.Domain.EngineeringData.Lobs
{
    public class Lob : Entity
    {
        public byte[] DataId { get; init; } = 
            System.Array.Empty<byte>();

        public byte[] Data_2 { get; init; } = 
            System.Array.Empty<byte>();

        public byte[] Data_3 { get; init; } = 
            System.Array.Empty<byte>();

        public int Size { get; init; }


        public Lob(DataRow LobDataRow) : base(){
            DataId = LobDataRow.Field<byte[]>("LOBID");
            // LobsBlock uses Size as the number of bytes it copies from a file chunk for this lob.
            Size = LobDataRow.Field<int>("DATAFIRST");
            Data_2 = LobDataRow.Field<byte[]>("DATASECOND");
            Data_3 = LobDataRow.Field<byte[]>("DATATHIRD");
        }
        public Lob() : base()
        {
        }
    }
}
