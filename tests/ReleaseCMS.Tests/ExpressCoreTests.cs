/*
 * Builds one synthetic recording with ContainerFixture, a catalogue plus 480 subframes whose words
 * come from the Word table. It runs the express event interpreter, AlgorithmsEngine's engine
 * statistics, the readiness and phase search and the flat-range search over that recording. Every
 * expected time and value follows from the piecewise functions H, EngineOn and Word, mostly
 * checked within a quarter or half second. Flight loads a fresh container in a new folder for each
 * test, and the express tests write their event catalogue as XML beside it.
 */
using FendeVel.ContainerCore;
using FendeVel.ExpressCore;
using static FendeVel.ExpressCore.AlgorithmsEngine;

namespace ReleaseCMS.Tests;

/// <summary>
/// Express analysis, engine statistics, readinesses and flat ranges on one small recorded
/// flight of 480 s: taxi, take-off run, climb, cruise at 11000, descent, landing, taxi in, left engine restart.
/// </summary>
public class ExpressCoreTests
{
    /// <summary>
    /// W is the catalogue's WordsInSubframe. Each of the Seconds subframes stands for one second,
    /// so Word takes the subframe index as its second and TestFlightTime is expected to equal
    /// Seconds.
    /// </summary>
    private const int W = 64, Seconds = 480;

    /// <summary>
    /// DISC parameters take one bit and the others twelve, all from bit 1 of the 1-based word in
    /// every subframe. Word(s, w) fills catalogue word w + 1, so Hbaro in word 16 comes from case
    /// 15 and is scaled back by its resolution 4.
    /// </summary>
    private static string Row(int Id, string Type, string NameRus, string NameEng, int Word, string Mark = "", string Resolution = "1") =>
        ContainerFixture.Row(Id, 0, Type, NameRus, NameEng, false, "Все", 1, Type == "DISC" ? 1 : 12, Word.ToString(), Resolution, Mark: Mark);

    /// <summary>The parameters AlgorithmsParametersCatalog finds by ID or mark, and those the engine reads by name</summary>
    private static string Catalogue(string Folder) => ContainerFixture.WriteCatalogue(Path.Combine(Folder, "flight.cfg"), W, ["Общие"], ["Common"],
        ContainerFixture.Row(412, 0, "DISC", "N_кадра", "N_subframe", false, "1", 1, 12, "2"),
        Row(3, "DISC", "Обжатие_п", "Nose_WOW", 3, "Nose_Gear_WOW"),
        Row(4, "DISC", "Обжатие_л", "Left_WOW", 4, "Left_Gear_WOW"),
        Row(5, "DISC", "Обжатие_пр", "Right_WOW", 5, "Right_Gear_WOW"),
        Row(59, "BIN NI", "N1_л", "N1_L", 6),
        Row(60, "BIN NI", "N1_пр", "N1_R", 7),
        Row(71, "BIN NI", "Расход_л", "FF_L", 8),
        Row(72, "BIN NI", "Расход_пр", "FF_R", 9),
        Row(87, "DISC", "Отказ_л", "Fail_L", 10),
        Row(88, "DISC", "Отказ_пр", "Fail_R", 11),
        Row(89, "BIN NI", "РУД_л", "TLA_L", 12),
        Row(90, "BIN NI", "РУД_пр", "TLA_R", 13),
        Row(115, "DISC", "СК_л", "SOV_L", 14),
        Row(116, "DISC", "СК_пр", "SOV_R", 15),
        Row(257, "BIN NI", "Нбаро", "Hbaro", 16, "", "4"),
        Row(259, "BIN NI", "Vприб", "Vi", 17),
        Row(267, "BIN NI", "Курс", "Heading", 18),
        Row(268, "BIN NI", "ny", "Ny", 19, "", "0.01"),
        Row(271, "BIN NI", "nx", "Nx", 20, "", "0.01"),
        Row(279, "BIN NI", "Vпут", "GS", 21),
        Row(359, "BIN NI", "Нрв", "Hradio", 22),
        Row(600, "DISC", "Реверс1", "ENG1_TR_DEPLOYED", 23, "ENG1_TR_DEPLOYED"),
        Row(601, "DISC", "Реверс2", "ENG2_TR_DEPLOYED", 24, "ENG2_TR_DEPLOYED"),
        Row(602, "DISC", "СС", "PCA_Status", 25),
        Row(603, "BIN NI", "Наработка_ВСУ", "HRS_APU", 26, "", "0.5"),
        Row(604, "BIN NI", "Циклы_ВСУ", "CYCLES_APU", 27),
        Row(605, "DISC", "Генератор_ВСУ", "APU_GEN_LOAD_READY", 28),
        Row(280, "BIN NI", "Часы", "UTC_Hours", 29),
        Row(281, "BIN NI", "Минуты", "UTC_Minutes", 30),
        Row(282, "BIN NI", "Секунды", "UTC_Seconds", 31));

