/*
 * Packs a system id and a system number into one Int32 and back, the id in the low 12 bits and the
 * number in the next 4 bits. Instances come from the packed value or from the two parts, convert
 * implicitly to and from Int32, and compare by SystemId and SystemNumber.
 */
using MathCore.EF7.Enities.Base;
using System;

namespace BSTO.Domain.MSInfo
{
    public class MS_ID : Entity, IEquatable<MS_ID>, IEquatable<Int32>
    {
        /// <summary>ID точки данных</summary>
        public Int32 DataID { get; set; }

        /// <summary>Id системы или LRU</summary>
        public Int32 SystemId { get; set; }

        /// <summary>Номер системы или LRU</summary>
        public Int32 SystemNumber { get; set; }

        public MS_ID() { }

        /// <summary>
        /// Example: 0x3045 gives SystemId 0x045 and SystemNumber 3, and any bits above bit 15 are
        /// dropped.
        /// </summary>
        public MS_ID(int ID) :this(ID & 0x0fff, (ID>>12) &0x0f){}

        public MS_ID(Int32 id, Int32 N)
        {
            SystemId = id;
            SystemNumber = N;
            // Only DataID is masked; SystemId and SystemNumber keep the inputs as given.
            DataID = ((id & 0xFFF) + ((N & 0x0F) << 12));
        }

        public Boolean Equals(MS_ID SourceID) =>
            !ReferenceEquals(SourceID, null) &&
            SystemId == SourceID.SystemId &&
            SystemNumber == SourceID.SystemNumber;

        /// <summary>
        /// The Int32 is unpacked first, so only its low 16 bits count.
        /// </summary>
        public Boolean Equals(Int32 SourceID) => Equals(new MS_ID(SourceID));

        public override Int32 GetHashCode() => SystemId * 397 ^ SystemNumber;

        public override String ToString() => $"MsID:{DataID}(id:{SystemId:x3}|#:{SystemNumber:D1})";

        public override Boolean Equals(Object obj) => 
            !ReferenceEquals(obj, null) && 
            obj is MS_ID ID && 
            Equals(ID);

        /// <summary>
        /// A null operand is equal only to another null operand.
        /// </summary>
        public static Boolean operator ==(MS_ID left, MS_ID right) => ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        public static Boolean operator !=(MS_ID left, MS_ID right) => !(left == right);
        /// <summary>
        /// Recomputes the packed value from the two parts rather than reading DataID.
        /// </summary>
        public static implicit operator Int32(MS_ID ID) => (ID.SystemId & 0xFFF) + ((ID.SystemNumber & 0x0F) << 12);
        public static implicit operator MS_ID(Int32 ID) => new MS_ID(ID);
    }
}
