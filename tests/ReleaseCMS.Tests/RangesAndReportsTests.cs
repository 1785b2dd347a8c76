using System.Reflection;

using ACARS.Service;

using BSTO.Domain.Data;
using BSTO.Domain.Enums;

using ClosedXML.Excel;

using FendeVel.Utilities.Serializer;

using MathCore;

using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Classes.Fault.Range;
using ReleaseCMS.DEMO.Classes.Fault.Range.Base;
using ReleaseCMS.DEMO.Classes.MS_Info;
using ReleaseCMS.DEMO.Properties;
using ReleaseCMS.DEMO.Report.Base;
using ReleaseCMS.DEMO.Service.Implementations.Range;
using ReleaseCMS.DEMO.ViewModels.CasFault;

namespace ReleaseCMS.Tests;

/// <summary>
/// The fault ranges behind a CAS alert and the BSTO report, over faults and alerts of one
/// ACARS flight made through the ACARS constructors. The loading of the databases (LoadingRangeLogicData,
/// RangePracticsService.LoadDataFromExcel) names WPF types (App, the toasts), so its parts are called.
/// </summary>
public class RangesAndReportsTests
{
    /// <summary>The model's systems configuration (the shipped one) with the FIM list</summary>
    private static readonly MS_Base __MsBase = ProgramFixture.StartedModel.Result.MsBase;

    private static readonly DateTime __Time = new(2023, 12, 1, 8, 45, 20);

    /// <summary>A fault of the flight, Seconds after the time From (the alert time at first)</summary>
    private static FaultComplexInfo Fault(int Id, int MsId, double Seconds, DateTime? From = null) => new(new AcarsFault
    {
        FaultId = Id, MsId = MsId, Date = (From ?? __Time).AddSeconds(Seconds), FlightPhase = FlightPhaseEnum.Cruise,
        FlightNumber = "SU1400", AircraftNumber = "RA-89001",
    }, __MsBase);

    /// <summary>An alert of the flight: its title and ATA from the CAS-to-ATA entry of the id</summary>
    private static CASComplexInfo Cas(string Id, string Title, string Ata, DateTime? Time = null) => new(
        new DictionaryKeySafe<string, List<Cas2Ata>> { [Title] = [new() { Message = Title, Ata = Ata, CMS_ref = Id }] },
        new AcarsCas { CasId = Id, Date = Time ?? __Time, FlightPhase = FlightPhaseEnum.Cruise, FlightNumber = "SU1400", AircraftNumber = "RA-89001" });

    private static (int FaultId, int Range)[] Ranks(IEnumerable<FaultRange> Ranges) =>
        Ranges.Select(r => (r.Fault.Fault.FaultID, r.Range)).ToArray();

    private static string Workbook(string Name, Action<XLWorkbook> Fill)
    {
        var path = Path.Combine(ContainerFixture.NewFolder(), Name);
        using var book = new XLWorkbook();
        Fill(book);
        book.SaveAs(path);
        return path;
    }

    private static void Rows(IXLWorksheet Sheet, int FirstRow, params object[][] Values)
    {
        for (var r = 0; r < Values.Length; r++)
            for (var c = 0; c < Values[r].Length; c++)
                Sheet.Cell(FirstRow + r, c + 1).Value = XLCellValue.FromObject(Values[r][c]);
    }

