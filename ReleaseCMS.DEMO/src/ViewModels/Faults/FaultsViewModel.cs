/*
 * A view model that shows a list of fault records, narrows it by a search string and opens related
 * windows. The full set lives in Faults, and the list the view binds to is FiltredFaults. Any
 * property change on FilterSetting starts a background filter pass, but only while EnableFilter is
 * on. A version counter makes sure only the newest pass publishes its result and clears the
 * spinner. Commands open the settings dialog, the filter window and a per-fault task view, and
 * clear the search string, which itself starts a new pass.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using MathCore.WPF.ViewModels;

using ReleaseCMS.DEMO.Classes;
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Views.Fault;

using FendeVel.Utilities.Commands;
using FendeVel.Utilities.Finder;

using static ReleaseCMS.DEMO.Classes.WindowCheck;

namespace ReleaseCMS.DEMO.ViewModels.Faults;

public class FaultsViewModel : ViewModel
{
    private string _Title;
    public string Title { get => _Title; set => Set(ref _Title, value); }

    private bool _ShowSpiner;
    public bool ShowSpiner { get => _ShowSpiner; set => Set(ref _ShowSpiner, value); }

    /// <summary>
    /// Starts as an empty array rather than null, so enumerating it before the data constructor
    /// runs yields nothing.
    /// </summary>
    private IEnumerable<FaultComplexInfo> _Faults = Array.Empty<FaultComplexInfo>();
    public IEnumerable<FaultComplexInfo> Faults { get => _Faults; set => Set(ref _Faults, value); }

    private ObservableCollection<FaultComplexInfo> _FiltredFaults = new ObservableCollection<FaultComplexInfo>();
    public ObservableCollection<FaultComplexInfo> FiltredFaults { get => _FiltredFaults; set => Set(ref _FiltredFaults, value); }

    /// <summary>
    /// Counts filter passes. It is incremented with Interlocked at the start of each pass and read
    /// with Volatile at the end, so a pass can tell whether a newer one has started since.
    /// </summary>
    private int _FilterVersion;

    private FaultFilterSettings _FilterSetting;
    public FaultFilterSettings FilterSetting { get => _FilterSetting; set => Set(ref _FilterSetting, value); }

    /// <summary>
    /// Leaves the commands and FilterSetting unset and subscribes to nothing; only the other
    /// constructor wires them.
    /// </summary>
    public FaultsViewModel() : base(true) { }

    public FaultsViewModel(IEnumerable<FaultComplexInfo> faults, string title) : base(true)
    {
        Faults = faults;
        Title = title;
        // The view starts with a copy of every fault, so the list is unfiltered until the first
        // setting change.
        FiltredFaults = new ObservableCollection<FaultComplexInfo>(Faults);
        FilterSetting = new FaultFilterSettings(true);

        ClearFindRowCommand = new LambdaCommand(OnClearFindRowCommandExecute);
        OpenFilterSettingWindow = new LambdaCommand(OnOpenFilterSettingWindowExecute);
        OpenFilterFaultsWindow = new LambdaCommand(OnOpenFilterFaultsWindowExecute);
        OpenFaultTaskWindow = new LambdaCommand<FaultComplexInfo>(OnOpenFaultTaskWindowExecute);

        // Subscribed after FilterSetting is created. Every property change on the settings,
        // including FindString, re-runs the filter.
        FilterSetting.PropertyChanged += OnFindRowOnChangedEvent;
    }

    #region OpenFilterSettingWindow

    public ICommand OpenFilterSettingWindow { get; }

    private void OnOpenFilterSettingWindowExecute()
    {
        // ShowDialog blocks until the settings window closes, so Save runs only after the user is
        // done editing.
        new FaultFilterSettingWindow { DataContext = FilterSetting }.ShowDialog();
        FilterSetting.Save();
    }

    #endregion

    #region OpenFilterFaultsWindow

    public ICommand OpenFilterFaultsWindow { get; }

    private void OnOpenFilterFaultsWindowExecute()
    {
        // Returns without opening anything when WindowCheck reports a window with this Title.
        // Otherwise it opens a non-modal filter window bound to this same view model.
        if (ExistWindowInAppByTitle(Title, true)) return;

        new FaultFilterWindow { DataContext = this }.Show();
    }

    #endregion

    #region ClearFindRowCommand

    public ICommand ClearFindRowCommand { get; }

    /// <summary>
    /// Setting the string fires PropertyChanged, so with the filter enabled this restores the full
    /// list through the whitespace branch of the filter.
    /// </summary>
    private void OnClearFindRowCommandExecute() => FilterSetting.FindString = string.Empty;

    #endregion

    #region OpenFaultTaskWindow

    public ICommand OpenFaultTaskWindow { get; }

    private void OnOpenFaultTaskWindowExecute(FaultComplexInfo fault)
    {
        // The command parameter can be null, for example when no row is selected, and then no view
        // opens.
        if (fault is null) return;
        new FaultTasksView { DataContext = fault }.Show();
    }

    #endregion

    private async void OnFindRowOnChangedEvent(object Sender, System.ComponentModel.PropertyChangedEventArgs PropertyChangedEventArgs)
    {
        // With filtering disabled, setting changes leave FiltredFaults as it was.
        if (!FilterSetting.EnableFilter) return;

        await TaskEx.YieldAsync();

        await Task
           .Run(async () =>
           {
               // Each pass gets its own number. If pass 1 gets 1 and a keystroke then starts pass
               // 2 with 2, pass 1 reads 2 at the end and discards its result.
               var version = Interlocked.Increment(ref _FilterVersion);
               // Set from the pool thread. A pass that is overtaken returns without clearing the
               // flag and leaves that to the newest pass.
               ShowSpiner = true;
               // A null, empty or whitespace search shows every fault again instead of scanning.
               if (FilterSetting.FindString.IsNullOrWhiteSpace())
               {
                   await TaskEx.YieldAsync();
                   if (version != Volatile.Read(ref _FilterVersion)) return;
                   FiltredFaults = new ObservableCollection<FaultComplexInfo>(Faults);
                   ShowSpiner = false;
                   return;
               }

               // Each field check ends in continue when it matches, so an item is added at most
               // once, on its first matching field.
               var buff = new List<FaultComplexInfo>();
               foreach (var item in Faults)
               {
                   await TaskEx.YieldAsync();
                   // The header ID's text is compared against the upper-cased search string.
                   if (FilterSetting.FindInLeg)
                       if (Regular.FindString(FilterSetting.FindString.ToUpper(), item.Fault.HeaderID.ToString()))
                       {
                           buff.Add(item);
                           continue;
                       }

                   // The date is matched in four-digit year, month and day form, joined by
                   // hyphens.
                   if (FilterSetting.FindInFaultDate)
                       if (item.Fault.Time.ToShortDateString().IsNotNullOrWhiteSpace())
                           if (Regular.FindString(FilterSetting.FindString.ToUpper(), item.Fault.Time.ToString("yyyy-MM-dd")))
                           {
                               buff.Add(item);
                               continue;
                           }

                   // Times are matched as 24-hour HH:mm:ss text, against the search string as
                   // typed, not upper-cased. For example, 9:05 PM becomes 21:05:00.
                   if (FilterSetting.FindInFaultTime)
                       if (item.Fault.Time.TimeOfDay.ToString().IsNotNullOrWhiteSpace())
                           if (Regular.FindString(FilterSetting.FindString, item.Fault.Time.ToString("HH:mm:ss")))
                           {
                               buff.Add(item);
                               continue;
                           }

                   // The flight number and the search string are both upper-cased before the call,
                   // so letter case plays no part.
                   if (FilterSetting.FindInFlightNo && item.Header.FlightNo.IsNotNullOrWhiteSpace() && Regular.FindString(FilterSetting.FindString.ToUpper(), item.Header.FlightNo.ToUpper()))
                   {
                       buff.Add(item);
                       continue;
                   }

                   // Start and end times use the same HH:mm:ss form and the un-cased search string
                   // as the fault time.
                   if (FilterSetting.FindInStartTime)
                       if (item.Header.StartTime.TimeOfDay.ToString().IsNotNullOrWhiteSpace())
                           if (Regular.FindString(FilterSetting.FindString, item.Header.StartTime.ToString("HH:mm:ss")))
                           {
                               buff.Add(item);
                               continue;
                           }

                   if (FilterSetting.FindInEndTime)
                       if (item.Header.EndTime.TimeOfDay.ToString().IsNotNullOrWhiteSpace())
                           if (Regular.FindString(FilterSetting.FindString, item.Header.EndTime.ToString("HH:mm:ss")))
                           {
                               buff.Add(item);
                               continue;
                           }

                   if (FilterSetting.FindInDeparture && item.Header.Departure.IsNotNullOrWhiteSpace() && Regular.FindString(FilterSetting.FindString.ToUpper(), item.Header.Departure.ToUpper()))
                   {
                       buff.Add(item);
                       continue;
                   }

                   if (FilterSetting.FindInDestination && item.Header.Destination.IsNotNullOrWhiteSpace() && Regular.FindString(FilterSetting.FindString.ToUpper(), item.Header.Destination.ToUpper()))
                   {
                       buff.Add(item);
                       continue;
                   }

                   if (FilterSetting.FindInMSName && item.Fault.MSName.IsNotNullOrWhiteSpace() && Regular.FindString(FilterSetting.FindString.ToUpper(), item.Fault.MSName.ToUpper()))
                   {
                       buff.Add(item);
                       continue;
                   }

                   // The ATA search reads FIMCode from MS. Items whose MS is null are skipped for
                   // this field.
                   if (FilterSetting.FindInATACode && item.Fault.MS != null && item.Fault.MS.FIMCode.IsNotNullOrWhiteSpace() && Regular.FindString(FilterSetting.FindString.ToUpper(), item.Fault.MS.FIMCode.ToUpper()))
                   {
                       buff.Add(item);
                       continue;
                   }

                   if (FilterSetting.FindInFaultID)
                       if (Regular.FindString(FilterSetting.FindString.ToUpper(), item.Fault.FaultID.ToString()))
                       {
                           buff.Add(item);
                           continue;
                       }

                   if (FilterSetting.FindInTroubleShutingText && item.Fault.TroubleShutingText.IsNotNullOrWhiteSpace() && Regular.FindString(FilterSetting.FindString.ToUpper(), item.Fault.TroubleShutingText.ToUpper()))
                   {
                       buff.Add(item);
                       continue;
                   }

                   // The state is matched through its ToString text, upper-cased on both sides.
                   if (FilterSetting.FindInFaultState)
                       if (Regular.FindString(FilterSetting.FindString.ToUpper(), item.Fault.FaultState.ToString().ToUpper()))
                       {
                           buff.Add(item);
                           continue;
                       }

                   if (FilterSetting.FindInFlightPhase)
                       if (Regular.FindString(FilterSetting.FindString.ToUpper(), item.Fault.FlightPhase.ToString().ToUpper()))
                       {
                           buff.Add(item);
                           continue;
                       }

                   // The three origins are tried in order. The first one whose name matches adds
                   // the item, and null origins are skipped.
                   if (FilterSetting.FindInOriginName)
                   {
                       if (item.Origin1ST != null && item.Origin1ST.Name.IsNotNullOrWhiteSpace() && Regular.FindString(FilterSetting.FindString.ToUpper(), item.Origin1ST.Name.ToUpper()))
                       {
                           buff.Add(item);
                           continue;
                       }

                       if (item.Origin2ND != null && item.Origin2ND.Name.IsNotNullOrWhiteSpace() && Regular.FindString(FilterSetting.FindString.ToUpper(), item.Origin2ND.Name.ToUpper()))
                       {
                           buff.Add(item);
                           continue;
                       }

                       if (item.Origin3RT != null && item.Origin3RT.Name.IsNotNullOrWhiteSpace() && Regular.FindString(FilterSetting.FindString.ToUpper(), item.Origin3RT.Name.ToUpper()))
                       {
                           buff.Add(item);
                           continue;
                       }
                   }

                   if (FilterSetting.FindInFim)
                   {
                       // A null Fault or Info makes fims null, so this field is skipped.
                       var fims = item.Fault?.Info?.FIMs.ToArray();
                       if (fims != null && fims.Length != 0)
                           if (fims.Any(info => Regular.FindString(FilterSetting.FindString, info.FIMStr)))
                           {
                               // This is the last check in the loop, so no continue is needed
                               // after adding.
                               buff.Add(item);
                           }
                   }
               }

               // A pass overtaken by a newer one publishes nothing. Otherwise a new collection is
               // always built, even when empty, so the view sees a new FiltredFaults instance.
               if (version != Volatile.Read(ref _FilterVersion)) return;
               FiltredFaults = buff.Count == 0 ? new ObservableCollection<FaultComplexInfo>() : new ObservableCollection<FaultComplexInfo>(buff);
               // Only the pass that publishes clears the spinner.
               ShowSpiner = false;
           })
           .ConfigureAwait(false);
    }
}