    /// <summary>Barometric height: climb of 100 a second from 40 s, level 11000 from 150 s, descent of 100 a second from 290 s to 0 at 400 s</summary>
    private static int H(int s) => s < 40 ? 0 : s < 150 ? (s - 40) * 100 : s < 290 ? 11000 : s < 400 ? 11000 - (s - 290) * 100 : 0;

    /// <summary>Engines run from 10 s to 460 s; the left one starts again at 470 s</summary>
    private static bool EngineOn(int s, bool Left) => s >= 10 && s < 460 || Left && s >= 470;

    /// <summary>Raw value of word w (the catalogue's 1-based word w + 1) in second s</summary>
    private static int Word(int s, int w) => w switch
    {
        1 => s,
        2 or 3 or 4 => s < 40 || s >= 400 ? 1 : 0,
        5 or 6 => s < 10 ? 0 : s >= 20 && s < 400 ? 60 : EngineOn(s, w == 5) ? 30 : 0,
        7 or 8 => EngineOn(s, w == 7) ? 500 : 0,
        11 or 12 => s >= 20 && s < 40 ? 46 : s >= 40 && s < 290 ? 40 : s >= 290 && s < 400 ? 10 : 0,
        13 or 14 => EngineOn(s, w == 13) ? 0 : 1,
        15 => H(s) / 4,
        16 => s < 20 ? 0 : s < 30 ? 50 : s < 40 ? 120 : s < 150 ? 150 : s < 290 ? 250 : s < 400 ? 180 : 0,
        17 => 90,
        18 => s >= 40 && s < 45 ? 120 : 100,
        19 => s >= 20 && s < 40 ? 10 : 0,
        20 => s < 10 ? 0 : s < 20 ? 10 : s < 30 ? 50 : s < 40 ? 120 : s < 400 ? 250 : s < 420 ? 100 : 2,
        21 => Math.Min(H(s), 4000),
        22 => s >= 402 && s < 412 ? 1 : 0,
        23 => s >= 403 && s < 406 || s >= 407 && s < 410 ? 1 : 0,
        24 => 1,
        25 => s < 5 ? 0 : s < 300 ? 200 : 203,
        26 => s < 5 ? 0 : s < 300 ? 50 : 52,
        27 => s >= 2 && s < 4 || s >= 300 && s < 302 ? 1 : 0,
        28 => 10,
        29 => s / 60,
        30 => s % 60,
        _ => 0,
    };

    /// <summary>
    /// Each call writes into a new folder, so tests never share files. The folder is returned so
    /// the express tests can put their .exp file beside the recording.
    /// </summary>
    private static (ParametersContainer Container, string Folder) Flight()
    {
        var folder = ContainerFixture.NewFolder();
        var dpc = ParametersContainer.LoadContainer(Catalogue(folder));
        // WriteRecording keeps the low 12 bits, and every table value fits: Hbaro's 11000 is
        // stored as 11000 / 4 = 2750, below 4096.
        Assert.True(dpc.LoadDataFile(ContainerFixture.WriteRecording(Path.Combine(folder, "flight.dat"), W, Seconds, Word)));
        return (dpc, folder);
    }

    /// <summary>
    /// More carries the optional elements (Algorithm2, Latency2, Algorithm3, ParamsToBlank) as raw
    /// XML text placed after Latency.
    /// </summary>
    private static string Event(int Id, string Name, EventType Type, string Algorithm, double Latency, string More = "") =>
        $"<Event><Id>{Id}</Id><Name>{Name}</Name><Type>{Type}</Type><Algorithm>{Algorithm}</Algorithm><Latency>{Latency}</Latency>{More}</Event>";

    /// <summary>An event catalogue file: the XmlSerializer image of Express</summary>
    private static string Express(string Folder, params string[] Events)
    {
        var path = Path.Combine(Folder, "flight.exp");
        // The algorithms' comparison signs are embedded in XML, so callers escape them (&gt;,
        // &lt;); the occurrences are expected to report them unescaped.
        File.WriteAllText(path, $"<?xml version=\"1.0\" encoding=\"utf-8\"?><Express><Events>{string.Concat(Events)}</Events></Express>");
        return path;
    }