    // The logic workbook (a sheet a chapter: block, fault ids, dependences) and the practice
    // workbook (from row 3: id, CAS, secondary system and fault, cause system and fault, FIM) are read
    // and kept in the XML cache; the faults of the alert's flight are ranked from what the cache holds
    [Fact]
    public void The_faults_behind_a_CAS_alert_are_ranked_from_the_logic_and_practice_workbooks()
    {
        var logic_book = Workbook("RangeLogic.xlsx", book =>
        {
            // "ATA 29" is chapter 29; block names repeat across chapters
            Rows(book.AddWorksheet("ATA 29"), 1, ["Block", "Faults", "Dependences"], ["A", "112", "B"], ["B", "20, 30-32", "B"]);
            Rows(book.AddWorksheet("ATA 21"), 1, ["Block", "Faults", "Dependences"], ["A", "7", "A"]);
        });
        var practice_book = Workbook("Practice.xlsx", book => Rows(book.AddWorksheet("Practice"), 3,
            [1, "hyd 1 lo press", "afc main", 112, "hyd central", 112, "29-11-00-810-802"],
            [2, "HYD 1 LO PRESS", "", "", "HYD CENTRAL", 20, ""]));

        var logic = new FaultRangeLogic();
        logic.AtaLogic = new(logic.LoadDataFromExcel(logic_book));
        var read_sheet = typeof(RangePracticsService).GetMethod("GetDataFromExcel", BindingFlags.NonPublic | BindingFlags.Static)!;
        using (var book = new XLWorkbook(practice_book))
            logic.PracticeRange = new(book.Worksheets.SelectMany(s => (IEnumerable<RangePractics>)read_sheet.Invoke(null, [s])!));
        var cache = Path.Combine(ContainerFixture.NewFolder(), "RangeLogic.xml");
        XmlSerializer<FaultRangeLogic>.Serialize(cache, logic);
        XmlSerializer<FaultRangeLogic>.Deserialize(cache, out var cached);

        var ranges = cached.GetRangedFaults(
            [Fault(112, 0x1128, -10), Fault(112, 0x2128, -8), Fault(20, 0x1128, 1500), Fault(7, 0x1021, 5)],
            Cas("CAS000123", "HYD 1 LO PRESS", "29")).ToArray();

        // 20 (outside the time window) by the practice alone, 112 of HYD CENTRAL (time, ATA, logic, practice);
        // 112 of AFC MAIN (time, ATA, logic: 3) and 7 of CPCS (time: 1) stay below the ranks shown
        Assert.Equal([(20, 5), (112, 6)], Ranks(ranges));
        Assert.Equal((true, true, false, false, true, true), (ranges[1].Time, ranges[1].AtaEquals, ranges[1].FoundInOtherFlyghts, ranges[1].OriginByAta, ranges[1].ActualLogic, ranges[1].IsInBestPractice));
        Assert.Equal("HYD CENTRAL", ranges[1].Fault.Fault.MSName);
    }

    // With neither workbook nor cache there are no ATA groups: a fault of a chapter other than the
    // alert's first one is still ranked
    [Fact]
    public void Without_the_databases_the_faults_are_ranked_by_time_and_chapter()
    {
        var ranges = new FaultRangeLogic().GetRangedFaults([Fault(15, 0x1036, 10)], Cas("CAS000456", "CABIN ALT", "21, 36"));

        Assert.Equal([(15, 2)], Ranks(ranges));
    }

    // Chapters of one ATA group count as the alert's chapter
    [Fact]
    public void A_fault_of_a_chapter_grouped_with_the_alert_chapter_has_its_ATA()
    {
        var logic = new FaultRangeLogic { SimpleAtaList = [new() { Name = "21 and 36", Values = ["21", "36"] }] };

        var range = Assert.Single(logic.GetRangedFaults([Fault(7, 0x1021, 5)], Cas("CAS000789", "BLEED 1 FAIL", "36")));

        Assert.Equal((7, 2, true), (range.Fault.Fault.FaultID, range.Range, range.AtaEquals));
    }

    // A fault of rank 5 is listed once
    [Fact]
    public void A_fault_of_rank_5_is_listed_once()
    {
        var logic = new FaultRangeLogic { PracticeRange = [new() { CAS = "HYD 1 LO PRESS", CauseSystemName = "HYD CENTRAL", CauseFaultId = 112 }] };

        Assert.Equal([(112, 5)], Ranks(logic.GetRangedFaults([Fault(112, 0x1128, -10)], Cas("CAS000123", "HYD 1 LO PRESS", "29"))));
    }

