/*
 * Each test builds a catalogue and a recording with ContainerFixture in its own temp folder, opens
 * them through Open, adds or looks up parameters and checks values read at given times. The
 * recordings use 16-word subframes of one second, so 1-based catalogue word n of subframe i is
 * sampled at i + (n - 1)/16 s. Speed, for example, lies in words 3 and 4, so its samples fall at i
 * + 0.125 and i + 0.1875. The constructor and Dispose set and restore the static interpreter root
 * folder and CurrentLanguage, which every test shares; the collection therefore runs one test at a
 * time.
 */
using System.Text;
using FendeVel.ContainerCore;
using FendeVel.ContainerCore.Algorithms;
using FendeVel.ContainerCore.Extensions;
using FendeVel.ContainerCore.InterpreterCore;
using FendeVel.ContainerCore.Parameters.Invalid;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace ReleaseCMS.Tests;

/// <summary>These tests switch the static CurrentLanguage and interpreter folder, so they run alone.</summary>
[CollectionDefinition(nameof(ContainerJobsTests), DisableParallelization = true)]
public class ContainerJobsCollection;

/// <summary>ContainerCore's formulas, DLL parameters, flights, CSV, archive, attributes, validation and series through the library's public calls, on a recording made here.</summary>
[Collection(nameof(ContainerJobsTests))]
public class ContainerJobsTests : IDisposable
{
    /// <summary>
    /// Words in a subframe, passed to both the catalogue and the recording writer so that the two
    /// agree; with one-second subframes, 1/16 s is the time step between words.
    /// </summary>
    private const int W = 16;
    /// <summary>
    /// Subframes in the Input recording, so its samples run from 0 to just under 60 s.
    /// </summary>
    private const int Frames = 60;
    /// <summary>
    /// A fresh folder for each test instance, so that files written by one test are never seen by
    /// another; Dispose deletes it.
    /// </summary>
    private readonly string _Folder = ContainerFixture.NewFolder();
    /// <summary>
    /// Captured before the constructor replaces the static root, so that Dispose can put back the
    /// value the process had.
    /// </summary>
    private readonly string _InterpreterRoot = ParametersContainer.InterpterRootFolderPath;

    /// <summary>
    /// Compiled formula libraries go under this test's own folder and are removed with it in
    /// Dispose.
    /// </summary>
    public ContainerJobsTests() => ParametersContainer.InterpterRootFolderPath = Path.Combine(_Folder, "algorithms");

    public void Dispose()
    {
        // Reset because several tests switch to English, which changes names, CSV headers and
        // number formats for whatever runs next.
        CurrentLanguage.English = false;
        ParametersContainer.InterpterRootFolderPath = _InterpreterRoot;
        Directory.Delete(_Folder, true);
    }

    /// <summary>
    /// Speed (2 words a subframe, 0.5 per bit) is 50.5 in subframes 10..39, else 0; Altitude is 1 in
    /// subframes 45 and 46; "Напор воздуха" stays 7; "Угол" is a PARTED formula of its halves, 10 + 0.01 i until 30.
    /// </summary>
    private (string Cfg, string Dat) Input()
    {
        // Words are 1-based and word 1 is the sync word, so catalogue word "2" is w = 1 in the
        // recording lambda below, "3,4" is w = 2 and 3, and so on.
        var cfg = ContainerFixture.WriteCatalogue(Path.Combine(_Folder, "jobs.cfg"), W, ["Общие"], ["Common"],
            ContainerFixture.Row(412, 0, "DISC", "N_кадра", "N_subframe", false, "Все", 1, 12, "2"),
            ContainerFixture.Row(1, 0, "BIN", "Скорость", "Speed", false, "Все", 1, 12, "3,4", "0.5", "км/ч"),
            ContainerFixture.Row(2, 0, "BIN", "Высота", "Altitude", false, "Все", 1, 12, "5"),
            ContainerFixture.Row(3, 0, "BIN", "Напор воздуха", "Air pressure", false, "Все", 1, 12, "6"),
            ContainerFixture.Row(4, 0, "BIN", "Угол_LSD", "Angle_LSD", false, "Все", 1, 12, "8", "0.01"),
            ContainerFixture.Row(5, 0, "BIN", "Угол_MSD", "Angle_MSD", false, "Все", 1, 12, "7"),
            ContainerFixture.Row(6, 0, "PARTED", "Угол", "Angle", false, "Все", 1, 12, "7"));
        // Speed is 101 counts in both of its words for subframes 10 to 39, which at 0.5 per bit is
        // 50.5; the angle's low part is i × 0.01, giving 10.2 at subframe 20.
        var dat = ContainerFixture.WriteRecording(Path.Combine(_Folder, "jobs.dat"), W, Frames, (i, w) => w switch
        {
            1 => i,
            2 or 3 => i is >= 10 and < 40 ? 101 : 0,
            4 => i is 45 or 46 ? 1 : 0,
            5 => 7,
            6 => i < 30 ? 10 : 11,
            7 => i,
            _ => 0,
        });
        return (cfg, dat);
    }

