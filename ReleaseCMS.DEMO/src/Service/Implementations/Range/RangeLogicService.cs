/*
 * Holds the data used to rank faults against a CAS message, and does the ranking. Loading tries a
 * cached XML file first. Only when that file is absent does it build the same data from an Excel
 * workbook and a practice criteria workbook, then save it as XML. GetRangedFaults narrows faults
 * to the CAS flight and time window and builds a FaultRange per candidate through GetFaultRange,
 * whose flags come from the ATA, origin, logic-block and best-practice checks. It then keeps only
 * the highest ranks. Every check reads this instance's AtaLogic, SimpleAtaList, TimePeriod and
 * PracticeRange, so these must be loaded before ranking.
 */
using System.IO;
using System.Collections.ObjectModel;
using System.Data;
using System.Xml.Serialization;

using ClosedXML.Excel;

using MathCore.Annotations;

using Microsoft.Extensions.DependencyInjection;

using ReleaseCMS.DEMO.Classes;
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Classes.Fault;
using ReleaseCMS.DEMO.Classes.Fault.Range;
using ReleaseCMS.DEMO.Classes.Fault.Range.Base;
using ReleaseCMS.DEMO.Properties;
using ReleaseCMS.DEMO.Service.Interfaces.Range;

using FendeVel.Utilities.Serializer;
using FendeVel.Utilities.WPF.Notifications;

namespace ReleaseCMS.DEMO.Service.Implementations.Range;

[Serializable]
public class RangeLogicService : IRangeLogic
{
    #region Static

    /// <summary>
    /// Both paths are read from application settings, and the bool constructor passes them to
    /// LoadingRangeLogicData.
    /// </summary>
    [XmlIgnore]
    public static string LogicXmlFileName = Settings.Default.RangeLogicDataFile;

    [XmlIgnore]
    public static string LogicExcelFileName = Settings.Default.RangeLogicDatabaseFilePath;

    #endregion

    /// <summary>
    /// Null until loading sets it. Until then the ATA and origin checks rely on exact chapter
    /// matches only.
    /// </summary>
    private ObservableCollection<RangeSimpleAta>? _SimpleAtaList;

    public ObservableCollection<RangeSimpleAta>? SimpleAtaList
    {
        get => _SimpleAtaList;
        set => _SimpleAtaList = value;
    }

    /// <summary>
    /// Holds one entry per Excel worksheet, and CheckLogic looks an entry up by AtaName.
    /// </summary>
    private ObservableCollection<RangeAtaLogic> _AtaLogic = new();

    public ObservableCollection<RangeAtaLogic> AtaLogic
    {
        get => _AtaLogic;
        set => _AtaLogic = value;
    }

    /// <summary>
    /// Half-width of the time window in seconds. With 30, a CAS at 10:00:00 keeps faults whose time
    /// of day lies between 09:59:30 and 10:00:30.
    /// </summary>
    private int _TimePeriod = 30;

    public int TimePeriod
    {
        get => _TimePeriod;
        set => _TimePeriod = value;
    }

    /// <summary>
    /// Best-practice rows, matched by CAS text and cause fault in IsInBestPractice.
    /// </summary>
    private ObservableCollection<RangePractics> _PracticeRange = new();

    public ObservableCollection<RangePractics> PracticeRange
    {
        get => _PracticeRange;
        set => _PracticeRange = value;
    }

    /// <summary>
    /// Leaves all data at its defaults without touching any file; the bool overload chains here.
    /// </summary>
    public RangeLogicService() { }

    public RangeLogicService(bool init) : this()
    {
        // With false the instance stays as empty as with the parameterless constructor.
        if (!init) return;

        LoadingRangeLogicData(LogicXmlFileName, LogicExcelFileName);
    }

    #region Загрузка данных

