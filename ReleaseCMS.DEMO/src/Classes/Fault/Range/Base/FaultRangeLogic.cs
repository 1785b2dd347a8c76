/*
 * Keeps the rules for ranking a flight's faults against a CAS message and applies them. The rules
 * are ATA chapter dependency tables, groups of chapters that count as equal, practice entries and
 * a time window in seconds. Data is read from an XML file if it exists; otherwise it is built from
 * an Excel workbook plus the practice service and then written to that XML file. GetRangedFaults
 * builds a FaultRange for each candidate fault from six checks (time, ATA match, repeat in other
 * flights, origin ATA, block logic, practice) and keeps the best ranked group. The editor commands
 * open modal windows over this same instance and write changes back to the XML file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;

using ClosedXML.Excel;

using Microsoft.Extensions.DependencyInjection;

using MathCore.Annotations;
using MathCore.ViewModels;
using FendeVel.Utilities;
using FendeVel.Utilities.Commands;
using FendeVel.Utilities.Serializer;
using FendeVel.Utilities.WPF.Notifications;
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Service.Interfaces.Range;
using ReleaseCMS.DEMO.ViewModels.Range;
using ReleaseCMS.DEMO.Views.Range;

namespace ReleaseCMS.DEMO.Classes.Fault.Range.Base
{
    [Serializable]
    public class FaultRangeLogic : ViewModel, IRangeLogic
    {
        #region LogicData

        public ObservableCollection<RangeSimpleAta> SimpleAtaList { get; set; } = new();
        public ObservableCollection<RangeAtaLogic> AtaLogic { get; set; } = new();
        public ObservableCollection<RangePractics> PracticeRange { get; set; } = new();
        /// <summary>
        /// Half-width of the time window in seconds, inclusive: with 30, a fault 30 s from the CAS
        /// is inside and one 31 s away is not.
        /// </summary>
        public int TimePeriod { get; set; } = 30;

        #endregion

        public FaultRangeLogic() : base(true)
        {
            OpenRangeDataBaseEditorCommand = new LambdaCommand(OnOpenRangeDataBaseEditorCommandExecuted);

            OpenPracticsEditWindowCommand = new LambdaCommand(OnOpenPracticsEditWindowCommandExecuted);

            OpenRangeLogicWindowCommand = new LambdaCommand(OnOpenRangeLogicWindowCommandExecuted);

            AddSimpleAtaCommand = new LambdaCommand<string>(OnAddSimpleAtaCommandExecuted, CanAddSimpleAtaCommandExecute);

            DeleteSimpleAtaCommand = new LambdaCommand<RangeSimpleAta>(OnDeleteSimpleAtaCommandExecuted,
                CanDeleteSimpleAtaCommandExecute);
        }

        /// <summary>
        /// Passing true fills the instance from the static file paths; false leaves the empty
        /// collections and the default window of 30.
        /// </summary>
        public FaultRangeLogic(bool init) : this()
        {
            if (!init) return;
            LoadingRangeLogicData(LogicXmlFileName, LogicExcelFileName);
        }

        #region Procedure

        public void LoadingRangeLogicData(string logicXmlFileName, string logicExcelFileName)
        {
            // The XML file wins whenever it exists; the Excel path is used only when it is
            // missing.
            if (File.Exists(logicXmlFileName))
            {
                try
                {
                    XmlSerializer<FaultRangeLogic>.Deserialize(logicXmlFileName, out FaultRangeLogic result);
                    AtaLogic = result.AtaLogic;
                    TimePeriod = result.TimePeriod;
                    SimpleAtaList = result.SimpleAtaList;
                    PracticeRange = result.PracticeRange;
                }
                catch (Exception ex)
                {
                    Notifier.Show($"Error to read file \n{logicXmlFileName}\n{ex.Message}\n{ex}", NotifyType.Error);
                }

                // Returns even after a read error, so a broken XML file never falls back to Excel
                // and the defaults stay in place.
                return;
            }

            if (!File.Exists(logicExcelFileName)) return;
            try
            {
                // Each worksheet of the workbook becomes one chapter's logic table.
                AtaLogic = new(LoadDataFromExcel(logicExcelFileName));
                TimePeriod = 30;
                // Two default chapter groups: chapters 21 and 36, and every chapter from 70
                // through 80.
                SimpleAtaList = new()
                {
                    new()
                    {
                        Name = "21 and 36",
                        SimpleData = RangeSimpleAta.GenerateSimpleSectionFromString(new string[] { "21", "36" })
                    },

                    new()
                    {
                        Name = "From 70 to 80",
                        SimpleData = RangeSimpleAta.GenerateSimpleSectionFromString(new string[]
                            { "70", "71", "72", "73", "74", "75", "76", "77", "78", "79", "80" })
                    }
                };

                var pradctics = App.Services.GetRequiredService<IRangePracticsService>()
                    ?.LoadDataFromExcel(Properties.Settings.Default.Practice_6_lvl_criteriaDataBaseFilePath);

                // A null result from the practice service yields an empty practice list rather
                // than null.
                PracticeRange = pradctics != null ? new(pradctics) : new();

                // Writing the XML here means later loads take the XML branch and no longer read
                // the workbook.
                SaveRangeLogicData(logicXmlFileName);
            }
            catch (Exception ex)
            {
                Notifier.Show($"Error to read file \n{logicExcelFileName}\n{ex.Message}\n{ex}", NotifyType.Error);
            }
        }

        public List<RangeAtaLogic> LoadDataFromExcel(string logicExcelFileName)
        {
            // The workbook is disposed when the method returns, so ToList must run before then.
            using var book = new XLWorkbook(logicExcelFileName);
            return book.Worksheets.Select(static sheet => new RangeAtaLogic(sheet))
                .ToList();
        }

        public void SaveRangeLogicData(string logicXmlFileName)
        {
            try
            {
                XmlSerializer<FaultRangeLogic>.Serialize(logicXmlFileName, this);
            }
            catch (Exception exception)
            {
                Notifier.Show($"Error to save file \n{logicXmlFileName}\n{exception.Message}\n{exception}",
                    NotifyType.Error);
            }
        }

        /// <summary>
        /// Matches faults to the flight by Equals on the header object.
        /// </summary>
        public IEnumerable<FaultComplexInfo> GetCurrentFlightsFaults(IEnumerable<FaultComplexInfo> Faults,
            HeaderInfo Header)
        {
            return Faults.Where(f => Equals(f.Header, Header));
        }

        /// <summary>
        /// Without CurrentFlightFaults, candidates are the faults whose header equals the CAS
        /// header. Each candidate inside the time window is ranked against the whole set. The
        /// result is lazy and is evaluated again on each enumeration.
        /// </summary>
        public IEnumerable<FaultRange> GetRangeInTimePeriodSecond(IEnumerable<FaultComplexInfo> AllFaults, 
            CASComplexInfo Cas,
            IEnumerable<FaultComplexInfo> CurrentFlightFaults = null)
        {
            var faults = AllFaults.ToArray();
            return (CurrentFlightFaults is null ? GetCurrentFlightsFaults(faults, Cas.Header).ToArray() : CurrentFlightFaults.ToArray())
                .Where(fault => Math.Abs((fault.Time - Cas.Time).TotalSeconds) <= TimePeriod)
                .Select(fault => GetFaultRange(faults, Cas, fault));
        }

        /// <summary>
        /// Picks faults by rank tiers. First, current-flight faults outside the time window are
        /// added if a practice entry matches them. Then the in-window faults are added by rank: 5
        /// and above, then 4, then selected 3s, and 2s only if nothing was added before. Example:
        /// in-window ranks {3, 2, 2}, the 3 fails both the ATA triple and the practice test, and no
        /// practice faults were found, so only the 3 is returned. Ranks below 2 are never returned.
        /// </summary>
        public IEnumerable<FaultRange> GetRangedFaults(FaultComplexInfo[] faults, CASComplexInfo cas)
        {
            var result = new List<FaultRange>();
            var current_flight_faults = GetCurrentFlightsFaults(faults, cas.Header).ToArray();
            var fault_ranges = GetRangeInTimePeriodSecond(faults, cas, current_flight_faults).ToList();

            var range_practics = current_flight_faults.Where(f => !fault_ranges.Contains(r => Equals(r.Fault, f))).ToArray()
                .Where(s => IsInBestPractice(s, faults, cas.Title))
                .Select(s => GetFaultRange(faults, cas, s)).ToArray();

            result.AddRange(range_practics);

            // With no fault in the window, only the practice matches can be returned, possibly
            // none.
            if(fault_ranges.Count == 0 ) return result;

            var range_practic_3 = fault_ranges.Where(f => f.Range >= 5).ToArray();
            if (range_practic_3.Length != 0) result.AddRange(range_practic_3);

            var range_4 = fault_ranges.Where(f => f.Range == 4).ToArray();

            if (range_4.Length != 0) result.AddRange(range_4);

            var range_3 = fault_ranges.Where(f => f.Range == 3).ToArray();
            if (range_3.Length != 0)
            {
                // A rank-3 fault counts if it is in time, has an origin ATA match and an actual
                // logic match, or if it matches a practice entry on its own.
                var range_ata = range_3.Where(range => range.Time && range.OriginByAta && range.ActualLogic ||
                    range.IsInBestPractice).ToArray();

                if (range_ata.Length != 0)
                {
                    result.AddRange(range_ata);                    
                }
                else if(result.Count == 0)
                {
                    result.AddRange(range_3);
                }
            }

            if (result.Count > 0) return result;

            var range_2 = fault_ranges.Where(f => f.Range == 2).ToArray();
            if (range_2.Length != 0) result.AddRange(range_2);

            return result;
        }

        /// <summary>
        /// The CAS ATA field may list several chapters separated by commas, e.g. "21, 36". Each of
        /// the three origins is cut at the first '-' ("36-11" gives "36") and matches when it
        /// equals a CAS chapter or shares a group with it.
        /// </summary>
        private bool CheckOriginByAta(FaultComplexInfo CurrentFault, CASComplexInfo Cas)
        {
            if (Cas.ATA.IsNullOrWhiteSpace()) return false;

            var criteria_atas = Cas.ATA.Split(',').Select(r => r.Trim()).ToArray();
            foreach (var cas_ata in criteria_atas)
            {
                if (CurrentFault.Origin1ST is {} origin1st)
                {
                    if (origin1st.ATA?.Split('-')[0] == cas_ata || CheckSimpleAta(SimpleAtaList, origin1st.ATA?.Split('-')[0], cas_ata))
                        return true;
                }

                if (CurrentFault.Origin2ND is { } origin2nd)
                {
                    if (origin2nd.ATA?.Split('-')[0] == cas_ata 
                        || CheckSimpleAta(SimpleAtaList, origin2nd.ATA?.Split('-')[0], cas_ata))
                        return true;
                }

                if (CurrentFault.Origin3RT is { } origin3rt)
                {
                    if (origin3rt.ATA?.Split('-')[0] == cas_ata
                        || CheckSimpleAta(SimpleAtaList, origin3rt.ATA?.Split('-')[0], cas_ata))
                        return true;
                }
            }

            return false;
        }

        private static bool CheckSimpleAta(IEnumerable<RangeSimpleAta> simple, string current, string system)
        {
            // Two chapters of one group count as the same chapter.
            return simple.Any(ata =>
                ata.Values.Contains(current) && ata.Values.Contains(system));
        }

        private static bool CheckSimpleAta(IEnumerable<IEnumerable<string>> simple, string current, string system)
        {
            return simple.Any(el => el.Any(ata => current == ata && system == ata));
        }

        /// <summary>
        /// Compares a fault's chapter with each chapter in the comma-separated CAS list, directly
        /// or through a chapter group. A blank value on either side gives false.
        /// </summary>
        private bool CheckAtaEquals(string FaultAta, string CASAta)
        {
            if (FaultAta.IsNullOrWhiteSpace() || CASAta.IsNullOrWhiteSpace()) return false;
            return CASAta
                .Split(',').Select(r => r.Trim()).ToArray().Select(ata => FaultAta == ata || CheckSimpleAta(SimpleAtaList, FaultAta, ata))
                .Any(static result => result);
        }

        #region Check

        /// <summary>
        /// The fault chapter is the FIMCode part before the first '-' ("21-51-00" gives "21"), or
        /// an empty string without a FIMCode, which fails the ATA match. The six flags go to
        /// FaultRange, which derives the rank used by GetRangedFaults.
        /// </summary>
        private FaultRange GetFaultRange([NotNull] IEnumerable<FaultComplexInfo> AllFault, [NotNull] CASComplexInfo Cas, [NotNull] FaultComplexInfo CurrentFault)
        {
            var fault_ata = (CurrentFault.Fault.MS?.FIMCode is null ? new[] { string.Empty } : CurrentFault.Fault.MS.FIMCode.Split('-'))[0];
            // Reuses the array when the caller already passed one, so the sequence is not copied
            // again for each check.
            var faults = AllFault as FaultComplexInfo[] ?? AllFault.ToArray();

            var IsActualLogic = CheckAtaEquals(fault_ata, Cas.ATA);
            var IsOtherFlightHasThisFault = FaultComplexInfo.ContainsThisFaultInOtherFlyghts(CurrentFault, faults);
            var IsOriginByAta = CheckOriginByAta(CurrentFault, Cas);
            var HasLogic = CheckLogic(CurrentFault, faults, fault_ata);
            var IsInBestPractice = this.IsInBestPractice(CurrentFault, faults, Cas.Title);
            var IsInTimePeriod = Math.Abs((CurrentFault.Time - Cas.Time).TotalSeconds) <= TimePeriod;

            var result = new FaultRange(CurrentFault,
                IsInTimePeriod, 
                IsActualLogic, 
                IsOtherFlightHasThisFault, 
                IsOriginByAta, 
                HasLogic,
                IsInBestPractice);

            return result;
        }

        /// <summary>
        /// Practices are chosen by CAS text, ignoring case. Then their cause fault id must equal
        /// the current fault id and their cause system name must equal the upper-cased MS name. A
        /// matching entry with no secondary fault is enough; otherwise one of its secondary fault
        /// id and system name pairs must appear among AllFaults.
        /// </summary>
        public bool IsInBestPractice(FaultComplexInfo CurrentFault, IEnumerable<FaultComplexInfo> AllFaults, string Message)
        {
            var my_practics = PracticeRange.Where(p => p.CAS.ToUpper() == Message.ToUpper()).ToArray();
            if (my_practics.Length == 0) return false;

            var cur_fault_id = CurrentFault.Fault.FaultID;
            var cur_fault_sys_name = CurrentFault.Fault.MSName.ToUpper();

            var practices = my_practics.Where(p => p.CauseFaultId is { } id
                && id == cur_fault_id
                && p.CauseSystemName == cur_fault_sys_name).ToArray();

            if (practices.Length == 0) return false;

            return practices.Contains(p => !p.SecondaryFaultId.HasValue) ||
                practices.Any(practice => AllFaults.Contains( f => f.Fault.FaultID == practice.SecondaryFaultId
                && f.Fault.MSName == practice.SecondarySystemName));
        }

        /// <summary>
        /// Returns true when the fault's chapter table has a block listing this fault whose
        /// dependencies are met by related faults. Related faults share the flight start and end
        /// times, have a different id, and have a flight phase no more than one step away.
        /// </summary>
        public bool CheckLogic(FaultComplexInfo CurrentFault, IEnumerable<FaultComplexInfo> AllFaults, string ata)
        {
            var current_flight_faults_hash =
                new HashSet<int>(AllFaults.Where(GetFaultComparerFor(CurrentFault)).Select(f => f.Fault.FaultID));
            // With no related faults, no dependency can be met, so the block tables are not
            // searched.
            if (current_flight_faults_hash.Count == 0) return false;

            // Takes the first table whose chapter name equals the fault chapter; a fault without a
            // chapter table has no logic.
            var ata_logic = AtaLogic.FirstOrDefault(l => l.AtaName == ata);
            if (ata_logic is null) return false;
            var blocks = ata_logic.RangeLogics.Where(l => l.FaultList.Contains(CurrentFault.Fault.FaultID));
            // Dependency blocks are looked up across all chapters by block name, so a block named
            // in another chapter's sheet (or any of several blocks of one name) can satisfy it.
            var all_blocks = AtaLogic.SelectMany(l => l.RangeLogics).ToLookup(b => b.BlockName);

            return blocks.Any(block =>
            {
                // A block whose only dependency is itself needs no other fault. Example: block "A"
                // with dependencies ["A"] matches at once.
                if (block.Dependences.Count == 1 && block.Dependences[0] == block.BlockName) return true;

                // Any single satisfied dependency is enough. Example: block "A" depends on ["A",
                // "B"], block B lists id 101, and a fault 101 in phase 3 exists for a current
                // fault in phase 4, so the result is true.
                foreach (var required_block in block.Dependences.Where(b => b != block.BlockName))
                {
                    if (all_blocks[required_block].Any(b => b.FaultList.Any(current_flight_faults_hash.Contains))) return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Captures the reference fault's values once so the returned predicate does not reread
        /// them for every fault it tests. A fault without a header yields null instead of a
        /// predicate.
        /// </summary>
        private static Func<FaultComplexInfo, bool> GetFaultComparerFor(FaultComplexInfo Fault)
        {
            if (Fault.Header is null) return null;
            var start_time = Fault.Header.StartTime;
            var end_time = Fault.Header.EndTime;
            var fault_id = Fault.Fault.FaultID;
            var flight_phase = (int)Fault.Fault.FlightPhase;

            return current =>
            {
                var header = current.Header;
                if (header is null) return false;
                var fault = current.Fault;
                var result = fault_id != fault.FaultID 
                    && start_time == header.StartTime 
                    && end_time == header.EndTime 
                    && Math.Abs(flight_phase - (int)fault.FlightPhase) <= 1;
                return result;
            };
        }

        #endregion
        #endregion

        #region File Path

        /// <summary>
        /// Read from application settings once, when the type is first used, and excluded from the
        /// serialized data.
        /// </summary>
        [XmlIgnore] public static string LogicXmlFileName = Properties.Settings.Default.RangeLogicDataFile;
        [XmlIgnore] public static string LogicExcelFileName = Properties.Settings.Default.RangeLogicDatabaseFilePath;

        #endregion


        #region Commands

        #region AddSimpleAtaCommand

        public ICommand AddSimpleAtaCommand { get; }

        /// <summary>
        /// Executable for null, since a default name is then generated, or for a non-blank name
        /// that differs from every existing group name after trimming and ignoring case; " 21 AND
        /// 36 " is refused while "21 and 36" exists.
        /// </summary>
        private bool CanAddSimpleAtaCommandExecute(string name) => CheckSimpleAtaNameForDublicate(name);
        private void OnAddSimpleAtaCommandExecuted(string name)
        {
            // With two groups present, the default name is "New simple ata list 2".
            name ??= $"New simple ata list {SimpleAtaList.Count}";
            SimpleAtaList.Add(new() { Name = name });
            // Raised explicitly so bindings to the list property refresh.
            OnPropertyChanged(nameof(SimpleAtaList));
        }

        private bool CheckSimpleAtaNameForDublicate(string name) =>
            name is null || !string.IsNullOrWhiteSpace(name) && !SimpleAtaList.Contains(a => a.Name.Trim().ToUpper() == name.Trim().ToUpper());

        #endregion

        #region DeleteSimpleAtaCommand

        public ICommand DeleteSimpleAtaCommand { get; }

        private bool CanDeleteSimpleAtaCommandExecute(RangeSimpleAta simple) => simple != null;
        private void OnDeleteSimpleAtaCommandExecuted(RangeSimpleAta simple)
        {
            if (simple == null) return;
            SimpleAtaList.Remove(simple);
            OnPropertyChanged(nameof(SimpleAtaList));
        }

        #endregion
        #region  OpenRangeDataBaseEditorCommand

        public ICommand OpenRangeDataBaseEditorCommand { get; }

        private void OnOpenRangeDataBaseEditorCommandExecuted()
        {
            try
            {
                // The editor binds directly to this instance, so its edits apply at once; the data
                // is saved after the dialog closes, whatever the dialog result.
                var dialog = new RangeDataBaseView { DataContext = this };
                dialog.ShowDialog();
                SaveRangeLogicData(LogicXmlFileName);
            }
            catch (Exception exception)
            {
                Notifier.Show(exception);
            }
        }

        #endregion
        #region OpenPracticsEditWindowCommand

        public ICommand OpenPracticsEditWindowCommand { get; }

        /// <summary>
        /// The view model is built after Task.Yield so the progress notice can appear first. The
        /// handler then returns to the UI dispatcher before opening the window. The practice list
        /// is replaced and saved only when the window returns true.
        /// </summary>
        private async void OnOpenPracticsEditWindowCommandExecuted()
        {
            try
            {
                RangePracticsViewModel practics_model = null;
                var practics = PracticeRange;

                using (Notifier.ShowProgressBar(Properties.Resources.Saved))
                {
                    try
                    {
                        await Task.Yield();
                        practics_model = new RangePracticsViewModel(practics);
                    }
                    catch (Exception exception)
                    {
                        Notifier.Show(exception);
                    }
                }

                // A failure while building the view model has already been reported, so nothing
                // opens.
                if (practics_model == null) return;

                await System.Windows.Application.Current.Dispatcher;

                if (practics_model.OpenPracticDataWindow() is not true) return;

                PracticeRange = practics_model.Practics;

                using (var progress = Notifier.ShowProgressBar(Properties.Resources.Saved))
                {
                    try
                    {
                        await Task.Yield();

                        progress.Report((default, Properties.Resources.Saving_data, Properties.Resources.Practicians, false));

                        SaveRangeLogicData(LogicXmlFileName);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation during saving is shown as a warning for five seconds
                        // instead of an error.
                        Notifier.Show("Operation was cancelled", NotifyType.Warning, "Сancellation", TimeSpan.FromSeconds(5));
                    }
                }
            }
            catch (Exception exception)
            {
                Notifier.Show(exception);
            }
        }
        #endregion
        #region OpenRangeLogicWindowCommand

        public ICommand OpenRangeLogicWindowCommand { get; }

        /// <summary>
        /// The window edits a view model built from the chapter tables. When it closes, whatever
        /// the result, the tables are replaced by its elements sorted by chapter name. Nothing is
        /// saved here.
        /// </summary>
        private void OnOpenRangeLogicWindowCommandExecuted()
        {
            var model = new RangeLogicViewModel(AtaLogic);
            var dialog = new LogicDataBaseWindow { DataContext = model };
            dialog.ShowDialog();

            AtaLogic = new(model.Elements.OrderBy(e => e.AtaName)); ;
        }
        #endregion
    } 
    #endregion

}
