using System.ComponentModel;
using System.Data;
using System.Windows.Data;
using System.Xml.Linq;

using BSTO.Domain.Data;

using MathCore;
using MathCore.WPF.ViewModels;

using FendeVel.Utilities.Logging;
using FendeVel.Utilities.Serializer;
using FendeVel.Utilities.WPF.Notifications;

using Notification.Wpf.Classes;

using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Classes.Engineering_data.Lobs;
using ReleaseCMS.DEMO.Classes.Fault.Range.Base;
using ReleaseCMS.DEMO.Classes.MS_Info;
using ReleaseCMS.DEMO.Commands.Scripts;
using ReleaseCMS.DEMO.Entities.Enums;
using ReleaseCMS.DEMO.Report.Base;
using ReleaseCMS.DEMO.Service.Interfaces.Range;
using ReleaseCMS.DEMO.ViewModels;
using ReleaseCMS.DEMO.ViewModels.CAS;
using ReleaseCMS.DEMO.ViewModels.CasFault;
using ReleaseCMS.DEMO.ViewModels.Faults;
using ReleaseCMS.DEMO.ViewModels.Tasks;

namespace ReleaseCMS.DEMO;

/// <summary>
/// The program's model: the systems configuration, the CAS-to-ATA map and what the last script
/// opened holds (flight legs, faults, CAS alerts, engineering data), with the screens' view models.
/// </summary>
public class BSTO : ViewModel
{
    private static readonly Lazy<BSTO> __Model = new(() => new BSTO());
    private static readonly Lazy<FaultRangeLogic> __RangeLogic = new(() => new FaultRangeLogic(true));

    public static BSTO Model => __Model.Value;

    public static BstoReport Report { get; } = new();

    /// <summary>The fault ranking behind the CAS alerts; its databases are read on first use.</summary>
    public static IRangeLogic RangeLogic => __RangeLogic.Value;

    private ProgramState _State;
    public ProgramState State { get => _State; set => Set(ref _State, value); }

    private string _Status;
    public string Status { get => _Status; set => Set(ref _Status, value); }

    private double _Progress;
    public double Progress { get => _Progress; set => Set(ref _Progress, value); }

    private string _ReportFileName;
    /// <summary>The last report written.</summary>
    public string ReportFileName { get => _ReportFileName; set => Set(ref _ReportFileName, value); }

    private string _LastUsedScriptFIle;
    /// <summary>The name (without extension) of the script opened last.</summary>
    public string LastUsedScriptFIle { get => _LastUsedScriptFIle; set => Set(ref _LastUsedScriptFIle, value); }

    /// <summary>The systems configuration (Settings.MSConfigFilePath); null when it could not be read.</summary>
    public MS_Base MsBase { get; }

    /// <summary>The CAS-to-ATA map: an alert's message text to its entries.</summary>
    public DictionaryKeySafe<string, List<Cas2Ata>> CAS2ATA { get; } = new();

    private FaultComplexInfo[] _Faults = [];
    public FaultComplexInfo[] Faults { get => _Faults; set { if (Set(ref _Faults, value) && _FiltredFaults is not null) _FiltredFaults.Source = value; } }

    private CollectionViewSource _FiltredFaults;
    /// <summary>The view of <see cref="Faults"/> that the fault filters work on (made on first use, on the UI thread).</summary>
    public CollectionViewSource FiltredFaults => _FiltredFaults ??= new() { Source = Faults };

    private CASComplexInfo[] _CAS = [];
    public CASComplexInfo[] CAS { get => _CAS; set => Set(ref _CAS, value); }

    private FaultsViewModel _FaultsModel;
    public FaultsViewModel FaultsModel { get => _FaultsModel; set => Set(ref _FaultsModel, value); }

    private CasViewModel _CasModel;
    public CasViewModel CasModel { get => _CasModel; set => Set(ref _CasModel, value); }

    private CASFaultViewModel[] _CASFault = [];
    /// <summary>CAS alerts and faults in one list, by time.</summary>
    public IEnumerable<CASFaultViewModel> CASFault { get => _CASFault; set => Set(ref _CASFault, value.ToArray()); }

    private HsFaultViewModel _HsModel = new();
    public HsFaultViewModel HsModel { get => _HsModel; set => Set(ref _HsModel, value); }

    private TasksWindowViewModel _TasksModel = new();
    public TasksWindowViewModel TasksModel { get => _TasksModel; set => Set(ref _TasksModel, value); }

    public AcarsViewModel AcarsModel { get; }

    private BSTO() : base(true)
    {
        if (LicenseManager.UsageMode == LicenseUsageMode.Designtime) return;
        try
        {
            MsBase = MS_Base.Load(Properties.Settings.Default.MSConfigFilePath);
        }
        catch (Exception e)
        {
            Notifier.Show(e);
        }
        AcarsModel = new AcarsViewModel(MsBase, CAS2ATA);
    }

