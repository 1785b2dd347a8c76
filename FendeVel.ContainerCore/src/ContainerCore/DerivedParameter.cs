/*
 * Computes a parameter's values by running algorithm text through an interpreter against other
 * parameters of the container it is attached to. SetDPC attaches the container. Calculate or
 * CalculateAsync then builds the interpreter and its AlgorithmProgram, collects dependencies and
 * has the container read them. Next it builds a time grid and, through a LoadData writer, records
 * either the algorithm's value at each time or a 0/1 readiness signal. The interpreter, the
 * computer, the initialized flag and the _Dependencies cache are shared by these steps; Clear lets
 * the interpreter be rebuilt on the next run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using MathCore.Annotations;
using FendeVel.ContainerCore.InterpreterCore;
using static System.Diagnostics.Trace;

namespace FendeVel.ContainerCore;

public class DerivedParameter : Parameter, IDisposable
{
    /// <summary>
    /// Compiled algorithm obtained from the interpreter; when it comes back null,
    /// _InterpreterInitialized stays false and Calculate records a failure instead of evaluating.
    /// </summary>
    private AlgorithmProgram _Computer;

    /// <summary>
    /// Container this parameter belongs to, set by SetDPC and cleared by ResetDPC; while it is
    /// null, interpreter setup and dependency lookup do nothing.
    /// </summary>
    [XmlIgnore] internal ParametersContainer DPC { get; private set; }

    [XmlIgnore] private Interpreter _Interpreter;

    [XmlIgnore] private bool _InterpreterInitialized;

    private bool _IsReadiness = false;

    /// <summary>
    /// Default algorithm text; the value "reserved" instead makes Calculate return true without
    /// computing.
    /// </summary>
    private string _Algorithm = "time";
    /// <summary>
    /// Cached dependency list, filled by GetDependencies, InitializeInterpreter or
    /// HandleDependencies and returned as is on later calls; Clear does not reset it.
    /// </summary>
    private IReadOnlyCollection<Parameter> _Dependencies;
    private bool _Disposed;


    public bool IsReadiness
    {
        get => _IsReadiness;
        set
        {
            // The event is raised only on a real change, so assigning the current value, as
            // CopyFrom may do, stays silent.
            if(_IsReadiness == value) return;
            _IsReadiness = value;
            IsReadinessChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public event EventHandler IsReadinessChanged; 
    public string GlobalVariableDefinition { get; set; }
    public string InitializeAlgorithm { get; set; }
    public string Algorithm { get => _Algorithm; set => _Algorithm = value; }

    public InterpreterLanguage AlgorithmOptions { get; set; } = InterpreterLanguage.VisualBasic;

    public string AlgorithmReadinessDrop { get; set; }

    public double ReadinessFormTime { get; set; }

    public double ReadinessDropTime { get; set; }

    public double ReadinessDropInterval { get; set; }

    public int TimeNetFrequency { get; set; } = 1;

    public bool ResetRdnByTime { get; set; }

    public bool RdnFormed { get; set; }

    /// <summary>Создаёт экземпляр расчётного параметра</summary>
    public DerivedParameter() { }

    /// <summary>
    /// Any parameter can be the source; the algorithm and readiness settings are copied only when
    /// it is itself a DerivedParameter.
    /// </summary>
    public DerivedParameter([NotNull] Parameter parameter) => CopyFrom(parameter);

    public DerivedParameter(int Id, ParameterType Type, string Name, string Comment, string Unit) : base(Id, Type, Name, Comment, Unit) { }

    public DerivedParameter(int Id, ParameterType Type, string Name, string Comment, string Unit, string Algorithm) : base(Id, Type, Name, Comment, Unit) => this.Algorithm = Algorithm;

    #region Обработка параметров и преобразования

    public override Parameter CopyFrom(Parameter parameter)
    {
        // A plain Parameter source gets only the base copy, leaving this parameter's algorithm
        // settings as they were. DPC, the interpreter, dependencies and RdnFormed are not copied
        // in either case.
        if(parameter is not DerivedParameter d) return base.CopyFrom(parameter);

        IsReadiness            = d.IsReadiness;
        ReadinessDropInterval  = d.ReadinessDropInterval;
        ResetRdnByTime         = d.ResetRdnByTime;
        InitializeAlgorithm    = d.InitializeAlgorithm;
        Algorithm              = d.Algorithm;
        AlgorithmOptions       = d.AlgorithmOptions;
        AlgorithmReadinessDrop = d.AlgorithmReadinessDrop;
        ReadinessDropTime      = d.ReadinessDropTime;
        ReadinessFormTime      = d.ReadinessFormTime;
        TimeNetFrequency       = d.TimeNetFrequency;
        GlobalVariableDefinition = d.GlobalVariableDefinition;

        return base.CopyFrom(parameter);
    }

    /// <summary>
    /// Null until InitializeInterpreter has created an interpreter.
    /// </summary>
    public string LogFilePath => _Interpreter?.LogFile;

    /// <summary>Инициализация интерпретатора</summary>
    public void InitializeInterpreter([CanBeNull] Action<double, string> Progress = null)
    {
        // Nothing is rebuilt once a computer exists. If the computer came back null, the next call
        // creates a new interpreter and tries again.
        if(_InterpreterInitialized || DPC == null) return;
        _Interpreter = new Interpreter(AlgorithmOptions, this);
        _Computer = _Interpreter.GetComputer();
        _InterpreterInitialized = _Computer != null;

        // Capacity is the container's parameter count. Entries are not deduplicated, so a
        // parameter reached directly and through a derived dependency appears twice.
        var Dependencies = new List<Parameter>(DPC.Parameters.Count);

        if(Progress is null)
        {
            foreach(var parameter in _Interpreter.ParameterDependencies)
            {
                Dependencies.Add(parameter);
                // Only one level is expanded: a derived dependency contributes its own
                // GetDependencies result, which may be cached or built from its algorithm tokens.
                if(parameter is not DerivedParameter dp) continue;
                var subd = dp.GetDependencies();
                if (subd is not null) Dependencies.AddRange(subd);
            }
        }
        else
        {
            var ps = _Interpreter.ParameterDependencies;
            var c  = ps.Count;
            var i  = 0.0;
            foreach(var parameter in ps)
            {
                // Fraction of work done, from 1/c up to 1; with four dependencies the reports are
                // 0.25, 0.5, 0.75 and 1.
                var p1 = ++i / ps.Count;
                Progress(p1, $"{parameter.Name} {i}/{c}({p1:p})");
                Dependencies.Add(parameter);
                if(parameter is not DerivedParameter dp) continue;
                var subd = dp.GetDependencies();
                if (subd is not null) Dependencies.AddRange(subd);

            }
        }
        _Dependencies = Dependencies.ToArray();
    }

    /// <summary>Инициализация интерпретатора</summary>
    public async ValueTask InitializeInterpreterAsync([CanBeNull] IProgress<(double Progressp, string Mes)> Progress = null, CancellationToken Cancel = default)
    {
        if(_InterpreterInitialized || DPC == null) return;
        _Interpreter = new Interpreter(AlgorithmOptions, this);
        _Computer = await _Interpreter.GetComputerAsync(Cancel).ConfigureAwait(false);
        _InterpreterInitialized = _Computer != null;

        var Dependencies = new List<Parameter>(DPC.Parameters.Count);

        if(Progress is null)
        {
            // Unlike the synchronous version, the starting list comes from GetDependencies, the
            // cached list or the algorithm-token scan, rather than from the interpreter.
            foreach(var parameter in GetDependencies())
            {
                Dependencies.Add(parameter);
                if(parameter is not DerivedParameter dp) continue;
                var subd = dp.GetDependencies();
                if (subd is not null) Dependencies.AddRange(subd);
            }
        }
        else
        {
            var ps = GetDependencies();
            var c  = ps.Count;
            var i  = 0.0;
            foreach(var parameter in ps)
            {
                var p1 = ++i / ps.Count;

                var n = parameter.Name;
                var m = $"{n} {i}/{c}({p1:p})";
                Progress.Report((p1, m));
                Dependencies.Add(parameter);
                if(parameter is not DerivedParameter dp) continue;
                var subd = dp.GetDependencies();
                if (subd is not null) Dependencies.AddRange(subd);

            }
        }
        _Dependencies = Dependencies.ToArray();
    }

    /// <summary>
    /// Matches runs of word characters and dots, so "Alt.Baro * 2 + k" yields "Alt.Baro", "2" and
    /// "k". Tokens that name no parameter are dropped later.
    /// </summary>
    readonly Regex __DependenciesSelector = new Regex(@"[\w.]+", RegexOptions.Compiled);

    private IEnumerable<string> EnumAlgorithmTokens(string Text)
    {
        if(Text is null || Text.Length <= 0) yield break;
        foreach(Match match in __DependenciesSelector.Matches(Text))
            yield return match.Value;
    }

    /// <summary>
    /// Tokens from the initialization, main and readiness-drop texts are merged, and each distinct
    /// token is looked up once.
    /// </summary>
    private IEnumerable<string> EnumAlgorithmsTokens() => EnumAlgorithmTokens(InitializeAlgorithm).Concat(EnumAlgorithmTokens(Algorithm)).Concat(EnumAlgorithmTokens(AlgorithmReadinessDrop)).Distinct();

    public IReadOnlyCollection<Parameter> GetDependencies()
    {
        if(DPC is null) return Array.Empty<Parameter>();
        if(_Dependencies is not null) return _Dependencies;
        // A token counts only when the container returns a parameter other than null or
        // ParametersContainer.EmptyParameter. The result is cached, so edits to the algorithm text
        // made afterwards are not seen.
        var d = EnumAlgorithmsTokens().Select(DPC.GetParameter).Where(parameter => parameter != null && parameter != ParametersContainer.EmptyParameter).GetHashSet();
        _Dependencies = d;
        return d;
    }

    [CanBeNull]
    public Parameter GetTimeDependency() => _Interpreter?.TimeDependency;

    [NotNull]
    private static IEnumerable<float> GetTimeGrid(double MaxTime, float Frequency, float Offset = 0)
    {
        var dt = 1 / Frequency;
        // The cast truncates. MaxTime 10, Frequency 2 and Offset 1 give (int)18 + 1 = 19 points:
        // 1, 1.5, … 10. An Offset more than one step past MaxTime gives no points.
        var count = (int)((MaxTime - Offset) * Frequency) + 1;
        for(var i = 0; i < count; i++)
            yield return Offset + i * dt;
    }


    [NotNull]
    private IEnumerable<float> GetTimeGrid(out bool TimeGridExists, out float dt)
    {
        var d  = GetTimeDependency();
        var Td = d?.Values.RegistredValues;
        // The grid counts as present when there is no time dependency, since a regular grid is
        // generated then, or when the time parameter holds more than one value.
        TimeGridExists = d is null || Td.Count > 1;

        // With a usable time parameter the step is one period of its frequency; otherwise it is
        // one period of TimeNetFrequency. This parameter's Frequency is set to match.
        dt = d is not null && TimeGridExists ? (float)(1 / d.Frequency) : 1f / TimeNetFrequency;
        Frequency = d == null ? 1 / dt : d.Frequency;
        // The grid starts at the latest start time among dependencies, so no point comes before
        // all sources have data; this needs _Dependencies already filled.
        var Offset = _Dependencies.Select(p => p.Values.StartTime).DefaultIfEmpty(0).Max();

        // Without a time parameter a regular grid up to DPC.MaxSeconds is used; otherwise the time
        // parameter's own recorded times are used directly.
        return Td is null ? GetTimeGrid(DPC.MaxSeconds, TimeNetFrequency, Offset) : Td.Select(v => v.Time);
    }

    /// <summary>Вычисление значения параметра по алгоритму</summary>
    public bool Calculate()
    {
        // Already-read parameters and "reserved" ones count as success without any work.
        if(WasAlreadyRead || Algorithm == "reserved") return true;

        InitializeInterpreter(null);

        if(!_InterpreterInitialized)
        {
            // A failed setup still leaves data: a single value of -1 at time 0 on a one-second
            // span.
            using var writer = LoadData(1d);
            writer.Add(0, -1);
            return false;
        }

        // Source parameters are loaded by the container before the grid is built, because the time
        // grid and offsets read their values.
        HandleDependencies();

        var Times = GetTimeGrid(out var TimeGridExists, out var dt);

        // Clear and Initialize run on the computer before every pass over the grid.
        _Computer.Clear();
        _Computer.Initialize();
        try
        {
            if(IsReadiness)
            {
                // Readiness needs a real time grid; returning here skips ReadingComplete and
                // writes nothing.
                if(!TimeGridExists) return false;
                if(ResetRdnByTime)
                    ResetRedinessByTimeInterval(0, dt, Times, DPC.MaxSeconds);
                else
                    ResetRdnByAlgorithmNew(dt, Times, DPC.MaxSeconds);
            }
            else
            {
                using var writer = LoadData(DPC.MaxSeconds);

                foreach(var time in Times)
                {
                    var value = _Computer.AlgorithmAtTime(time);
                    writer.Add(time, value);
                }
            }
        }
        catch(Exception e)
        {
            // Any evaluation error is rethrown with the parameter's name, id and comment, keeping
            // the original as the inner exception; ReadingComplete is then not reached.
            throw new
                InvalidOperationException
                    ($"Ошибка в процессе загрузки параметра {Name}(id:{ID}) - {Comment}",
                       e);
        }

        // Reached only after the writer block has been disposed, so the values are complete when
        // the parameter is marked as read.
        ReadingComplete();
        return true;
    }

    /// <summary>Вычисление значения параметра по алгоритму</summary>
    public async ValueTask<bool> CalculateAsync(IProgress<(double Progress, string Mes)> Progress = null, CancellationToken Cancel = default)
    {
        if(WasAlreadyRead || Algorithm == "reserved") return true;

        await InitializeInterpreterAsync(Progress, Cancel).ConfigureAwait(false);

        if(!_InterpreterInitialized)
        {
            using var writer = LoadData(1d);
            writer.Add(0, -1);
            return false;
        }

        await HandleDependenciesAsync(Cancel).ConfigureAwait(false);

        var Times = GetTimeGrid(out var TimeGridExists, out var dt);

        _Computer.Clear();
        _Computer.Initialize();
        try
        {
            if(IsReadiness)
            {
                if(!TimeGridExists) return false;
                if(ResetRdnByTime)
                    ResetRedinessByTimeInterval(0, dt, Times, DPC.MaxSeconds);
                else
                    ResetRdnByAlgorithmNew(dt, Times, DPC.MaxSeconds);
            }
            else
            {
                using var writer = LoadData(DPC.MaxSeconds);

                foreach(var time in Times)
                {
                    var value = _Computer.AlgorithmAtTime(time);
                    writer.Add(time, value);
                }
            }
        }
        catch(Exception e)
        {
            throw new
                InvalidOperationException
                    ($"Ошибка в процессе загрузки параметра {Name}(id:{ID}) - {Comment}",
                       e);
        }

        ReadingComplete();
        return true;
    }

    private void ResetRdnByAlgorithmNew(double dt, [NotNull] IEnumerable<float> Times, double MaxTime)
    {
        using var writer = LoadData(MaxTime);
        // Last written state: null before any transition, then false or true, so only changes from
        // 0 to 1 or back are written after the initial 0 at time 0.
        bool? temp = null;
        writer.Add(0, 0);
        foreach(var time in Times)
        {
            // A drop is written only when the drop condition has held for ReadinessDropTime and
            // the form condition has not held for ReadinessFormTime; forming mirrors this.
            if(temp != false && CheckDropPeriod(time, dt, MaxTime) && !CheckFormPeriod(time, dt, MaxTime))
            {
                writer.Add(time, 0);
                temp = false;
            }
            else if(temp != true && CheckFormPeriod(time, dt, MaxTime) && !CheckDropPeriod(time, dt, MaxTime))
            {
                writer.Add(time, 1);
                temp = true;
            }
        }
    }

    private bool CheckFormPeriod(double time, double dt, double MaxTime)
    {
        // The value is truncated to int, so 1.7 counts as 1. With time 2, dt 0.5 and
        // ReadinessFormTime 1, the values at 2, 2.5, 3 and 3.5 must all be 1, one step past the
        // window. The check stops at MaxTime.
        if((int)_Computer.AlgorithmAtTime(time) != 1) return false;
        var durationTimepoint = time;
        var currentTime       = time + ReadinessFormTime;
        while(currentTime >= durationTimepoint && durationTimepoint < MaxTime)
        {
            durationTimepoint += dt;
            if((int)_Computer.AlgorithmAtTime(durationTimepoint) != 1) return false;
        }
        return true;
    }

    private bool CheckDropPeriod(double time, double dt, double MaxTime)
    {
        // Same windowed check as CheckFormPeriod, but on the readiness-drop algorithm over
        // ReadinessDropTime.
        if((int)_Computer.AlgorithmRadynessDropAtTime(time) != 1) return false;
        var durationTimepoint = time;
        var currentTime       = time + ReadinessDropTime;
        while(currentTime >= durationTimepoint && durationTimepoint < MaxTime)
        {
            durationTimepoint += dt;
            if((int)_Computer.AlgorithmRadynessDropAtTime(durationTimepoint) != 1) return false;
        }
        return true;
    }

    internal void SetDPC(ParametersContainer DPC) => this.DPC = DPC;

    internal void ResetDPC() => DPC = null;

    private void ResetRedinessByTimeInterval(double RedinessFromDuration, double dt, [NotNull] IEnumerable<float> Times, double MaxTime)
    {
        var dropInterval = 0d;
        using var writer = LoadData(MaxTime);
        
        writer.Add(0, 0);

        foreach(var time in Times)
        {
            // Counts how long the algorithm has stayed at 1; any other value restarts the count at
            // 0.
            RedinessFromDuration = (int)_Computer.AlgorithmAtTime(time) == 1
                ? RedinessFromDuration + dt
                : 0;

            // RdnFormed is not reset when this method starts, so a value left from an earlier run
            // or set from outside is the starting state.
            if(!RdnFormed && RedinessFromDuration > ReadinessFormTime) RdnFormed = true;

            // After forming, readiness is dropped again once the accumulated time reaches
            // ReadinessDropInterval; a sum of steps such as 0.1 rarely equals it exactly.
            if(dropInterval >= ReadinessDropInterval)
            {
                RdnFormed    = false;
                dropInterval = 0;
            }

            // Written times are shifted back by ReadinessDropTime. With dt 1, ReadinessFormTime 2,
            // ReadinessDropInterval 3 and the algorithm always 1, the output reads 0,0,1,1,1,0,1…:
            // forming again follows right after each drop.
            if(RdnFormed)
            {
                writer.Add(time - ReadinessDropTime, 1);
                dropInterval += dt;
            }
            else writer.Add(time - ReadinessDropTime, 0);
        }
    }

    private void HandleDependencies()
    {
        // The interpreter's dependency list is used only when nothing is cached yet, so this must
        // run after InitializeInterpreter has created _Interpreter.
        if(_Dependencies is null || _Dependencies.Count <= 0)
            _Dependencies = _Interpreter.ParameterDependencies;
        if(_Dependencies != null && _Dependencies.Count > 0)
            DPC.ReadParams(_Dependencies);
    }

    private async Task HandleDependenciesAsync(CancellationToken Cancel = default)
    {
        if(_Dependencies is null || _Dependencies.Count <= 0)
            _Dependencies = _Interpreter.ParameterDependencies;
        if(_Dependencies != null && _Dependencies.Count > 0)
            await DPC.ReadParamsAsync(_Dependencies, null, Cancel).ConfigureAwait(false);
    }

    /// <summary>Выполняет компиляцию кода параметра</summary>
    /// <param name="Container">Контейнер, в котором находится параметр</param>
    /// <param name="Forced">Выполнить компиляцию принудительно?</param>
    /// <param name="Cancel">Токен отмены асинхронной операции</param>
    /// <returns>Результат компиляции</returns>
    public async Task<CompilationResult> CompileAsync([NotNull] ParametersContainer Container, bool Forced = true, CancellationToken Cancel = default)
    {
        if(Container is null) throw new ArgumentNullException(nameof(Container));
        // Compiles the four algorithm texts under NameRus with the chosen language; Forced is
        // passed on to AssemblyMaker.
        var maker = new AssemblyMaker(AlgorithmOptions, this);
        return await maker.CompileAsync(GlobalVariableDefinition, InitializeAlgorithm, Algorithm, AlgorithmReadinessDrop, NameRus, AlgorithmOptions, Forced, Cancel).ConfigureAwait(false);
    }

    public void ClearAssembly(ParametersContainer Container)
    {
        // The folder is named from NameRus with invalid characters removed and sits under the
        // container's interpreter folder; it is deleted with all its contents.
        var folderName = AssemblyMaker.RemoveInvalidChars(NameRus);
        var folderPath = Path.Combine(Container.InterpterFolderPath, folderName);
        if(Directory.Exists(folderPath))
        {
            TraceInformation("Удаляю каталог параметра {0}", Name);
            Directory.Delete(folderPath, true);
        }
        else
            TraceInformation("Каталог параметра {0} отсутствует", Name);
    }

    #endregion

    #region Реализация ICloneable

    public override void Clear()
    {
        base.Clear();
        // The next Calculate builds a new interpreter and computer; the cached dependencies are
        // kept.
        _InterpreterInitialized = false;
    }

    public override Parameter Clone()
    {
        var clone = new DerivedParameter();
        clone.CopyFrom(this);
        return clone;
    }

    #endregion

    public void Dispose()
    {
        // Repeated calls do nothing; the interpreter is released once and the reference cleared.
        if(_Disposed) return;
        _Interpreter?.Dispose();
        _Interpreter = null;
        _Disposed = true;
        GC.SuppressFinalize(this);
    }
}
