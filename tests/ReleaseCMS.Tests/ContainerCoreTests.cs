/*
 * Tests FendeVel.ContainerCore's ParametersContainer and Arinc717Parameter on a catalogue and a
 * recording that each test writes into its own folder, which Dispose deletes. Word builds every
 * raw word of the recording, and Expected gives the (time, value) pairs that decoding must return
 * for those words. AssertDecoded checks values read into a parameter, and AssertEnumerated checks
 * values enumerated straight from the file. The tests cover loading .cfg and .xml catalogues,
 * attaching and validating data files, finding a matching catalogue, sign, bit-field and BCD
 * decoding, superframes and recordings with extra words per subframe.
 */
using FendeVel.ContainerCore;

namespace ReleaseCMS.Tests;

/// <summary>FendeVel.ContainerCore's catalogues, recordings and decoding on a small catalogue and recording written by the tests</summary>
public sealed class ContainerCoreTests : IDisposable
{
    /// <summary>
    /// Words per subframe; the expected times put word w of subframe i at i + w / 16 seconds.
    /// </summary>
    private const int W = 16;
    /// <summary>
    /// One subframe per second, so MaxSeconds is asserted to equal this count; 100 subframes make
    /// 25 frames of four.
    /// </summary>
    private const int Subframes = 100;

    /// <summary>
    /// Each test instance gets a new folder, and Dispose removes it with everything in it.
    /// </summary>
    private readonly string _Folder = ContainerFixture.NewFolder();

    public void Dispose() => Directory.Delete(_Folder, true);

    /// <summary>
    /// Catalogue word numbers are 1-based while Word's w and the parameters' Words are 0-based, so
    /// "3" is w = 2. When WithCounter is false, the null row is dropped by OfType.
    /// </summary>
    private string Catalogue(string Name = "test.cfg", bool WithCounter = true) => ContainerFixture.WriteCatalogue(
        Path.Combine(_Folder, Name), W, ["Общие", "Навигация"], ["Common", "Navigation"],
        new[]
        {
            WithCounter ? ContainerFixture.Row(412, 0, "DISC", "N_кадра", "N_subframe", false, "1", 1, 12, "2") : null,
            ContainerFixture.Row(1, 0, "BIN", "Высота", "Altitude", false, "Все", 1, 12, "3", "0.5", "м"),
            ContainerFixture.Row(2, 1, "BIN", "Крен", "Roll", true, "Все", 1, 12, "4", "0.1", "град"),
            ContainerFixture.Row(3, 1, "BCD", "Код", "Code", false, "2", 1, 12, "5"),
            ContainerFixture.Row(4, 0, "DISC", "Флаг", "Flag", false, "Все", 3, 2, "6"),
            ContainerFixture.Row(5, 1, "BIN", "Курс", "Heading", false, "Все", 1, 12, "7,15"),
            ContainerFixture.Row(6, 1, "BIN", "Сверх", "Super", false, "1", 1, 12, "9(1)"),
        }.OfType<string>().ToArray());

    /// <summary>Word w of subframe i: the frame counter, then the raw words of parameters 1..6</summary>
    private static int Word(int i, int w) => w switch
    {
        1 => i / 4,
        2 => 10 * i,
        3 => i - 50,
        4 => (i * 7 % 1000 / 100 << 8) | (i * 7 % 100 / 10 << 4) | (i * 7 % 10),
        5 => 0x800 | (i % 4) << 2 | 0b11,
        6 or 14 => 100 + i,
        8 => 300 + i,
        _ => 0,
    };

    /// <summary>What the recording holds for a parameter: (time, engineering value)</summary>
    private static IEnumerable<(double Time, double Value)> Expected(int Id) => Enumerable.Range(0, Subframes).SelectMany<int, (double, double)>(i => Id switch
    {
        412 when i % 4 == 0 => [(i + 1 / 16d, i / 4d)],
        1 => [(i + 2 / 16d, 5d * i)],
        2 => [(i + 3 / 16d, (i - 50) * 0.1)],
        3 when i % 4 == 1 => [(i + 4 / 16d, i * 7 % 1000)],
        4 => [(i + 5 / 16d, i % 4)],
        5 => [(i + 6 / 16d, 100d + i), (i + 14 / 16d, 100d + i)],
        6 when i == 0 => [(i + 8 / 16d, 300d)],
        _ => Array.Empty<(double, double)>(),
    });