    /// <summary>Загрузака данных</summary>
    /// <param name="logicXmlFileName">Имя файла xml</param>
    /// <param name="logicExcelFileName">Имя файла excel</param>
    /// <remarks>Если обе загрузки выполняются успешно, то создается xml</remarks>
    public void LoadingRangeLogicData(string logicXmlFileName, string logicExcelFileName)
    {
        #region Загрузка файла XML

        // An existing XML file wins, and the workbook is read only when the XML file is absent.
        if (File.Exists(logicXmlFileName))
        {
            try
            {
                // The four properties are copied one by one from the deserialized instance onto
                // this one.
                XmlSerializer<RangeLogicService>.Deserialize(logicXmlFileName, out var logic);
                AtaLogic = logic.AtaLogic;
                TimePeriod = logic.TimePeriod;
                SimpleAtaList = logic.SimpleAtaList;
                PracticeRange = logic.PracticeRange;
            }
            catch(Exception xml_ex)
            {
                Notifier.Show($"Error to read file \n{logicXmlFileName}\n{xml_ex.Message}\n{xml_ex}", NotifyType.Error);
            }
            // Returns even when reading failed, so a broken XML file leaves the previous values in
            // place and is not rebuilt from Excel.
            return;
        }

        #endregion

        #region Загрузка файла EXCEL

        // When neither file exists, nothing is loaded and the defaults stay.
        if (!File.Exists(logicExcelFileName)) return;

        try
        {
            AtaLogic = new(LoadDataFromExcel(logicExcelFileName));

            // Resets the window to 30 seconds, because the workbook supplies no value for it.
            TimePeriod = 30;

            // Two built-in chapter groups: chapters 21 and 36 match each other, and so do any two
            // chapters from 70 to 80.
            SimpleAtaList = new()
            {
                new()
                {
                    Name = "21 and 36",
                    SimpleData = RangeSimpleAta.GenerateSimpleSectionFromString(
                        new[] { "21", "36" })
                },
                new()
                {
                    Name = "From 70 to 80",
                    SimpleData = RangeSimpleAta.GenerateSimpleSectionFromString(
                        new[] { "70", "71", "72", "73", "74", "75", "76", "77", "78", "79", "80" })
                }
            };

            var PracticeCriteriaDataBaseFile = Settings.Default.Practice_6_lvl_criteriaDataBaseFilePath;
            // The practice workbook is read through the service taken from the application
            // container, and a null result leaves an empty list.
            var service = App.Services.GetRequiredService<IRangePracticsService>();
            var practics = service?.LoadDataFromExcel(PracticeCriteriaDataBaseFile);
            PracticeRange = practics != null ? new(practics) : new();

            // Written only after every step above has succeeded, so the next load takes the XML
            // path.
            SaveRangeLogicData(logicXmlFileName);
        }
        catch (Exception ex)
        {
            Notifier.Show($"Error to read file \n{logicExcelFileName}\n{ex.Message}\n{ex}", NotifyType.Error);
        }

        #endregion
    }

    public List<RangeAtaLogic> LoadDataFromExcel(string logicExcelFileName)
    {
        using var wb = new XLWorkbook(logicExcelFileName);
        // ToList runs before the using declaration disposes the workbook, so every sheet is read
        // while the workbook is still open. Each worksheet becomes one RangeAtaLogic, in workbook
        // order.
        return wb.Worksheets.Select(sheet => new RangeAtaLogic(sheet)).ToList();
    }

    public void SaveRangeLogicData(string logicXmlFileName)
    {
        try
        {
            // Serializes this whole instance. A failure is shown to the user and not rethrown.
            XmlSerializer<RangeLogicService>.Serialize(logicXmlFileName, this);
        }
        catch (Exception ex)
        {
            Notifier.Show($"Error to save file \n{logicXmlFileName}\n{ex.Message}\n{ex}", NotifyType.Error);
        }
    }

    #endregion

    public IEnumerable<FaultComplexInfo> GetCurrentFlightsFaults(
        IEnumerable<FaultComplexInfo> Faults,
        HeaderInfo Header)
    {
        // Uses static object.Equals, so a fault matches when its header equals the given one, and
        // two null headers also match.
        return Faults.Where(f => Equals(f.Header, Header));
    }

    public IEnumerable<FaultRange> GetRangeInTimePeriodSecond(
        IEnumerable<FaultComplexInfo> AllFaults,
        CASComplexInfo Cas,
        IEnumerable<FaultComplexInfo>? CurrentFlightFaults = null)
    {
        // Materialized once so that every GetFaultRange call gets the same array, which it then
        // uses without copying.
        var faults = AllFaults.ToArray();
        // Candidates are the given current-flight faults, or else the faults whose header equals
        // the CAS header. The result is lazy, so each FaultRange is built only when enumerated.
        return (CurrentFlightFaults is null
                   ? GetCurrentFlightsFaults(faults, Cas.Header).ToArray()
                   : CurrentFlightFaults.ToArray())
              .Where(
                   fault => Math.Abs(fault.Time.TimeOfDay.TotalSeconds - Cas.Time.TimeOfDay.TotalSeconds) <= TimePeriod)
              .Select(fault => GetFaultRange(faults, Cas, fault));
    }

