/*
 * Entity for one row of lob records: a file address, two byte columns, the raw LOBID, the matching
 * Lob when one was found and, optionally, bytes cut from an archive for it. LobsBlock creates it
 * with or without the Lob and the file data.
 */
using MathCore.EF7.Enities.Base;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;

namespace BSTO.Domain.EngineeringData.Lobs
{
    public class Lobs : Entity
    {
        public int DataId { get; set; }

        public byte[] Data_1 { get; set; } =
            System.Array.Empty<byte>();

        public byte[] Data_2 { get; set; } =
            System.Array.Empty<byte>();

        public byte[] Lob_Ids { get; set; }
            = System.Array.Empty<byte>();
        public virtual Lob LobIdsValue { get; set; }

        public byte[]? LobsFileData { get; set; }
            = System.Array.Empty<byte>();
        public Lobs(DataRow DataRowLobs, Lob? Lob_IdsContent = null, byte[]? Data = null) : base()
        {
            DataId = DataRowLobs.Field<int>("FILE_ADDRESS");
            Data_1 = DataRowLobs.Field<byte[]>("DATAFIRST");
            Data_2 = DataRowLobs.Field<byte[]>("DATASECOND");
            Lob_Ids = DataRowLobs.Field<byte[]>("LOBID");
            // With no Lob passed, this overwrites the navigation with null.
            this.LobIdsValue = Lob_IdsContent;
            // The constructor body runs after the initializer, so a caller that passes no Data
            // leaves LobsFileData null, not empty.
            LobsFileData = Data;
        }

        public Lobs() :base()
        {

        }
    }
}
