/*
 * Runs express analysis over flight data. It loads parameters into the container, loads and
 * compiles the express algorithm file, and keeps only the selected event types. It then evaluates
 * each event's compiled predicates across the recording to find occurrence intervals, and fills in
 * their times, phase, level and parameter summaries. CalculateExpressAsync reports through
 * IProgress and runs events as tasks, while CalculateExpress reports through a BackgroundWorker
 * and runs events with PLINQ. Both set _FlightPhase first and then call CalculateDllEvent before
 * CalculateEventProperties for each event. Static helpers look up events by Id, and one of them
 * caches the map of the last file path it saw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Linq;
using System.Text;
using FendeVel.ContainerCore;
using FendeVel.ContainerCore.Express;
using FendeVel.ExpressCore.Extensions;
using MathCore.Annotations;

using static FendeVel.ContainerCore.CurrentLanguage;

using Progress = System.IProgress<(int Progress, string CurrentLevelComment)>;

namespace FendeVel.ExpressCore
{
    public class ExpressCalculation
    {
        /// <summary>
        /// Parameter container that the events are evaluated against. It also supplies MaxSeconds,
        /// UTC time strings and parameter lookup by Id.
        /// </summary>
        [NotNull] private readonly ParametersContainer _DPC;

        /// <summary>
        /// Path of the express algorithm file. Compiled output for it lives in a "bin" folder next
        /// to it.
        /// </summary>
        [NotNull] private readonly string _ExpressFilePath;

        /// <summary>
        /// Id-to-event map cached by GetEventById for the path held in __LastExpressFilePath.
        /// </summary>
        [CanBeNull] private static Dictionary<int, Event> __LastEventsMap;
        /// <summary>
        /// Starts empty, so the first GetEventById call with any non-empty path builds the map.
        /// </summary>
        [NotNull] private static string __LastExpressFilePath = string.Empty;

        /// <summary>
        /// Sampling step of FindOccurences, in the same time units as MaxSeconds. With 100 units of
        /// data, each predicate is evaluated 800 times.
        /// </summary>
        private const double dt = 0.125;

        /// <summary>
        /// Parameter marked "Phase", set at the start of CalculateEvents or CalculateEventsAsync
        /// and read by CalculateEventProperties for every occurrence.
        /// </summary>
        private Parameter _FlightPhase;

        public ExpressCalculation([NotNull] ParametersContainer DPC, [NotNull] string ExpressFilePath)
        {
            _DPC = DPC ?? throw new ArgumentNullException(nameof(DPC));
            _ExpressFilePath = ExpressFilePath ?? throw new ArgumentNullException(nameof(ExpressFilePath));
        }

        /// <summary>
        /// Loads the express file against the container and returns the result of building its
        /// library. No events are evaluated.
        /// </summary>
        public async Task<bool> CompileAsync(Progress Progress = null, CancellationToken Cancel = default)
        {
            var express = await Express.LoadAsync(_ExpressFilePath, _DPC, Cancel).ConfigureAwait(false);
            return await express.CreateLibraryAsync(Progress, Cancel).ConfigureAwait(false);
        }

        /// <summary>Удалить библиотеку</summary>
        public bool ClearLibrary()
        {
            // Deletes the compiled files named after the express file, with any extension, from
            // its sibling "bin" folder. It removes the folder only if nothing else is left in it.
            // Returns false when the folder does not exist.
            var file_info = new FileInfo(_ExpressFilePath);
            var library_dir_info = file_info.Directory.SubDirectory("bin");
            if (!library_dir_info.Exists) return false;
            foreach (var filesystem_info in library_dir_info.EnumerateFiles(file_info.GetFileNameWithoutExtension() + ".*"))
                filesystem_info.Delete();
            if (!library_dir_info.EnumerateFileSystemInfos().Any())
                library_dir_info.Delete();
            return true;
        }

        /// <summary>
        /// FlightPhase and Notification events are always kept. SystemFail, ExploitationRestriction
        /// and CockpitFail are kept only when their flag is set, and any other type is dropped. The
        /// filter is lazy until the caller calls ToArray.
        /// </summary>
        [NotNull, ItemNotNull]
        private static IEnumerable<Event> PickOutEvents([NotNull, ItemNotNull] in IEnumerable<Event> Events, bool CheckSystemFails, bool CheckExplRestrictions, bool CheckCockpitFails) => Events.Where(e =>
        {
            switch (e.Type)
            {
                case EventType.FlightPhase:
                case EventType.Notification:
                    return true;
                default:
                    if (CheckSystemFails && e.Type == EventType.SystemFail) return true;
                    if (CheckExplRestrictions && e.Type == EventType.ExploitationRestriction) return true;
                    if (CheckCockpitFails && e.Type == EventType.CockpitFail) return true;
                    return false;
            }
        });

        /// <summary>
        /// Parameters must be read before Express.LoadAsync, because loading binds to the
        /// container. The library is built before calculation so that event functions exist for the
        /// null check in CalculateEventsAsync. Only events with at least one occurrence are
        /// returned.
        /// </summary>
        [NotNull, ItemNotNull]
        public async Task<Event[]> CalculateExpressAsync(
            bool CheckSystemFails = true, bool CheckExplRestrictions = true, bool CheckCockpitFails = true,
            [CanBeNull] Progress Progress = null,
            CancellationToken Cancel = default)
        {
            var timer = Stopwatch.StartNew();

            Progress?.Report((0, "Загрузка параметров..."));

            await _DPC.ReadParamsAsync(Progress, Cancel).ConfigureAwait(false);

            Progress?.Report((0, "Загрузка конфигурации..."));

            var express = await Express.LoadAsync(_ExpressFilePath, _DPC, Cancel).ConfigureAwait(false);
            await express.CreateLibraryAsync(Progress, Cancel).ConfigureAwait(false);

            var events_to_process = PickOutEvents(express.Events, CheckSystemFails, CheckExplRestrictions, CheckCockpitFails).ToArray();
            var result = await CalculateEventsAsync(events_to_process, Progress, Cancel).ConfigureAwait(false);

            Progress?.Report((100, "Экспресс анализ выполнен."));
            Trace.TraceInformation("Экспресс-анализ {0} завершён за {1:0.##}", _DPC.DataFile.Name, timer.Elapsed.TotalSeconds);

            return result;
        }

        /// <summary>
        /// Synchronous BackgroundWorker variant of CalculateExpressAsync. Its progress carries
        /// ExpressProgress objects and it returns the events that have occurrences.
        /// </summary>
        [NotNull, ItemNotNull]
        public IEnumerable<Event> CalculateExpress([NotNull] BackgroundWorker Worker,
            bool CheckSystemFails,
            bool CheckExplRestrictions,
            bool CheckCockpitFails)
        {
            try
            {
                Worker.ReportProgress(0, new ExpressProgress {State = ExpressState.LoadingParameters});

                // Each callback from ReadParams is forwarded to the worker as a LoadingParameters
                // report.
                _DPC.ReadParams((int p, string state) =>
                {
                    Worker.ReportProgress(p, new ExpressProgress {EventInProgress = state, State = ExpressState.LoadingParameters});
                });

                Worker.ReportProgress(0, new ExpressProgress {State = ExpressState.LoadingExpress});
            }
            catch (Exception)
            {
                // If reading with progress, or any report, throws, the parameters are read again
                // with no callback.
                _DPC.ReadParams((Action<int, string>)null);
            }

            var express = Express.Load(_ExpressFilePath, _DPC);

            express.CreateLibrary();

            var events_to_process = PickOutEvents(express.Events, CheckSystemFails, CheckExplRestrictions, CheckCockpitFails).ToArray();

            return CalculateEvents(Worker, events_to_process);
        }

        /// <summary>
        /// Throws if the file cannot be loaded. Events sharing an Id are reduced to one per Id with
        /// Distinct, so ToDictionary does not fail on a repeated key.
        /// </summary>
        public static Dictionary<int, Event> GetEventsByIdDictionary([NotNull] ParametersContainer DPC, in string ExpressFilePath)
        {
            var express = Express.Load(ExpressFilePath, DPC);
            if (express is null)
                throw new InvalidOperationException("Не удалось загрузить алгоритм экспресс-анализа");
            return express.Events
                .Distinct(e => e.Id)
                .ToDictionary(e => e.Id);
        }

        public static Func<int, Event> GetEventsById(ParametersContainer DPC, in string ExpressFilePath)
        {
            var map = GetEventsByIdDictionary(DPC, in ExpressFilePath);
            // An Id missing from the file yields a new Event that carries only that Id, never
            // null.
            return id => map.TryGetValue(id, out var ev) ? ev : new Event { Id = id };
        }

        /// <summary>
        /// Rebuilds the static map only when the path differs from the previous call. The DPC
        /// argument is used only at that rebuild. An unknown Id yields a new Event with just that
        /// Id.
        /// </summary>
        public static Event GetEventById([NotNull] ParametersContainer DPC, in int id, in string ExpressFilePath)
        {
            if (__LastExpressFilePath != ExpressFilePath)
            {
                __LastEventsMap = GetEventsByIdDictionary(DPC, in ExpressFilePath);
                __LastExpressFilePath = ExpressFilePath;
            }
            return __LastEventsMap.TryGetValue(id, out var res) ? res : new Event {Id = id};
        }

        private IEnumerable<Event> CalculateEvents([NotNull] BackgroundWorker Worker, [NotNull, ItemNotNull] IReadOnlyCollection<Event> EventsToProcess)
        {
            if (EventsToProcess is null) throw new ArgumentNullException(nameof(EventsToProcess));

            // Phase parameter with mark "Phase" and index 0. CalculateEventProperties uses it only
            // when it is non-null with a non-zero ID.
            _FlightPhase = _DPC.GetParameterByMark("Phase", 0);

            int counter = 0, count = EventsToProcess.Count;

            // Текущий прогресс express
            var message = new ExpressProgress { State = ExpressState.CalculatingExpress, EventInProgress = "" };

            var locker = new object();
            // The lock keeps counter and the one shared message object consistent across PLINQ
            // threads. Because counter is post-incremented, count 4 reports 0, 25, 50 and 75
            // percent.
            Action<string> progress_report = str =>
            {
                lock (locker)
                {
                    message.EventInProgress = str;
                    var progressPercentage = (int) (100.0 * (counter++ / (float) count));    
                    Worker.ReportProgress(progressPercentage, message);
                }
            };

            // When the worker is not running, progress reports become no-ops.
            if (!Worker.IsBusy) progress_report = str => {};

            // Every event lacking its first-level function is gathered before any work starts, so
            // one missing function stops the whole run. Second- and third-level functions are not
            // checked here; FindOccurences throws for a null one whose algorithm text is set.
            var exceptions = EventsToProcess
                    .Where(e => e.EventFunction is null)
                    .Select(e => new NullReferenceException($"Для алгоритма {e.Name} не определена функция"))
                    .Cast<Exception>()
                    .ToArray();
            if (exceptions.Length > 0)
                throw new InvalidOperationException("Для алгоритмов не задана функция", new AggregateException(exceptions));

             // Each event is searched and then annotated on a worker thread. The event's text is
             // passed to progress_report for every finished event.
             EventsToProcess
                .AsParallel()
                .WithDegreeOfParallelism(Environment.ProcessorCount * 2)
                .Select(e =>
                {
                    CalculateDllEvent(e);
                    CalculateEventProperties(e);
                    return e.ToString();
                })
                .ForAll(progress_report);

            return EventsToProcess.Where(e => e.Occurences.Count != 0).ToArray();
        }

        [NotNull, ItemNotNull]
        private async Task<Event[]> CalculateEventsAsync([NotNull, ItemNotNull] IReadOnlyCollection<Event> EventsToProcess,
            [CanBeNull] Progress Progress = null, CancellationToken Cancel = default)
        {
            if (EventsToProcess is null) throw new ArgumentNullException(nameof(EventsToProcess));

            _FlightPhase = _DPC.GetParameterByMark("Phase", 0);

            var counter = 0;
            var count = EventsToProcess.Count;
            // Runs on the Task.Run threads. After a cancelled ProcessEvent it receives null as the
            // text.
            void ProgressReport(string str)
            {
                var progressPercentage = (int)(100.0 * (counter++ / (float)count));
                Progress?.Report((progressPercentage, str));
            }

            var exceptions = EventsToProcess
                .Where(e => e.EventFunction is null)
                .Select(e => new NullReferenceException($"Для алгоритма {e.Name} не определена функция"))
                .Cast<Exception>()
                .ToArray();
            if (exceptions.Length > 0)
                throw new InvalidOperationException("Для алгоритмов не задана функция", new AggregateException(exceptions));

            // One task per event. WhenAll completes after every event has been processed, or
            // faults or cancels if any task does.
            await Task.WhenAll(EventsToProcess.Select(e => Task.Run(() => ProgressReport(ProcessEvent(e, Cancel)), Cancel))).ConfigureAwait(false);

            // ProcessEvent returns early on cancellation without throwing, so this call turns
            // cancellation into an exception instead of a partial result.
            Cancel.ThrowIfCancellationRequested();

            return EventsToProcess.Where(e => e.Occurences.Count != 0).ToArray();
        }

        private string ProcessEvent(Event e, CancellationToken Cancel = default)
        {
            // Cancellation is checked before each of the two steps, so an event may have
            // occurrences found but no properties filled in.
            if (Cancel.IsCancellationRequested) return null;
            CalculateDllEvent(e);

            if (Cancel.IsCancellationRequested) return null;
            CalculateEventProperties(e);

            return e.ToString();
        }

        /// <summary>
        /// Levels are tried in order High, Medium, Low. A lower level is searched only when every
        /// level above found no occurrence, and a level is skipped when its algorithm text is
        /// blank.
        /// </summary>
        private void CalculateDllEvent([NotNull] Event @event)
        {
            // получение появлений высокого уровня
            if (!string.IsNullOrWhiteSpace(@event.Algorithm))
                @event.Occurences.AddRange(FindOccurences(@event.EventFunction, FlightEventLevel.High, @event.Latency));

            // Иначе, если нет высокого уровня, то ищем среднего и т.д.
            if (@event.Occurences.Count != 0) return;
            if (!string.IsNullOrWhiteSpace(@event.Algorithm2))
                @event.Occurences.AddRange(FindOccurences(@event.EventFunction2, FlightEventLevel.Medium, @event.Latency2));

            // Иначе, если нет среднего, то ищем низкого
            if (@event.Occurences.Count != 0) return;
            if (!string.IsNullOrWhiteSpace(@event.Algorithm3))
                @event.Occurences.AddRange(FindOccurences(@event.EventFunction3, FlightEventLevel.Low, @event.Latency3));
        }

        /// <summary>
        /// Lazy interval search. EventFunction is called once per dt step from 0 up to MaxSeconds,
        /// and start = -1 means no interval is open. An interval closes at the first false sample,
        /// or at the last true sample. It is yielded only when its length is strictly greater than
        /// MinDuration. For example, with MinDuration 0.5, true from 1.0 and false at 1.625 gives
        /// the interval 1.0–1.625.
        /// </summary>
        [NotNull, ItemNotNull]
        private IEnumerable<EventOccurence> FindOccurences([NotNull] EventAlgorithmDelegate EventFunction, FlightEventLevel level, double MinDuration)
        {
            if (EventFunction is null) throw new ArgumentNullException(nameof(EventFunction));
            // Событие, пробегаем по всей длине файла с определенным шагом 

            var start = -1d; // начало интервала

            double max_time = _DPC.MaxSeconds;

            for (var time = 0d; time < max_time; time += dt)
            {
                // !!! вызывает рассчёт из кода express
                var result = EventFunction(time);

                // Case order matters. An open interval that is still true before the end matches
                // no case and stays open.
                switch (result)
                {
                    // Если в первый раз встретили true, то фиксируем начало интервала
                    case true when start.Equals(-1):
                        start = time;
                        break;

                    // Если событие закончилось, то фиксируем конец интервала
                    case false when !start.Equals(-1):
                    // Если вышли за границу, то закрываем интервал
                    case true when time + dt >= max_time:
                        if (time - start > MinDuration)
                            yield return new EventOccurence { TimeStart = start, TimeEnd = time, Level = level };
                        start = -1;
                        break;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [NotNull]
        private static string GetPhaseString(in double value) => (int)value switch
        {
            0 => !English ? "Стоянка" : "Parking",
            1 => !English ? "Выруливание" : "Taxiing out",
            2 => !English ? "Разбег" : "Run",
            3 => !English ? "Взлёт" : "Takeoff",
            4 => !English ? "Набор высоты" : "Climbing",
            5 => !English ? "Крейсерский полёт" : "Cruise",
            6 => !English ? "Снижение" : "Descent",
            7 => !English ? "Заход на посадку" : "Approach",
            8 => !English ? "Посадка" : "Landing",
            9 => !English ? "Послепосадочное руление" : "Taxiing in",
            _ => ""
        };

        /// <summary>
        /// Fills every occurrence of the event in place. Phase comes from the phase parameter at
        /// TimeStart. Level is forced for SystemFail, FlightPhase and Notification, and the
        /// algorithm and latency are taken from the level: Low uses the third set, Medium the
        /// second, and all others the first.
        /// </summary>
        private void CalculateEventProperties([NotNull] Event @event)
        {
            foreach (var occurence in @event.Occurences)
            {
                // Время и координаты появлений
                occurence.TimeStartUtc = _DPC.GetUTCTimeStr(occurence.TimeStart);
                occurence.TimeEndUtc = _DPC.GetUTCTimeStr(occurence.TimeEnd);

                // Фаза полета
                if (_FlightPhase != null && _FlightPhase.ID != 0)
                {
                    var phase = _FlightPhase[occurence.TimeStart];
                    occurence.OperationPhase = GetPhaseString(phase);
                    // The phase value is narrowed to byte before the enum cast, so it must be a
                    // whole number in byte range to match a phase.
                    occurence.FlightPhase = (FlightPhase) (byte) phase;
                }

                // Параметры, значения
                occurence.ParamsToBlankString = GetParamsToBlankString(@event, occurence);

                occurence.Level = @event.Type switch
                {
                    EventType.SystemFail => FlightEventLevel.SystemFail,
                    EventType.FlightPhase => FlightEventLevel.FlightPhase,
                    EventType.Notification => FlightEventLevel.Notification,
                    _ => occurence.Level
                };

                occurence.Algorithm = occurence.Level switch
                {
                    FlightEventLevel.Low => @event.Algorithm3,
                    FlightEventLevel.Medium => @event.Algorithm2,
                    _ => @event.Algorithm
                };
                occurence.Latency = occurence.Level switch
                {
                    FlightEventLevel.Low => @event.Latency3,
                    FlightEventLevel.Medium => @event.Latency2,
                    _ => @event.Latency
                };

                // For these two types with only the first algorithm defined, the occurrence is
                // reported as High with first-level data, whatever level was found.
                if (@event.Type == EventType.ExploitationRestriction || @event.Type == EventType.CockpitFail)
                {
                    if (string.IsNullOrEmpty(@event.Algorithm2) && string.IsNullOrEmpty(@event.Algorithm3))
                    {
                        occurence.Level = FlightEventLevel.High;
                        occurence.Algorithm = @event.Algorithm;
                        occurence.Latency = @event.Latency;
                    }
                }
            }
        }

        [NotNull]
        private string GetParamsToBlankString([NotNull] Event ev, [NotNull] EventOccurence occurence)
        {
            var str = new StringBuilder();

            var count = ev.ParamsToBlank.Count;
            for (var i = 0; i < count; i++)
            {
                var paramToBlank = ev.ParamsToBlank[i];
                if (_DPC.Contains(paramToBlank.Id))
                    str.AppendFormat("{0} ", GetParamToBlankString(paramToBlank, occurence.TimeStart, occurence.TimeEnd, occurence));
                else
                    str.AppendFormat("no param id = {0} ", paramToBlank.Id);
            }

            if (count > 0)
                str.Length -= 1;

            return str.ToString();
        }

        [NotNull]
        private string GetParamToBlankString(ParameterToBlank ParamToBlank, in double t1, in double t2, EventOccurence occurence)
        {
            var parameter = _DPC[ParamToBlank.Id];

            var value = parameter[t1];
            const double df = 0.0625;
            var num = 1;
            for (var t = t1 + df; t <= t2; t += df)
                switch (ParamToBlank.Type)
                {
                    case ParameterValueType.Minimum:
                        value = Math.Min(value, parameter[t]);
                        break;

                    case ParameterValueType.Maximum:
                        value = Math.Max(value, parameter[t]);
                        break;

                    case ParameterValueType.Mean:
                        value += parameter[t];
                        num++;
                        break;
                }

            var str = ParamToBlank.Type switch
            {
                ParameterValueType.Minimum => "/-",
                ParameterValueType.Maximum => "/+",
                ParameterValueType.Mean => "/",
                _ => null
            };

            if (ParamToBlank.Type == ParameterValueType.Mean)
                value /= num;

            occurence.ParametersValue.Add(new EventParameterValue { ParameterName = parameter.Name, Type = ParamToBlank.Type, Value = value });

            return $"{str}{parameter.Name}={value}";
        }
    }

    /// <summary>
    /// Progress payload sent through BackgroundWorker.ReportProgress by CalculateExpress.
    /// CalculateEvents sends one instance again and again, changing it each time.
    /// </summary>
    public class ExpressProgress
    {
        public ExpressState State { get; set; }

        /// <summary>
        /// Текущее событие, используется только на стадии экспресса 
        /// </summary>
        public string EventInProgress { get; set; }
    }
}