    /// <summary>
    /// Example: ranks 5, 2 and a fully flagged 3 give the 5 and the flagged 3, and the 2 is
    /// dropped. Two unflagged 3s and a 2 give both 3s. Only when no rank above 2 and no
    /// best-practice match exists is a 2 returned. An in-window range below rank 2 is never
    /// returned.
    /// </summary>
    public IEnumerable<FaultRange> GetRangedFaults(FaultComplexInfo[] faults, CASComplexInfo cas)
    {
        var max_ranges = new List<FaultRange>();

        var current_flight_faults = GetCurrentFlightsFaults(faults, cas.Header).ToArray();

        var fault_ranges = GetRangeInTimePeriodSecond(
           faults,
           cas,
           current_flight_faults)
              .ToList();

        // Same-flight faults outside the time window can still enter the result when they match a
        // best practice for the CAS title.
        var is_in_practise_ranges = current_flight_faults
                                   .Where(f => !fault_ranges.Contains(r => Equals(r.Fault, f)))
                                        .ToArray()
                                   .Where(s => IsInBestPractice(s, faults, cas.Title))
                                   .Select(s => GetFaultRange(faults, cas, s))
                                   .ToArray();

        max_ranges.AddRange(is_in_practise_ranges);

        // When no fault lies in the window, only the best-practice matches are returned.
        if (fault_ranges.Count == 0) return max_ranges;

        // 5 диапазон
        var range_5 = fault_ranges.Where(f => f.Range >= 5)
                                 .ToArray();
        // Ranks 5 and above, and rank 4, are always kept.
        if (range_5.Length != 0) max_ranges.AddRange(range_5);

        // 4
        var range_4 = fault_ranges.Where(f => f.Range is 4)
                                   .ToArray();

        if (range_4.Length != 0) max_ranges.AddRange(range_4);

        // 3
        var range_3 = fault_ranges.Where(f => f.Range == 3)
                                 .ToArray();

        if (range_3.Length != 0)
        {
            // && binds tighter than ||, so a rank-3 range is full when Time, OriginByAta and
            // ActualLogic are all true, or when IsInBestPractice alone is true.
            var range_3_fulled = range_3.Where(
                                             range => range.Time is true
                                                   && range.OriginByAta is true
                                                   && range.ActualLogic is true
                                                   || range.IsInBestPractice is true)
                                       .ToArray();
            if (range_3_fulled.Length != 0)
            {
                max_ranges.AddRange(range_3_fulled);
            }
            else if (max_ranges.Count == 0)
            {
                // Unflagged rank-3 ranges are taken only when nothing at all has been collected,
                // best-practice matches included.
                max_ranges.AddRange(range_3);
            }
        }

        // Rank 2 serves only as a fallback when no higher rank or best-practice match was found.
        if (max_ranges.Count > 0) return max_ranges;

        // 2
        var range_2 = fault_ranges.Where(f => f.Range == 2)
                                 .ToArray();
        if (range_2.Length != 0)
            max_ranges.AddRange(range_2);

        return max_ranges;
    }