    // The time window holds across midnight
    [Fact]
    public void A_fault_10_seconds_after_an_alert_before_midnight_is_in_its_time_window()
    {
        var midnight = new DateTime(2023, 12, 1);

        var range = Assert.Single(new FaultRangeLogic().GetRangedFaults([Fault(112, 0x1128, 5, midnight)],
            Cas("CAS000123", "HYD 1 LO PRESS", "29", midnight.AddSeconds(-5))));

        Assert.True(range.Time);
    }

    // The BSTO report's sheets: faults; CAS with their ranged faults grouped (collapsed) under
    // them; the CAS-and-faults list, each CAS with its ranged faults
    [Fact]
    public async Task The_BSTO_report_writes_the_faults_the_CAS_with_their_ranges_and_the_CAS_fault_list()
    {
        var (cpcs, bleed) = (Fault(7, 0x1021, -5), Fault(15, 0x1036, 10));
        var cas = Cas("CAS000456", "CABIN ALT", "21, 36");
        cas.RangeCasFaults = [new FaultRange(cpcs, true, true, false, false, true, false)];
        CASFaultViewModel Item(string Type, object Value) => (CASFaultViewModel)Activator.CreateInstance(
            typeof(CASFaultViewModel).Assembly.GetType("ReleaseCMS.DEMO.ViewModels.CasFault." + Type)!, Value)!;
        var file = Path.Combine(ContainerFixture.NewFolder(), "BSTO.xlsx");

        Assert.True(await ReleaseCMS.DEMO.BSTO.Report.GetReport(file, new BstoReportModel
        {
            Faults = [cpcs, bleed],
            CAS = [cas],
            CasFaults = [Item("CASFaultFaultViewModel", cpcs), Item("CASFaultCASViewModel", cas), Item("CASFaultFaultViewModel", bleed)],
        }, WriteTask: true, RangeCas: true, Notifi: false));

        using var book = new XLWorkbook(file);
        Assert.Equal(["Faults", "Cas", "CasFaults"], book.Worksheets.Select(s => s.Name));
        var faults = book.Worksheet("Faults");
        Assert.Equal([("CPCS", "21-31", "7"), ("BLEED", "36-11", "15")],
            faults.RowsUsed().Skip(1).Select(r => (r.Cell(10).GetString(), r.Cell(11).GetString(), r.Cell(12).GetString())));

        (int, bool, string)[] Outline(IXLWorksheet Sheet, int Column) =>
            Sheet.RowsUsed().Select(r => (r.OutlineLevel, r.IsHidden, r.Cell(Column).GetString())).ToArray();
        var cas_sheet = book.Worksheet("Cas");
        Assert.Equal("A1:U1", cas_sheet.AutoFilter.Range.RangeAddress.ToString());
        Assert.Equal(("3", "21, 36", "CABIN ALT"), (cas_sheet.Cell(2, 1).GetString(), cas_sheet.Cell(2, 10).GetString(), cas_sheet.Cell(2, 12).GetString()));
        Assert.Equal([(0, false, "Max Range"), (0, false, "3"), (1, true, "Range"), (1, true, "3"), (1, true, "")], Outline(cas_sheet, 1));
        Assert.Equal("Условия:", cas_sheet.Cell(5, 3).GetString());

        var list = book.Worksheet("CasFaults");
        Assert.Equal([(0, false, "Тип"), (0, false, "Fault"), (0, false, "CAS"), (1, true, "Range"), (1, true, "3"), (1, true, ""), (0, false, "Fault")],
            Outline(list, 1));
        Assert.Equal(("7", "CABIN ALT", "15"), (list.Cell(2, 10).GetString(), list.Cell(3, 11).GetString(), list.Cell(7, 10).GetString()));
    }
}
