using MathCore;
using FendeVel.ContainerCore;
using static FendeVel.ExpressCore.AlgorithmsEngine;

namespace FendeVel.ExpressCore
{
    public partial class AlgorithmsEngine
    {
        /// <summary>Получить информацию о ВСУ</summary>
        /// <returns>Информация о ВСУ</returns>
        public ApuInfo GetApuInfo() => _ApuInfo ?? (_ApuInfo = new ApuInfo(_DPC));

        /// <summary>Информация о числе циклов работы двигателей</summary>
        public sealed class CyclesResult
        {
            /// <summary>Строка для отчёта по расчёту итогового числа циклов</summary>
            public string StrTotalEngineCycles { get; set; }

            /// <summary>Итоговое чило циклов</summary>
            public double NumTotalEngineCycles { get; set; }

            /// <summary>Количество использования НТО при разгоне по земле</summary>
            public int GroundNtoFastAccelerations { get; set; }

            /// <summary>Количество использования Apr при разгоне по земле</summary>
            public int GroundAprUsages { get; set; }

            /// <summary>Количество использований АТТС</summary>
            public int ATTCSUsages { get; set; }

            /// <summary>Сведения о взлётах</summary>
            public NtoApr Takeoffs { get; }

            /// <summary>Сведения о касаниях</summary>
            public NtoApr TouchAndGo { get; }

            /// <summary>Сведения о прерванных взлётах</summary>
            public NtoApr InterruptedTakeoffs { get; }

            /// <summary>Конструктор нового объекта результатов расчёта ресурсов двигателей</summary>
            public CyclesResult()
            {
                // All three counters are created here, so callers can call Increment on them
                // without null checks.
                Takeoffs           = new NtoApr();
                TouchAndGo         = new NtoApr();
                InterruptedTakeoffs = new NtoApr();
            }
        }

        /// <summary>Счётчики использований режимов НТО и APR</summary>
        public sealed class NtoApr
        {
            /// <summary>Количество использований НТО</summary>
            public int Nto { get; set; }
            /// <summary>Количество использований APR</summary>
            public int Apr { get; set; }

            /// <summary>Инкрементирование счётчика в зависимости от значения <paramref name="wasApr"/></summary>
            /// <param name="wasApr">При значении <see langword="true"/> использован режим APR</param>
            public void Increment(bool wasApr)
            {
                // Each detected event increments exactly one of the two counters.
                if (wasApr)
                    Apr++;
                else
                    Nto++;
            }
        }
    }
}
