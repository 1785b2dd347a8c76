/*
 * Keeps the faults that match at least one enabled filter configuration, where a match means every
 * criterion set in that filter agrees with the fault. GetFiltredFaultsAsync copies the input into
 * an array and returns it unfiltered when either side is empty. Otherwise it runs the matching on
 * a thread-pool task, calling FindFaultInFilter for each fault and filter pair. A cancellation
 * caught at the outer level gives an empty array instead of an exception.
 */
using System.Threading;

using MathCore.Annotations;

using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.ViewModels.Filter;

using Finder = FendeVel.Utilities.Finder;

namespace ReleaseCMS.DEMO.Classes.Filter;

public static class FaultsFilter
{
    [ItemNotNull]
    public static async Task<IEnumerable<FaultComplexInfo>> GetFiltredFaultsAsync(
        [NotNull] IEnumerable<FaultComplexInfo> faults,
        FilterConfigurationWindowViewModel filters,
        CancellationToken cancel = default)
    {
        try
        {
            cancel.ThrowIfCancellationRequested();
            var faults_data = faults as FaultComplexInfo[] ?? faults.ToArray();
            // The count includes disabled filters, so if every filter is disabled the pairing
            // below finds nothing and an empty list is returned rather than the input.
            if (faults_data.Length == 0 || filters.Filters.Count == 0) return new List<FaultComplexInfo>(faults_data);
            var new_list_faults = new List<FaultComplexInfo>();
            await Task
               .Run(() =>
                {
                    try
                    {
                        cancel.ThrowIfCancellationRequested();
                        // Only filters whose FilterStatus is true take part in matching.
                        var filters_find = filters
                           .Filters
                           .Where(f => f.FilterStatus)
                           .ToArray();
                        // Pairs every fault with every active filter; a fault that several filters
                        // match is kept once. Output follows fault order.
                        new_list_faults.AddRange(faults_data
                           .SelectMany(fault => filters_find, (fault, filter) => new { fault, filter })
                           .Where(a => FindFaultInFilter(a.fault, a.filter, cancel))
                           .Select(a => a.fault).Distinct());
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }, cancel)
               .ConfigureAwait(false);
            // Returns a fresh empty list when nothing matched, otherwise the accumulated list.
            return new_list_faults.Count == 0 ? new List<FaultComplexInfo>() : new_list_faults;
        }
        catch (OperationCanceledException)
        {
            return Array.Empty<FaultComplexInfo>();
        }
    }

    /// <summary>
    /// Checks each criterion only when the model sets it, meaning non-null values or non-blank
    /// text, and returns false at the first mismatch. Text criteria are upper-cased on both sides
    /// and passed to Finder.Regular.FindString with the filter text first. When fault.Fault or
    /// fault.Header is null, a set criterion compares against null and fails.
    /// </summary>
    public static bool FindFaultInFilter(FaultComplexInfo fault, FilterConfigurationModel model, CancellationToken cancel = default)
    {
        cancel.ThrowIfCancellationRequested();
        if (model.FaultLegID != null && model.FaultLegID != fault.Fault?.HeaderID) return false;
        // Only the calendar date is compared, so a fault at any time on the filter's day passes.
        if (model.FaultDate != null && model.FaultDate.Value.Date != fault.Fault?.Time.Date) return false;
        // Time criteria need an exact TimeOfDay match, down to the tick.
        if (model.FaultTime != null && model.FaultTime != fault.Fault?.Time.TimeOfDay) return false;
        if (!model.FlightNo.IsNullOrWhiteSpace() && !Finder.Regular.FindString(model.FlightNo?.ToUpper(), fault.Header?.FlightNo?.ToUpper()))
            return false;
        if (model.StartTime != null && model.StartTime != fault.Header?.StartTime.TimeOfDay) return false;
        if (model.EndTime != null && model.EndTime != fault.Header?.EndTime.TimeOfDay) return false;
        if (!model.Departure.IsNullOrWhiteSpace() && !Finder.Regular.FindString(model.Departure.ToUpper(), fault.Header?.Departure?.ToUpper()))
            return false;
        if (!model.Destination.IsNullOrWhiteSpace() &&
            !Finder.Regular.FindString(model.Destination.ToUpper(), fault.Header?.Destination?.ToUpper()))
            return false;
        if (!model.MSName.IsNullOrWhiteSpace() && !Finder.Regular.FindString(model.MSName.ToUpper(), fault.Fault?.MSName.ToUpper()))
            return false;
        if (!model.ATACode.IsNullOrWhiteSpace() &&
            !Finder.Regular.FindString(model.ATACode.ToUpper(), fault.Fault?.MS?.FIMCode?.ToUpper()))
            return false;
        if (model.FaultID != null && model.FaultID != fault.Fault?.FaultID) return false;
        if (!model.TroubleShutingText.IsNullOrWhiteSpace() &&
            !Finder.Regular.FindString(model.TroubleShutingText.ToUpper(), fault.Fault?.TroubleShutingText?.ToUpper()))
            return false;
        if (model.FaultState != null && model.FaultState != fault.Fault?.FaultState) return false;
        // An empty phase list means any flight phase is accepted.
        if (model.FlightPhase.PhasesFilter.Count != 0 && !model.FlightPhase.PhasesFilter.Contains(fault.Fault.FlightPhase)) return false;
        // The origin name passes if any of the three origins matches; the fault is rejected only
        // when all three fail.
        if (!model.OriginSTName.IsNullOrWhiteSpace() && (
                !Finder.Regular.FindString(model.OriginSTName.ToUpper(), fault.Origin1ST?.Name?.ToUpper()) && (!Finder.Regular.FindString(
                    model.OriginSTName.ToUpper(),
                    fault.Origin2ND?.Name?.ToUpper()) && !Finder.Regular.FindString(model.OriginSTName.ToUpper(),
                    fault.Origin3RT?.Name?.ToUpper()))))
            return false;
        return true;
    }
}
