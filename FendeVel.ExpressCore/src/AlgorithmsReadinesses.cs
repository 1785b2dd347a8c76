/*
 * Turns recorded flight data into flight-stage signals sampled every 1/8 s. Eleven readiness
 * series each switch from false to true at a stored moment, and nine phase series are built from
 * those series and a few inputs. The input parameters are read first. Each readiness moment is
 * then found by scanning for a condition that holds long enough. The scans must run in a fixed
 * order, because most conditions test earlier moments held in the public *Time fields. Phases run
 * last, since every phase test reads those moments, and the async path repeats the same steps with
 * awaited tasks.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading;
using FendeVel.ContainerCore;
using static FendeVel.ContainerCore.RegistrationSequence;

namespace FendeVel.ExpressCore
{
    /// <summary>
    /// Класс расчета готовностей и фаз для алгоритмов ПО "Экспресс" до ТВП
    /// </summary>
    public class AlgorithmsReadinesses
    {
        #region Private subtypes

        /// <summary>
        /// Делегат проверки готовности/фазы
        /// </summary>
        /// <param name="time">Программное время</param>
        private delegate Boolean Readiness(Double time);

        #endregion

        #region Consts

        /// <summary>
        /// Разница в два такта "алгоритмов ПО Экспресс"
        /// </summary>
        private const Int32 FREQUENCY = 8;

        /// <summary>
        /// 1 секунда
        /// </summary>
        private const Double TIME_1_SEC = 1.0;

        /// <summary>
        /// Такт записи "алгоритмов ПО Экспресс"
        /// </summary>
        private const Double dt = 0.125;

        #endregion

        #region Public properties

        /// <summary>
        /// Готовность запуска
        /// </summary>
        public readonly Parameter Launching;

        /// <summary>
        /// Готовность разбега
        /// </summary>
        public readonly Parameter Run;

        /// <summary>
        /// Готовность отрыва
        /// </summary>
        public readonly Parameter Takeoff;

        /// <summary>
        /// Готовность конца взлёта
        /// </summary>
        public readonly Parameter EndTakeoff;

        /// <summary>
        /// Готовность перехода к крейсерскому полету
        /// </summary>
        public readonly Parameter Cruising;

        /// <summary>
        /// Готовность перехода к испытательному полету
        /// </summary>
        public readonly Parameter TestFlight;

        /// <summary>
        /// Готовность снижения
        /// </summary>
        public readonly Parameter Descent;

        /// <summary>
        /// Готовность захода на посадку
        /// </summary>
        public readonly Parameter Approach;

        /// <summary>
        /// nx в посадке
        /// </summary>
        public readonly Parameter GlideSlope;

        /// <summary>
        /// Готовность приземления
        /// </summary>
        public readonly Parameter Landing;

        /// <summary>
        /// Готовность конца пробега
        /// </summary>
        public readonly Parameter Stop;

        /// <summary>
        /// Выруливание на исполнительный старт
        /// </summary>
        public readonly Parameter PhaseTaxiOut;

        /// <summary>
        /// Взлет
        /// </summary>
        public readonly Parameter PhaseTakeOff;

        /// <summary>
        /// Набор высоты
        /// </summary>
        public readonly Parameter PhaseClimb;

        /// <summary>
        /// Крейсерский полет
        /// </summary>
        public readonly Parameter PhaseCruising;

        /// <summary>
        /// Испытательный полет
        /// </summary>
        public readonly Parameter PhaseTestFlight;

        /// <summary>
        /// Снижение
        /// </summary>
        public readonly Parameter PhaseDescent;

        /// <summary>
        /// Заход на посадку
        /// </summary>
        public readonly Parameter PhaseApproach;

        /// <summary>
        /// Выравнивание и посадка
        /// </summary>
        public readonly Parameter PhaseLanding;

        /// <summary>
        /// Послепосадочное руление
        /// </summary>
        public readonly Parameter PhaseTaxiIn;

        #endregion

        #region Private fields

        /// <summary>
        /// Коллекция параметров, необходимых для расчета готовностей и фаз
        /// </summary>
        private readonly AlgorithmsParametersCatalog _AlgorithmsParameters;

        /// <summary>
        /// Контейнер исходных данных
        /// </summary>
        private readonly ParametersContainer _DPC;

        #endregion

        /// <summary>
        /// Готовность запуска
        /// </summary>
        public Double LaunchingTime;

        /// <summary>
        /// Готовность разбега
        /// </summary>
        public Double RunTime;

        /// <summary>
        /// Готовность отрыва
        /// </summary>
        public Double TakeoffTime;

        /// <summary>
        /// Готовность конца взлёта
        /// </summary>
        public double EndTakeoffTime;

        /// <summary>
        /// Готовность перехода к крейсерскому полету
        /// </summary>
        public double CruisingTime;

        /// <summary>
        /// Готовность перехода к испытательному полету
        /// </summary>
        public double TestFlightTime;

        /// <summary>
        /// Готовность снижения
        /// </summary>
        public double DescentTime;

        /// <summary>
        /// Готовность захода на посадку
        /// </summary>
        public double ApproachTime;

        /// <summary>
        /// Готовность выхода на глиссаду
        /// </summary>
        public double GlideSlopeTime;

        /// <summary>
        /// Готовность приземления
        /// </summary>
        public double LandingTime;

        /// <summary>
        /// Готовность конца пробега
        /// </summary>
        public double StopTime;

        /// <summary>
        /// Начало фазы выруливания на исполнительный старт (ВИС)
        /// </summary>
        Double _PhaseTaxiOutStart;

        /// <summary>
        /// Конец фазы выруливания на исполнительный старт (ВИС)
        /// </summary>
        Double _PhaseTaxiOutEnd;

        /// <summary>
        /// Начало фазы взлета (ВЗЛ)
        /// </summary>
        Double _PhaseTakeoffStart;

        /// <summary>
        /// Конец фазы взлета (ВЗЛ)
        /// </summary>
        Double _PhaseTakeoffEnd;

        /// <summary>
        /// Начало фазы набора высоты (НАБ)
        /// </summary>
        Double _PhaseClimbStart;

        /// <summary>
        /// Конец фазы набора высоты (НАБ)
        /// </summary>
        Double _PhaseClimbEnd;

        /// <summary>
        /// Начало фазы полета на эшелоне (КРЕЙС)
        /// </summary>
        Double _PhaseCruisingStart;

        /// <summary>
        /// Конец фазы полета на эшелоне (КРЕЙС)
        /// </summary>
        Double _PhaseCruisingEnd;

        /// <summary>
        /// Начало фазы испытательного полета (ИП)
        /// </summary>
        Double _PhaseTestFlightStart;

        /// <summary>
        /// Конец фазы испытательного полета (ИП)
        /// </summary>
        Double _PhaseTestFlightEnd;

        /// <summary>
        /// Начало фазы снижения (СН)
        /// </summary>
        Double _PhaseDescentStart;

        /// <summary>
        /// Конец фазы снижения (СН)
        /// </summary>
        Double _PhaseDescentEnd;

        /// <summary>
        /// Начало фазы захода на посадку (ЗП)
        /// </summary>
        Double _PhaseApproachStart;

        /// <summary>
        /// Конец фазы захода на посадку (ЗП)
        /// </summary>
        Double _PhaseApproachEnd;

        /// <summary>
        /// Начало фазы выравнивания и посадки (ПОС)
        /// </summary>
        Double _PhaseLandingStart;

        /// <summary>
        /// Конец фазы выравнивания и посадки (ПОС)
        /// </summary>
        Double _PhaseLandingEnd;

        /// <summary>
        /// Начало фазы послепосадочного руления (ПК)
        /// </summary>
        Double _PhaseTaxiInStart;

        /// <summary>
        /// Конец фазы послепосадочного руления (ПК)
        /// </summary>
        Double _PhaseTaxiInEnd;

        /// <summary>
        /// Конструктор. Требует контейнер входных данных программы
        /// </summary>
        public AlgorithmsReadinesses(ParametersContainer DPC, AlgorithmsParametersCatalog Parameters)
        {
            // The container supplies MaxSeconds and loads the inputs, and the catalog supplies the
            // input series that every condition below indexes by time; both are kept for the later
            // Calculate calls.
            _DPC = DPC;
            _AlgorithmsParameters = Parameters;

            // All twenty outputs start as empty Parameter objects; names, IDs and sample series
            // are filled only when CalculateReadinessesAndPhases or its async form runs.
            Launching = new Parameter();

            Run = new Parameter();

            Takeoff = new Parameter();

            EndTakeoff = new Parameter();

            Cruising = new Parameter();

            TestFlight = new Parameter();

            Descent = new Parameter();

            Approach = new Parameter();

            GlideSlope = new Parameter();

            Landing = new Parameter();

            Stop = new Parameter();

            PhaseTaxiOut = new Parameter();

            PhaseTakeOff = new Parameter();

            PhaseClimb = new Parameter();

            PhaseCruising = new Parameter();

            PhaseTestFlight = new Parameter();

            PhaseDescent = new Parameter();

            PhaseApproach = new Parameter();

            PhaseLanding = new Parameter();

            PhaseTaxiIn = new Parameter();
        }

        /// <summary>
        /// Рассчитать готовности и фазы
        /// </summary>
        public void CalculateReadinessesAndPhases()
        {
            // Inputs are loaded before any condition is evaluated, readiness moments are fixed
            // before phases, and phases come last because every phase test compares time against
            // those moments.
            _DPC.ReadParams(_AlgorithmsParameters.Parameters);
            CreateReadinessesParameters();
            CreatePhasesParameters();
        }

        /// <summary>
        /// Асинхронно рассчитать готовности и фазы
        /// </summary>
        public async Task CalculateReadinessesAndPhasesAsync(IProgress<(Int32, String)> Progress = null, CancellationToken Cancel = default)
        {
            // The same three steps as the synchronous path, each awaited before the next starts so
            // the order dependency holds. Progress and Cancel reach the data read, and Cancel is
            // also passed to both create steps.
            await _DPC.ReadParamsAsync(_AlgorithmsParameters.Parameters, Progress, Cancel).ConfigureAwait(false);
            await CreateReadinessesParametersAsync(Cancel).ConfigureAwait(false);
            await CreatePhasesParametersAsync(Cancel).ConfigureAwait(false);
        }

        #region Readinesses

        /// <summary>
        /// Инициализировать готовность
        /// </summary>
        /// <param name="parameter">Параметр готовности</param>
        /// <param name="ID">Идентификатор готовности.</param>
        /// <param name="Name">Наименование готовности на русском языке.</param>
        /// <param name="Comment">Комментарий готовности</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void InitializeReadinessesParameter(Parameter parameter, Int32 ID, String Name, String Comment)
        {
            // Both name fields get the same string, so Russian and English names match.
            parameter.NameRus = Name;
            parameter.NameEng = Name;
            parameter.ID = ID;
            // Every readiness and phase parameter shares group 25.
            parameter.GroupID = 25;
            parameter.Type = ParameterType.Double;
            parameter.CommentRus = Comment;
            parameter.CommentEng = Comment;
            // 8 samples per second, matching the 0.125 s step of every scan loop (1 / 0.125 = 8).
            parameter.Frequency = FREQUENCY;
            // Each series is a step or on/off signal, so values between samples should not be
            // blended.
            parameter.NeedInterpolate = false;
        }

        /// <summary>
        /// Создать готовности
        /// </summary>
        private void CreateReadinessesParameters()
        {
            // IDs run from 1000 upward, with TestFlight taking 1009 and GlideSlope 1010, so those
            // two IDs are out of order against the field order.
            InitializeReadinessesParameter( Launching, 1000, "ГТзап", "Готовность запуска");
            InitializeReadinessesParameter( Run, 1001, "ГТразб", "Готовность разбега");
            InitializeReadinessesParameter( Takeoff, 1002, "ГТотр", "Готовность отрыва");
            InitializeReadinessesParameter( EndTakeoff, 1003, "ГТк.взл", "Готовность конца взлёта");
            InitializeReadinessesParameter( Cruising, 1004, "ГТкр", "Готовность перехода к крейсерскому полету");
            InitializeReadinessesParameter( TestFlight, 1009, "ГТип", "Готовность перехода к испытательному полету");
            InitializeReadinessesParameter( Descent, 1005, "ГТсн", "Готовность снижения");
            InitializeReadinessesParameter( Approach, 1006, "ГТзп", "Готовность захода на посадку");
            InitializeReadinessesParameter( Landing, 1007, "ГТприз", "Готовность приземления");
            InitializeReadinessesParameter( Stop, 1008, "ГТк.прб", "Готовность конца пробега");
            InitializeReadinessesParameter( GlideSlope, 1010, "ГТгл", "Готовность выхода на глиссаду");

            // Order matters: each ReadinessTo... check reads earlier *Time fields through
            // ReadinessOf..., and an unassigned field still holds 0.0 (or the previous run's
            // value), which would read as ready from time 0. Takeoff needs RunTime, EndTakeoff
            // needs TakeoffTime and RunTime, Stop needs LandingTime, TestFlight and Descent need
            // CruisingTime, and Approach needs StopTime.
            LaunchingTime = CalculateNotDroppingReadiness(ReadinessToLaunching);
            RunTime = CalculateNotDroppingReadiness(ReadinessToRun);
            TakeoffTime = CalculateNotDroppingReadiness(ReadinessToTakeoff);
            // A non-zero delay demands the condition hold without a gap for that many seconds. For
            // example, 120.0 for cruising means 961 consecutive true samples at 1/8 s.
            EndTakeoffTime = CalculateNotDroppingReadiness(ReadinessToEndTakeoff, 5.0);
            LandingTime = CalculateNotDroppingReadiness(ReadinessToLanding);
            StopTime = CalculateNotDroppingReadiness(ReadinessToStop);
            CruisingTime = CalculateNotDroppingReadiness(ReadinessToCruising, 120.0);
            TestFlightTime = CalculateNotDroppingReadiness(ReadinessToTestFlight, 5.0);
            DescentTime = CalculateNotDroppingReadiness(ReadinessToDescent, 15.0);
            ApproachTime = CalculateNotDroppingReadiness(ReadinessToApproach, 5.0);

            // MaxSeconds is read once so the writers and the loop agree on the same span.
            Double MaxSeconds = _DPC.MaxSeconds;
            // Each writer is disposed when the method ends, after the loop has added every sample.
            using var rLaunching = Launching.LoadData(MaxSeconds);
            using var rRun = Run.LoadData(MaxSeconds);
            using var rTakeoff = Takeoff.LoadData(MaxSeconds);
            using var rEndTakeoff = EndTakeoff.LoadData(MaxSeconds);
            using var rCruising = Cruising.LoadData(MaxSeconds);
            using var rTestFlight = TestFlight.LoadData(MaxSeconds);
            using var rDescent = Descent.LoadData(MaxSeconds);
            using var rApproach = Approach.LoadData(MaxSeconds);
            using var rGlideSlope = GlideSlope.LoadData(MaxSeconds);
            using var rLanding = Landing.LoadData(MaxSeconds);
            using var rStop = Stop.LoadData(MaxSeconds);

            

            // For MaxSeconds 100 this writes 800 samples per series, at 0, 0.125, ..., 99.875; the
            // last moment itself is never written.
            for (Double time = 0; time < MaxSeconds; time += dt)
            {
                // Dividing by 1.0 leaves the value unchanged, so samples are stored at program
                // time in seconds.
                Double convert_time = time / TIME_1_SEC;
                // Each ReadinessOf... is a step: false before its stored moment and true from it
                // on. A moment equal to MaxSeconds keeps the series false for the whole record.
                rLaunching.Add(convert_time, ReadinessOfLaunching(time));
                rRun.Add(convert_time, ReadinessOfRun(time));
                rTakeoff.Add(convert_time, ReadinessOfTakeoff(time));
                rEndTakeoff.Add(convert_time, ReadinessOfEndTakeoff(time));
                rCruising.Add(convert_time, ReadinessOfCruising(time));
                rTestFlight.Add(convert_time, ReadinessOfTestFlight(time));
                rDescent.Add(convert_time, ReadinessOfDescent(time));
                rApproach.Add(convert_time, ReadinessOfApproach(time));
                // GlideSlope receives the raw ReadinessToRun result at each sample rather than a
                // step against a stored moment, so unlike the others its series can switch back
                // and forth.
                rGlideSlope.Add(convert_time, ReadinessToRun(time));
                rLanding.Add(convert_time, ReadinessOfLanding(time));
                rStop.Add(convert_time, ReadinessOfStop(time));
            }
        }

        /// <summary>
        /// Асинхронно создать готовности
        /// </summary>
        /// <param name="Cancel">Токен отмены операции</param>
        private async Task CreateReadinessesParametersAsync(CancellationToken Cancel)
        {
            // Same setup as CreateReadinessesParameters; both paths must keep identical IDs and
            // names so either produces the same output.
            InitializeReadinessesParameter(Launching, 1000, "ГТзап", "Готовность запуска");
            InitializeReadinessesParameter(Run, 1001, "ГТразб", "Готовность разбега");
            InitializeReadinessesParameter(Takeoff, 1002, "ГТотр", "Готовность отрыва");
            InitializeReadinessesParameter(EndTakeoff, 1003, "ГТк.взл", "Готовность конца взлёта");
            InitializeReadinessesParameter(Cruising, 1004, "ГТкр", "Готовность перехода к крейсерскому полету");
            InitializeReadinessesParameter(TestFlight, 1009, "ГТип", "Готовность перехода к испытательному полету");
            InitializeReadinessesParameter(Descent, 1005, "ГТсн", "Готовность снижения");
            InitializeReadinessesParameter(Approach, 1006, "ГТзп", "Готовность захода на посадку");
            InitializeReadinessesParameter(Landing, 1007, "ГТприз", "Готовность приземления");
            InitializeReadinessesParameter(Stop, 1008, "ГТк.прб", "Готовность конца пробега");
            InitializeReadinessesParameter(GlideSlope, 1010, "ГТгл", "Готовность выхода на глиссаду");

            // Each search is awaited before the next starts, so the chained *Time fields are
            // assigned in the same dependent order as in the synchronous path.
            LaunchingTime = await CalculateNotDroppingReadinessAsync(ReadinessToLaunching);
            RunTime = await CalculateNotDroppingReadinessAsync(ReadinessToRun);
            TakeoffTime = await CalculateNotDroppingReadinessAsync(ReadinessToTakeoff);
            EndTakeoffTime = await CalculateNotDroppingReadinessAsync(ReadinessToEndTakeoff, 5.0);
            LandingTime = await CalculateNotDroppingReadinessAsync(ReadinessToLanding);
            StopTime = await CalculateNotDroppingReadinessAsync(ReadinessToStop);
            CruisingTime = await CalculateNotDroppingReadinessAsync(ReadinessToCruising, 120.0);
            TestFlightTime = await CalculateNotDroppingReadinessAsync(ReadinessToTestFlight, 5.0);
            DescentTime = await CalculateNotDroppingReadinessAsync(ReadinessToDescent, 15.0);
            ApproachTime = await CalculateNotDroppingReadinessAsync(ReadinessToApproach, 5.0);

            // The writing loop below matches the synchronous one, step by step.
            Double MaxSeconds = _DPC.MaxSeconds;
            using var rLaunching = Launching.LoadData(MaxSeconds);
            using var rRun = Run.LoadData(MaxSeconds);
            using var rTakeoff = Takeoff.LoadData(MaxSeconds);
            using var rEndTakeoff = EndTakeoff.LoadData(MaxSeconds);
            using var rCruising = Cruising.LoadData(MaxSeconds);
            using var rTestFlight = TestFlight.LoadData(MaxSeconds);
            using var rDescent = Descent.LoadData(MaxSeconds);
            using var rApproach = Approach.LoadData(MaxSeconds);
            using var rGlideSlope = GlideSlope.LoadData(MaxSeconds);
            using var rLanding = Landing.LoadData(MaxSeconds);
            using var rStop = Stop.LoadData(MaxSeconds);

            // Runs on whatever thread the last awaited search resumed on, because of
            // ConfigureAwait(false) further up the chain.
            for (Double time = 0; time < MaxSeconds; time += dt)
            {
                Double convert_time = time / TIME_1_SEC;
                rLaunching.Add(convert_time, ReadinessOfLaunching(time));
                rRun.Add(convert_time, ReadinessOfRun(time));
                rTakeoff.Add(convert_time, ReadinessOfTakeoff(time));
                rEndTakeoff.Add(convert_time, ReadinessOfEndTakeoff(time));
                rCruising.Add(convert_time, ReadinessOfCruising(time));
                rTestFlight.Add(convert_time, ReadinessOfTestFlight(time));
                rDescent.Add(convert_time, ReadinessOfDescent(time));
                rApproach.Add(convert_time, ReadinessOfApproach(time));
                // As in the synchronous path, GlideSlope takes the raw ReadinessToRun value per
                // sample.
                rGlideSlope.Add(convert_time, ReadinessToRun(time));
                rLanding.Add(convert_time, ReadinessOfLanding(time));
                rStop.Add(convert_time, ReadinessOfStop(time));
            }
        }

        /// <summary>
        /// Finds the first moment at which IsReady holds without a break for at least DelayTime
        /// seconds, checked on the 1/8 s grid. With DelayTime 5.0 the condition has to hold at the
        /// start sample and at every sample through start + 5.0 s, which is 41 samples. The start
        /// of that run is returned, not its end. If no such run exists before MaxSeconds,
        /// MaxSeconds is returned. Because every time loop stops short of MaxSeconds, the matching
        /// ReadinessOf... check can then never become true.
        /// </summary>
        private Double CalculateNotDroppingReadiness(Readiness IsReady, Double DelayTime = 0.0)
        {
            // The search covers only 0 up to MaxSeconds, the same span the output series use.
            Double MaxSeconds = _DPC.MaxSeconds;
            // Stays MaxSeconds unless a qualifying run is found, which makes the matching
            // ReadinessOf... false at every written sample.
            Double ResultTime = MaxSeconds;

            for (Double time = 0; time < MaxSeconds; time += dt)
            {
                Boolean Cond = IsReady(time);

                // With zero delay the first true sample wins outright; the non-short-circuit &
                // evaluates both sides, and IsReady has already been called above.
                if (DelayTime.Equals(0.0) & Cond)
                    return time;

                // checkTime measures how far past the current start sample the condition has held.
                Double checkTime = 0;
                // The run is extended sample by sample; it stops when the condition fails or when
                // the next sample would fall at or past MaxSeconds.
                while (Cond && time + checkTime < MaxSeconds)
                {
                    // Reaching the delay returns the run's start. With delay 5.0 and the condition
                    // true from 10.0 to 15.0, the check passes at checkTime 5.0 and 10.0 is
                    // returned.
                    if (checkTime >= DelayTime)
                        return time;
                    checkTime += dt;
                    Cond = IsReady(time + checkTime);
                }

                // Jumps past the samples already examined. For example, true from 10.0 to 12.0 and
                // false at 12.125 leaves checkTime at 2.125, so time becomes 12.125 and the for
                // step moves on to 12.25, never re-testing a start inside a broken run.
                time += checkTime;
            }
            // Reached only when no run qualifies, or when a run was cut short by the end of the
            // record.
            return ResultTime;
        }

        /// <summary>
        /// Async copy of CalculateNotDroppingReadiness with the same search rules, so both must be
        /// changed together.
        /// </summary>
        private async Task<Double> CalculateNotDroppingReadinessAsync(Readiness IsReady, Double DelayTime = 0.0)
        {
            // Yields so the caller's await can complete asynchronously before the scan itself
            // runs.
            await Task.Yield().ConfigureAwait(false);

            Double MaxSeconds = _DPC.MaxSeconds;
            Double ResultTime = MaxSeconds;

            for (Double time = 0; time < MaxSeconds; time += dt)
            {
                Boolean Cond = IsReady(time);

                if (DelayTime.Equals(0.0) & Cond)
                    return time;

                Double checkTime = 0;
                while (Cond && time + checkTime < MaxSeconds)
                {
                    if (checkTime >= DelayTime)
                        return time;
                    checkTime += dt;
                    Cond = IsReady(time + checkTime);
                }

                time += checkTime;
            }
            return ResultTime;
        }

        /// <summary>
        /// Проверить готовность запуска
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessToLaunching(Double time)
            => IsTouchdown(time) && SignAtLeastOneEngineWorks(time);

        /// <summary>
        /// Проверить готовность запуска с учетом консистентности готовности
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessOfLaunching(Double time)
            => time >= LaunchingTime;

        /// <summary>
        /// Проверить готовность разбега
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessToRun(Double time)
            => IsTouchdown(time)
            && _AlgorithmsParameters.N1_Eng_L[time] > 50
            && _AlgorithmsParameters.N1_Eng_R[time] > 50
            && _AlgorithmsParameters.nx[time] > 0.05;

        /// <summary>
        /// Проверить готовность разбега с учетом консистентности готовности
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessOfRun(Double time)
            => time >= RunTime;

        /// <summary>
        /// Проверить готовность отрыва
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessToTakeoff(Double time)
            => ReadinessOfRun(time)
            && _AlgorithmsParameters.Nose_Gear_WOW[time].Equals(0)
            && _AlgorithmsParameters.Left_Gear_WOW[time].Equals(0)
            && _AlgorithmsParameters.Right_Gear_WOW[time].Equals(0)
            && _AlgorithmsParameters.Vi_L[time] > 100
            && Takeoff_Ny_Readiness(time);

        /// <summary>
        /// Проверить готовность отрыва с учетом консистентности готовности
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessOfTakeoff(Double time)
            => time >= TakeoffTime;

        /// <summary>
        /// Проверить готовность конца взлёта
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessToEndTakeoff(Double time)
            => ReadinessOfTakeoff(time) && _AlgorithmsParameters.Hbaro_L[time] - _AlgorithmsParameters.Hbaro_L[RunTime] > 1500;

        /// <summary>
        /// Проверить готовность конца с учетом консистентности готовности
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessOfEndTakeoff(Double time)
            => time >= EndTakeoffTime;

        /// <summary>
        /// Проверить готовность крейсерского полета
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessToCruising(Double time)
        {
            // Mean vertical rate over the last 5 s, in Hbaro_L units per second. For example,
            // 10000 now and 9990 five seconds earlier gives 2, which counts as level.
            Boolean IsHorizontal = (_AlgorithmsParameters.Hbaro_L[time] - _AlgorithmsParameters.Hbaro_L[time - 5]) / 5 < 5;
            // Cruising also needs end of takeoff reached and altitude above 10000, on top of the
            // level-flight rate.
            return ReadinessOfEndTakeoff(time) & IsHorizontal
                && _AlgorithmsParameters.Hbaro_L[time] > 10000;
        }

        /// <summary>
        /// Проверить готовность крейсерского полета с учетом консистентности готовности
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessOfCruising(Double time)
            => time >= CruisingTime;

        /// <summary>
        /// Проверить готовность испытательного полета
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessToTestFlight(Double time)
            => CruisingTime.Equals(_DPC.MaxSeconds) && ReadinessOfEndTakeoff(time);

        /// <summary>
        /// Проверить готовность испытательного полета с учетом консистентности готовности
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessOfTestFlight(Double time)
            => time >= TestFlightTime;

        /// <summary>
        /// Проверить готовность снижения
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessToDescent(Double time)
        {
            // A sink of at least 7 units per second over the last 5 s. For example, a drop from
            // 10000 to 9965 gives −7, which qualifies.
            Boolean IsDescent = (_AlgorithmsParameters.Hbaro_L[time] - _AlgorithmsParameters.Hbaro_L[time - 5]) / 5 <= -7;
            // Descent can only start once cruising has been reached. When no cruising moment was
            // found, CruisingTime equals MaxSeconds, so no descent moment can be found either.
            return ReadinessOfCruising(time) & IsDescent;
        }

        /// <summary>
        /// Проверить готовность снижения с учетом консистентности готовности
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessOfDescent(Double time)
            => time >= DescentTime;

        /// <summary>
        /// Проверить готовность захода на посадку
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessToApproach(Double time)
        {
            // Strictly below −7 here, while the descent check accepts −7 itself.
            Boolean IsDescent = (_AlgorithmsParameters.Hbaro_L[time] - _AlgorithmsParameters.Hbaro_L[time - 5]) / 5 < -7;
            // Height above the altitude recorded at the end-of-roll moment. StopTime is computed
            // before ApproachTime, so this reference is already set.
            Boolean IsAltitudeSufficient = _AlgorithmsParameters.Hbaro_L[time] - _AlgorithmsParameters.Hbaro_L[StopTime] < 3000;
            // Mean of the left and right throttle positions; below 15 counts as reduced thrust.
            Double EngPos = (_AlgorithmsParameters.Throttle_Pos_L[time] + _AlgorithmsParameters.Throttle_Pos_R[time]) / 2.0;
            Boolean CondEngPos = EngPos < 15;
            // All four conditions must hold, and the search for ApproachTime also requires them
            // for 5 s.
            return ReadinessOfEndTakeoff(time) & IsAltitudeSufficient & IsDescent && CondEngPos;
        }

        /// <summary>
        /// Проверить готовность захода на посадку с учетом консистентности готовности
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessOfApproach(Double time)
            => time >= ApproachTime;

        /// <summary>
        /// Проверить готовность приземления
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessToLanding(Double time)
        {
            // Near the ground by Radio_Altitude_1 (below 10), with any single gear showing weight
            // on wheels or an acceleration jump from Landing_Ny_Readiness.
            Boolean Cond = ReadinessOfEndTakeoff(time)
                && _AlgorithmsParameters.Radio_Altitude_1[time] < 10
                && (_AlgorithmsParameters.Nose_Gear_WOW[time].Equals(1)
                || _AlgorithmsParameters.Left_Gear_WOW[time].Equals(1)
                || _AlgorithmsParameters.Right_Gear_WOW[time].Equals(1)
                || Landing_Ny_Readiness(time));

            // Additionally all three gears must show weight 40 s later, so a brief touch followed
            // by a climb-out does not count as landing.
            return Cond && IsTouchdown(time + 40);
        }

        /// <summary>
        /// Проверить готовность приземления с учетом консистентности готовности
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessOfLanding(Double time)
            => time >= LandingTime;

        /// <summary>
        /// Проверить готовность конца пробега
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessToStop(Double time)
            => ReadinessOfLanding(time) && IsTouchdown(time)
            && (_AlgorithmsParameters.GroundSpeed[time] <= 3
            || Math.Abs(_AlgorithmsParameters.Heading[time] - _AlgorithmsParameters.Heading[time - 5]) > 10);

        /// <summary>
        /// Проверить готовность конца пробега с учетом консистентности готовности
        /// </summary>
        /// <param name="time">Программное время</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean ReadinessOfStop(Double time)
            => time >= StopTime;

        #endregion

        #region Phases

        /// <summary>
        /// Создать фазы
        /// </summary>
        private void CreatePhasesParameters()
        {
            InitializeReadinessesParameter(PhaseTaxiOut, 1100, "Пстарт", "Выруливание на исполнительный старт");
            InitializeReadinessesParameter(PhaseTakeOff, 1101, "Пвзл", "Взлет");
            InitializeReadinessesParameter(PhaseClimb, 1102, "Пнаб", "Набор высоты");
            InitializeReadinessesParameter(PhaseCruising, 1103, "Пкрейс", "Крейсерский полет");
            InitializeReadinessesParameter(PhaseTestFlight, 1108, "Пип", "Испытательный полет");
            InitializeReadinessesParameter(PhaseDescent, 1104, "Псн", "Снижение");
            InitializeReadinessesParameter(PhaseApproach, 1105, "Пзп", "Заход на посадку");
            InitializeReadinessesParameter(PhaseLanding, 1106, "Ппос", "Выравнивание и посадка");
            InitializeReadinessesParameter(PhaseTaxiIn, 1107, "Пк", "Послепосадочное руление");

            (_PhaseTaxiOutStart, _PhaseTaxiOutEnd) = CalculatePhase(PhaseTaxiOutFunction);
            (_PhaseTakeoffStart, _PhaseTakeoffEnd) = CalculatePhase(PHASE_TAKEOFF_FORMATION);
            (_PhaseClimbStart, _PhaseClimbEnd) = CalculatePhase(PHASE_CLIMB_FORMATION);
            (_PhaseCruisingStart, _PhaseCruisingEnd) = CalculatePhase(PHASE_CRUISING_FORMATION);
            (_PhaseTestFlightStart, _PhaseTestFlightEnd) = CalculatePhase(PHASE_TEST_FLIGHT_FORMATION);
            (_PhaseDescentStart, _PhaseDescentEnd) = CalculatePhase(PHASE_DESCENT_FORMATION);
            (_PhaseApproachStart, _PhaseApproachEnd) = CalculatePhase(PHASE_APPROACH_FORMATION);
            (_PhaseLandingStart, _PhaseLandingEnd) = CalculatePhase(PHASE_LANDING_FORMATION);
            (_PhaseTaxiInStart, _PhaseTaxiInEnd) = CalculatePhase(PHASE_TAXI_IN_FORMATION);

            // All phase tests read only the readiness moments and input series, so they can be
            // written in one pass after the readiness step.
            Double MaxSeconds = _DPC.MaxSeconds;
            using var rPhaseTaxiOut = PhaseTaxiOut.LoadData( MaxSeconds);
            using var rPhaseTakeOff = PhaseTakeOff.LoadData(MaxSeconds);
            using var rPhaseClimb = PhaseClimb.LoadData(MaxSeconds);
            using var rPhaseCruising = PhaseCruising.LoadData(MaxSeconds);
            using var rPhaseTestFlight = PhaseTestFlight.LoadData(MaxSeconds);
            using var rPhaseDescent = PhaseDescent.LoadData(MaxSeconds);
            using var rPhaseApproach = PhaseApproach.LoadData(MaxSeconds);
            using var rPhaseLanding = PhaseLanding.LoadData(MaxSeconds);
            using var rPhaseTaxiIn = PhaseTaxiIn.LoadData(MaxSeconds);

            // One sample per 1/8 s for each phase, written at the same times as the readiness
            // series.
            for (Double time = 0; time < MaxSeconds; time += dt)
            {
                Double convert_time = time / TIME_1_SEC;
                rPhaseTaxiOut.Add(convert_time, PhaseTaxiOutFunction(time));
                rPhaseTakeOff.Add(convert_time, PHASE_TAKEOFF_FORMATION(time));
                rPhaseClimb.Add(convert_time, PHASE_CLIMB_FORMATION(time));
                rPhaseCruising.Add(convert_time, PHASE_CRUISING_FORMATION(time));
                rPhaseTestFlight.Add(convert_time, PHASE_TEST_FLIGHT_FORMATION(time));
                rPhaseDescent.Add(convert_time, PHASE_DESCENT_FORMATION(time));
                rPhaseApproach.Add(convert_time, PHASE_APPROACH_FORMATION(time));
                rPhaseLanding.Add(convert_time, PHASE_LANDING_FORMATION(time));
                rPhaseTaxiIn.Add(convert_time, PHASE_TAXI_IN_FORMATION(time));
            }
        }

        /// <summary>
        /// Асинхронно создать фазы
        /// </summary>
        /// <param name="Cancel">Токен отмены операции</param>
        private async Task CreatePhasesParametersAsync(CancellationToken Cancel)
        {
            // Same names and IDs 1100–1108 as the synchronous path.
            InitializeReadinessesParameter(PhaseTaxiOut, 1100, "Пстарт", "Выруливание на исполнительный старт");
            InitializeReadinessesParameter(PhaseTakeOff, 1101, "Пвзл", "Взлет");
            InitializeReadinessesParameter(PhaseClimb, 1102, "Пнаб", "Набор высоты");
            InitializeReadinessesParameter(PhaseCruising, 1103, "Пкрейс", "Крейсерский полет");
            InitializeReadinessesParameter(PhaseTestFlight, 1108, "Пип", "Испытательный полет");
            InitializeReadinessesParameter(PhaseDescent, 1104, "Псн", "Снижение");
            InitializeReadinessesParameter(PhaseApproach, 1105, "Пзп", "Заход на посадку");
            InitializeReadinessesParameter(PhaseLanding, 1106, "Ппос", "Выравнивание и посадка");
            InitializeReadinessesParameter(PhaseTaxiIn, 1107, "Пк", "Послепосадочное руление");

            // The nine phase-boundary searches and the series writer run together. The writer does
            // not read the _Phase...Start/End fields, so it need not wait for the searches.
            await Task.WhenAll(new Task[]
            {
                CalculatePhaseAsync(PhaseTaxiOutFunction).ContinueWith(v =>
                {
                    (Double _PhaseTaxiOutStart, Double _PhaseTaxiOutEnd) = v.Result;
                    // Each continuation writes only its own pair of fields, so the concurrent
                    // continuations touch no shared field.
                    this._PhaseTaxiOutStart = _PhaseTaxiOutStart;
                    this._PhaseTaxiOutEnd = _PhaseTaxiOutEnd;
                    // The returned tuple is not read by WhenAll, which waits only for completion.
                    return ValueTuple.Create(_PhaseTaxiOutStart, _PhaseTaxiOutEnd); }, Cancel),
                CalculatePhaseAsync(PHASE_TAKEOFF_FORMATION).ContinueWith(v =>
                {
                    (Double _PhaseTakeoffStart, Double _PhaseTakeoffEnd) = v.Result;
                    this._PhaseTakeoffStart = _PhaseTakeoffStart;
                    this._PhaseTakeoffEnd = _PhaseTakeoffEnd;
                    return ValueTuple.Create(_PhaseTakeoffStart, _PhaseTakeoffEnd); }, Cancel),
                CalculatePhaseAsync(PHASE_CLIMB_FORMATION).ContinueWith(v =>
                {
                    (Double _PhaseClimbStart, Double _PhaseClimbEnd) = v.Result;
                    this._PhaseClimbStart = _PhaseClimbStart;
                    this._PhaseClimbEnd = _PhaseClimbEnd;
                    return ValueTuple.Create(_PhaseClimbStart, _PhaseClimbEnd); }, Cancel),
                CalculatePhaseAsync(PHASE_CRUISING_FORMATION).ContinueWith(v =>
                {
                    (Double _PhaseCruisingStart, Double _PhaseCruisingEnd) = v.Result;
                    this._PhaseCruisingStart = _PhaseCruisingStart;
                    this._PhaseCruisingEnd = _PhaseCruisingEnd;
                    return ValueTuple.Create(_PhaseCruisingStart, _PhaseCruisingEnd); }, Cancel),
                CalculatePhaseAsync(PHASE_TEST_FLIGHT_FORMATION).ContinueWith(v =>
                {
                    (Double _PhaseTestFlightStart, Double _PhaseTestFlightEnd) = v.Result;
                    this._PhaseTestFlightStart = _PhaseTestFlightStart;
                    this._PhaseTestFlightEnd = _PhaseTestFlightEnd;
                    return ValueTuple.Create(_PhaseTestFlightStart, _PhaseTestFlightEnd);}, Cancel),
                CalculatePhaseAsync(PHASE_DESCENT_FORMATION).ContinueWith(v =>
                {
                    (Double _PhaseDescentStart, Double _PhaseDescentEnd) = v.Result;
                    this._PhaseDescentStart = _PhaseDescentStart;
                    this._PhaseDescentEnd = _PhaseDescentEnd;
                    return ValueTuple.Create(_PhaseDescentStart, _PhaseDescentEnd); }, Cancel),
                CalculatePhaseAsync(PHASE_APPROACH_FORMATION).ContinueWith(v =>
                {
                    (Double _PhaseApproachStart, Double _PhaseApproachEnd) = v.Result;
                    this._PhaseApproachStart = _PhaseApproachStart;
                    this._PhaseApproachEnd = _PhaseApproachEnd;
                    return ValueTuple.Create(_PhaseApproachStart, _PhaseApproachEnd); }, Cancel),
                CalculatePhaseAsync(PHASE_LANDING_FORMATION).ContinueWith(v =>
                {
                    (Double _PhaseLandingStart, Double _PhaseLandingEnd) = v.Result;
                    this._PhaseLandingStart = _PhaseLandingStart;
                    this._PhaseLandingEnd = _PhaseLandingEnd;
                    return ValueTuple.Create(_PhaseLandingStart, _PhaseLandingEnd); }, Cancel),
                CalculatePhaseAsync(PHASE_TAXI_IN_FORMATION).ContinueWith(v =>
                {
                    (Double _PhaseTaxiInStart, Double _PhaseTaxiInEnd) = v.Result;
                    this._PhaseTaxiInStart = _PhaseTaxiInStart;
                    this._PhaseTaxiInEnd = _PhaseTaxiInEnd;
                    return ValueTuple.Create(_PhaseTaxiInStart, _PhaseTaxiInEnd); }, Cancel),
                Task.Run(() =>
                {
                    // Runs on a thread-pool thread while the boundary searches proceed.
                    Double MaxSeconds = _DPC.MaxSeconds;
                    using var rPhaseTaxiOut = PhaseTaxiOut.LoadData(MaxSeconds);
                    using var rPhaseTakeOff = PhaseTakeOff.LoadData(MaxSeconds);
                    using var rPhaseClimb = PhaseClimb.LoadData(MaxSeconds);
                    using var rPhaseCruising = PhaseCruising.LoadData(MaxSeconds);
                    using var rPhaseTestFlight = PhaseTestFlight.LoadData(MaxSeconds);
                    using var rPhaseDescent = PhaseDescent.LoadData(MaxSeconds);
                    using var rPhaseApproach = PhaseApproach.LoadData(MaxSeconds);
                    using var rPhaseLanding = PhaseLanding.LoadData(MaxSeconds);
                    using var rPhaseTaxiIn = PhaseTaxiIn.LoadData(MaxSeconds);

                    // Same sampling as the synchronous loop: 0 up to MaxSeconds in 1/8 s steps.
                    for (Double time = 0; time < MaxSeconds; time += dt)
                    {
                        Double convert_time = time / TIME_1_SEC;
                        rPhaseTaxiOut.Add(convert_time, PhaseTaxiOutFunction(time));
                        rPhaseTakeOff.Add(convert_time, PHASE_TAKEOFF_FORMATION(time));
                        rPhaseClimb.Add(convert_time, PHASE_CLIMB_FORMATION(time));
                        rPhaseCruising.Add(convert_time, PHASE_CRUISING_FORMATION(time));
                        rPhaseTestFlight.Add(convert_time, PHASE_TEST_FLIGHT_FORMATION(time));
                        rPhaseDescent.Add(convert_time, PHASE_DESCENT_FORMATION(time));
                        rPhaseApproach.Add(convert_time, PHASE_APPROACH_FORMATION(time));
                        rPhaseLanding.Add(convert_time, PHASE_LANDING_FORMATION(time));
                        rPhaseTaxiIn.Add(convert_time, PHASE_TAXI_IN_FORMATION(time));
                    }
                }, Cancel)
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Finds the first contiguous stretch where Phase is true and returns its first true sample
        /// and its first false sample after that. Later stretches are ignored.
        /// </summary>
        private (Double Start, Double End) CalculatePhase(Readiness Phase)
        {
            // Both stay 0 when nothing is found. A phase never true gives (0, 0), since the second
            // loop sees false at 0.
            Double Begin = 0;
            Double End = 0;
            Double MaxSeconds = _DPC.MaxSeconds;
            for (Double time = 0; time < MaxSeconds; time += dt)
            {
                // The first true sample becomes Begin.
                if (Phase(time))
                {
                    Begin = time;
                    break;
                }
                    
            }

            // Scanning from Begin, the first false sample becomes End; if the phase holds until
            // MaxSeconds, End keeps its initial 0.
            for (Double time = Begin; time < MaxSeconds; time += dt)
            {
                if (!Phase(time))
                {
                    End = time;
                    break;
                }
            }
            // For a phase true from 30.0 through 59.875 and false at 60.0, the result is (30.0,
            // 60.0).
            return ValueTuple.Create(Begin, End);
        }

        /// <summary>
        /// Async copy of CalculatePhase with the same rules, so both must be changed together.
        /// </summary>
        private async Task<(Double Start, Double End)> CalculatePhaseAsync(Readiness Phase)
        {
            // Yields first so that the nine phase searches started together in
            // CreatePhasesParametersAsync can proceed concurrently.
            await Task.Yield().ConfigureAwait(false);

            Double Begin = 0;
            Double End = 0;
            Double MaxSeconds = _DPC.MaxSeconds;
            for (Double time = 0; time < MaxSeconds; time += dt)
            {
                if (Phase(time))
                {
                    Begin = time;
                    break;
                }

            }

            for (Double time = Begin; time < MaxSeconds; time += dt)
            {
                if (!Phase(time))
                {
                    End = time;
                    break;
                }
            }
            return ValueTuple.Create(Begin, End);
        }

        /// <summary>
        /// Выруливание на исполнительный старт
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean PhaseTaxiOutFunction(Double time)
            => ReadinessOfLaunching(time) && !ReadinessOfRun(time);

        /// <summary>
        /// Взлет
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean PHASE_TAKEOFF_FORMATION(Double time)
            => ReadinessOfRun(time) && !ReadinessOfEndTakeoff(time);

        /// <summary>
        /// Набор высоты
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean PHASE_CLIMB_FORMATION(Double time)
            => ReadinessOfEndTakeoff(time) && !ReadinessOfCruising(time) && !ReadinessOfTestFlight(time);

        /// <summary>
        /// Крейсерский полет
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean PHASE_CRUISING_FORMATION(Double time)
            => ReadinessOfCruising(time) && !ReadinessOfDescent(time);

        /// <summary>
        /// Испытательный полет
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean PHASE_TEST_FLIGHT_FORMATION(Double time)
            => ReadinessOfTestFlight(time) && !ReadinessOfLanding(time + 60);

        /// <summary>
        /// Снижение
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean PHASE_DESCENT_FORMATION(Double time)
            => ReadinessOfDescent(time) && !ReadinessOfApproach(time);

        /// <summary>
        /// Заход на посадку
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean PHASE_APPROACH_FORMATION(Double time)
            => ReadinessOfApproach(time) && _AlgorithmsParameters.Hr1_filtred[time] >= 50;

        /// <summary>
        /// Выравнивание и посадка
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean PHASE_LANDING_FORMATION(Double time)
            => ReadinessOfApproach(time) && _AlgorithmsParameters.Hr1_filtred[time] <= 50 && !ReadinessOfStop(time);

        /// <summary>
        /// Послепосадочное руление
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean PHASE_TAXI_IN_FORMATION(Double time)
            => ReadinessOfStop(time) && IsTouchdown(time) && SignAtLeastOneEngineWorks(time);

        /// <summary>
        /// True while either engine's SOV-closed flag reads 0; both must read 1 for no engine to
        /// count as working.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean SignAtLeastOneEngineWorks(Double time)
            => _AlgorithmsParameters.Left_Engine_SOV_Closed[time].Equals(0)
            || _AlgorithmsParameters.Right_Engine_SOV_Closed[time].Equals(0);

        /// <summary>
        /// All three gears must read 1 at once; any single gear off the ground makes this false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean IsTouchdown(Double time)
            => _AlgorithmsParameters.Nose_Gear_WOW[time].Equals(1)
            && _AlgorithmsParameters.Left_Gear_WOW[time].Equals(1)
            && _AlgorithmsParameters.Right_Gear_WOW[time].Equals(1);

        #endregion

        /// <summary>
        /// Рассчитать готовность к объединению для разбега
        /// </summary>
        /// <param name="time">Время проверки</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean Landing_Ny_Readiness(Double time)
        {
            // Used only by ReadinessToLanding as one of the touchdown signs.
            Parameter ny = _AlgorithmsParameters.ny;
            Parameter nx = _AlgorithmsParameters.nx;
            // Compares ny with the next sample, 1/8 s ahead; a jump above 0.14 counts.
            Boolean ny_readiness = Math.Abs(ny[time] - ny[time + dt]) > 0.14;
            // Compares nx with the value 0.25 s earlier, two samples back; a change above 0.05
            // counts.
            Boolean nx_readiness = Math.Abs(nx[time] - nx[time - 0.25]) > 0.05;
            // The non-short-circuit | evaluates both signs, and either one is enough.
            return ny_readiness | nx_readiness;
        }

        /// <summary>
        /// Рассчитать готовность к объединению для взлета
        /// </summary>
        /// <param name="time">Время проверки</param>
        /// <returns>Результат проверки</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Boolean Takeoff_Ny_Readiness(Double time)
        {
            // Used by ReadinessToTakeoff and needs ny above 1 over a full second ahead of time.
            Parameter ny = _AlgorithmsParameters.ny;
            // FREQUENCY samples at 1/8 s cover time through time + 0.875. For example, at time
            // 20.0 the samples checked are 20.0, 20.125, ..., 20.875.
            for(Int32 i = 0; i < FREQUENCY; i++)
            {
                // One sample at or below 1 ends the check with false.
                if (ny[time + dt * i] <= 1)
                    return false;
            }
            // Reached only when all eight samples exceed 1.
            return true;
        }

        #region Interacting functions for another classes

        /// <summary>
        /// Момент выполнения разбега на исполнительном старте
        /// </summary>
        public Double Time_Run => RunTime;

        /// <summary>
        /// Готовность к взлету
        /// </summary>
        public Double Time_Takeoff => TakeoffTime;

        /// <summary>
        /// Момент приземления
        /// </summary>
        public Double Time_Landing => LandingTime;

        /// <summary>
        /// Момент конца пробега
        /// </summary>
        public Double Time_Stop => StopTime;

        /// <summary>
        /// Готовность к захода на посадку
        /// </summary>
        public Double Time_Approach => ApproachTime;

        #endregion
    }
}