    /// <summary>Adds the FIM references and troubleshooting texts of the FIM list to the systems configuration.</summary>
    public void SetFIMs(string FilePath)
    {
        if (MsBase is null || !File.Exists(FilePath)) return;
        MsBase.SetFIMs(XDocument.Load(FilePath));
    }

    /// <summary>
    /// Reads the CAS-to-ATA database: the XML image of a list of <see cref="Cas2Ata"/>
    /// (Message, Ata, FWS_ref, CMS_ref), grouped here by message.
    /// </summary>
    public async Task LoadCAS2ATAAsync(string FilePath)
    {
        if (!File.Exists(FilePath)) return;
        var entries = await Task.Run(() =>
        {
            XmlSerializer<List<Cas2Ata>>.Deserialize(FilePath, out var list);
            return list;
        });
        CAS2ATA.Clear();
        foreach (var group in entries.GroupBy(e => e.Message))
            CAS2ATA[group.Key] = group.ToList();
    }

    public void Clear()
    {
        MsBase?.ClearFaults();
        Faults = [];
        CAS = [];
        CASFault = [];
        FaultsModel = null;
        CasModel = null;
        HsModel = new();
        TasksModel = new();
        Progress = 0;
    }

    /// <summary>
    /// Reads the script into tables, then builds from them the flight legs, faults (with their
    /// origins, engineering data and tasks), the CAS alerts with their ranked faults, and the screens.
    /// </summary>
    public async Task ExecuteAsync(BSTO_Script Script, LogItem Log, NotifierProgress<(double? Value, string Message, string Title, bool? ShowProgress)> ProgressBar, IProgress<double> Progress)
    {
        var cancel = ProgressBar?.Cancel ?? default;
        var script_name = Script.File.FullName;
        LastUsedScriptFIle = Path.GetFileNameWithoutExtension(Script.File.Name);
        try
        {
            Log.Value = Status = "Reading the script";
            var data = await Task.Run(() => Script.Read(Progress, cancel), cancel);

            Log.Value = Status = "Building faults and CAS alerts";
            ProgressBar?.Report((null, Status, LastUsedScriptFIle, true));
            var (faults, cas, lobs) = await Task.Run(() =>
            {
                DataRow[] Rows(string KeyColumn) => data.Tables.Cast<DataTable>().FirstOrDefault(t => t.Columns.Contains(KeyColumn))?.Rows.Cast<DataRow>().ToArray() ?? [];

                var headers = Rows("REGISTRATIONNO").ToDictionary(r => r.Field<int>("HEADERID"));
                var origins = Rows("ORIGINID").ToDictionary(r => r.Field<int>("ORIGINID"));
                var lobs_block = Rows("BLOCKS").FirstOrDefault() is { } block
                    ? new LobsBlock(block,
                        Rows("FILE_ADDRESS").ToDictionary(r => r.Field<int>("FILE_ADDRESS")),
                        data.Tables.Contains("LOB_IDS") ? data.Tables["LOB_IDS"].Rows.Cast<DataRow>().ToDictionary(r => r.Field<byte[]>("LOBID")) : [],
                        Script.File.Extension.Equals(".tgz", StringComparison.OrdinalIgnoreCase) ? script_name : null)
                    : null;

                bool? cma_leg_count = null;
                var fault_list = new List<FaultComplexInfo>();
                foreach (var row in Rows("FAULTIDAUTO"))
                {
                    cancel.ThrowIfCancellationRequested();
                    fault_list.Add(new FaultComplexInfo(row, MsBase, headers, origins, ref cma_leg_count, lobs_block, script_name, true));
                }
                var faults_array = fault_list.ToArray();

                var cas_list = new List<CASComplexInfo>();
                foreach (var row in Rows("CASIDAUTO"))
                {
                    cancel.ThrowIfCancellationRequested();
                    cas_list.Add(new CASComplexInfo(CAS2ATA, faults_array, row, headers, MsBase, ref cma_leg_count, true, script_name));
                }
                return (faults_array, cas_list.ToArray(), lobs_block);
            }, cancel);

            Faults = faults;
            CAS = cas;
            CASFault = faults.Select(f => (CASFaultViewModel)new CASFaultFaultViewModel(f))
               .Concat(cas.Select(c => new CASFaultCASViewModel(c)))
               .OrderBy(i => i.Time);
            FaultsModel = new FaultsViewModel(faults, "Faults");
            CasModel = new CasViewModel(cas, "CAS");
            HsModel = new HsFaultViewModel(faults, Script, lobs?.FileException ?? false);
            TasksModel = new TasksWindowViewModel(faults, script_name);
            Log.Value = Status = $"{faults.Length} faults, {cas.Length} CAS";
        }
        catch (OperationCanceledException)
        {
            Notifier.ShowCancellation();
        }
        catch (Exception e)
        {
            Log.Error(e.Message).Data = e;
            Notifier.Show(e);
        }
        finally
        {
            State = ProgramState.IDE;
        }
    }
}
