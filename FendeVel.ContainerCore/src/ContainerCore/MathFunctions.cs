using System;

// ReSharper disable once CheckNamespace
namespace FendeVel.ContainerCore
{
    /// <summary>Класс вспомогательных математических функций</summary>
    public static class MathFunctions
    {
        /// <summary>Функция расчета скользящего среднего</summary>
        /// <param name="param">Основной расчитываемый параметр</param>
        /// <param name="time">Время, в котором рассчитывается значение параметра</param>
        /// <returns>Значение сглаженного параметра</returns>
        public static double MovingAverageHandler(Parameter param, double time) => MovingAverageHandler(param, time, 2, param.Frequency.Equals(0) ? 1 : 1 / param.Frequency);

        /// <summary>Функция расчета скользящего среднего</summary>
        /// <param name="param">Основной расчитываемый параметр</param>
        /// <param name="time">Время, в котором рассчитывается значение параметра</param>
        /// <param name="n">Количество отсчетов, по которому проводится сглаживание</param>
        /// <param name="DeltaTime">Дельта времени соседних отсчетов</param>
        /// <returns>Значение параметра, сглаженное по принципу скользящего среднего</returns>
        public static double MovingAverageHandler(Parameter param, double time, int n, double DeltaTime)
        {
            // Samples the 2n+1 points at time + i·DeltaTime; with n = 2 and a frequency of 10,
            // that is time−0.2 through time+0.2, all weighted equally.
            double result = 0;
            for(int i = -n; i <= n; i++)
                result += param[time + i * DeltaTime];
            return result / (2 * n + 1);
        }

        /// <summary>Функция расчета отвесвенного скользящего среднего</summary>
        /// <param name="param">Основной расчитываемый параметр</param>
        /// <param name="time">Время, в котором рассчитывается значение параметра</param>
        /// <returns>Значение сглаженного параметра</returns>
        public static double MovingAverageWeightsHandler(Parameter param, double time) => MovingAverageWeightsHandler(param, time, 2, param.Frequency.Equals(0) ? 1 : 1 / param.Frequency, 0.5);

        /// <summary>Функция расчета взвешенного скользящего среднего</summary>
        /// <param name="param">Сглаживаемый параметро</param>
        /// <param name="time">Время, в котором происходит расчет параметра</param>
        /// <param name="n">Количество расчетных отсчетов (для сглаживания - крайние, информативные точки). Окончательное количество точек: 2*n + 1</param>
        /// <param name="dt">Время между отсчетами параметра</param>
        /// <param name="fading">Скорость экспоненциального убывания веса</param>
        /// <returns>Новое значение параметра сглаженного взвешенным скользящим среднем</returns>
        public static double MovingAverageWeightsHandler(Parameter param,
            double time,
            int n,
            double dt,
            double fading)
        {
            double result = 0, weights = 0;
            for(int i = -n; i <= n; i++)
            {
                // Gaussian weights centred on time: with fading 0.5 and n 2, the weights are e^-2,
                // e^-0.5, 1, e^-0.5, e^-2, and dividing by their sum keeps a constant signal
                // unchanged.
                double weight = Math.Exp(-fading * i * i);
                result += weight * param[time + i * dt];
                weights += weight;
            }
            return result / weights;
        }

        /// <summary>Функция расчета скользящей медианы</summary>
        /// <param name="param">Основной расчитываемый параметр</param>
        /// <param name="time">Время, в котором рассчитывается значение параметра</param>
        /// <param name="n">Количество отсчетов, по которому проводится сглаживание</param>
        /// <returns>Значение параметра, сглаженное по принципу скользящего среднего</returns>
        public static double MovingMedianHandler(Parameter param, double time, int n = 2)
        {
            // A zero frequency falls back to a step of 1 time unit so the division cannot blow up.
            double dt     = param.Frequency.Equals(0) ? 1 : 1 / param.Frequency;
            var    values = new double[2 * n + 1];
            // Takes 2n+1 samples from time−n·dt up to time+n·dt, so the window is centred on time
            // and has an odd count.
            for(int i = -n; i <= n; i++)
                values[i + n] = param[time + i * dt];
            Array.Sort(values);
            // With an odd count the median is the single middle value, for example n = 2 gives the
            // sorted element at index 2.
            return values[n];
        }
    }
}
