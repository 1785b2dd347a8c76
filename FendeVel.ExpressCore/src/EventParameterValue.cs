using FendeVel.ExpressCore;

namespace FendeVel.ContainerCore.Express
{
    /// <summary>Значение параметра на интервале появления события</summary>
    public class EventParameterValue
    {
        public string ParameterName { get; set; }

        /// <summary>Минимум, максимум или среднее</summary>
        public ParameterValueType Type { get; set; }

        public double Value { get; set; }
    }
}
