using System.Data;
using System.Globalization;
using System.IO.Compression;
using System.Reflection;
using System.Text;

using ACARS.Service;
using ACARS.Service.Entities;
using ACARS.Service.Enums;

using ClosedXML.Excel;

using OpenXmlEx;
using OpenXmlEx.Styles;
using OpenXmlEx.Styles.Base;

using ReleaseCMS.DEMO;
using ReleaseCMS.DEMO.Classes;
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Classes.Engineering_data.Lobs;
using ReleaseCMS.DEMO.Classes.MS_Info;
using ReleaseCMS.DEMO.Commands.Scripts;
using ReleaseCMS.DEMO.Properties;
using ReleaseCMS.DEMO.ViewModels;
using ReleaseCMS.DEMO.ViewModels.CAS;
using ReleaseCMS.DEMO.ViewModels.Faults;

namespace ReleaseCMS.Tests;

/// <summary>The program's data (004) on the paths that run without WPF: the demo script read into tables, and the databases read at start.</summary>
public class ProgramTests
{
    private static DataRow[] Rows(DataSet Data, string Table) => Data.Tables[Table]!.Rows.Cast<DataRow>().ToArray();

    // Open reads Demo/Demo.tgz: its script into tables, its .lobs entry into the engineering data the HS screen decodes
    [Fact]
    public void The_demo_script_is_read_into_tables_and_its_lobs_give_the_HS_counters()
    {
        var script = new BSTO_Script(new FileInfo(Path.Combine(AppContext.BaseDirectory, "Demo", "Demo.tgz")));

        var data = script.Read();

        Assert.Equal((3, 5, 7, 3), (Rows(data, "HEADER").Length, Rows(data, "ORIGIN").Length, Rows(data, "FAULT").Length, Rows(data, "CAS").Length));
        var fault = Rows(data, "FAULT")[0];
        Assert.Equal((112, 0x1128, new DateTime(2023, 12, 1, 8, 45, 10)), (fault.Field<int>("FAULTID"), fault.Field<int>("MSID"), fault.Field<DateTime>("STAMPINGTIME")));
        Assert.Null(fault.Field<int?>("FAULTMODE"));
        Assert.Equal("5001", fault.Field<byte[]>("ENGINEERINGDATA").GetStringHexFromUlong());

        var lobs = new LobsBlock(Rows(data, "BLOCKS")[0],
            Rows(data, "LOBS").ToDictionary(r => r.Field<int>("FILE_ADDRESS")),
            Rows(data, "LOB_IDS").ToDictionary(r => r.Field<byte[]>("LOBID")),
            script.File.FullName);
        var hs = lobs.Lobs_Value.Single(v => v.Lob_Ids.GetStringHexFromUlong() == "5001");
        var counters = new HydroSystemId112Data(hs.LobsFileData, hs.Id);
        Assert.Equal((1520, 4310, 3980, 14), (counters.HSCUPowerCycle, counters.HSCURuntime, counters.AircraftFlightTime, counters.ACMP3PumpCycle));
    }

    [Fact]
    public void A_tgz_without_a_lobs_entry_keeps_the_LOBS_rows()
    {
        var data = new BSTO_Script(new FileInfo(Path.Combine(AppContext.BaseDirectory, "Demo", "Demo.tgz"))).Read();
        var path = Path.Combine(ContainerFixture.NewFolder(), "nolobs.tgz");
        using (var gzip = new GZipStream(File.Create(path), CompressionLevel.Fastest))
        using (var tar = new System.Formats.Tar.TarWriter(gzip))
            tar.WriteEntry(new System.Formats.Tar.PaxTarEntry(System.Formats.Tar.TarEntryType.RegularFile, "Demo.script") { DataStream = new MemoryStream([1]) });

        var lobs = new LobsBlock(Rows(data, "BLOCKS")[0],
            Rows(data, "LOBS").ToDictionary(r => r.Field<int>("FILE_ADDRESS")),
            Rows(data, "LOB_IDS").ToDictionary(r => r.Field<byte[]>("LOBID")),
            path);

        Assert.Equal(3, lobs.Lobs_Value.Length);
        Assert.All(lobs.Lobs_Value, l => Assert.Null(l.LobsFileData));
    }

