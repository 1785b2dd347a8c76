/*
 * Unpacks one data block into twelve Int32 counters of power cycles, run times, pump cycles and a
 * BIT value. Both filling constructors check the block size, split it in order into 4-byte chunks
 * and convert chunk n to the nth counter with BcdToInt. One takes raw bytes plus an id for DataId.
 * The other reads the bytes, the data id and the MsID data id from a fault message.
 */
using System;
using System.Collections.Generic;

using MathCore.EF7.Enities.Base;
using BSTO.Domain.ComplexInfo;

namespace BSTO.Domain.HydroSystem
{
    public class HydroSystemId112Data : Entity
    {
        /// <summary>
        /// The block must hold CountOfCounter counters of ByteCount bytes each, 48 bytes in all.
        /// </summary>
        private const Int32 CountOfCounter = 12;
        private const Int32 ByteCount = 4;

        /// <summary>Полное количество включений HSCU</summary>
        public Int32 HSCUPowerCycle { get; set; }

        /// <summary>Полное время подачи питания на HSCU</summary>
        public Int32 HSCURuntime { get; set; }

        /// <summary>Время использования HSCU</summary>
        public Int32 AircraftFlightTime { get; set; }

        /// <summary>Полное время работы DCMP#2</summary>
        public Int32 DCMP2RunTime { get; set; }

        /// <summary>Полное время работы ACMP#1</summary>
        public Int32 ACMP1RunTime { get; set; }

        /// <summary>Полное время работы ACMP#2</summary>
        public Int32 ACMP2RunTime { get; set; }

        /// <summary>Полное время работы ACMP#3</summary>
        public Int32 ACMP3RunTime { get; set; }

        /// <summary>Значение BIT для DCMP#2</summary>
        public Int32 DCMP2BITCounter { get; set; }

        /// <summary>Количество циклов DCMP#2</summary>
        public Int32 DCMP2PumpCycle { get; set; }

        /// <summary>Количество циклов ACMP#1</summary>
        public Int32 ACMP1PumpCycle { get; set; }

        /// <summary>Количество циклов ACMP#2</summary>
        public Int32 ACMP2PumpCycle { get; set; }

        /// <summary>Количество циклов ACMP#3</summary>
        public Int32 ACMP3PumpCycle { get; set; }

        public Int32 MS_ID { get; set; }

        public Int32? DataId { get; set; }

        public HydroSystemId112Data() { }

        /// <summary>
        /// DataId comes from LobsValueId, while MS_ID keeps its default 0 because no message is
        /// given.
        /// </summary>
        public HydroSystemId112Data(Byte[] data, Int32 LobsValueId)
        {
            // Integer division: a 48-byte array gives 12 and passes, a 44-byte array gives 11 and
            // throws ArgumentException before any field is set.
            if (data.Length / ByteCount != CountOfCounter)
                throw new ArgumentException("Not valid data");

            DataId = LobsValueId;
            var DataArry = new List<Byte[]>();

            // Chunk length derived from the size; for 48 bytes it is 48 / 12 = 4, equal to
            // ByteCount.
            var len = data.Length / CountOfCounter;

            // For 48 bytes, i runs 0, 4, …, 44, giving twelve new 4-byte arrays in source order.
            for (Int32 i = 0; i < data.Length; i += len)
            {
                var tmp = new Byte[ByteCount];
                Array.Copy(data, i, tmp, 0, len);
                DataArry.Add(tmp);
            }

            // Chunk position fixes the meaning of each counter, so reordering these lines changes
            // which bytes feed which property.
            HSCUPowerCycle = DataArry[0].BcdToInt();
            HSCURuntime = DataArry[1].BcdToInt();
            AircraftFlightTime = DataArry[2].BcdToInt();
            DCMP2RunTime = DataArry[3].BcdToInt();
            ACMP1RunTime = DataArry[4].BcdToInt();
            ACMP2RunTime = DataArry[5].BcdToInt();
            ACMP3RunTime = DataArry[6].BcdToInt();
            DCMP2BITCounter = DataArry[7].BcdToInt();
            DCMP2PumpCycle = DataArry[8].BcdToInt();
            ACMP1PumpCycle = DataArry[9].BcdToInt();
            ACMP2PumpCycle = DataArry[10].BcdToInt();
            ACMP3PumpCycle = DataArry[11].BcdToInt();
        }

        /// <summary>
        /// Same split as the byte-array constructor, but the bytes come from
        /// HsFault.LobsValue.LobsFileData and failures throw InvalidOperationException instead of
        /// ArgumentException.
        /// </summary>
        public HydroSystemId112Data(FaultMessage HsFault)
        {
            var lobsValue = HsFault.LobsValue?.LobsFileData;

            // A missing LobsValue or missing file data stops here, before the size check would
            // read Length from null.
            if (lobsValue is null)
                throw new InvalidOperationException("Not valid data");

            if (lobsValue.Length / ByteCount != CountOfCounter)
                throw new InvalidOperationException("Not valid data");

            // Stores the packed data id of the fault's MsID, not its separate system id and
            // number.
            MS_ID = HsFault.Fault.MsID.DataID;
            // DataId comes from the same LobsValue as the bytes, which cannot be null at this
            // point.
            DataId = HsFault.LobsValue?.DataId;

            var DataArr = new List<Byte[]>();

            var len = lobsValue.Length / CountOfCounter;

            for (int i = 0; i < lobsValue.Length; i += len)
            {
                var tmp = new Byte[ByteCount];
                System.Array.Copy(lobsValue, i, tmp, 0, len);
                DataArr.Add(tmp);
            }

            // The chunk-to-counter order matches the other constructor, so the same bytes yield
            // the same counters on both paths.
            HSCUPowerCycle = DataArr[0].BcdToInt();
            HSCURuntime = DataArr[1].BcdToInt();
            AircraftFlightTime = DataArr[2].BcdToInt();
            DCMP2RunTime = DataArr[3].BcdToInt();
            ACMP1RunTime = DataArr[4].BcdToInt();
            ACMP2RunTime = DataArr[5].BcdToInt();
            ACMP3RunTime = DataArr[6].BcdToInt();
            DCMP2BITCounter = DataArr[7].BcdToInt();
            DCMP2PumpCycle = DataArr[8].BcdToInt();
            ACMP1PumpCycle = DataArr[9].BcdToInt();
            ACMP2PumpCycle = DataArr[10].BcdToInt();
            ACMP3PumpCycle = DataArr[11].BcdToInt();
        }
    }
}
