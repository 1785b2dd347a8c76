/*
 * Combines one fault record with its flight header, up to three origin records and a matching
 * engineering-data decoding entry, for display and report output. The row constructor looks these
 * up in dictionaries by ID and picks the decoding entry. It then adds the instance to its system's
 * fault list on the UI dispatcher and can start a background search for maintenance task entries
 * tied to the fault. The report command writes a report to a given or newly chosen file path.
 * Equality and hashing use the fault, header and origins but ignore the decoding entry and tasks.
 */
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Input;

using MathCore.Annotations;

using Microsoft.Extensions.DependencyInjection;

using FendeVel.Utilities.Commands;
using FendeVel.Utilities.Serializer;

using ReleaseCMS.DEMO.Classes.Engineering_data.Lobs;
using ReleaseCMS.DEMO.Interfaces;
using ReleaseCMS.DEMO.Report.Base;

using ACARS_Service = ACARS.Service;

namespace ReleaseCMS.DEMO.Classes.ComplexInfo;

public class FaultComplexInfo : ReportBase, IHeaderedInfo
{
    private readonly string _FileName;

    public string? ScriptFileName;

    private readonly Fault.FaultInfo _Fault;
    private readonly HeaderInfo _Header;
    private readonly Origins.OriginInfo _Origin1St;
    private readonly Origins.OriginInfo? _Origin2Nd;
    private readonly Origins.OriginInfo? _Origin3Rt;

    public ICommand GenerateFaultReportCommand { get; }

    /// <summary>
    /// The else belongs to the inner if: an empty or whitespace path asks for a file name based on
    /// the troubleshooting text, and a refusal ends the command.
    /// </summary>
    private async void OnGenerateFaultReportCommandExecuted(string FilePath)
    {
        if (FilePath.IsNullOrWhiteSpace()) 
            if (!CreateFileName($"Fault - {Fault.TroubleShutingText}", out var file_path)) return;
            else FilePath = file_path;

        // The popup appears only when report generation returns true.
        if (await BSTO.Report.GetReport(FilePath, this, true, true)) ShowReportPopUpMessage(FilePath);
    }

    #region IHeaderedInfo

    public DateTime Time => _Fault.Time;

    public Fault.FaultInfo Fault => _Fault;

    public HeaderInfo Header => _Header;

    public Origins.OriginInfo Origin1ST => _Origin1St;

    public Origins.OriginInfo? Origin2ND => _Origin2Nd;

    public Origins.OriginInfo? Origin3RT => _Origin3Rt;

    #endregion

    public Lobs? LobsValue { get; }
    public bool HaveTaskData => Tasks.Length != 0;
    public Tasks.ScheduledMaintenanceData[] Tasks { get; private set; } = [];

    public FaultComplexInfo()
    {
        GenerateFaultReportCommand = new LambdaCommand<string>(OnGenerateFaultReportCommandExecuted);
    }

    public FaultComplexInfo(ACARS_Service.AcarsFault fault, MS_Info.MS_Base MsBase)
    {
        _Fault = new Fault.FaultInfo(fault, MsBase);
        _Header = new HeaderInfo(fault);
    }