    /// <summary>
    /// Word supplies each raw word. For example, Code's w = 4 in subframe 13 is 7 × 13 = 91 as BCD
    /// nibbles 0x091, and Flag's w = 5 in subframe 2 is 0x800 | 0b1000 | 0b11, whose bits 3..4 hold
    /// 2.
    /// </summary>
    private string Recording(string Name = "rec.dat", ushort[] RoseWords = null) =>
        ContainerFixture.WriteRecording(Path.Combine(_Folder, Name), W, Subframes, Word, RoseWords);

    /// <summary>
    /// Checks values that ReadParams stored. The parameter's indexer by time must match each
    /// expected pair to 4 decimal places; for example, Roll at 3.1875 (subframe 3, word 3) is (3 -
    /// 50) × 0.1 = -4.7.
    /// </summary>
    private static void AssertDecoded(Parameter p)
    {
        // The parameter's English name is the failure message, so the parameter that was not read
        // can be identified.
        Assert.True(p.WasAlreadyRead, p.NameEng);
        foreach (var (t, v) in Expected(p.ID)) Assert.Equal(v, p[t], 4);
    }

    /// <summary>
    /// Compares count, order and exact float values of every sample enumerated from the file with
    /// Expected, after narrowing both to float.
    /// </summary>
    private static void AssertEnumerated(ParametersContainer dpc, int Id) =>
        Assert.Equal(Expected(Id).Select(e => ((float)e.Time, (float)e.Value)),
            dpc.EnumValuesAll((Arinc717Parameter)dpc[Id]).Select(r => (r.Time, r.Value)));

    [Fact]
    public async Task LoadContainer_ReadsCfgAndXmlCatalogues()
    {
        // The .cfg catalogue is loaded and serialized to .xml, so both formats can be checked
        // against the same contents.
        var cfg = Catalogue();
        var from_cfg = ParametersContainer.LoadContainer(cfg);
        Assert.True(from_cfg.Serialize(Path.Combine(_Folder, "test.xml")));

        // Checks sync and async loading of both formats with identical assertions.
        foreach (var dpc in new[]
                 {
                     from_cfg, await ParametersContainer.LoadContainerAsync(cfg),
                     ParametersContainer.LoadContainer(Path.Combine(_Folder, "test.xml")),
                     await ParametersContainer.LoadContainerAsync(Path.Combine(_Folder, "test.xml")),
                 })
        {
            Assert.Equal(W, dpc.WordsInSubframe);
            // Common holds the counter, Altitude and Flag (group 0); Navigation holds Roll, Code,
            // Heading and Super (group 1).
            Assert.Equal([("Общие", "Common", 3), ("Навигация", "Navigation", 4)], dpc.Groups.Select(g => (g.NameRus, g.NameEng, g.Parameters.Count)));
            // Parameters keep the row order of the catalogue.
            Assert.Equal([412, 1, 2, 3, 4, 5, 6], dpc.Parameters.Select(p => p.ID));

            // Names are found with their capitals, Russian and English alike.
            var roll = Assert.IsType<Arinc717Parameter>(dpc["Roll"]);
            Assert.Same(roll, dpc["Крен"]);
            Assert.True(dpc.TryGetParameterRus("Крен", out var p) && p == roll);
            Assert.Equal(("Крен", "Roll", "град", 1), (roll.NameRus, roll.NameEng, roll.PhUnit, roll.GroupID));
            // Roll is read signed from the 12 bits 1..12 at resolution 0.1.
            Assert.Equal((ParameterType.Binary, true, 1, 12, 0.1), (roll.Type, roll.Signed, roll.LSB, roll.MSB, roll.Resolution));

            var code = (Arinc717Parameter)dpc["Code"];
            Assert.Equal((ParameterType.BCD, 0.25), (code.Type, code.Frequency));
            // Subframe "2" marks the second of four, so Code has frequency 0.25.
            Assert.Equal([false, true, false, false], code.Subframes);
            var flag = (Arinc717Parameter)dpc["Flag"];
            // MSB is LSB + bits - 1: 3 + 2 - 1 = 4.
            Assert.Equal((ParameterType.Discrete, 3, 4), (flag.Type, flag.LSB, flag.MSB));
            var heading = (Arinc717Parameter)dpc["Heading"];
            // "7,15" becomes 0-based words 6 and 14, two samples per subframe.
            Assert.Equal((6, 14, 2d), (heading.Words[0], heading.Words[1], heading.Frequency));
            var super = (Arinc717Parameter)dpc["Super"];
            // "9(1)" is word 8 in superframe 1; the test expects frequency 1/64.
            Assert.Equal((8, 1, 1 / 64d), (super.Words.Single(), super.SuperFrame, super.Frequency));
        }
    }

