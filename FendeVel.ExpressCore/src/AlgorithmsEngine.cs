using System;
using System.Linq;
using System.Runtime.CompilerServices;
using MathCore.Annotations;
using FendeVel.ContainerCore;

// ReSharper disable TooWideLocalVariableScope

namespace FendeVel.ExpressCore
{
    /// <summary>Вычислитель алгоритмов двигателей</summary>
    public partial class AlgorithmsEngine
    {
        /// <summary>
        /// Parameter handles for every engine algorithm, built from the container in the
        /// constructor; left null when no container is given.
        /// </summary>
        private readonly AlgorithmsParametersCatalog _AlgorithmsParameters;

        private readonly ParametersContainer _DPC;

        /// <summary>Ранее рассчитанная информация о ВСУ</summary>
        private ApuInfo _ApuInfo;

        /// <summary>Для правого двигателя число циклов умножается на 1.25</summary>
        public bool EngineRightEnchanced { get; set; }

        /// <summary>Для левого двигателя число циклов умножается на 1.25</summary>
        public bool EngineLeftEnchanced { get; set; } = true;

        /// <summary>Конструктор объекта вычислителя алгоритмов двигателей</summary>
        /// <param name="DPC">Ссылка на данные программы</param>
        public AlgorithmsEngine([CanBeNull] ParametersContainer DPC)
        {
            // With a null container every field stays null, so any later calculation throws; the
            // object is only usable when DPC is non-null.
            if (DPC == null) return;
            _DPC = DPC;
            _AlgorithmsParameters = new AlgorithmsParametersCatalog(DPC);
            // The readiness calculator is created before the parameters are read, but phases are
            // computed only after both reads, so it sees loaded data.
            AlgorithmsReadinesses r = new AlgorithmsReadinesses(DPC, _AlgorithmsParameters);
            DPC.ReadParams(_AlgorithmsParameters.Parameters);
            // The "СС" parameter gates every sample in the time-per-regime and start counts, so it
            // is read along with the algorithm parameters.
            DPC.ReadParams(DPC["СС"]);
            r.CalculateReadinessesAndPhases();
        }

        /// <summary>Предыдущие рассчитанные результаты</summary>
        private double[,,] _PreviousResults;

        /// <summary>Получить операционное время работы заданного двигателя на заданном участке полета на заданном режиме</summary>
        /// <param name="sideIn">Заданный двигатель</param>
        /// <param name="intervalIn">Заданный участок полета</param>
        /// <param name="regimeIn">Заданный режм</param>
        /// <returns>Операционное время работы заданного двигателнля на заданном участке полета на заданном режиме</returns>
        public double GetResult(EngineSide sideIn, FlightInterval intervalIn, RegimesNames regimeIn)
        {
            // Results are computed once on first request and cached; later calls return the same
            // array even if the enhancement flags or data change.
            var results = _PreviousResults ?? (_PreviousResults = CalculateResults());

            // Casting the enums to int relies on their declaration order matching the array
            // dimensions 2 x 2 x 12.
            return results[(int)sideIn, (int)intervalIn, (int)regimeIn];
        }

        /// <summary>Расчитать результаты работы двигателей</summary>
        /// <returns>Массив результайтов работы двигателей</returns>
        private double[,,] CalculateResults()
        {
            // Dimensions follow the enums: 2 sides, 2 flight intervals, 12 regimes including
            // TOTAL. Adding an enum member requires resizing this array.
            var result = new double
            [2 /*Сторона двигателя левый или правый*/,
                 2/*Учаток полёта на земле или в воздухе*/,
                 12 /*Режимы двигателя (12)*/];

            /*Пребираем стороны двигателей*/
            foreach (EngineSide engineSide in Enum.GetValues(typeof(EngineSide)))
                /*Перебираем участки полёта*/
                foreach (FlightInterval flightInterval in Enum.GetValues(typeof(FlightInterval)))
                {
                    //Рассчитываем время работы двигателя на заданном участке полёта
                    EngineRegimeResult regimeTimes =
                        EngineOperatingTimeRegimeCalcNew(engineSide, flightInterval);

                    //перебираем все режимы
                    foreach (RegimesNames regimesName in Enum.GetValues(typeof(RegimesNames)))
                        result[(int)engineSide, (int)flightInterval, (int)regimesName] = regimesName switch
                        {
                            /*записываем в память время работы двигателя на режимах выше малого газа*/
                            < RegimesNames.IDLE => regimeTimes.GetTimeAtRegime(regimesName),
                            /*записываем в память результаты работы двигателя для суммарного времени работы двигателя*/
                            RegimesNames.TOTAL => regimeTimes.TotalTime,
                            /*для остальных режимов время не рассчитывается*/
                            _ => 0
                            };
                }

            /*Возвращаем полученные рассчитанные результаты*/
            return result;
        }