    /// <summary>
    /// LoadDataFile must succeed, or every later assertion would run against an empty container.
    /// </summary>
    private static ParametersContainer Open((string Cfg, string Dat) Input)
    {
        var dpc = ParametersContainer.LoadContainer(Input.Cfg);
        Assert.True(dpc.LoadDataFile(Input.Dat));
        return dpc;
    }

    /// <summary>
    /// The names are set before AddParameter, because Russian names are how formulas refer to
    /// parameters and how compiled libraries are placed in folders.
    /// </summary>
    private static T Add<T>(ParametersContainer dpc, T parameter, string NameRus, string NameEng) where T : Parameter
    {
        parameter.NameRus = NameRus;
        parameter.NameEng = NameEng;
        // The cast assumes AddParameter returns the parameter it was given.
        return (T)dpc.AddParameter(parameter);
    }

    [Fact]
    public async Task FormulaParameters_CompileLoadAndCalculate()
    {
        // English is switched on to show that compilation and loading still go by the Russian
        // name.
        CurrentLanguage.English = true;
        var input = Input();
        var dpc = Open(input);
        // G is read by the C# formula through DPC.Attributes, so it must be set before the
        // parameters are read.
        dpc.Attributes.G = 10;
        // With k = 2 and G = 10, a speed of 50.5 gives 2 × 50.5 + 10 = 111 at 20.5 s.
        var cs = Add(dpc, new DerivedParameter(1001, ParameterType.Binary, "", "", "")
        {
            AlgorithmOptions = InterpreterLanguage.CSharp,
            GlobalVariableDefinition = "private const double k = 2;",
            Algorithm = "#Скорость * k + DPC.Attributes.G",
        }, "Сумма", "Sum");
        // A Visual Basic formula over the same speed: 0 + 1 before subframe 10, and 51.5 while the
        // speed is 50.5.
        var vb = Add(dpc, new DerivedParameter(1002, ParameterType.Binary, "", "", "")
        {
            AlgorithmOptions = InterpreterLanguage.VisualBasic,
            Algorithm = "Скорость + 1",
        }, "Плюс один", "Plus one");
        // Readiness is formed only after the condition has held for 3 s; the altitude is 1 only in
        // subframes 45 and 46, about 2 s, so it never forms readiness on its own.
        var rdn = Add(dpc, new DerivedParameter(1003, ParameterType.Discrete, "", "", "")
        {
            AlgorithmOptions = InterpreterLanguage.CSharp,
            IsReadiness = true,
            Algorithm = "Скорость > 10 || Высота > 0.5 ? 1 : 0",   // the altitude pulse is shorter than the form time
            AlgorithmReadinessDrop = "Высота > 0.5 ? 1 : 0",
            ReadinessFormTime = 3,
            ReadinessDropTime = 0,
        }, "Готовность", "Ready");
        // always ready, formed after 0.5 s (at 0.4 s), then dropped for one step of a 10 Hz grid each second
        var timed = Add(dpc, new DerivedParameter(1004, ParameterType.Discrete, "", "", "")
        {
            AlgorithmOptions = InterpreterLanguage.CSharp,
            IsReadiness = true,
            ResetRdnByTime = true,
            TimeNetFrequency = 10,
            Algorithm = "1",
            ReadinessFormTime = 0.5,
            ReadinessDropInterval = 1,
        }, "Готовность по времени", "Timed ready");

        // Compiles every formula added so far; each result carries Success and an error list.
        var compiled = await dpc.CompileAsync();
        Assert.All(compiled, c => Assert.True(c.Result.Success, string.Join("\n", c.Result.Errors)));
        // compiled under the folder the loader looks in (the Russian name), whatever the language
        var cs_dll = Path.Combine(dpc.InterpterFolderPath, "Сумма", "Сумма.dll");
        Assert.True(File.Exists(cs_dll));
        // Its build time is kept so that the reload below can show the library was not written
        // again.
        var built = File.GetLastWriteTimeUtc(cs_dll);

        // The three formulas are read together, and the timed one is read separately afterwards.
        Assert.True(dpc.ReadParams(cs, vb, rdn));
        Assert.Equal(2 * 50.5 + 10, cs[20.5], 3);
        Assert.Equal(2, cs.Frequency);          // the #Скорость time grid: 2 samples a second
        // 5.125 falls before subframe 10, where the speed is 0; 20.125 is the speed sample of
        // subframe 20, so the result is 50.5 + 1.
        Assert.Equal(0 + 1, vb[5.125], 3);
        Assert.Equal(50.5 + 1, vb[20.125], 3);
        // Readiness is 0 at 5.5 s before the speed rises, 1 at 20.5 s after the speed has stayed
        // above 10 for longer than the 3 s form time, and 0 again at 50.5 s, after the speed drops
        // at 40 s and the altitude pulse was too short.
        Assert.Equal(new[] { 0d, 1, 0 }, new[] { 5.5, 20.5, 50.5 }.Select(t => rdn[t]));
        Assert.True(dpc.ReadParams(timed));
        // Values at 0.2, 1, 1.4 and 1.5 s: not yet formed, formed, inside a drop step, and formed
        // again.
        Assert.Equal(new[] { 0d, 1, 0, 1 }, new[] { 0.2, 1, 1.4, 1.5 }.Select(t => timed[t]));
        var angle = dpc["Угол"];            // the catalogue's own PARTED formula, loaded in English
        Assert.True(dpc.ReadParams(angle));
        // 20.4375 is word 8 of subframe 20: the low part 20 × 0.01 = 0.2 plus the high part 10
        // gives 10.2.
        Assert.Equal(10.2, angle[20.4375], 3);

        // the next load finds the compiled library and does not build it again
        var again = Open(input);
        // G is set again because the second container has attributes of its own.
        again.Attributes.G = 10;
        // A clone carries the same formula text, so the compiled library can be found by the
        // Russian name "Сумма".
        var cs2 = Add(again, (DerivedParameter)cs.Clone(), "Сумма", "Sum");
        // Null with forcing off means no build took place because a library already exists.
        Assert.Null(await cs2.CompileAsync(again, false));
        Assert.True(again.ReadParams(cs2));
        Assert.Equal(2 * 50.5 + 10, cs2[20.5], 3);
        // The unchanged write time shows that the file was not rebuilt by the load above.
        Assert.Equal(built, File.GetLastWriteTimeUtc(cs_dll));
        // With forcing on the formula is built again and the build succeeds.
        Assert.True((await cs2.CompileAsync(again, true)).Success);

        // a formula that does not compile: its error is placed at the line and column the compiler names
        var bad = Add(again, new DerivedParameter(1005, ParameterType.Binary, "", "", "") { AlgorithmOptions = InterpreterLanguage.CSharp, Algorithm = "Скорость +" }, "Ошибка", "Error");
        // The formula ends in a bare "+", so compilation fails.
        var failed = await bad.CompileAsync(again);
        // The first compiler message holds a "(line,column)" pair; the two numbers are captured
        // here.
        var position = System.Text.RegularExpressions.Regex.Match(failed.Errors.First(), @"\((\d+),(\d+)\)").Groups;
        // The error info must show the same position written as "(line:column)".
        Assert.Contains($"({position[1]}:{position[2]})", failed.ErrorInfos.First().ToString());
    }

