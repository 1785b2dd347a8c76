using System.Collections.Generic;
using FendeVel.ExpressCore;
using MathCore.Annotations;

namespace FendeVel.ContainerCore.Express
{
    /// <summary>Появление события экспресс-анализа</summary>
    public class EventOccurence
    {
        /// <summary>Время начала (с)</summary>
        public double TimeStart { get; set; }

        /// <summary>Время окончания (с)</summary>
        public double TimeEnd { get; set; }

        /// <summary>Уровень события</summary>
        public FlightEventLevel Level { get; set; }

        /// <summary>Время начала UTC</summary>
        public string TimeStartUtc { get; set; }

        /// <summary>Время окончания UTC</summary>
        public string TimeEndUtc { get; set; }

        /// <summary>Фаза полёта в начале появления, текстом</summary>
        public string OperationPhase { get; set; }

        /// <summary>Фаза полёта в начале появления</summary>
        public FlightPhase FlightPhase { get; set; }

        /// <summary>Значения выписываемых параметров, текстом</summary>
        public string ParamsToBlankString { get; set; }

        /// <summary>Алгоритм, обнаруживший появление</summary>
        public string Algorithm { get; set; }

        /// <summary>Минимальная длительность этого алгоритма (с)</summary>
        public double Latency { get; set; }

        /// <summary>Значения выписываемых параметров</summary>
        [NotNull, ItemNotNull]
        public List<EventParameterValue> ParametersValue { get; } = new List<EventParameterValue>();
    }
}