    [Fact]
    public async Task CalculateExpress_FindsOccurrencesWithLevelsTimesAndParameterValues()
    {
        var (dpc, folder) = Flight();
        // Vi is 250 only from 150 s to 290 s, so event 1's first algorithm holds for 140 s, far
        // past its 5 s latency. Event 2's first algorithm never holds, because Vi exceeds 240 only
        // at 11000.
        var express = Express(folder,
            Event(1, "Скорость", EventType.ExploitationRestriction, "Vприб &gt; 240", 5,
                "<Algorithm2>Vприб &gt; 200</Algorithm2><Latency2>5</Latency2><ParamsToBlank>" +
                "<ParameterToBlank><Id>257</Id><Type>Maximum</Type></ParameterToBlank>" +
                "<ParameterToBlank><Id>259</Id><Type>Mean</Type></ParameterToBlank></ParamsToBlank>"),
            Event(2, "Скорость на снижении", EventType.CockpitFail, "Vприб &gt; 240 And Нбаро &lt; 5000", 1,
                "<Algorithm2>Vприб &gt; 170 And Нбаро &lt; 11000</Algorithm2><Latency2>10</Latency2>" +
                "<Algorithm3>Vприб &gt; 100 And Нбаро &lt; 11000</Algorithm3><Latency3>10</Latency3>"),
            Event(3, "Реверс", EventType.SystemFail, "Реверс1 = 1", 2,
                "<ParamsToBlank><ParameterToBlank><Id>279</Id><Type>Minimum</Type></ParameterToBlank></ParamsToBlank>"));

        var events = await new ExpressCalculation(dpc, express).CalculateExpressAsync();

        Assert.Equal([1, 2, 3], events.Select(e => e.Id).Order());
        var speed = Assert.Single(events.Single(e => e.Id == 1).Occurences);
        Assert.Equal((FlightEventLevel.High, "Vприб > 240", 5d), (speed.Level, speed.Algorithm, speed.Latency));
        // Start and end may lag the Vi step by up to half a second.
        Assert.InRange(speed.TimeStart, 150, 150.5);
        Assert.InRange(speed.TimeEnd, 290, 290.5);
        // UTC comes from words 29 to 31: hour 10, minute s / 60, second s % 60, so 150 s reads
        // 10:02:30.
        Assert.StartsWith("10:02:", speed.TimeStartUtc);
        // Values follow the ParamsToBlank order: the Maximum of Нбаро, then the Mean of Vприб,
        // which may fall just below 250.
        Assert.Equal(["Нбаро", "Vприб"], speed.ParametersValue.Select(v => v.ParameterName));
        Assert.Equal(11000, speed.ParametersValue[0].Value);
        Assert.InRange(speed.ParametersValue[1].Value, 249, 250);
        Assert.StartsWith("/+Нбаро=11000 /Vприб=249", speed.ParamsToBlankString);

        var descent = Assert.Single(events.Single(e => e.Id == 2).Occurences);
        Assert.Equal((FlightEventLevel.Medium, "Vприб > 170 And Нбаро < 11000", 10d), (descent.Level, descent.Algorithm, descent.Latency));
        // Event 2's second algorithm starts at 291 s, the first second Hbaro is below 11000
        // (10900), with Vi 180. It ends at the landing at 400 s, when Hbaro reaches 0.
        Assert.InRange(descent.TimeStart, 291, 291.5);
        Assert.InRange(descent.TimeEnd, 400, 400.5);

        var reverse = Assert.Single(events.Single(e => e.Id == 3).Occurences);
        Assert.Equal(FlightEventLevel.SystemFail, reverse.Level);
        // ENG1_TR_DEPLOYED is 1 from 402 s to 412 s, a 10 s span, over which ground speed is 100
        // (until 420 s).
        Assert.InRange(reverse.TimeEnd - reverse.TimeStart, 9.75, 10.25);
        Assert.Equal("/-Vпут=100", reverse.ParamsToBlankString);
    }

    [Fact]
    public async Task EventShorterThanItsLatency_IsNotReported()
    {
        var (dpc, folder) = Flight();
        // The second reverser deploys twice for 3 s.
        var express = Express(folder,
            Event(1, "Реверс 2", EventType.SystemFail, "Реверс2 = 1", 2),
            Event(2, "Долгий реверс 2", EventType.SystemFail, "Реверс2 = 1", 3.5));

        var events = await new ExpressCalculation(dpc, express).CalculateExpressAsync();

        // Both 3 s spans (403–406 s, 407–410 s) pass the 2 s latency and neither passes 3.5 s.
        // Event 2 finds nothing and is expected to be left out of the result.
        Assert.Equal(2, Assert.Single(events).Occurences.Count);
    }