    private bool CheckOriginByAta(FaultComplexInfo CurrentFault, CASComplexInfo Cas)
    {
        // An empty CAS ATA matches nothing.
        if (Cas.ATA.IsNullOrWhiteSpace()) return false;

        // The CAS ATA may list several chapters separated by commas, such as "21, 36". Each one is
        // trimmed and tried in turn.
        var cas_atas = Cas
                      .ATA.Split(',')
                      .Select(r => r.Trim())
                      .ToArray();

        bool result;
        foreach (var sys in cas_atas)
        {
            // Each origin ATA is cut at its first hyphen, so "21-31" is compared as "21". It
            // matches a CAS chapter directly or through a shared group, so with the built-in
            // groups an origin in 21 matches a CAS on 36. The first, second and third origins are
            // tried in that order, and any match returns true.
            result = CurrentFault.Origin1ST is not null
                  && (CurrentFault.Origin1ST.ATA?.Split('-')[0] == sys
                   || CheckSimpleAta(SimpleAtaList, CurrentFault.Origin1ST.ATA?.Split('-')[0], sys));
            if (result) return true;

            result = CurrentFault.Origin2ND is not null
                  && (CurrentFault.Origin2ND.ATA?.Split('-')[0] == sys
                   || CheckSimpleAta(SimpleAtaList, CurrentFault.Origin2ND.ATA?.Split('-')[0], sys));
            if (result) return true;

            result = CurrentFault.Origin3RT is not null
                  && (CurrentFault.Origin3RT.ATA?.Split('-')[0] == sys
                   || CheckSimpleAta(SimpleAtaList, CurrentFault.Origin3RT.ATA?.Split('-')[0], sys));

            if (result) return true;
        }

        return false;
    }

    /// <summary>
    /// A pair counts as matching when both codes appear in the same listed group, so this list
    /// links different chapters of one group. A missing list matches nothing.
    /// </summary>
    private static bool CheckSimpleAta(IEnumerable<RangeSimpleAta> simple, string? current, string system)
        => simple?.Any(
            ata => ata.Values.Any(v => current == v) && ata.Values.Any(v => system == v)) is true;

    /// <summary>
    /// Both codes must equal the same element, so this overload matches only when the two codes are
    /// equal and that code appears in some group.
    /// </summary>
    private static bool CheckSimpleAta(IEnumerable<IEnumerable<string>> simple, string? current, string system)
        => simple.Any(
            el => el.Any(
                ata => current == ata && system == ata));

    private bool CheckAtaEquals(string FaultAta, string CASAta)
    {
        // Uses the same comma-separated comparison as CheckOriginByAta, but against the chapter
        // taken from the fault itself.
        if (FaultAta.IsNullOrWhiteSpace() || CASAta.IsNullOrWhiteSpace()) return false;

        return CASAta.Split(',')
                    .Select(r => r.Trim())
                    .ToArray()
                    .Select(
                         ata => FaultAta == ata
                             || CheckSimpleAta(SimpleAtaList, FaultAta, ata))
                    .Any(result => result);
    }

    private FaultRange GetFaultRange([NotNull] IEnumerable<FaultComplexInfo> AllFault, [NotNull] CASComplexInfo Cas, [NotNull] FaultComplexInfo CurrentFault)
    {
        // The fault chapter is the FIM code up to its first hyphen. When the code is missing, an
        // empty string is used and the ATA check returns false.
        var ata = CurrentFault
                 .Fault.MS?.FIMCode?.Split('-')[0]
               ?? new[] { string.Empty }[0];
        // Reuses the array when the caller passed one, so no second copy is made.
        var all_faults = AllFault as FaultComplexInfo[] ?? AllFault.ToArray();

        bool      fault_time        = CheckAtaEquals(ata, Cas.ATA);
        bool      is_alone          = FaultComplexInfo.ContainsThisFaultInOtherFlyghts(CurrentFault, all_faults);
        bool      origin_by_ata     = CheckOriginByAta(CurrentFault, Cas);
        bool      actual_logic      = CheckLogic(CurrentFault, all_faults, ata);
        bool      is_in_practise    = IsInBestPractice(CurrentFault, all_faults, Cas.Title);
        // Recomputed here rather than taken from the caller, so best-practice matches found
        // outside the window get false for this flag.
        var is_in_time_period = Math.Abs(
                                     CurrentFault.Time.TimeOfDay.TotalSeconds
                                   - Cas.Time.TimeOfDay.TotalSeconds)
                                <= TimePeriod;
        return new(
            CurrentFault,
            is_in_time_period,
            fault_time,
            is_alone,
            origin_by_ata,
            actual_logic,
            is_in_practise);
    }