    [Fact]
    public void DllBasedParameter_LoadsCallersCalculator()
    {
        // The calculator reads Скорость from the container and writes ten times each of its values
        // into the parameter's own data.
        const string source = """
            using FendeVel.ContainerCore;
            public class TenfoldCalculator : IDllBasedParameterCalculator
            {
                private Parameter _Parameter;
                private ParametersContainer _DPC;
                public bool Initialize(Parameter Parameter, ParametersContainer DPC) { _Parameter = Parameter; _DPC = DPC; return true; }
                public void Calculate()
                {
                    var speed = _DPC["Скорость"];
                    _DPC.ReadParams(speed);
                    using var writer = _Parameter.LoadData(_DPC.MaxSeconds);
                    foreach (var (time, value) in speed.Values) writer.Add(time, value * 10);
                }
            }
            """;
        // Every loaded assembly that has a file becomes a reference, including the library that
        // declares IDllBasedParameterCalculator.
        var references = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic && a.Location.Length > 0)
            .Select(a => MetadataReference.CreateFromFile(a.Location));
        // The library is emitted into the test output folder, and the parameter below names it
        // only by file name.
        var dll = Path.Combine(AppContext.BaseDirectory, "TenfoldCalculator.dll");
        var emit = CSharpCompilation.Create("TenfoldCalculator", [CSharpSyntaxTree.ParseText(source)], references,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary)).Emit(dll);
        Assert.True(emit.Success, string.Join("\n", emit.Diagnostics));

        var dpc = Open(Input());
        // No formula is given: the values come from the calculator in the named library.
        var tenfold = Add(dpc, new DllBasedParameter { ID = 1101, DllFilename = "TenfoldCalculator.dll" }, "Десятикратная", "Tenfold");
        Assert.True(dpc.ReadParams(tenfold));
        Assert.True(tenfold.WasAlreadyRead);
        // 20.125 is a speed sample of 50.5, times ten gives 505; at 45.125 the speed is 0.
        Assert.Equal(505, tenfold[20.125], 3);
        Assert.Equal(0, tenfold[45.125], 3);
    }

    [Fact]
    public async Task Flights_FoundAndCutToFile()
    {
        // Two flights of 1000 subframes (wheels on ground, airborne from 100 to 949), the frame counter
        // restarting at 0 for the second, then a counter jump and 60 more; each section has its own
        // flight number (characters in words 15 and 16 of subframes 1..4), clock and latitude.
        string[] numbers = ["SU1401MO", "FV1402LE", "KJ1403AB"];
        // Seconds of day for subframe i: 10:00:00, 12:30:00 and 13:53:20 at the start of each
        // 1000-subframe section, plus i % 1000.
        int Clock(int i) => new[] { 36000, 45000, 50000 }[i / 1000] + i % 1000;
        var cfg = ContainerFixture.WriteCatalogue(Path.Combine(_Folder, "flights.cfg"), W, ["Общие"], ["Common"],
        [
            ContainerFixture.Row(412, 0, "DISC", "N_кадра", "N_subframe", false, "Все", 1, 12, "2"),
            ContainerFixture.Row(4, 0, "DISC", "Обжатие", "LG_WOW", false, "Все", 1, 1, "3"),
            ContainerFixture.Row(115, 0, "DISC", "АЗС", "AZS", false, "Все", 1, 1, "4"),
            ContainerFixture.Row(10, 0, "BIN", "Широта МР", "φ_LSD", false, "Все", 1, 12, "5", "0.001"),
            ContainerFixture.Row(11, 0, "BIN", "Широта СР", "φ_MSD", false, "Все", 1, 12, "6"),
            ContainerFixture.Row(12, 0, "BIN", "Долгота МР", "λ_LSD", false, "Все", 1, 12, "7", "0.001"),
            ContainerFixture.Row(13, 0, "BIN", "Долгота СР", "λ_MSD", false, "Все", 1, 12, "8"),
            ContainerFixture.Row(284, 0, "BIN", "День", "Day", false, "Все", 1, 12, "9"),
            ContainerFixture.Row(829, 0, "BIN", "Месяц", "Month", false, "Все", 1, 12, "10"),
            ContainerFixture.Row(830, 0, "BIN", "Год", "Year", false, "Все", 1, 12, "11"),
            ContainerFixture.Row(280, 0, "BIN", "Часы", "Hours", false, "Все", 1, 12, "12"),
            ContainerFixture.Row(281, 0, "BIN", "Минуты", "Minutes", false, "Все", 1, 12, "13"),
            ContainerFixture.Row(282, 0, "BIN", "Секунды", "Seconds", false, "Все", 1, 12, "14"),
            .. Enumerable.Range(0, 8).Select(c => ContainerFixture.Row(403 + c, 0, "BIN", "Рейс " + c, "Flight " + c, false, $"{c / 2 + 1}", 1, 12, $"{15 + c % 2}")),
        ]);
        // The counter is i % 1000 for the two flights and 2000 + i afterwards, so subframe 2000
        // jumps to 4000; the flight-number rows put characters 2k and 2k + 1 into words 15 and 16
        // of the subframe where i % 4 = k.
        var dat = ContainerFixture.WriteRecording(Path.Combine(_Folder, "flights.dat"), W, 2060, (i, w) => w switch
        {
            1 => i < 2000 ? i % 1000 : 2000 + i,
            2 => i % 1000 is < 100 or >= 950 ? 1 : 0,
            4 => i % 1000, 5 => 55 + i / 1000, 6 => 7, 7 => 37,
            8 => 15, 9 => 6, 10 => 24, 11 => Clock(i) / 3600,
            12 => Clock(i) / 60 % 60,
            13 => Clock(i) % 60,
            14 or 15 => numbers[i / 1000][i % 4 * 2 + w - 14],
            _ => 0,
        });
        var dpc = Open((cfg, dat));

        // A run of 20 consecutive counter values must exist in this recording.
        Assert.True(dpc.FramesSequenceExists(20));
        var flights = dpc.EnumFlightsLocations().ToArray();
        // 1000.0625 is subframe 1000 plus 1/16 s, the offset of the counter word; the 60 subframes
        // after the jump form no flight.
        Assert.Equal([(0f, 1000.0625f, 0, 1000), (1000.0625f, 2000.0625f, 1000, 1000)], flights.Select(f => (f.StartTimeSec, f.EndTimeSec, f.StartFrame, f.FramesCount)));
        // The latitude is its high part plus 0.001 × i % 1000, so each flight runs from a whole
        // degree to 0.999 above it.
        Assert.Equal([(55f, 55.999f, "SU1401MO"), (56f, 56.999f, "FV1402LE")], flights.Select(f => (f.StartLat, f.EndLat, f.FlightNumber)));
        // 10:16:39 is the clock of subframe 999, 36000 + 999 s.
        Assert.Equal([(new DateTime(2024, 6, 15, 10, 0, 0), new DateTime(2024, 6, 15, 10, 16, 39)), (new DateTime(2024, 6, 15, 12, 30, 0), new DateTime(2024, 6, 15, 12, 46, 39))],
            flights.Select(f => (f.StartTimeUTC, f.EndTimeUTC)));

        // The last counter, 4059, and the clock 13:54:19 (50000 + 59 s) both come from subframe
        // 2059, the last in the file.
        var ((first_counter, first_time), (last_counter, last_time, _)) = dpc.GetFrameCounterInfo();
        Assert.Equal((0, new DateTime(2024, 6, 15, 10, 0, 0), 4059, new DateTime(2024, 6, 15, 13, 54, 19)), (first_counter, first_time, last_counter, last_time));

        var data = File.ReadAllBytes(dat);
        foreach (var flight in flights)
        {
            var cut = await dpc.CutToFileAsync(flight, Path.Combine(_Folder, "cut", flight.StartFrame + ".dat"));
            // Each subframe is 16 words of 2 bytes, so a cut of 1000 subframes must equal 32000
            // bytes of the source starting at StartFrame × 32.
            Assert.Equal(data.Skip(flight.StartFrame * W * 2).Take(1000 * W * 2), File.ReadAllBytes(cut.FullName));
        }
    }

    [Fact]
    public async Task ExportCsv_EachInterpolationInBothNumberFormats()
    {
        var dpc = Open(Input());
        var parameters = new[] { dpc["Скорость"], dpc["Высота"] };

        async Task<string[]> Export(DataExport.Interpolation Mode)
        {
            // Rows from 20.125 to 22.125 s at a 1 s step, with the chosen interpolation.
            var file = await dpc.ExportCSVToAsync(Path.Combine(_Folder, Mode + ".csv"), parameters, 20.125, 22.125, 1, Mode);
            return File.ReadAllLines(file.FullName);
        }

        // In Russian mode the header uses Russian names and numbers are written with a decimal
        // comma.
        Assert.Equal(["Time;Скорость;Высота", "20,125;50,5;0", "21,125;50,5;0", "22,125;50,5;0"], await Export(DataExport.Interpolation.None));
        // With RejectRepeats both cells of the first row are empty, since each value at 20.125
        // repeats an earlier one.
        Assert.Equal("20,125;;", (await Export(DataExport.Interpolation.RejectRepeats))[1]);
        Assert.Equal("20,125;50,5;0", (await Export(DataExport.Interpolation.ZeroOrder))[1]);
        Assert.Equal("20,125;50,5;0", (await Export(DataExport.Interpolation.Linear))[1]);

        CurrentLanguage.English = true;
        // In English the header and the numbers switch to English names and decimal points.
        Assert.Equal(["Time;Speed;Altitude", "20.125;50.5;0", "21.125;50.5;0", "22.125;50.5;0"], await Export(DataExport.Interpolation.ZeroOrder));
        Assert.Equal("21.125;50.5;0", (await Export(DataExport.Interpolation.Linear))[2]);
    }

    [Fact]
    public async Task DataZip_SavedAndLoadedBack()
    {
        var input = Input();
        var dpc = Open(input);
        // The attributes are saved next to the data file before the archive is made.
        dpc.Attributes.BinFilePath = input.Dat;
        dpc.Attributes.SaveAttributes();
        var read = new[] { dpc["Скорость"], dpc["Высота"], dpc["Напор воздуха"] };
        dpc.ReadParams(read);
        // Only the three parameters read above have values to store.
        var zip = await dpc.SaveDataZipFileAsync();

        // A fresh container opened from the same catalogue and data file, so that its values can
        // only come from the archive.
        var loaded = Open(input);
        await loaded.LoadZipFileDataAsync(zip.FullName);
        foreach (var p in read)
        {
            var q = loaded[p.ID];
            Assert.True(q.WasAlreadyRead, q.NameRus);
            Assert.Equal(p.Values.RegistredValues, q.Values.RegistredValues);
            Assert.Equal(p.Values.Indexes, q.Values.Indexes);
            Assert.Equal(p[9.9], q[9.9]);
        }

        // an archive asked for at the data file's own path writes nothing and keeps the data file
        var data = File.ReadAllBytes(input.Dat);
        // The data file's bytes are kept beforehand so that they can be compared afterwards.
        await dpc.SaveDataZipFileAsync(new FileInfo(input.Dat));
        Assert.Equal(data, File.ReadAllBytes(input.Dat));
    }

    [Fact]
    public async Task FlightAttributes_FromXmlAndTxt()
    {
        var input = Input();
        // The key "route" is a free-form attribute, read back through the indexer below.
        var saved = new FlightAttributes { BinFilePath = input.Dat, FlightNo = "SU100", AirplaneID = "RA-89001", G = 41.5, Xt = 22.25 };
        saved["route"] = "UUEE-ULLI";
        // The attributes file is written next to the data file with the extension changed to xml.
        Assert.NotNull(saved.SaveAttributes());

        var xml = FlightAttributes.LoadAttributes(input.Dat);
        Assert.Equal(("SU100", "RA-89001", 41.5, 22.25, "UUEE-ULLI"), (xml.FlightNo, xml.AirplaneID, xml.G, xml.Xt, xml["route"]));
        // The loaded attributes remember the xml file they came from.
        Assert.Equal(Path.ChangeExtension(input.Dat, "xml"), xml.AttributesFilePath);

        File.Delete(Path.ChangeExtension(input.Dat, "xml"));
        var dpc = Open(input);
        // Tab-separated key and value lines, written in UTF-16; six blank lines come before the
        // weight and centering, whose decimals use a comma and a point respectively, and both must
        // parse.
        File.WriteAllLines(Path.ChangeExtension(input.Dat, "txt"),
            ["Дата\t2024-05-01", "Борт\tRA-89002", "Рейс\tSU200", "КВС\tИванов", "2П\tПетров", "Маршрут\tUUEE\tULLI",
             "", "", "", "", "", "", "Вес\t40,5", "Центровка\t23.5"], Encoding.Unicode);
        // With the xml file deleted, the attributes are read from the txt file next to the data
        // file.
        var txt = await dpc.LoadAttributesAsync();
        Assert.Equal(("SU200", "RA-89002", "Иванов", "UUEE", "ULLI", 40.5, 23.5, new DateTime(2024, 5, 1)),
            (txt.FlightNo, txt.AirplaneID, txt.CommanderID, txt.AirportDepartureIATA, txt.AirportDestinationIATA, txt.G, txt.Xt, txt.FlightDate));
        // The loaded attributes become the container's own instance.
        Assert.Same(txt, dpc.Attributes);
    }

    [Fact]
    public async Task InvalidAndUnchangedValues()
    {
        var dpc = Open(Input());
        var speed = dpc["Скорость"];
        // The speed of 50.5 is above this maximum from 10 to 40 s.
        speed.MaximumValidRange = 40;
        speed.MinimumValidRange = 0;
        var pressure = dpc["Напор воздуха"];
        // The air pressure is 7 in every subframe, so it is both above this maximum and never
        // changes.
        pressure.MaximumValidRange = 5;
        // superframe 100 never comes in 60 subframes: no value is recorded
        var never = dpc.AddParameter(new Arinc717Parameter(ContainerFixture.Row(7, 0, "BIN", "Сверх", "Super", false, "1", 1, 12, "9(100)")));

        Assert.True(await dpc.HasInvalidParameterValues());
        var ranges = (await dpc.GetInvalidParameterValues()).ToArray();
        var above = Assert.Single(ranges, r => r.Parameter == speed);
        Assert.Equal(InvalidParameterRangeType.MaximumLimit, above.InvalidType);
        // The range runs from the first speed sample above 40, at 10.125, to the first sample back
        // in range, at 40.125.
        Assert.Equal((10.125, 40.125), (above.TimeStart, above.TimeEnd));
        // above its maximum from its first sample to the end of the record
        var open = Assert.Single(ranges, r => r.Parameter == pressure && r.InvalidType == InvalidParameterRangeType.MaximumLimit);
        // 0.3125 and 59.3125 are word 6 of the first and last subframes.
        Assert.Equal((0.3125, 59.3125), (open.TimeStart, open.TimeEnd));
        Assert.Contains(ranges, r => r.Parameter == pressure && r.InvalidType == InvalidParameterRangeType.Unchanged);
        Assert.Contains(ranges, r => r.Parameter == never && r.InvalidType == InvalidParameterRangeType.Unchanged);
        // Both the parameter with a constant value and the one with no values count as unchanged,
        // in this order.
        Assert.Equal(new[] { pressure, never }, await dpc.GetUnchangedParameters());
    }

    [Fact]
    public async Task RegistrationSequence_SavedAndLoaded()
    {
        // Six samples at 0.5 s steps; 3.0 repeats three times.
        var sequence = new RegistrationSequence(2);
        using (var writer = sequence.LoadData(5))
            foreach (var (t, v) in new[] { (0.0, 1.0), (0.5, 1.0), (1.0, 3.0), (1.5, 3.0), (2.0, 3.0), (2.5, -2.5) })
                writer.Add(t, v);
        using var stream = new MemoryStream();
        sequence.SaveTo(stream);

        // The same saved stream is read once synchronously and once asynchronously.
        foreach (var load in new Func<RegistrationSequence, Stream, Task>[] { (s, d) => { s.LoadFrom(d); return Task.CompletedTask; }, (s, d) => s.LoadFromAsync(d) })
        {
            // Reset to the start, since the previous load has read the stream to its end.
            stream.Position = 0;
            var loaded = new RegistrationSequence(2);
            await load(loaded, stream);
            Assert.Equal(sequence.RegistredValues, loaded.RegistredValues);
            Assert.Equal(sequence.Indexes, loaded.Indexes);
            // 1.7 s lies inside the run of 3.0 that lasts from 1.0 to 2.0 s.
            Assert.Equal(3, loaded[1.7], 3);
            Assert.Equal((0f, 2.5f), (loaded.StartTime, loaded.EndTime));
        }
    }

    [Fact]
    public void WrappedFlight_RunsFromTheTailSectionStartToTheWrap()
    {
        // A ring recording: the tail (subframes 1000..1999, counter 3596..4095, 0..499, clock from 10:00:00) runs on
        // into the head (counter 500..); the tail takes off at 1100 and lands at 1900.
        int Counter(int i) => i < 500 ? 500 + i : i < 1000 ? 1000 + i - 500 : (i - 1000 + 3596) % 4096;
        // Subframes 1000 to 1999 read 10:00:00 onward, while the head of the file carries clocks
        // earlier in the day.
        int Clock(int i) => i < 500 ? 37000 + i : i < 1000 ? 20000 + i : 36000 + i - 1000;
        var cfg = ContainerFixture.WriteCatalogue(Path.Combine(_Folder, "ring.cfg"), W, ["Общие"], ["Common"],
            ContainerFixture.Row(412, 0, "DISC", "N_кадра", "N_subframe", false, "Все", 1, 12, "2"),
            ContainerFixture.Row(115, 0, "DISC", "АЗС", "AZS", false, "Все", 1, 1, "3"),
            ContainerFixture.Row(4, 0, "DISC", "Обжатие", "LG_WOW", false, "Все", 1, 1, "4"),
            ContainerFixture.Row(10, 0, "BIN", "Широта МР", "φ_LSD", false, "Все", 1, 12, "5", "0.001"),
            ContainerFixture.Row(11, 0, "BIN", "Широта СР", "φ_MSD", false, "Все", 1, 12, "6"),
            ContainerFixture.Row(12, 0, "BIN", "Долгота МР", "λ_LSD", false, "Все", 1, 12, "7", "0.001"),
            ContainerFixture.Row(13, 0, "BIN", "Долгота СР", "λ_MSD", false, "Все", 1, 12, "8"),
            ContainerFixture.Row(284, 0, "BIN", "День", "Day", false, "Все", 1, 12, "9"),
            ContainerFixture.Row(829, 0, "BIN", "Месяц", "Month", false, "Все", 1, 12, "10"),
            ContainerFixture.Row(830, 0, "BIN", "Год", "Year", false, "Все", 1, 12, "11"),
            ContainerFixture.Row(280, 0, "BIN", "Часы", "Hours", false, "Все", 1, 12, "12"),
            ContainerFixture.Row(281, 0, "BIN", "Минуты", "Minutes", false, "Все", 1, 12, "13"),
            ContainerFixture.Row(282, 0, "BIN", "Секунды", "Seconds", false, "Все", 1, 12, "14"));
        // Word 3, the АЗС row in this catalogue, is 0 for subframes 1100 to 1899 and 1 elsewhere.
        var dat = ContainerFixture.WriteRecording(Path.Combine(_Folder, "ring.dat"), W, 2000, (i, w) => w switch
        {
            1 => Counter(i),
            3 => i is >= 1100 and < 1900 ? 0 : 1,
            5 => 55, 6 => 7, 7 => 37, 8 => 15, 9 => 6, 10 => 24,
            11 => Clock(i) / 3600, 12 => Clock(i) / 60 % 60, 13 => Clock(i) % 60,
            _ => 0,
        });

        // Exactly one flight is found in the ring recording.
        var flight = Assert.Single(Open((cfg, dat)).EnumFlightsLocations());

        Assert.True(flight.IsInverted);
        // 10:16:40 is 36000 + 1000 s, one second past 36999, the clock of subframe 1999, where the
        // ring wraps.
        Assert.Equal((new DateTime(2024, 6, 15, 10, 0, 0), new DateTime(2024, 6, 15, 10, 16, 40)), (flight.StartTimeUTC, flight.EndTimeUTC));
    }

    [Fact]
    public void UtcClock_CarriesTheMinuteAtSixtySeconds_AndWholeSecondsKeepTheirZeros()
    {
        // the seconds are recorded every other subframe (1, 3, ... 59): 59 at 58 s, the next minute at 60 s
        int Clock(int i) => 36000 + i / 2 * 2 + 1;
        // Hours, minutes and seconds take words 2 to 4, so the seconds word is sampled 3/16 s into
        // each subframe.
        var cfg = ContainerFixture.WriteCatalogue(Path.Combine(_Folder, "clock.cfg"), W, ["Общие"], ["Common"],
            ContainerFixture.Row(280, 0, "BIN", "Часы", "Hours", false, "Все", 1, 12, "2"),
            ContainerFixture.Row(281, 0, "BIN", "Минуты", "Minutes", false, "Все", 1, 12, "3"),
            ContainerFixture.Row(282, 0, "BIN", "Секунды", "Seconds", false, "Все", 1, 12, "4"));
        // Seventy subframes, so the clock passes the minute at subframe 60.
        var dpc = Open((cfg, ContainerFixture.WriteRecording(Path.Combine(_Folder, "clock.dat"), W, 70, (i, w) => w switch
        {
            1 => Clock(i) / 3600, 2 => Clock(i) / 60 % 60, 3 => Clock(i) % 60, _ => 0,
        })));

        // halfway between 59 s and the next registration the clock reads 10:01:00
        Assert.Equal(36060, dpc.GetUTCTime(59 + 3 / 16d), 3);
        // 59.1875 s lies halfway between the seconds samples of subframes 58 and 60, which read
        // 36059 and 36061; the carried minute shows as 10:01:00 and not as 10:00:60.
        Assert.Equal("10:01:00", dpc.GetUTCTimeStr(59 + 3 / 16d));
        // A tiny fraction over a whole second still prints as the zero-padded whole second.
        Assert.Equal("00:00:10", ParametersContainer.GetTimeStr(10.00001));
    }

    [Fact]
    public void FlightAttributes_TransitionAltitudeReadBackUnderACommaCulture()
    {
        var input = Input();
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        try
        {
            // ru-RU writes decimals with a comma, so 1500.5 must still be read back the same.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            Assert.NotNull(new FlightAttributes { BinFilePath = input.Dat, TakeoffTransitionAltitude = 1500.5 }.SaveAttributes());
            // The saved value must come back unchanged under the same culture.
            Assert.Equal(1500.5, FlightAttributes.LoadAttributes(input.Dat).TakeoffTransitionAltitude);
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public async Task Formula_ContainerValueInsideAToken_KeepsTheRestOfTheToken()
    {
        var dpc = Open(Input());
        dpc.Attributes.G = 10;
        // With G = 10 the term 2*DPC.Attributes.G must give 20, so the "2*" in front of the
        // container value has to remain in the formula.
        var p = Add(dpc, new DerivedParameter(1001, ParameterType.Binary, "", "", "")
            { AlgorithmOptions = InterpreterLanguage.CSharp, Algorithm = "Скорость + 2*DPC.Attributes.G" }, "Сумма", "Sum");

        Assert.All(await dpc.CompileAsync(), c => Assert.True(c.Result.Success, string.Join("\n", c.Result.Errors)));
        Assert.True(dpc.ReadParams(p));
        // 20.125 is a speed sample of 50.5, so the sum is 70.5.
        Assert.Equal(50.5 + 20, p[20.125], 3);
    }

    [Fact]
    public void RegistrationSequence_ScalarOperatorKeepsTrailingRepeats()
    {
        var sequence = new RegistrationSequence(2);
        using (var writer = sequence.LoadData(5))
            foreach (var (t, v) in new[] { (0.0, 1.0), (0.5, 3.0), (1.0, 3.0), (1.5, 3.0) })
                writer.Add(t, v);

        // Adds 1 to every value of the sequence.
        var shifted = sequence + 1;

        // The result keeps all four indexes and the end time of 1.5 s, although the last three
        // values are equal.
        Assert.Equal((4, 1.5f), (shifted.IndexesCount, shifted.EndTime));
        // Only changes are stored as registered values: 1 + 1 and 3 + 1.
        Assert.Equal(new[] { 2f, 4f }, shifted.RegistredValues.Select(r => r.Value));
    }
}