    [Fact]
    public async Task EventWhoseAlgorithmDoesNotCompile_ReportsHasErrorAndErrorString()
    {
        var (dpc, folder) = Flight();
        // Event 2's algorithm ends in a trailing operator and cannot compile, while events 1 and 3
        // can.
        var path = Express(folder,
            Event(1, "Скорость", EventType.ExploitationRestriction, "Vприб &gt; 240", 5),
            Event(2, "Высота", EventType.CockpitFail, "Нбаро &gt; Нрв +", 1),
            Event(3, "Реверс", EventType.SystemFail, "Реверс1 = 1 And Реверс2 = 1", 2));

        // The second build finds the first one's failure again, not a library left behind by it.
        for (var build = 0; build < 2; build++)
        {
            var express = await FendeVel.ExpressCore.Express.LoadAsync(path, dpc);
            // LoadAsync succeeds; the compile failure surfaces only from CreateLibraryAsync.
            var error = await Assert.ThrowsAsync<ExpressInterpreterCatalogException>(() => express.CreateLibraryAsync());

            Assert.Equal([false, true, false], express.Events.Select(e => e.HasError));
            Assert.NotEmpty(express.Events[1].ErrorString);
            // The exception's Data is keyed by the failing event's Id as text.
            Assert.Equal(["2"], error.Data.Keys.Cast<string>());
        }
    }

    [Fact]
    public void AlgorithmsEngine_RegimeTimesCyclesStartsReverserAirTimeAndApu()
    {
        var (dpc, _) = Flight();
        var engine = new AlgorithmsEngine(dpc);

        // NTO: the left throttle is 46 from 20 s to 40 s, all with the wheels loaded, so 20 s.
        Assert.InRange(engine.GetResult(EngineSide.Left, FlightInterval.Ground, RegimesNames.NTO), 19.75, 20.25);
        // MCT: the throttle is 40 from 40 s to 290 s in the air, 250 s.
        Assert.InRange(engine.GetResult(EngineSide.Left, FlightInterval.Air, RegimesNames.MCT), 249.75, 250.25);
        // The left engine runs on the ground 10–40 s, 400–460 s and 470–480 s: 30 + 60 + 10 = 100
        // s. The right one lacks the restart, so 90 s, and runs 40–400 s in the air, 360 s.
        Assert.InRange(engine.GetResult(EngineSide.Left, FlightInterval.Ground, RegimesNames.TOTAL), 99.5, 100.25);
        Assert.InRange(engine.GetResult(EngineSide.Right, FlightInterval.Ground, RegimesNames.TOTAL), 89.75, 90.25);
        Assert.InRange(engine.GetResult(EngineSide.Right, FlightInterval.Air, RegimesNames.TOTAL), 359.75, 360.25);

        var left = engine.GetCycles(EngineSide.Left);
        // The left engine's restart is expected to add half a cycle to the right engine's 2.
        Assert.Equal((2.5, "2 = 1.25*(1P+1В)"), (left.NumTotalEngineCycles, left.StrTotalEngineCycles));
        Assert.Equal(2, engine.GetCycles(EngineSide.Right).NumTotalEngineCycles);

        // Two left starts match its runs from 10 s and 470 s. ENG1_TR_DEPLOYED has one span of 1s
        // and ENG2_TR_DEPLOYED two, which EngineInfo for the right side also reports.
        Assert.Equal((2, 1), (engine.GetNumberOfStarts(EngineSide.Left), engine.GetNumberOfStarts(EngineSide.Right)));
        Assert.Equal((1, 2), (engine.GetReverseCount(EngineSide.Left), engine.GetReverseCount(EngineSide.Right)));
        Assert.Equal(2, new EngineInfo(new AlgorithmsParametersCatalog(dpc), EngineSide.Right).GetCountOfEngineReverse());
        // Matches the wheels being unloaded from 40 s to 400 s.
        Assert.InRange(engine.GetAircraftInAirTime(), 359.75, 360.25);

        var apu = engine.GetApuInfo();
        // HRS_APU has resolution 0.5, so raw 200 and then 203 read 100 h and 101.5 h, a 1.5 h
        // gain. CYCLES_APU goes from 50 to 52. APU_GEN_LOAD_READY has two spans of 1s (2–4 s and
        // 300–302 s), matching the two starts.
        Assert.Equal((101.5, 1.5), (apu.TotalApuWorkTime.TotalHours, apu.FlightApuWorkTime.TotalHours));
        Assert.Equal((52d, 2d, 2), (apu.TotalApuCicles, apu.FlightApuCicles, apu.ApuCountOfStarts));
    }

