using System.Text;

using ACARS.Service;
using ACARS.Service.Entities;

using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Properties;

namespace ReleaseCMS.Tests;

/// <summary>Inputs of the program's (004) tests made through its own code.</summary>
internal static class ProgramFixture
{
    private static readonly Lazy<Task<ReleaseCMS.DEMO.BSTO>> __Started = new(async () =>
    {
        var bsto = ReleaseCMS.DEMO.BSTO.Model;
        bsto.SetFIMs(Settings.Default.ListOfFailuresFilePath);
        await bsto.LoadCAS2ATAAsync(Settings.Default.CasAtaDatabaseFilePath);
        return bsto;
    });

    /// <summary>
    /// The model as the main window starts it (systems configuration, FIM list, CAS-to-ATA map), once
    /// for all tests: they run in parallel and share it.
    /// </summary>
    public static Task<ReleaseCMS.DEMO.BSTO> StartedModel => __Started.Value;

    /// <summary>
    /// A dump of two CFR messages, read and made into the ACARS screen's rows with the shipped systems
    /// configuration, FIM list and CAS-to-ATA map: faults 112 of HYD CENTRAL, 255 of an unknown
    /// system 0x1999 and 7 of CPCS; alerts CAS000123 (HYD 1 LO PRESS) and CAS000456 (CABIN ALT).
    /// </summary>
    public static async Task<(string Dump, AcarsMessage[] Messages, FaultComplexInfo[] Faults, CASComplexInfo[] Cas)> ReadAcarsDump()
    {
        var bsto = await StartedModel;
        var dump = Path.Combine(ContainerFixture.NewFolder(), "acars.txt");
        static string Message(string Body) => $"\x02QU ANY\r\nFI SU1234/RA-89001\r\nDT DDL MOW 011223 M01\r\n{Body}\r\n\x03";
        File.WriteAllBytes(dump, Encoding.Latin1.GetBytes(
            Message("CFR01122310304506#CAS0001230070112800FF1999") + Message("CFR01122312300505#CAS00045600071021")));
        var messages = (await new AcarsReaderService().ReadAcarsData(dump)).ToArray();
        return (dump, messages,
            messages.MapAcarsFault().Select(f => new FaultComplexInfo(f, bsto.MsBase)).ToArray(),
            messages.MapAcarsCas().Select(c => new CASComplexInfo(bsto.CAS2ATA, c)).ToArray());
    }
}