    // A comma inside quoted script text stays in its value (a quote inside text is doubled)
    [Fact]
    public void A_comma_inside_quoted_script_text_stays_in_its_value()
    {
        var path = Path.Combine(ContainerFixture.NewFolder(), "comma.script");
        File.WriteAllLines(path, [
            "CREATE MEMORY TABLE PUBLIC.T(ID INTEGER NOT NULL,NAME VARCHAR(16),N INTEGER)",
            "INSERT INTO T VALUES(1,'HYD 1, LO PRESS',7)",
            "INSERT INTO T VALUES(2,'it''s, low',8)"]);

        var rows = Rows(new BSTO_Script(new FileInfo(path)).Read(), "T");

        Assert.Equal([(1, 7), (2, 8)], rows.Select(r => (r.Field<int>("ID"), r.Field<int>("N"))));
        Assert.Equal("HYD 1, LO PRESS", rows[0].Field<string>("NAME"));
    }

    // The script's rules: CREATE makes the columns (constraints are no columns), INSERT fills them by
    // position, rejects a null in a NOT NULL column, drops rows of unknown tables; a plain .script
    // BLOB is hex pairs; an unknown command stops the read.
    [Fact]
    public void Script_commands_build_typed_tables_and_refuse_what_they_do_not_know()
    {
        var path = Path.Combine(ContainerFixture.NewFolder(), "rules.script");
        File.WriteAllLines(path, [
            "CREATE MEMORY TABLE PUBLIC.T(ID INTEGER NOT NULL,NAME VARCHAR(10),DATA BLOB(1G),FOREIGN KEY(ID) REFERENCES PUBLIC.X(ID))",
            @"INSERT INTO T VALUES(1,'a\u0042',0A1B)",
            "INSERT INTO T VALUES(NULL,'b',NULL)",
            "INSERT INTO OTHER VALUES(1)",
            "GRANT DBA TO SA"]);

        var table = new BSTO_Script(new FileInfo(path)).Read().Tables["T"]!;

        Assert.Equal(["ID", "NAME", "DATA"], table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.False(table.Columns["ID"]!.AllowDBNull);
        var row = Assert.Single(table.Rows.Cast<DataRow>());
        Assert.Equal((1, "aB"), (row.Field<int>("ID"), row.Field<string>("NAME")));
        Assert.Equal([0x0A, 0x1B], row.Field<byte[]>("DATA"));

        File.AppendAllLines(path, ["DROP TABLE T"]);
        Assert.Throws<NotSupportedException>(() => new BSTO_Script(new FileInfo(path)).Read());
    }

    // The program starts in Russian; the script's DOUBLE values are written with a point
    [Fact]
    public void Script_numbers_are_read_whatever_the_UI_culture()
    {
        var path = Path.Combine(ContainerFixture.NewFolder(), "double.script");
        File.WriteAllLines(path, ["CREATE MEMORY TABLE PUBLIC.T(V DOUBLE)", "INSERT INTO T VALUES(612.5)", "INSERT INTO T VALUES(6.125E2)"]);
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
        try
        {
            Assert.Equal([612.5, 612.5], new BSTO_Script(new FileInfo(path)).Read().Tables["T"]!.Rows.Cast<DataRow>().Select(r => r.Field<double>("V")));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    // At start the model reads the systems configuration, the main window adds the FIM list and the
    // CAS-to-ATA map (ProgramFixture.StartedModel, as MainWindow.InitializeAsync does)
    [Fact]
    public async Task At_start_the_systems_configuration_FIM_list_and_CAS_to_ATA_map_are_loaded()
    {
        var bsto = await ProgramFixture.StartedModel;

        var hydraulic = bsto.MsBase[MS_ID.HydraulicCentral];
        Assert.Equal(("HYD CENTRAL", "29-11"), (hydraulic.Name, hydraulic.FIMCode));
        Assert.Equal(["29-11-00-810-802", "29-12-00-810-801"], hydraulic.FaultsDict[112].FIMs.Select(f => f.FIMStr));
        Assert.Equal("HSCU", hydraulic.LRU.Single(l => l.id == 1).Name);
        Assert.Equal("21, 36", Assert.Single(bsto.CAS2ATA["CABIN ALT"]).Ata);
    }

    // A plain .xml systems configuration is read as it is, and stays
    [Fact]
    public void A_plain_xml_systems_configuration_is_read_and_kept()
    {
        var xml = Path.Combine(ContainerFixture.NewFolder(), "MS_Config.xml");
        using (var packed = new GZipStream(File.OpenRead(Settings.Default.MSConfigFilePath), CompressionMode.Decompress))
        using (var file = File.Create(xml))
            packed.CopyTo(file);

        Assert.Equal("HYD CENTRAL", MS_Base.Load(xml)[MS_ID.HydraulicCentral].Name);
        Assert.True(File.Exists(xml));
    }

    /// <summary>Waits for a search pass (run in the background on each settings change) to give the expected rows.</summary>
    private static async Task AssertEventually<T>(T[] Expected, Func<IEnumerable<T>> Rows)
    {
        for (var i = 0; i < 100 && !Rows().SequenceEqual(Expected); i++) await Task.Delay(50);
        Assert.Equal(Expected, Rows());
    }

    // The faults screen searches in the fields its settings choose (at first: ID, ATA, text,
    // time); the choice is saved and read back by the next screen
    [Fact]
    public async Task The_fault_search_looks_in_the_chosen_fields_and_the_choice_is_saved()
    {
        var (_, _, faults, _) = await ProgramFixture.ReadAcarsDump();
        var model = await Task.Run(() => new FaultsViewModel(faults, "Faults"));

        model.FilterSetting.FindString = "CPC";
        await AssertEventually([], () => model.FiltredFaults.Select(f => f.Fault.FaultID));
        model.FilterSetting.FindInMSName = true;
        await AssertEventually([7], () => model.FiltredFaults.Select(f => f.Fault.FaultID));
        model.FilterSetting.FindString = "LOW";
        await AssertEventually([112], () => model.FiltredFaults.Select(f => f.Fault.FaultID));

        model.FilterSetting.Save();
        try
        {
            Assert.True(new FaultFilterSettings(true).FindInMSName);
        }
        finally
        {
            File.Delete(Settings.Default.FaultFiltersSettingFilePath);
        }
    }

    // The CAS screen's search (at first in the ATA, the title and the time)
    [Fact]
    public async Task The_CAS_search_finds_alerts_by_title_and_ATA()
    {
        var (_, _, _, cas) = await ProgramFixture.ReadAcarsDump();
        var model = await Task.Run(() => new CasViewModel(cas, "CAS"));

        model.FilterSetting.FindString = "CABIN";
        await AssertEventually(["CAS000456"], () => model.FiltredCAS.Select(c => c.CasID));
        model.FilterSetting.FindString = "29";
        await AssertEventually(["CAS000123"], () => model.FiltredCAS.Select(c => c.CasID));
    }

    // The HS screen shows no counters for a fault 112 without engineering data
    [Fact]
    public async Task A_hydraulic_fault_without_LOBS_shows_no_counters()
    {
        var (_, _, faults, _) = await ProgramFixture.ReadAcarsDump();
        var model = new HsFaultViewModel(faults, new BSTO_Script(new FileInfo("Demo/Demo.tgz")), false);
        model.SelectedDataFault = new HydroSystemId112Data(new byte[48], 1);

        model.SelectedFault = Assert.Single(model.Faults);

        Assert.Null(model.SelectedDataFault);
    }

    // The ACARS screen turns a dump into fault and CAS rows named from the systems configuration,
    // the FIM list and the CAS-to-ATA map, and writes them to Excel (the report's sheet writers, as
    // its command calls them; the command itself needs WPF). A fault of a system the configuration
    // does not know is written with an empty ATA and FIM.
    [Fact]
    public async Task The_ACARS_report_writes_the_dump_faults_and_CAS_with_their_systems()
    {
        var (dump, messages, faults, cas) = await ProgramFixture.ReadAcarsDump();

        var report = Path.ChangeExtension(dump, ".xlsx");
        void Write(string Method, params object[] Args) =>
            typeof(AcarsViewModel).GetMethod(Method, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, Args);
        using (var writer = new EasyWriter(report, new OpenXmlExStyles([new() { IsBoldFont = true }, new()])))
        {
            Write("WriteFaults", writer, AcarsMessageTypeEnum.CFR, faults);
            Write("WriteCases", writer, AcarsMessageTypeEnum.CFR, cas);
            Write("PrintFileInfoSheet", writer, messages, "acars");
        }

        using var book = new XLWorkbook(report);
        Assert.Equal(["CFR Faults", "CFR CAS", "file info"], book.Worksheets.Select(w => w.Name));
        var rows = book.Worksheet("CFR Faults").RowsUsed().Skip(1)
           .Select(r => (r.Cell(5).GetString(), r.Cell(6).GetString(), r.Cell(7).GetString(), r.Cell(8).GetString())).ToArray();
        Assert.Equal([
                ("HYD CENTRAL", "29-11", "112", "29-11-00-810-802\n29-12-00-810-801"),
                ("{MsID:6553(id:999|#:1)}", "", "255", ""),
                ("CPCS", "21-31", "7", "21-31-00-810-801")],
            rows);
        var alert = book.Worksheet("CFR CAS").Row(2);
        Assert.Equal(("RA-89001", "29", "CAS000123", "HYD 1 LO PRESS"), (alert.Cell(4).GetString(), alert.Cell(5).GetString(), alert.Cell(6).GetString(), alert.Cell(7).GetString()));
    }
}
