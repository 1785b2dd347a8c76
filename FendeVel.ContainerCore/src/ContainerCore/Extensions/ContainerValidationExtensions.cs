using FendeVel.ContainerCore;
using FendeVel.ContainerCore.Parameters.Invalid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FendeVel.ContainerCore.Extensions
{
    public static class ContainerValidationExtensions
    {

        #region Validation
        /// <summary>
        /// Проверяет, есть ли у параметров контейнера недопустимые значения
        /// в интервале от Tmin до Tmax.
        /// </summary>
        /// <param name="Tmin">Начало интервала в секундах</param>
        /// <param name="Tmax">Конец интервала в секундах</param>
        public static async Task<bool> HasInvalidParameterValues(this ParametersContainer dpc, double Tmin = double.NegativeInfinity, double Tmax = double.PositiveInfinity, 
            IProgress<(int Progress, string Description)> Progress = default, CancellationToken Cancel = default, bool IncludeAccurency = true)
        {
            // Only parameters with a valid range are read and checked.
            var parameters_with_range = dpc.Parameters.Where(p => p.MinimumValidRange != null || p.MaximumValidRange != null);
            // Reading must finish before the check, since HasInvalidValues works on loaded values.
            // ConfigureAwait(true) resumes on the caller's context.
            await dpc.ReadParamsAsync(parameters_with_range, Progress, Cancel).ConfigureAwait(true);
            return parameters_with_range.Any(p => p.HasInvalidValues(Tmin, Tmax, IncludeAccurency));
        }

        /// <summary>
        /// Возвращает интервалы недопустимых значений параметров контейнера
        /// в интервале от Tmin до Tmax, а также (при необходимости) неизменяющиеся параметры.
        /// </summary>
        /// <param name="Tmin">Начало интервала в секундах</param>
        /// <param name="Tmax">Конец интервала в секундах</param>
        /// <param name="MergedSeconds">Слияние интервалов, между которыми период неизменчивости меньше заданного в секундах</param>
        public static async Task<IEnumerable<InvalidParameterRanges>>
            GetInvalidParameterValues(this ParametersContainer dpc,
            double Tmin = double.NegativeInfinity, double Tmax = double.PositiveInfinity, double MergedSeconds = default,
            IProgress<(int Progress, string Description)> Progress = default,
            CancellationToken Cancel = default, bool IncludeUnchanged = true, bool IncludeAccurency = true)
        {
            // Materialized so the read and the checks below use the same set of parameters.
            var with_range = dpc.Parameters.Where(p => p.MinimumValidRange != null || p.MaximumValidRange != null).ToArray();
            await dpc.ReadParamsAsync(with_range, Progress, Cancel).ConfigureAwait(true);
            // Parameters with no out-of-limit values in the interval produce no entries.
            var ranges = with_range
                .Select(p => (P: p, R: p.GetInvalidValuesInterval(Tmin, Tmax, MergedSeconds, IncludeAccurency)))
                .Where(p => p.R.MinimumIntervals.Any() || p.R.MaximumIntervals.Any())
                .SelectMany(p =>
                {
                    var list = new List<InvalidParameterRanges>();
                    foreach (var r in p.R.MaximumIntervals)
                        list.Add(new InvalidParameterRanges(p.P, r.InitialTime, r.TotalTime, InvalidParameterRangeType.MaximumLimit));
                    foreach (var r in p.R.MinimumIntervals)
                        list.Add(new InvalidParameterRanges(p.P, r.InitialTime, r.TotalTime, InvalidParameterRangeType.MinimumLimit));
                    return list;
                });
            // With unchanged parameters included, the result is an array. Otherwise the query
            // stays deferred and recomputes the intervals on each enumeration. A parameter that
            // recorded nothing has no start time (NaN).
            return IncludeUnchanged
                ? ranges.AppendLast(
                    (await dpc.GetUnchangedParameters(Progress, Cancel)).Select(p => new InvalidParameterRanges(p, p.Values.StartTime, p.TotalRegistrationTime, InvalidParameterRangeType.Unchanged))
                    ).ToArray()
                : ranges;
        }

        public static async Task<IEnumerable<Parameter>> GetUnchangedParameters(this ParametersContainer dpc,
            IProgress<(int Progress, string Description)> Progress = default,
            CancellationToken Cancel = default)
        {
            // Every parameter is read first, since the count below relies on loaded recorded
            // values.
            await dpc.ReadParamsAsync(dpc.Parameters, Progress, Cancel).ConfigureAwait(true);
            // A parameter with at most one recorded value counts as unchanged. The result is
            // deferred and re-filtered on each enumeration.
            return dpc.Parameters.Where(p => p.Values.RegistredValues.Count <= 1);
        }
        #endregion
    }
}
