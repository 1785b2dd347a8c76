/*
 * Holds a list of CAS records and a filtered copy shown to the user, rebuilding the copy when the
 * filter settings change. The data constructor wires the commands and subscribes to the settings'
 * PropertyChanged. When filtering is enabled, each change runs FilterAsync on the thread pool.
 * FilterAsync stamps itself with an incremented version number and drops its result if a newer run
 * has started, so only the latest search publishes FiltredCAS. The commands open the settings
 * dialog, a window bound to this list, and a detail window for one record.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MathCore.WPF.ViewModels;
using ReleaseCMS.DEMO.Classes;
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using FendeVel.Utilities.Commands;
using FendeVel.Utilities.Finder;

namespace ReleaseCMS.DEMO.ViewModels.CAS;

public class CasViewModel : ViewModel
{
    private IEnumerable<CASComplexInfo> _CAS = [];
    private ObservableCollection<CASComplexInfo> _FiltredCAS = new();
    private string _Title;
    private CasFilterSettings _FilterSetting;
    private bool _ShowSpiner;
    /// <summary>
    /// Bumped by each filter run; a run whose stamp no longer matches this value is stale and
    /// abandons its work.
    /// </summary>
    private int _FilterVersion;

    public CasViewModel() : base(true) { }

    public CasViewModel(IEnumerable<CASComplexInfo> cas, string title) : base(true)
    {
        CAS = cas;
        // The filtered view starts as a full copy of the source.
        FiltredCAS = new(CAS);
        FilterSetting = new(true);
        Title = title;

        ClearFindRowCommand = new LambdaCommand(OnClearFindRowCommandExecute);
        OpenFilterSettingWindow = new LambdaCommand(OnOpenFilterSettingWindowExecute);
        OpenCasFaultsWindow = new LambdaCommand(OnOpenCasFaultsWindowExecute);
        OpenCasRangeWindow = new LambdaCommand<CASComplexInfo>(OnOpenCasRangeWindowExecute);
        // Subscribed after FilterSetting is assigned, so later setting changes trigger a refilter.
        FilterSetting.PropertyChanged += OnFindRowOnChangedEvent;
    }

    #region P R O P E R T I E S            

    public string Title { get => _Title; set => Set(ref _Title, value); }

    public IEnumerable<CASComplexInfo> CAS { get => _CAS; set => Set(ref _CAS, value); }

    public ObservableCollection<CASComplexInfo> FiltredCAS { get => _FiltredCAS; set => Set(ref _FiltredCAS, value); }

    public CasFilterSettings FilterSetting { get => _FilterSetting; set => Set(ref _FilterSetting, value); }

    public bool ShowSpiner { get => _ShowSpiner; set => Set(ref _ShowSpiner, value); }

    #endregion

    #region C O M M A N D S            

    /// <summary>Команда Открыть окно фильтрации и поиска</summary>
    public ICommand OpenFilterSettingWindow { get; }

    private void OnOpenFilterSettingWindowExecute()
    {
        var filter_setting_window = new Views.CAS.CasFilterSettingWindow() { DataContext = FilterSetting };
        filter_setting_window.ShowDialog();
        // Settings are saved after the modal dialog closes, whether or not anything changed.
        FilterSetting.Save();
    }

    public ICommand OpenCasFaultsWindow { get; }

    private void OnOpenCasFaultsWindowExecute()
    {
        // When the title check reports an existing window, no second window is opened.
        if (WindowCheck.ExistWindowInAppByTitle(Title, true)) return;

        // The new window binds to this view model, so it shows the same filtered list and
        // settings.
        var win = new Views.CAS.CasFilterWindow { DataContext = this };
        win.Show();
    }

    #region F I L T E R & F I N D   R O W

    public ICommand ClearFindRowCommand { get; }

    private void OnClearFindRowCommandExecute()
    {
        // An empty search string makes FilterAsync republish the whole source list.
        FilterSetting.FindString = string.Empty;
    }

    #endregion

    /// <summary>Команда Открыть окно со значениями отклоняющихся параметров</summary>
    public ICommand OpenCasRangeWindow { get; }

    private void OnOpenCasRangeWindowExecute(CASComplexInfo? cas)
    {
        // A null parameter is ignored.
        if (cas is null) return;
        var param_win = new Views.CAS.CasRangeView { DataContext = cas };
        param_win.Show();
    }

    #endregion

    private async void OnFindRowOnChangedEvent(object? Sender, System.ComponentModel.PropertyChangedEventArgs PropertyChangedEventArgs)
    {
        // Changes are ignored while filtering is disabled. Otherwise the handler yields first,
        // then runs the filter on a thread-pool thread.
        if (!FilterSetting.EnableFilter) return;

        await TaskEx.YieldAsync();
        await Task.Run(FilterAsync).ConfigureAwait(false);
    }

    private async Task FilterAsync()
    {
        // Each run takes a new version. If runs 1 and 2 overlap, run 1 reads 2 at its next check
        // and returns without publishing.
        var version = Interlocked.Increment(ref _FilterVersion);
        await TaskEx.YieldAsync();
        if (version != Volatile.Read(ref _FilterVersion)) return;
        ShowSpiner = true;
        // With no search text, the full source list is republished without scanning.
        if (FilterSetting.FindString.IsNullOrWhiteSpace())
        {
            if (version != Volatile.Read(ref _FilterVersion)) return;
            FiltredCAS = new ObservableCollection<CASComplexInfo>(CAS);
            ShowSpiner = false;
            return;
        }
        {
            var filtred_CAS_list = new List<CASComplexInfo>();

            foreach (var cas in CAS)
            {
                // Yields between items so a long scan gives other work a chance to run.
                await TaskEx.YieldAsync();

                // Criteria are tried in a fixed order, and a record is added at most once: the
                // first enabled field that matches adds it, and the remaining fields are skipped.
                if (FilterSetting.FindInLeg && FilterSetting.FindString.FindString(cas.HeaderID.ToString()))
                {
                    filtred_CAS_list.Add(cas);
                    continue;
                }
                // Dates are matched in yyyy-MM-dd form against the lowercased search text; times
                // are matched in HH:mm:ss form.
                if (FilterSetting.FindInFaultDate && cas.Time.ToShortDateString().IsNotNullOrWhiteSpace() && FilterSetting.FindString.ToLower().FindString(cas.Time.ToString("yyyy-MM-dd")))
                {
                    filtred_CAS_list.Add(cas);
                    continue;
                }
                if (FilterSetting.FindInFaultTime && cas.Time.TimeOfDay.ToString().IsNotNullOrWhiteSpace() && FilterSetting.FindString.FindString(cas.Time.ToString("HH:mm:ss")))
                {
                    filtred_CAS_list.Add(cas);
                    continue;
                }
                // Text fields bring both sides to the same case before matching; destination uses
                // lower case and the others use upper case.
                if (FilterSetting.FindInFlightNo && cas.Header.FlightNo.IsNotNullOrWhiteSpace() && FilterSetting.FindString.ToUpper().FindString(cas.Header.FlightNo.ToUpper()))
                    filtred_CAS_list.Add(cas);
                else if (FilterSetting.FindInDeparture && cas.Header.Departure.IsNotNullOrWhiteSpace() && FilterSetting.FindString.ToUpper().FindString(cas.Header.Departure.ToUpper()))
                    filtred_CAS_list.Add(cas);
                else if (FilterSetting.FindInDestination && cas.Header.Destination.IsNotNullOrWhiteSpace() && FilterSetting.FindString.ToLower().FindString(cas.Header.Destination.ToLower()))
                    filtred_CAS_list.Add(cas);
                else if (FilterSetting.FindInATACode && cas.ATA.IsNotNullOrWhiteSpace() && FilterSetting.FindString.ToUpper().FindString(cas.ATA.ToUpper()))
                    filtred_CAS_list.Add(cas);
                else if (FilterSetting.FindInRange && FilterSetting.FindString.FindString(cas.RangeMaxLevel.ToString()))
                    filtred_CAS_list.Add(cas);
                else if (FilterSetting.FindInTroubleShutingText && cas.Title.IsNotNullOrWhiteSpace() && FilterSetting.FindString.ToUpper().FindString(cas.Title.ToUpper()))
                    filtred_CAS_list.Add(cas);
                else if (FilterSetting.FindInFlightPhase && FilterSetting.FindString.ToUpper().FindString(cas.FlightPhase.ToString().ToUpper()))
                    filtred_CAS_list.Add(cas);
            }

            // Checked again after the scan so that a run overtaken by a newer one never overwrites
            // the newer result.
            if (version != Volatile.Read(ref _FilterVersion)) return;
            // A search with no matches publishes an empty collection rather than keeping the
            // previous result.
            if (filtred_CAS_list.Count == 0)
                FiltredCAS = new ObservableCollection<CASComplexInfo>();
            else
                FiltredCAS = new ObservableCollection<CASComplexInfo>(filtred_CAS_list);
            ShowSpiner = false;
        }
    }
}