        /// <summary>Получить количество использований реверса</summary>
        /// <param name="sideIn">Заданный двигатель</param>
        /// <returns>Количество использований реверса заданного двигателя</returns>
        public int GetReverseCount(EngineSide sideIn)
        {
            // Any side other than Left reads the second engine's reverser parameter. Every
            // registered sample equal to 1 is counted, not only transitions to 1.
            if (sideIn == EngineSide.Left)
                return _DPC["ENG1_TR_DEPLOYED"].Values.RegistredValues.Count(v => v.Value == 1.0F);
            else
                return _DPC["ENG2_TR_DEPLOYED"].Values.RegistredValues.Count(v => v.Value == 1.0F);
        }

        /// <summary>Сторона двигателя</summary>
        public enum EngineSide
        {
            /// <summary>Левый</summary>
            Left,
            /// <summary>Правый</summary>
            Right
        }

        /// <summary>Участок полёта</summary>
        public enum FlightInterval
        {
            /// <summary>Все WOW'ы шасси включены</summary>
            Ground,
            /// <summary>В воздушном участке полёта</summary>
            Air
        }

        /// <summary>Сведения о режимах двигателей</summary>
        public enum RegimesNames
        {
            /// <summary>Положение РУД в диапазоне (51; 53]</summary>
            APR,
            /// <summary>Положение РУД в диапазоне (50; 51]</summary>
            APR_NTO,
            /// <summary>Положение РУД в диапазоне (45; 50]</summary>
            NTO,
            /// <summary>Положение РУД в диапазоне (41; 45]</summary>
            NTO_MCT,
            /// <summary>Положение РУД в диапазоне (39; 41]</summary>
            MCT,
            /// <summary>Положение РУД в диапазоне (31,5; 39]</summary>
            MCT_CLIMB,
            /// <summary>Положение РУД в диапазоне (20; 31,5]</summary>
            CLIMB,
            /// <summary>Положение РУД в диапазоне (-6,5; 20]</summary>
            IDLE,
            /// <summary>Положение РУД в диапазоне (-13; -6,5]</summary>
            TR_IDLE,
            /// <summary>Положение РУД в диапазоне (-20; -13]</summary>
            TR_MIN,
            /// <summary>Положение РУД в диапазоне (-21,5; -20]</summary>
            TR_MAX,
            /// <summary>Общий режим</summary>
            TOTAL
        }

        /// <summary>Получить диапазон заданного режима</summary>
        /// <param name="nameIn">Заданный режим</param>
        /// <returns>Верхнее и нижнее значения заданного режима работы двигателя</returns>
        public RegimeLimits GetRegimeLimits(RegimesNames nameIn) =>
            new RegimeLimits
            {
                upperLimit = RegimeUpperLimit(nameIn),
                lowerLimit = nameIn == RegimesNames.TR_MAX ? -21.5 : RegimeUpperLimit((RegimesNames)((int)nameIn + 1))
            };

        /// <summary>Структура с вреней и нижней гранями режима</summary>
        public struct RegimeLimits
        {
            /// <summary>Верхняя грань</summary>
            public double upperLimit;
            /// <summary>Нижняя грань</summary>
            public double lowerLimit;
        }

        /// <summary>Верхняя грань режима</summary>
        /// <param name="Name">Режим</param>
        /// <returns>Верхняя грань режима</returns>
        private static double RegimeUpperLimit(RegimesNames Name) =>
            Name switch
            {
                RegimesNames.APR => 53.0,
                RegimesNames.APR_NTO => 51.0,
                RegimesNames.NTO => 50.0,
                RegimesNames.NTO_MCT => 45.0,
                RegimesNames.MCT => 41.0,
                RegimesNames.MCT_CLIMB => 39.0,
                RegimesNames.CLIMB => 31.5,
                RegimesNames.IDLE => 20.0,
                RegimesNames.TR_IDLE => -6.5,
                RegimesNames.TR_MIN => -13.0,
                RegimesNames.TR_MAX => -20.0,
                _ => 0.0
                };

