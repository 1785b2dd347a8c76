using System;

namespace FendeVel.Utilities
{
    /// <summary>Структура, описывающая значение типового параметра в детерминированном алгоритме.</summary>
    public readonly struct TraectoryValue
    {
        /// <summary>Время, задающее индекс моментального значения.</summary>
        public Double Time { get; init; }

        /// <summary>Параметр, отвечающий за сигнал широты.</summary>
        public Double Latitude { get; init; }

        /// <summary>Параметр, отвечающий за сигнал долготы.</summary>
        public Double Longitude { get; init; }

        /// <summary>Параметр, отвечающий за сигнал высоты.</summary>
        public Double Height { get; init; }

        /// <summary>Параметр, отвечающий за сигнал высотомера.</summary>
        public Double HeightRadio { get; init; }

        /// <summary>Параметр, отвечающий за сигнал курса.</summary>
        public Double Course { get; init; }

        public TraectoryValue(Double Time, Double Latitude, Double Longitude, Double Height, Double HeightRadio, Double Course)
        {
            this.Time        = Time;
            this.Latitude    = Latitude;
            this.Longitude   = Longitude;
            this.Height      = Height;
            this.HeightRadio = HeightRadio;
            this.Course      = Course;
        }

        /// <summary>
        /// Time is left out of the text.
        /// </summary>
        public override String ToString() => $"Pos{{lat:{Latitude};lon:{Longitude}}}; h:{Height}(radio:{HeightRadio}); cource:{Course}";
    }
}
