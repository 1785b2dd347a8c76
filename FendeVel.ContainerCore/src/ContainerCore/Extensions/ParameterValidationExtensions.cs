/*
 * Finds where a parameter's recorded values fall outside its valid range, either as a yes/no
 * answer or as lists of (start, end) time pairs. The limits come from GetMinimumValidRange and
 * GetMaximumValidRange, and a null limit means that side is not checked. Each interval method
 * reads the registrations between Tmin and Tmax once, in order. It tracks an open run with a
 * nullable start and end time, closes the run when valid samples follow, and closes a run still
 * open at the end by looking at the last registration. GetInvalidValuesInterval runs both trackers
 * in one pass and falls back to the single-limit methods when a limit is missing.
 */
using FendeVel.ContainerCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeVel.ContainerCore.Extensions
{
    public static class ParameterValidationExtensions
    {
        /// <summary>
        /// Returns runs of values strictly above the upper limit as pairs whose second element is
        /// an end time, not a length. With MergedSeconds at zero or below, a run ends at the time
        /// of the first valid sample after it. Otherwise it ends at its last invalid sample, and
        /// valid samples no more than MergedSeconds after that sample keep it open, so a later
        /// invalid value joins the same run.
        /// </summary>
        public static IEnumerable<(double InitialTime, double TotalTime)> GetMaximumInvalidValuesInterval(this Parameter parameter, double Tmin = double.NegativeInfinity, double Tmax = double.PositiveInfinity, double MergedSeconds = 0, bool IncludeAccurency = true)
        {
            // With no upper limit nothing can exceed it, so an empty sequence is returned without
            // reading any values.
            if (!(parameter.GetMaximumValidRange(IncludeAccurency) is double UpperLimit))
                return Enumerable.Empty<(double, double)>();

            // Kept as an array because the last element is read again after the loop.
            Registration[] values = parameter.ValuesAtInterval(Tmin, Tmax, true).ToArray();
            List<(double, double)> intervals = new List<(double, double)>(values.Length);

            double? minInterval = null;
            double? maxInterval = null;

            foreach (var (Time, Value) in values)
            {
                // Both checks below run for the first invalid sample, so a new run starts with its
                // end equal to its start.
                if (Value > UpperLimit && minInterval is null)
                    minInterval = Time;

                if (Value > UpperLimit && minInterval != null)
                    maxInterval = Time;
                else if (Value <= UpperLimit && minInterval != null && MergedSeconds <= 0)
                {
                    intervals.Add((minInterval.Value, Time));
                    minInterval = null;
                    maxInterval = null;
                }
                else if (Value <= UpperLimit && minInterval != null && maxInterval is null)
                    maxInterval = Time;
                else if (Value <= UpperLimit && minInterval != null && maxInterval != null && Time - maxInterval > MergedSeconds)
                {
                    // Worked example with limit 10 and MergedSeconds 5, using samples (0,12),
                    // (1,8), (3,12), (10,8): the run starts with start and end 0. It stays open at
                    // t=1 because 1-0 ≤ 5, and its end becomes 3 at t=3. At t=10, 10-3 = 7 > 5,
                    // which closes the pair (0, 3).
                    intervals.Add((minInterval.Value, maxInterval.Value));
                    minInterval = null;
                    maxInterval = null;
                }
            }

            // No run is still open, so every pair was already added inside the loop.
            if (minInterval is null)
                return intervals.ToArray();

            // A run is still open, so at least one value was read and this index is valid. If the
            // last sample is still invalid, the run lasts to the end of the recording, capped at
            // Tmax. Otherwise it ends at its last invalid sample, or at Tmax if no end was
            // recorded.
            var lastRegistration = values[values.Length - 1];
            intervals.Add((minInterval.Value, lastRegistration.Value > UpperLimit ? Math.Min(Tmax, parameter.TotalRegistrationTime) : maxInterval ?? Tmax));
            return intervals.ToArray();
        }
        /// <summary>
        /// Mirror of the upper-limit method for values strictly below the lower limit, with the
        /// same merge and end rules. It returns the trimmed list itself rather than an array copy.
        /// </summary>
        public static IEnumerable<(double InitialTime, double TotalTime)> GetMinimumInvalidValuesInterval(this Parameter parameter, double Tmin = double.NegativeInfinity, double Tmax = double.PositiveInfinity, double MergedSeconds = 0, bool IncludeAccurency = true)
        {
            if (!(parameter.GetMinimumValidRange(IncludeAccurency) is double LowerLimit))
                return Enumerable.Empty<(double, double)>();

            Registration[] values = parameter.ValuesAtInterval(Tmin, Tmax, true).ToArray();
            List<(double, double)> intervals = new List<(double, double)>(values.Length);

            double? minInterval = null;
            double? maxInterval = null;

            foreach (var (Time, Value) in values)
            {
                // As in the upper-limit method, the start sample also sets the end, because the
                // next check is not an else branch.
                if (Value < LowerLimit && minInterval is null)
                    minInterval = Time;

                if (Value < LowerLimit && minInterval != null)
                    maxInterval = Time;
                else if (Value >= LowerLimit && minInterval != null && MergedSeconds <= 0)
                {
                    intervals.Add((minInterval.Value, Time));
                    minInterval = null;
                    maxInterval = null;
                }
                else if (Value >= LowerLimit && minInterval != null && maxInterval is null)
                    maxInterval = Time;
                else if (Value >= LowerLimit && minInterval != null && maxInterval != null && Time - maxInterval > MergedSeconds)
                {
                    intervals.Add((minInterval.Value, maxInterval.Value));
                    minInterval = null;
                    maxInterval = null;
                }
            }

            if (minInterval is null)
                return intervals.ToArray();

            var lastRegistration = values[values.Length - 1];
            // The condition here is inverted compared with the upper-limit method but chooses the
            // same ends: a last sample still below the limit extends the run to min(Tmax,
            // TotalRegistrationTime).
            intervals.Add((minInterval.Value, lastRegistration.Value >= LowerLimit ? maxInterval ?? Tmax : Math.Min(Tmax, parameter.TotalRegistrationTime)));
            intervals.TrimExcess();
            return intervals;
        }

        /// <summary>
        /// Returns true at the first registration between Tmin and Tmax that lies strictly outside
        /// a present limit. Returns false when no limit exists or no value breaks one.
        /// </summary>
        public static bool HasInvalidValues(this Parameter parameter, double Tmin = double.NegativeInfinity, double Tmax = double.PositiveInfinity, bool IncludeAccurency = true)
        {
            var LowerLimit = parameter.GetMinimumValidRange(IncludeAccurency);
            var UpperLimit = parameter.GetMaximumValidRange(IncludeAccurency);

            if (LowerLimit is null && UpperLimit is null)
                return false;

            // Each combination of present limits gets its own loop, so only existing limits are
            // compared.
            if (LowerLimit != null && UpperLimit != null)
            {
                foreach (var (_, Value) in parameter.ValuesAtInterval(Tmin, Tmax, true))
                {
                    if (Value < LowerLimit || Value > UpperLimit)
                        return true;
                }
            }
            else if (LowerLimit != null)
            {
                foreach (var (_, Value) in parameter.ValuesAtInterval(Tmin, Tmax, true))
                {
                    if (Value < LowerLimit)
                        return true;
                }
            }
            else
            {
                foreach (var (_, Value) in parameter.ValuesAtInterval(Tmin, Tmax, true))
                {
                    if (Value > UpperLimit)
                        return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Returns (below-lower runs, above-upper runs) in that order, reading the values only once
        /// when both limits exist.
        /// </summary>
        public static (IEnumerable<(double InitialTime, double TotalTime)> MinimumIntervals, IEnumerable<(double InitialTime, double TotalTime)> MaximumIntervals) GetInvalidValuesInterval(this Parameter parameter, double Tmin = double.NegativeInfinity, double Tmax = double.PositiveInfinity, double MergedSeconds = 0, bool IncludeAccurency = true)
        {
            // Without a lower limit, the whole result comes from the upper-limit method, which
            // itself returns empty if the upper limit is also missing.
            if (!(parameter.GetMinimumValidRange(IncludeAccurency) is double LowerLimit))
                return (Enumerable.Empty<(double, double)>(), parameter.GetMaximumInvalidValuesInterval(Tmin, Tmax, MergedSeconds, IncludeAccurency));

            // Here the lower limit exists, so a missing upper limit leaves only the lower-limit
            // runs.
            if (!(parameter.GetMaximumValidRange(IncludeAccurency) is double UpperLimit))
                return (parameter.GetMinimumInvalidValuesInterval(Tmin, Tmax, MergedSeconds, IncludeAccurency), Enumerable.Empty<(double, double)>());

            Registration[] values = parameter.ValuesAtInterval(Tmin, Tmax, true).ToArray();

            double? minMaximumInterval = null;
            double? maxMaximumInterval = null;

            double? minMinimumInterval = null;
            double? maxMinimumInterval = null;

            List<(double, double)> maximumIntervals = new List<(double, double)>(values.Length);
            List<(double, double)> minimumIntervals = new List<(double, double)>(values.Length);

            foreach (var (Time, Value) in values)
            {
                // Unlike in the single-limit methods, this chain is exclusive, so the first
                // invalid sample sets only the start. When MergedSeconds is positive and the next
                // sample is valid, that valid sample's time becomes the end. For example, with
                // limit 10, MergedSeconds 5 and samples (0,12), (1,8), (10,8), the end becomes 1,
                // and 10-1 = 9 > 5 then closes the pair (0, 1).
                if (Value > UpperLimit && minMaximumInterval is null)
                    minMaximumInterval = Time;
                else if (Value > UpperLimit && minMaximumInterval != null)
                    maxMaximumInterval = Time;
                else if (Value <= UpperLimit && minMaximumInterval != null && MergedSeconds <= 0)
                {
                    maximumIntervals.Add((minMaximumInterval.Value, Time));
                    minMaximumInterval = null;
                    maxMaximumInterval = null;
                }
                else if (Value <= UpperLimit && minMaximumInterval != null && maxMaximumInterval is null)
                    maxMaximumInterval = Time;
                else if (Value <= UpperLimit && minMaximumInterval != null && maxMaximumInterval != null && Time - maxMaximumInterval > MergedSeconds)
                {
                    maximumIntervals.Add((minMaximumInterval.Value, maxMaximumInterval.Value));
                    minMaximumInterval = null;
                    maxMaximumInterval = null;
                }

                // The lower-limit tracker checks the same sample independently, using the same
                // exclusive chain and merge rule.
                if (Value < LowerLimit && minMinimumInterval is null)
                    minMinimumInterval = Time;
                else if (Value < LowerLimit && minMinimumInterval != null)
                    maxMinimumInterval = Time;
                else if (Value >= LowerLimit && minMinimumInterval != null && MergedSeconds <= 0)
                {
                    minimumIntervals.Add((minMinimumInterval.Value, Time));
                    minMinimumInterval = null;
                    maxMinimumInterval = null;
                }
                else if (Value >= LowerLimit && minMinimumInterval != null && maxMinimumInterval is null)
                    maxMinimumInterval = Time;
                else if (Value >= LowerLimit && minMinimumInterval != null && maxMinimumInterval != null && Time - maxMinimumInterval > MergedSeconds)
                {
                    minimumIntervals.Add((minMinimumInterval.Value, maxMinimumInterval.Value));
                    minMinimumInterval = null;
                    maxMinimumInterval = null;
                }
            }

            // Runs still open after the loop are closed with the same end rules as in the
            // single-limit methods; values is non-empty whenever a start was set.
            if (minMaximumInterval != null)
            {
                var lastRegistration = values[values.Length - 1];
                maximumIntervals.Add((minMaximumInterval.Value, lastRegistration.Value > UpperLimit ? Math.Min(Tmax, parameter.TotalRegistrationTime) : maxMaximumInterval ?? Tmax));
            }

            if (minMinimumInterval != null)
            {
                var lastRegistration = values[values.Length - 1];
                minimumIntervals.Add((minMinimumInterval.Value, lastRegistration.Value >= LowerLimit ? maxMinimumInterval ?? Tmax : Math.Min(Tmax, parameter.TotalRegistrationTime)));
            }

            // Both lists are copied to arrays, so callers get fixed-size results.
            return (minimumIntervals.ToArray(), maximumIntervals.ToArray());
        }
    }
}