        /// <summary>Получить режим работы двигателя в заданное время</summary>
        /// <param name="time">Заданное время</param>
        /// <param name="engineSide">Сторона двигателя</param>
        /// <returns>Режим работы двигателя в заданное время</returns>
        private RegimesNames? DetermineRegime(double time, EngineInfo engineSide)
        {
            // Stays null when the throttle is at or below the CLIMB lower bound (20), so time in
            // lower regimes is not attributed to any regime.
            RegimesNames? result = default;
            //Перебираем возможные варианты режимов
            for (var name = RegimesNames.APR; name <= RegimesNames.CLIMB; name = (RegimesNames)((int)name + 1))
            {
                //Получаем верхние и нижние пределы работы двигателища на заданном режиме
                RegimeLimits value = GetRegimeLimits(name);

                //Получаем режим, в котором работает заданный двигатель в заданное время
                //Если ПРУД <= верхнего предела режима и ПРУД > нижнего предела режима, то определяем заданный режим и записываем его.
                double parameterValue = engineSide.Rud[time];
                // Ranges are half-open (lower, upper]; for example 45.0 falls in NTO_MCT and 45.01
                // falls in NTO.
                if (parameterValue > value.upperLimit || parameterValue <= value.lowerLimit) continue;
                result = name;
                break;
            }

            // Only APR through CLIMB can be returned; a null result means the sample adds no regime
            // time.
            return result;
        }

        /// <summary>Расчёт работы заданного двигателя в течение различных отрезков времени</summary>
        /// <param name="sideIn">Заданный двигатель</param>
        /// <param name="intervalToCalculateIn">Интервал определение режима расчёта (ЗП, НЗП)</param>
        /// <returns>Результаты работы заданного двигателя в течение различных отрезков времени</returns>
        public EngineRegimeResult EngineOperatingTimeRegimeCalcNew(EngineSide sideIn, FlightInterval intervalToCalculateIn)
        {
            // A new EngineInfo is built on every call; it only holds references to catalog
            // parameters.
            EngineInfo engine = new EngineInfo(_AlgorithmsParameters, sideIn);
            var result = new EngineRegimeResult();
            // prevT is advanced on every tick, including ticks filtered out, so each counted step
            // adds t - prevT, which is 0.125 except on the first tick where it is 0.
            double prevT = 0;

            // Total time counts only ticks where the shutoff valve is open and fuel flow is
            // non-zero, independently of the regime found for that tick.
            Parameter SolveClosed = engine.SolveClosed;
            Parameter Qt = engine.Qt;

            /*проверяем каждый такт из диапазона от 0 до MaxSeconds*/
            for (double t = 0; t < _DPC.MaxSeconds; t += 0.125)
            {
                /*Если значение СС не равно 0*/
                if (!_DPC["СС"][t].Equals(0.0f))
                {
                    //Если определённый интервал (ЗП, НЗП) статистики работы равен искомому
                    if (intervalToCalculateIn == DetermineInterval(t))
                    {
                        // A null regime is ignored by AddTimeAtRegime, so regime times can sum to
                        // less than TotalTime.
                        result.AddTimeAtRegime(DetermineRegime(t, engine), t - prevT);

                        // Each qualifying tick adds one 0.125 s sample; for example 8 such ticks
                        // give 1.0 s.
                        if (SolveClosed[t].Equals(0.0f) && !Qt[t].Equals(0.0f)) result.TotalTime += 0.125;
                    }
                }

                prevT = t;
            }

            // Times are in seconds, because the sampling step is 0.125 s.
            return result;
        }

        /// <summary>Определение интервала (Земного или НЗ) полёта самолёта в определённую сеукунду</summary>
        /// <param name="time">Сеукунда полёта</param>
        /// <returns>Интервал полёта самолёта в определённую сеукунду</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private FlightInterval? DetermineInterval(double time) =>
            _AlgorithmsParameters.Nose_Gear_WOW[time].Equals(1.0) &&
            _AlgorithmsParameters.Left_Gear_WOW[time].Equals(1.0) &&
            _AlgorithmsParameters.Right_Gear_WOW[time].Equals(1.0)
                ? FlightInterval.Ground
                : FlightInterval.Air;

        /// <summary>Получить количество времени в воздухе</summary>
        /// <returns>Количество времени в воздухе</returns>
        public double GetAircraftInAirTime()
        {
            // Accumulates 0.125 s for every tick on which not all three WOW sensors read 1; no
            // "СС" gating is applied here.
            double result = 0;

            for (double t = 0, t_end = _DPC.MaxSeconds; t < t_end; t += 0.125)
                if (DetermineInterval(t) == FlightInterval.Air)
                    result += 0.125;

            return result;
        }