    [Fact]
    public void AlgorithmsEngine_ThrottleBetween20And39_CountsMctClimbAndClimb()
    {
        var folder = ContainerFixture.NewFolder();
        // Builds its own recording rather than calling Flight, changing only word 11, the left
        // throttle.
        var dpc = ParametersContainer.LoadContainer(Catalogue(folder));
        // The left throttle at 35 (MCT_CLIMB) in the cruise instead of 40, and at 25 (CLIMB) in the descent instead of 10
        Assert.True(dpc.LoadDataFile(ContainerFixture.WriteRecording(Path.Combine(folder, "flight.dat"), W, Seconds,
            (s, w) => w == 11 && s >= 40 && s < 290 ? 35 : w == 11 && s >= 290 && s < 400 ? 25 : Word(s, w))));

        var engine = new AlgorithmsEngine(dpc);

        // Throttle 35 over 40–290 s in the air gives 250 s of MCT_CLIMB, and 25 over 290–400 s
        // gives 110 s of CLIMB.
        Assert.InRange(engine.GetResult(EngineSide.Left, FlightInterval.Air, RegimesNames.MCT_CLIMB), 249.75, 250.25);
        Assert.InRange(engine.GetResult(EngineSide.Left, FlightInterval.Air, RegimesNames.CLIMB), 109.75, 110.25);
    }

    [Fact]
    public async Task Readinesses_TimesAndPhaseSeries()
    {
        var (dpc, _) = Flight();
        var catalog = new AlgorithmsParametersCatalog(dpc);
        var readinesses = new AlgorithmsReadinesses(dpc, catalog);
        await readinesses.CalculateReadinessesAndPhasesAsync();

        double[] times =
        [
            readinesses.LaunchingTime, readinesses.RunTime, readinesses.TakeoffTime, readinesses.EndTakeoffTime, readinesses.CruisingTime,
            readinesses.DescentTime, readinesses.ApproachTime, readinesses.LandingTime, readinesses.StopTime,
        ];
        // Several expected times coincide with steps in the Word table. Engines start at 10 s,
        // throttle and ground speed rise at 20 s, and the wheels unload at 40 s. Hbaro first drops
        // below 11000 at 291 s, the wheels load at 400 s, and ground speed falls to 2 at 420 s.
        double[] expected = [10, 20, 40, 56, 155, 291, 371, 400, 420];
        Assert.All(times.Zip(expected), t => Assert.InRange(t.First, t.Second, t.Second + 0.5));
        // 480 subframes of one second each give 480 s.
        Assert.Equal(Seconds, readinesses.TestFlightTime);

        // Phase series are indexed by time in seconds. Among these samples, cruising is 1 only at
        // 200 s and approach only at 380 s.
        Assert.Equal([0d, 1, 0], new[] { 100d, 200, 300 }.Select(t => readinesses.PhaseCruising[t]));
        Assert.Equal([0d, 1, 0], new[] { 300d, 380, 405 }.Select(t => readinesses.PhaseApproach[t]));
        Assert.Equal([0d, 1, 0, 0], new[] { 10d, 30, 200, 420 }.Select(t => readinesses.GlideSlope[t]));

        var blocking = new AlgorithmsReadinesses(dpc, catalog);
        blocking.CalculateReadinessesAndPhases();
        // The blocking calculation is expected to reach the same times as the async one.
        Assert.Equal((readinesses.TakeoffTime, readinesses.LandingTime), (blocking.TakeoffTime, blocking.LandingTime));
    }

    [Fact]
    public void FlatRange_FindsTheCruise()
    {
        var (dpc, _) = Flight();
        var readinesses = new AlgorithmsReadinesses(dpc, new AlgorithmsParametersCatalog(dpc));
        readinesses.CalculateReadinessesAndPhases();

        // The container is indexed by catalogue ID: 257 is Hbaro with tolerance 50 and 259 is Vi
        // with tolerance 5.
        var ranges = new FlatRangeCalculation(dpc, readinesses).RangeFlatCalculationFast2(60, 2,
            [new FRCRestriction { Param = dpc[257], Tolerance = 50 }, new FRCRestriction { Param = dpc[259], Tolerance = 5 }]);

        var cruise = Assert.Single(ranges);
        // The one range expected is the cruise, from 150 s to 290 s, while Hbaro holds 11000 and
        // Vi 250.
        Assert.InRange(cruise.TimeBeg, 150, 152);
        Assert.InRange(cruise.TimeFin, 290, 291);
        Assert.Equal(dpc[259], cruise.ParameterThatLimitedRange);
        // MeanValues follow the order of the restrictions.
        Assert.Equal(11000, cruise.MeanValues[0].Value);
        Assert.InRange(cruise.MeanValues[1].Value, 249, 250);
    }
}
