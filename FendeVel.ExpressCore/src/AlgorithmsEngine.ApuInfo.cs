/*
 * Summarises auxiliary power unit usage from three recorded counters in a parameter container. The
 * constructor looks up HRS_APU, APU_GEN_LOAD_READY and CYCLES_APU, then reads all three together.
 * Totals are each counter's maximum. Flight figures subtract the smallest nonzero recorded value
 * from that maximum. Starts are the number of samples equal to 1.
 */
using System;
using System.Linq;
using MathCore.Annotations;
using FendeVel.ContainerCore;
using static FendeVel.ExpressCore.AlgorithmsEngine;

namespace FendeVel.ExpressCore
{
    public partial class AlgorithmsEngine
    {
        /// <summary>Информация о ВСУ самолёта</summary>
        public sealed class ApuInfo
        {
            /// <summary>Общее время ВСУ</summary>
            public TimeSpan TotalApuWorkTime { get; }

            /// <summary>Общее кличество циклов ВСУ</summary>
            public double TotalApuCicles { get; }

            /// <summary>Время ВСУ в полёте</summary>
            public TimeSpan FlightApuWorkTime { get; }

            /// <summary>Количество циклов ВСУ в полёте</summary>
            public double FlightApuCicles { get; }

            /// <summary>Количество запусков ВСУ</summary>
            public int ApuCountOfStarts{ get; }

            /// <summary>Конструктор нового объекта информации о ВСУ</summary>
            /// <param name="dpc">Контейнер параметров</param>
            public ApuInfo(ParametersContainer dpc)
            {
                Parameter HRS_APU = dpc["HRS_APU"];
                // A missing parameter may come back as null or as the container's empty parameter,
                // so both are rejected; the exception names the property the parameter would fill.
                if (HRS_APU == null || HRS_APU.Equals(ParametersContainer.EmptyParameter))
                    throw new ArgumentNullException(nameof(TotalApuWorkTime), "Параметер HRS_APU не найден");

                Parameter APU_GEN_LOAD_READY = dpc["APU_GEN_LOAD_READY"];
                if (APU_GEN_LOAD_READY == null || APU_GEN_LOAD_READY.Equals(ParametersContainer.EmptyParameter))
                    throw new ArgumentNullException(nameof(ApuCountOfStarts), "Параметер APU_GEN_LOAD_READY не найден");

                Parameter CYCLES_APU = dpc["CYCLES_APU"];
                if (CYCLES_APU == null || CYCLES_APU.Equals(ParametersContainer.EmptyParameter))
                    throw new ArgumentNullException(nameof(TotalApuCicles), "Параметер CYCLES_APU не найден");

                // All three lookups are checked before this read, so a missing parameter throws
                // before any data is loaded.
                dpc.ReadParams(HRS_APU, APU_GEN_LOAD_READY, CYCLES_APU);

                /*Максимальное значение счётчика циклов*/
                TotalApuCicles = (float)CYCLES_APU.GetMax();

                /*Минимальное ненулевое значение счётчика циклов*/
                float GndCycles = CYCLES_APU.Values.RegistredValues.Where(v => v.Value != 0F).Select(v => v.Value).Min();

                // Example: maximum 1250 and smallest nonzero 1240 give 10 flight cycles.
                FlightApuCicles = TotalApuCicles - GndCycles;

                //Максимальное значение наработки ВСУ в часах
                var HRS_APU_total = HRS_APU.GetMax();
                // Hours are converted to a TimeSpan, so 12.5 becomes 12:30:00.
                TotalApuWorkTime = TimeSpan.FromHours(HRS_APU_total.Value);

                // LINQ Min throws InvalidOperationException if every recorded value is zero or
                // none exist.
                float GndHRS = HRS_APU.Values.RegistredValues.Where(v => v.Value != 0F).Select(v => v.Value).Min();
                // Example: maximum 500.5 h and smallest nonzero 498.0 h give 2.5 h.
                FlightApuWorkTime = TimeSpan.FromHours(HRS_APU_total.Value - GndHRS);

                //Число запусков ВСУ
                ApuCountOfStarts = APU_GEN_LOAD_READY.Values.RegistredValues.Count(v => v.Value == 1.0F);
            }
        }
    }
}