        /// <summary>Получить количество запусков заданного двигателя</summary>
        /// <param name="sideIn">Заданный двигатель</param>
        /// <returns>Количество запусков двигателя</returns>
        public int GetNumberOfStarts(EngineSide sideIn)
        {
            // Start detection is a latch. It counts only a rising condition and re-arms only after
            // a confirmed shutdown.
            EngineInfo engine = new EngineInfo(_AlgorithmsParameters, sideIn);
            int startsNumber = 0;
            // If the engine already appears to be running at t = 0 the latch starts armed; note
            // that this condition tests Qt == 0, while the loop below tests Qt != 0.
            var start = engine.Qt[0].Equals(0.0f) && engine.N1[0] >= 18.0f &&
                        engine.SolveClosed[0].Equals(0.0f);
            Parameter pcaStatus = _DPC["СС"];

            for (double t = 0, t_end = _DPC.MaxSeconds; t < t_end; t += 0.125)
            {
                // Ticks where "СС" is 0 neither count a start nor release the latch.
                if (pcaStatus[t] == 0.0) continue;
                /* Последовательность проверки (start == 0 и расход_топлива != 0 и N1 >= 18 и отсечной_клапан == 0)
                триггерный старт = 1
                стартовый счет = стартовый счет + 1 */
                if (!start && engine.Qt[t] != 0 && engine.N1[t] >= 18 && engine.SolveClosed[t] == 0)
                {
                    // This can increment at most once per running period, because start stays true
                    // until a 2 s shutdown is confirmed.
                    startsNumber++;
                    start = true;
                }

                /* Последовательность проверки ((расход_топлива == 0) и (N1 < 18)) в течение 2 с и (start == 1) 
                триггерный старт = 0 */
                if (start && CheckIfEngineIsTurnedOff(t, engine)) start = false;
            }

            return startsNumber;
        }

        /// <summary>Проверить, выключен ли двигатель в заданное время</summary>
        /// <param name="time">Время</param>
        /// <param name="engineInfo">Сведения о двигателе</param>
        /// <returns>Значение, указывающее, выключен ли двигатель в заданное время</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool CheckIfEngineIsTurnedOff(double time, EngineInfo engineInfo)
        {
            // Examines 16 samples, from time up to but excluding time + 2 s; any fuel flow or N1
            // >= 18 in that window means the engine is not off.
            Parameter QtSide = engineInfo.Qt;
            Parameter N1Side = engineInfo.N1;
            /* ((расход_топлива == 0) и (N1 < 18)) в течение 2 с */
            for (double t = time, t_end = time + 2; t < t_end; t += 0.125)
                if (!QtSide[t].Equals(0.0F) || N1Side[t] >= 18.0F)
                    return false;
            // Near the end of the record the window can extend past MaxSeconds; what values are
            // read there depends on Parameter's indexer.
            return true;
        }

        /// <summary>Результат расчёта времени работы двигателя по режимам</summary>
        public sealed class EngineRegimeResult
        {
            /// <summary>
            /// Holds 10 slots, indexed APR through TR_MIN. TR_MAX (10) and TOTAL would be out of
            /// range, so callers only pass regimes above IDLE.
            /// </summary>
            private readonly double[] _ArrayOfValues = new double[10];

            /// <summary>Общее время работы двигателя</summary>
            public double TotalTime { get; set; }

            /// <summary>Получить время работы двигателя на заданном режиме</summary>
            /// <param name="regimeIn">Режим</param>
            /// <returns>Время работы двигателя на заданном режиме</returns>
            public double GetTimeAtRegime(RegimesNames regimeIn) => _ArrayOfValues[(int)regimeIn];

            /// <summary>Увеличить время работы двигателя на заданном режиме</summary>
            /// <param name="regimeIn">Режим</param>
            /// <param name="timeSpanToAdd">Добавляемое время</param>
            public void AddTimeAtRegime(RegimesNames? regimeIn, double timeSpanToAdd)
            {
                // A null regime means the throttle was outside APR..CLIMB; that time is dropped.
                if (!regimeIn.HasValue) return;
                _ArrayOfValues[(int) regimeIn.Value] += timeSpanToAdd;
            }
        }
    }
}