    [Fact]
    public void RemovingAParameterOrAGroupNotInTheList_KeepsTheOthersFoundAndGrouped()
    {
        var dpc = ParametersContainer.LoadContainer(Catalogue());

        // Removes Roll (ID 2), which sits between Altitude and Code.
        Assert.True(dpc.RemoveParameter(dpc["Roll"]));
        // the parameters after it moved up the list and are still found by ID
        Assert.Equal([3, 4, 5, 6], new[] { 3, 4, 5, 6 }.Select(id => dpc[id].ID));

        // A group that was never added is not removed, and no parameter's GroupID changes: 412, 1,
        // 3, 4, 5 and 6 keep 0, 0, 1, 0, 1 and 1.
        Assert.False(dpc.RemoveGroup(new ParameterGroup()));
        Assert.Equal([0, 0, 1, 0, 1, 1], dpc.Parameters.Select(p => p.GroupID));
    }

    [Fact]
    public async Task DataFile_AttachesChecksAndFindsItsCatalogue()
    {
        var cfg = Catalogue();
        var dat = Recording();
        // A catalogue whose frame counter sits in another word: its counter does not count frames here.
        var other = ContainerFixture.WriteCatalogue(Path.Combine(_Folder, "other.cfg"), W, ["Общие"], ["Common"],
            ContainerFixture.Row(412, 0, "DISC", "N_кадра", "N_subframe", false, "1", 1, 12, "3"));

        var dpc = ParametersContainer.LoadContainer(cfg);
        // Attaching the file gives MaxSeconds from its subframe count, and both validity checks
        // pass.
        Assert.True(dpc.LoadDataFile(dat));
        Assert.Equal(Subframes, dpc.MaxSeconds);
        Assert.True(dpc.CheckFileValidity());
        Assert.True(await dpc.CheckFileValidityAsync());

        var loaded = await ParametersContainer.LoadAsync(cfg, dat);
        Assert.Equal((dat, Subframes), (loaded.DataFile.FullName, loaded.MaxSeconds));
        Assert.True(await ParametersContainer.LoadContainer(cfg).LoadDataFileAsync(dat));

        // Candidates are tried in the given order: the missing file and the catalogue whose
        // counter is in another word give no match, so cfg's container comes back.
        var found = await ParametersContainer.FindConfigurationAsync(dat, Path.Combine(_Folder, "missing.cfg"), other, cfg);
        Assert.Equal(cfg, found?.DatabaseFilePath);
    }

    [Fact]
    public async Task ReadParams_DecodesWhatTheRecordingHolds()
    {
        var dat = Recording();
        var dpc = ParametersContainer.LoadContainer(Catalogue());
        dpc.LoadDataFile(dat);

        // Read from the file without reading the parameter first, at a time inside a subframe.
        var code = (Arinc717Parameter)dpc["Code"];
        // No Code sample lies at or after 10.5 before subframe 13, so the value is from 13 + 4/16
        // = 13.25 with 7 × 13 = 91.
        Assert.Equal((13.25f, 91f), (dpc.GetParameterValue(code, 10.5).Time, dpc.GetParameterValue(code, 10.5).Value));
        foreach (var id in new[] { 412, 1, 2, 3, 4, 5 }) AssertEnumerated(dpc, id);
        // Flag's values cycle as i % 4, and 0 returns in fifth place, so values seen earlier are
        // not dropped.
        Assert.Equal([0f, 1f, 2f, 3f, 0f], dpc.EnumValuesDistinct((Arinc717Parameter)dpc["Flag"]).Take(5).Select(r => r.Value));

        // Reads each parameter into its own store, sync and async, before checking every one
        // except the counter.
        Assert.True(dpc.ReadParams(dpc["Altitude"], dpc["Roll"], dpc["Code"]));
        Assert.True(await dpc.ReadParamsAsync(dpc["Flag"], dpc["Heading"], dpc["Super"]));
        foreach (var p in dpc.Parameters.Where(p => p.ID != 412)) AssertDecoded(p);
    }