    /// <param name="FaultDataRow">Информация об ошибке</param>
    /// <param name="MsBase">Информация о системе</param>
    /// <param name="Header">Информация о полёте</param>
    /// <param name="Origin">Информация об ошибке</param>
    /// <param name="IsCmaLegCount_Exist">Проверка об использовании БД CMA_BRICK_DATA</param>
    /// <param name="DataBlock">Расшифровка кодов данных об ошибке</param>
    /// <param name="ScriptFileNAme">Путь файла для вывода после проверки</param>
    /// <param name="InitializeTaskFault">Нужно ли искать данные о задачах обслуживания</param>
    public FaultComplexInfo(DataRow FaultDataRow, MS_Info.MS_Base MsBase, Dictionary<int, DataRow> Header, Dictionary<int, DataRow> Origin, ref bool? IsCmaLegCount_Exist, [CanBeNull] LobsBlock? DataBlock, string? ScriptFileNAme, bool InitializeTaskFault)
    {
        // A null script file name is stored as an empty string.
        _FileName = ScriptFileNAme ?? string.Empty;
        // Decoding priority: when EngineeringData is present, only it is compared by hex text, and
        // no match leaves LobsValue null. FDE is used only if some entry matches it. Otherwise the
        // third, then second, then first origin ID is compared with the entry's hex text parsed as
        // a decimal int. For example, hex text "12" matches ID 12, and text containing letters
        // never matches.
        var fault = _Fault = new Fault.FaultInfo(FaultDataRow, MsBase);
        // The header dictionary must contain this fault's HeaderID, or the indexer throws.
        _Header = new HeaderInfo(Header[_Fault.HeaderID], MsBase, ref IsCmaLegCount_Exist);

        //
        // Извлечение данных о расшифровке данных об ошибке
        //
        if (fault.EngineeringData is not null)
            LobsValue = DataBlock?.Lobs_Value?.FirstOrDefault(v => v.Lob_Ids.GetStringHexFromUlong() == fault.EngineeringData.GetStringHexFromUlong());
        else if (fault.FaultFDE is not null && CheckFDE(fault.FaultFDE, DataBlock?.Lobs_Value?.Select(v => v.Lob_Ids)))
            LobsValue = DataBlock?.Lobs_Value?.FirstOrDefault(v => v.Lob_Ids.GetStringHexFromUlong() == fault.FaultFDE.GetStringHexFromUlong());
        else if (fault.FaultOrigin3rt.HasValue)
            LobsValue = DataBlock?.Lobs_Value?.FirstOrDefault(v => int.TryParse(v.Lob_Ids.GetStringHexFromUlong(), out var id) && id == fault.FaultOrigin3rt);
        else if (fault.FaultOrigin2nd.HasValue)
            LobsValue = DataBlock?.Lobs_Value?.FirstOrDefault(v => int.TryParse(v.Lob_Ids.GetStringHexFromUlong(), out var id) && id == fault.FaultOrigin2nd);
        else
            LobsValue = DataBlock?.Lobs_Value?.FirstOrDefault(v => int.TryParse(v.Lob_Ids.GetStringHexFromUlong(), out var id) && id == fault.FaultOrigin1st);

        var ms = _Fault.MS;

        // The first origin must be in the dictionary; the second and third are looked up only when
        // the fault has them.
        _Origin1St = new Origins.OriginInfo(Origin[_Fault.FaultOrigin1st], ms);
        if (_Fault.FaultOrigin2nd.HasValue) _Origin2Nd = new Origins.OriginInfo(Origin[_Fault.FaultOrigin2nd.Value], ms);
        if (_Fault.FaultOrigin3rt.HasValue) _Origin3Rt = new Origins.OriginInfo(Origin[_Fault.FaultOrigin3rt.Value], ms);

        // The add runs synchronously on the UI dispatcher thread while this thread holds the
        // collection's lock.
        if (ms is not null)
            lock (ms.RegistredFaults)
                Application.Current.Dispatcher.Invoke(() => ms.RegistredFaults.Add(this));

        // Tasks stays empty unless InitializeTaskFault is true.
        if (App.Services.GetRequiredService<Service.Interfaces.Task.ITaskService>() is not null && InitializeTaskFault)
            SetTask(App.Services.GetRequiredService<Service.Interfaces.Task.ITaskService>()?.Tasks);

        GenerateFaultReportCommand = new LambdaCommand<string>(OnGenerateFaultReportCommandExecuted);
    }

    /// <summary>
    /// Because this is async void, the constructor returns before Tasks is filled, and Task.Yield
    /// defers the work past the current call.
    /// </summary>
    private async void SetTask(IEnumerable<Tasks.BstoAtaTask_info>? Tasks)
    {
        await Task.Yield();
        await SetTasks(Tasks).ConfigureAwait(false);
    }

