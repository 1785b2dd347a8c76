/*
 * Holds one CAS message record for display and report output. It is built either from an ACARS
 * message or from a database row plus its header row, and in both cases the title and ATA chapter
 * are resolved through a CAS-to-ATA dictionary. The row-based constructor can also attach range
 * faults that the range logic derives from a given fault list. HaveRangeData and RangeMaxLevel are
 * read from that range-fault list. The report command writes a report of this object to a file,
 * building a file name first when none is passed.
 */
using System.Data;
using System.Windows;
using System.Windows.Input;

using BSTO.Domain.Data;

using MathCore;
using MathCore.ViewModels;
using ACARS.Service;
using ReleaseCMS.DEMO.Classes.Fault;
using ReleaseCMS.DEMO.Classes.Fault.Range;
using ReleaseCMS.DEMO.Classes.MS_Info;
using ReleaseCMS.DEMO.Interfaces;
using ReleaseCMS.DEMO.Report.Base;

using FendeVel.Utilities.Commands;
using BSTO.Domain.Enums;

namespace ReleaseCMS.DEMO.Classes.ComplexInfo;

public class CASComplexInfo : ReportBase, IHeaderedInfo
{
    private readonly string _FileName;

    private readonly int _id;

    private readonly string _CasID;

    private readonly int _HeaderID;

    private readonly int _Type;

    private readonly string _Title;

    private readonly FlightPhaseEnum _FlightPhase;

    private readonly DateTime _Time;

    private readonly HeaderInfo _Header;

    public ICommand GetRangeReportCommand { get; }

    /// <summary>
    /// Command handler. A blank path makes CreateFileName build a name from the title, and if that
    /// returns false no report is produced. The pop-up appears only when GetReport returns true.
    /// </summary>
    public async void GetRangeReportAsync(string FilePath)
    {
        if (FilePath.IsNullOrWhiteSpace())
        {
            if (!CreateFileName($"Cas - {Title}", out var file_path))
                return;
            FilePath = file_path;
        }

        if (await BSTO.Report.GetReport(FilePath, this, true, true, true))
            ShowReportPopUpMessage(FilePath);
    }

    public string FileName { get => _FileName; }

    public int id { get => _id; }
    public string CasID { get => _CasID; }
    public int HeaderID { get => _HeaderID; }
    public int Type { get => _Type; }
    public string Title { get => _Title; }
    public FlightPhaseEnum FlightPhase { get => _FlightPhase; }
    public DateTime Time { get => _Time; }
    public HeaderInfo Header { get => _Header; }

    public string ATA { get; set; }


    public List<FaultRange> RangeCasFaults { get => rangeCasFaults; set => rangeCasFaults = value; }

    public bool HaveRangeData => RangeCasFaults.Count > 0;

    /// <summary>
    /// An empty list gives 0 instead of calling Max, which throws on an empty sequence. Ranges 1, 3
    /// and 2 give 3.
    /// </summary>
    public int RangeMaxLevel => RangeCasFaults.Count == 0 ? 0 : RangeCasFaults.Max(r => r.Range);

    /// <summary>
    /// Initialized here so that the count-based properties also work on an object made by the
    /// parameterless constructor.
    /// </summary>
    private List<FaultRange> rangeCasFaults = new();

    public CASComplexInfo() => GetRangeReportCommand = new LambdaCommand<string>(GetRangeReportAsync);


    ///<summary>Конструктор</summary>
    public CASComplexInfo(DictionaryKeySafe<string, List<Cas2Ata>> CAS2Ata, AcarsCas cas)
    {
        _CasID = cas.CasId;

        // Scans the dictionary's lists for the first one holding an entry whose CMS or FWS
        // reference equals the CAS id, then takes the message and ATA of the matching entry in
        // that list. With no match, Title and ATA stay null.
        if (CAS2Ata.Values.FirstOrDefault(c => c.Contains(m => m.CMS_ref == cas.CasId || m.FWS_ref == cas.CasId)) is { } values)
        {
            var msg = values.FirstOrDefault(m => m.CMS_ref == cas.CasId || m.FWS_ref == cas.CasId);
            _Title = msg?.Message;
            ATA = msg?.Ata;
        }

        // Nullable source values are copied only when present; otherwise the flight phase and time
        // keep their default values.
        if (cas.FlightPhase != null)
            _FlightPhase = (FlightPhaseEnum)cas.FlightPhase;

        if (cas.Date != null)
            _Time = (DateTime)cas.Date;
        _Header = new HeaderInfo(cas);
    }

    ///<summary>Конструктор</summary>
    public CASComplexInfo(DictionaryKeySafe<string, List<Cas2Ata>> CAS2Ata,
        FaultComplexInfo[] faults, DataRow CasRow, Dictionary<int, DataRow> Header, MS_Base MsBase,
        ref bool? IsCmaLegCountExist, bool RangeCas, string ScriptFileNAme)
    {
        _FileName = ScriptFileNAme ?? string.Empty;
        _id = CasRow.Field<int>("CASIDAUTO");
        _CasID = CasRow.Field<string>("CASID");
        _Type = CasRow.Field<int>("TYPE");
        _Title = CasRow.Field<string>("TITLE");
        _FlightPhase = (FlightPhaseEnum)CasRow.Field<int>("FLIGHTPHASE");
        _Time = CasRow.Field<DateTime>("STAMPINGTIME");

        // Here the title, not the CAS id, is the lookup key, and only the first mapping stored for
        // that title supplies the ATA.
        ATA = CAS2Ata.TryGetValue(Title, out var values) ? values[0].Ata : null;

        RangeCasFaults = new();

        _HeaderID = CasRow.Field<int>("HEADERID");
        // The Header indexer throws KeyNotFoundException when the row's header id is missing. The
        // flag is passed by ref, so HeaderInfo works on the caller's variable, which is shared
        // across all rows built with it.
        _Header = new HeaderInfo(Header[_HeaderID], MsBase, ref IsCmaLegCountExist);

        // Range faults are computed only when requested and the fault array is non-empty.
        // Otherwise the empty list assigned above keeps HaveRangeData false and RangeMaxLevel at
        // 0.
        if (RangeCas && faults is not null && faults.Length > 0)
            RangeCasFaults = BSTO.RangeLogic.GetRangedFaults(faults, this).ToList();

        GetRangeReportCommand = new LambdaCommand<string>(GetRangeReportAsync);
    }
}