    /// <summary>
    /// Worked cases: 0b11_1110_11 shifted past LSB 3 is 0b111110, which is -2 as a 6-bit signed
    /// number; 0x423 from bit 5 for 8 bits is 0x42, or BCD 42.
    /// </summary>
    [Theory]
    [InlineData("BIN", true, 1, 12, 0xFFF, 0.1, -0.1)]       // sign bit 12 set: two's complement
    [InlineData("BIN", true, 1, 12, 0x800, 1, -2048)]
    [InlineData("BIN", true, 1, 12, 0x7FF, 1, 2047)]
    [InlineData("BIN", true, 3, 6, 0b11_1110_11, 1, -2)]     // 6-bit field at bits 3..8 holding -2
    [InlineData("BIN", false, 3, 6, 0xF00 | 0b01_0100_11, 2, 40)] // bits outside the field ignored
    [InlineData("BCD", false, 1, 12, 0x987, 0.1, 98.7)]
    [InlineData("BCD", false, 5, 8, 0x423, 1, 42)]            // BCD digits of the field only
    public void Decoding_SignBitFieldAndBcd(string Type, bool Signed, int Lsb, int Bits, int Raw, double Resolution, double Value)
    {
        // Resolution is written with the invariant culture so the catalogue row reads "0.1"
        // whatever the test machine's culture.
        var p = new Arinc717Parameter(ContainerFixture.Row(1, 0, Type, "П", "P", Signed, "Все", Lsb, Bits, "2", Resolution.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        Assert.Equal(Value, p.GetValueFromDataWord((ushort)Raw), 6);
    }

    [Fact]
    public void Superframe_ParameterTakenOnlyInItsSuperframe()
    {
        var dat = Recording();
        var dpc = ParametersContainer.LoadContainer(Catalogue());
        dpc.LoadDataFile(dat);
        // Super's word 8 is the w = 8 entry of Word, 300 + i.
        var super = (Arinc717Parameter)dpc["Super"];
        // Word 9 holds 300 + i in every subframe 1; only frame 0 (counter 0 = SuperFrame 1 - 1) is Super's.
        Assert.Equal((0.5f, 300f), (dpc.GetParameterValue(super, 0).Time, dpc.GetParameterValue(super, 0).Value));
        // Subframe 0 holds Super's only sample, so a time after it gives NaN.
        Assert.True(float.IsNaN(dpc.GetParameterValue(super, 1).Value));
        AssertEnumerated(dpc, 6);
        Assert.True(dpc.ReadParams(super));
        Assert.Equal([(0.5f, 300f)], super.Values.RegistredValues.Select(r => (r.Time, r.Value)));

        // A catalogue without the counter reads its parameters; no frame selects a superframe parameter.
        var no_counter = ParametersContainer.LoadContainer(Catalogue("nocounter.cfg", WithCounter: false));
        // Without a counter, Altitude still decodes fully while Super gets no values.
        no_counter.LoadDataFile(dat);
        Assert.True(no_counter.ReadParams(no_counter.Parameters.ToArray()));
        AssertDecoded(no_counter["Altitude"]);
        Assert.Empty(no_counter["Super"].Values.RegistredValues);
    }

    [Fact]
    public void RoseRecording_IsReadLikeAPlainOne()
    {
        // Two extra words (high byte 0x40/0x41) stand before every subframe of a Rose recording.
        var dpc = ParametersContainer.LoadContainer(Catalogue());
        // The two values are the extra words added before each subframe.
        Assert.True(dpc.LoadDataFile(Recording("rose.dat", [0x4012, 0x4134])));
        Assert.Equal(Subframes, dpc.MaxSeconds);
        Assert.True(dpc.CheckFileValidity(10));
        // At time 9 the next Code sample is subframe 9's: 9.25 with 7 × 9 = 63, the same as in a
        // plain recording.
        Assert.Equal((9.25f, 63f), (dpc.GetParameterValue((Arinc717Parameter)dpc["Code"], 9).Time, dpc.GetParameterValue((Arinc717Parameter)dpc["Code"], 9).Value));
        AssertEnumerated(dpc, 2);
        Assert.True(dpc.ReadParams(dpc.Parameters.ToArray()));
        foreach (var p in dpc.Parameters.Where(p => p.ID != 412)) AssertDecoded(p);
    }

    [Fact]
    public async Task InvalidFile_IsRejected()
    {
        var cfg = Catalogue();
        var noise = new Random(5);
        var bad = ContainerFixture.WriteRecording(Path.Combine(_Folder, "bad.dat"), W, Subframes, (_, _) => noise.Next());
        // Sync words replaced by noise: no subframe follows another in order.
        var bytes = File.ReadAllBytes(bad);
        // i × W × 2 is the byte offset of subframe i (16 two-byte words each); the byte after it
        // is overwritten in every subframe.
        for (var i = 0; i < Subframes; i++) bytes[i * W * 2 + 1] = 0x70;
        File.WriteAllBytes(bad, bytes);

        var dpc = ParametersContainer.LoadContainer(cfg);
        // Attaching succeeds; only the validity checks and the catalogue search reject the noisy
        // file.
        Assert.True(dpc.LoadDataFile(bad));
        Assert.False(dpc.CheckFileValidity());
        Assert.False(await dpc.CheckFileValidityAsync());
        Assert.Null(await ParametersContainer.FindConfigurationAsync(bad, cfg));

        // A missing file gives false, while an unsupported extension throws.
        Assert.False(dpc.LoadDataFile(Path.Combine(_Folder, "missing.dat")));
        File.Copy(bad, Path.Combine(_Folder, "bad.txt"));
        Assert.Throws<NotSupportedException>(() => dpc.LoadDataFile(Path.Combine(_Folder, "bad.txt")));
    }

    [Fact]
    public void ReadParams_KeepsEverySampleOfAParameterInTwoAdjacentSubframes()
    {
        var cfg = ContainerFixture.WriteCatalogue(Path.Combine(_Folder, "pair.cfg"), W, ["Общие"], ["Common"],
            ContainerFixture.Row(412, 0, "DISC", "N_кадра", "N_subframe", false, "1", 1, 12, "2"),
            ContainerFixture.Row(7, 0, "BIN", "Пара", "Pair", false, "12", 1, 12, "3"));
        var dpc = ParametersContainer.LoadContainer(cfg);
        dpc.LoadDataFile(Recording());

        // Subframe "12" marks the first and second subframes of each frame, and every sample from
        // both must be kept in order.
        Assert.True(dpc.ReadParams(dpc["Pair"]));
        // word 3 holds 10 i; subframes 1 and 2 are those with i % 4 of 0 and 1
        Assert.Equal(Enumerable.Range(0, Subframes).Where(i => i % 4 < 2).Select(i => 10f * i), dpc["Pair"].Values.RegistredValues.Select(r => r.Value));
    }

    [Fact]
    public void WordsColumn_WithAnUnreadableEntry_ReadsTheOthers()
    {
        var cfg = ContainerFixture.WriteCatalogue(Path.Combine(_Folder, "comma.cfg"), W, ["Общие"], ["Common"],
            ContainerFixture.Row(412, 0, "DISC", "N_кадра", "N_subframe", false, "1", 1, 12, "2"),
            ContainerFixture.Row(1, 0, "BIN", "Высота", "Altitude", false, "Все", 1, 12, "3,", "0.5", "м"));
        var dpc = ParametersContainer.LoadContainer(cfg);
        dpc.LoadDataFile(Recording());

        // The catalogue's trailing comma in "3," must not stop Altitude being read from word 3.
        Assert.True(dpc.ReadParams(dpc["Altitude"]));
        AssertDecoded(dpc["Altitude"]);
    }
}