    /// <summary>
    /// Flattens every task info's entries and keeps those whose FaultID and Cms source equal this
    /// fault's FaultID and MSName. The array is assigned on a thread-pool thread, so HaveTaskData
    /// reads false until it finishes.
    /// </summary>
    private async Task SetTasks(IEnumerable<Tasks.BstoAtaTask_info>? tasks) => await Task.Run(() => Tasks = tasks
       .SelectMany(task => task.Tasks, (task, data) => new { task, data })
       .Where(a => a.data.FaultID == Fault.FaultID && a.data.Data.Cms.Source == Fault.MSName)
       .Select(a => a.data).ToArray()
    ).ConfigureAwait(false);

    /// <summary>
    /// A null candidate list means no match; otherwise the FDE bytes and each candidate are
    /// compared by their hex text.
    /// </summary>
    private bool CheckFDE(byte[] fde, IEnumerable<byte[]>? data)
    {
        if (data is null) return false;

        var fde_string = fde.GetStringHexFromUlong();
        return data.Any(d => d.GetStringHexFromUlong() == fde_string);
    }

    /// <summary>
    /// Absent second or third origins add nothing after their labels.
    /// </summary>
    public override string ToString()
    {
        var sb = new StringBuilder();

        sb.Append("{ Fault = ");
        sb.Append(Fault);

        sb.Append("{ LobsValue = ");
        sb.Append(LobsValue);

        sb.Append(", Header = ");
        sb.Append(Header);

        sb.Append(", Origin1ST = ");
        sb.Append(Origin1ST);

        sb.Append(", Origin2ND = ");
        sb.Append(Origin2ND);

        sb.Append(", Origin3RT = ");
        sb.Append(Origin3RT);

        sb.Append(" }");

        return sb.ToString();
    }

    /// <summary>
    /// Two instances are equal when the fault, header and all three origins are equal; a null
    /// optional origin only equals null.
    /// </summary>
    public override bool Equals(object? value)
    {
        return value is FaultComplexInfo info &&
               EqualityComparer<Fault.FaultInfo>.Default.Equals(info.Fault, Fault) &&
               EqualityComparer<HeaderInfo>.Default.Equals(info.Header, Header) &&
               EqualityComparer<Origins.OriginInfo>.Default.Equals(info.Origin1ST, Origin1ST) &&
               EqualityComparer<Origins.OriginInfo?>.Default.Equals(info.Origin2ND, Origin2ND) &&
               EqualityComparer<Origins.OriginInfo?>.Default.Equals(info.Origin3RT, Origin3RT);
    }

    public override int GetHashCode()
    {
        // Combines the same five parts as Equals, so equal instances hash alike.
        var hashCode = 2049903426;
        hashCode = hashCode * -1521134295 + EqualityComparer<Fault.FaultInfo>.Default.GetHashCode(Fault);
        hashCode = hashCode * -1521134295 + EqualityComparer<HeaderInfo>.Default.GetHashCode(Header);
        hashCode = hashCode * -1521134295 + EqualityComparer<Origins.OriginInfo>.Default.GetHashCode(Origin1ST);
        hashCode = hashCode * -1521134295 + EqualityComparer<Origins.OriginInfo?>.Default.GetHashCode(Origin2ND);
        hashCode = hashCode * -1521134295 + EqualityComparer<Origins.OriginInfo?>.Default.GetHashCode(Origin3RT);
        return hashCode;
    }

    /// <summary>
    /// Finds the same fault (same registration, FaultID and FIM code) on a different flight,
    /// meaning the start or end time differs. The current fault itself has equal times and
    /// therefore never counts.
    /// </summary>
    public static bool ContainsThisFaultInOtherFlyghts(FaultComplexInfo current, FaultComplexInfo[] AllFaults)
    {
        return AllFaults.Any(fault => fault.Header.RegistrationNo == current.Header.RegistrationNo
                  && fault.Fault.FaultID == current.Fault.FaultID
                  && fault.Fault?.MS?.FIMCode == current.Fault?.MS?.FIMCode
                  && (fault.Header?.StartTime != current.Header?.StartTime
                   || fault.Header?.EndTime != current.Header?.EndTime));
    }
}