    public bool IsInBestPractice(FaultComplexInfo CurrentFault, IEnumerable<FaultComplexInfo> AllFaults, string Message)
    {
        // Keeps the practice rows whose CAS text equals the message, ignoring case through ToUpper
        // on both sides.
        var data = PracticeRange
                  .Where(p => p.CAS.ToUpper() == Message.ToUpper())
                  .ToArray();

        if (data.Length == 0) return false;

        var cur_fault_id       = CurrentFault.Fault.FaultID;
        // Only the fault's name is uppercased, so a row matches only when its CauseSystemName is
        // stored in upper case. Rows without a CauseFaultId never match.
        var cur_fault_sys_name = CurrentFault.Fault.MSName.ToUpper();

        var actual_prc = data
                        .Where(
                             p => p.CauseFaultId.HasValue
                               && p.CauseFaultId == cur_fault_id
                               && p.CauseSystemName == cur_fault_sys_name)
                        .ToArray();

        if (actual_prc.Length == 0) return false;

        // A matching row with no secondary fault is enough. Otherwise some fault among those
        // given, on any flight, must carry the secondary fault ID and exactly the secondary system
        // name.
        return actual_prc.Contains(p => !p.SecondaryFaultId.HasValue)
            || actual_prc.Any(
                 practice => AllFaults.Contains(
                     f => f.Fault.FaultID == practice.SecondaryFaultId
                       && f.Fault.MSName == practice.SecondarySystemName));
    }

    public bool CheckLogic(FaultComplexInfo CurrentFault, IEnumerable<FaultComplexInfo> AllFaults, string ata)
    {
        var callback = GetFaultComparerFor(CurrentFault);
        // A fault without a header gets no comparer and fails this check.
        if (callback is null) return false;

        // Collects the IDs of other faults from the same flight and a neighbouring phase. With
        // none, the check fails before any block is examined, even for a block that depends only
        // on itself.
        var current_flight_faults_hash = new HashSet<int>(
            from fault 
            in AllFaults.Where(callback) 
            select fault.Fault.FaultID);

        if (current_flight_faults_hash.Count == 0) return false;

        var atalog = AtaLogic.FirstOrDefault(l => l.AtaName == ata);
        // The fault's chapter selects the ATA entry, and an unknown chapter fails.
        if (atalog is null) return false;

        var blocks_with_fault   = atalog.RangeLogics.Where(l => l.FaultList.Contains(CurrentFault.Fault.FaultID));
        // Block names are resolved across every ATA entry of BSTO.RangeLogic.AtaLogic.
        // ToDictionary throws if two blocks share a name.
        var atalogic_rangeblock = BSTO.RangeLogic.AtaLogic.SelectMany(l => l.RangeLogics).ToDictionary(b => b.BlockName);

        var result = blocks_with_fault
                    .Any(
                         block =>
                         {
                             // A block whose only dependence is itself is satisfied by the fault
                             // alone.
                             if (block.Dependences.Count == 1
                              && block.Dependences[0] == block.BlockName)
                             {
                                 return true;
                             }

                             foreach (var dependences in block.Dependences.Where(b => b != block.BlockName))
                             {
                                 // Dependences that name no known block are skipped.
                                 if (!atalogic_rangeblock.TryGetValue(
                                         dependences,
                                         out var dependence_block)) continue;

                                 // Example: block A depends on A and B, block B lists faults 101
                                 // and 102, and fault 102 occurred in the same flight one phase
                                 // away, so the check is true.
                                 if (dependence_block.FaultList.Any(current_flight_faults_hash.Contains))
                                     return true;
                             }

                             return false;
                         });
        return result;
    }

    private static Func<FaultComplexInfo, bool>? GetFaultComparerFor(FaultComplexInfo Fault)
    {
        // Without a header there is no flight to compare, so the caller gets null.
        if (Fault.Header is null) return null;

        var start_time = Fault.Header.StartTime;
        var end_time   = Fault.Header.EndTime;
        var fault_id   = Fault.Fault.FaultID;
        var flight_phase = (int)Fault.Fault.FlightPhase;

        // Matches a fault with a different ID whose header has the same start and end times and
        // whose flight phase, as an integer, differs by at most one. Phase 3 matches 2, 3 and 4
        // but not 5. Candidates without a header never match.
        return current =>
        {
            if (current.Header is not { } current_header) return false;
            var current_fault = current.Fault;
            return fault_id != current_fault.FaultID
                && start_time == current_header.StartTime
                && end_time == current_header.EndTime
                && Math.Abs(flight_phase - (int)current_fault.FlightPhase) <= 1;
        };
    }
}
