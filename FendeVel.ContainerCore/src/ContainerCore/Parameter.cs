/*
 * Describes one recorded parameter: its code, group, type, names, comments and units in two
 * languages, its registration frequency, a valid range that can be widened by an accuracy margin,
 * plot settings, and the RegistrationSequence that holds its time-stamped samples. The sequence is
 * created once in the constructor with the frequency and interpolation flag current at that
 * moment, and NeedInterpolate and Frequency reach it again only through LoadData, so metadata
 * should be set before loading. The internal loader marks the parameter as read, while Clear and
 * Initialize empty the samples and reset that flag. Interval queries go through ValuesAtInterval,
 * and equality and hashing use only ID, Type and the two names. The #undef removes the DEBUG
 * symbol for this file only.
 */
#undef DEBUG
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using MathCore.Annotations;
using Newtonsoft.Json;
using FendeVel.ContainerCore.Containers;

namespace FendeVel.ContainerCore
{
    [XmlInclude(typeof(DllBasedParameter))]
    [XmlInclude(typeof(DerivedParameter))]
    [XmlInclude(typeof(Arinc717Parameter))]
    public class Parameter : IEquatable<Parameter>, ICloneable
    {
        #region Плоттер

        /// <summary>
        /// Lower bound of the valid range. The setter compares it with the current maximum, so the
        /// two bounds must be assigned in an order that keeps minimum below maximum at every step.
        /// </summary>
        private System.Nullable<Double> _MinimumValidRange;
        /// <summary>Валидный минимум параметра</summary>
        public Double? MinimumValidRange
        {
            get => _MinimumValidRange;
            set
            {
                // Lifted comparison: if either side is null the result is false, so a null value
                // or an unset maximum never throws. Example: with Max = 10, setting Min to 10
                // throws, while setting it to 9.9 or to null succeeds.
                if (value >= MaximumValidRange)
                    throw new ArgumentOutOfRangeException(nameof(MinimumValidRange), $"Минимальный валидный диапазон должен быть меньше максимального, параметр {Name} - указано значение: {value}");
                _MinimumValidRange = value;
            }
        }

        private System.Nullable<Double> _MaximumValidRange;
        /// <summary>Валидный максимум параметра</summary>
        public Double? MaximumValidRange
        {
            get => _MaximumValidRange;
            set
            {
                // Same rule mirrored: with Min = 0, setting Max to 0 or below throws, and null on
                // either side never throws.
                if (value <= MinimumValidRange)
                    throw new ArgumentOutOfRangeException(nameof(MinimumValidRange), $"Максимальный валидный диапазон должен быть больше максимального, параметр {Name} - указано значение: {value}");
                _MaximumValidRange = value;
            }
        }

        /// <summary>
        /// Absolute accuracy in the parameter's units. It and AccuracyPercent exclude each other:
        /// assigning a non-null value to one clears the other, while assigning null leaves the
        /// other untouched.
        /// </summary>
        private System.Nullable<Double> _Accuracy;
        /// <summary>Точность измерения параметра</summary>
        public Double? Accuracy
        {
            get => _Accuracy;
            set
            {
                _Accuracy = value;
                // Clearing the percentage runs its setter with null, which skips its own clearing
                // step, so the two setters do not call each other endlessly.
                if (value != null)
                    AccuracyPercent = null;
            }
        }

        /// <summary>
        /// Accuracy as a percentage of the valid span. GetAccuracyDelta uses the absolute Accuracy
        /// if it is set; otherwise it takes (max - min) / 100 * percent, and it returns null if
        /// either bound is missing. Example: Min 0, Max 200, 5 % gives a delta of 10, so
        /// GetMinimumValidRange(true) returns -10 and GetMaximumValidRange(true) returns 210.
        /// </summary>
        private System.Nullable<Double> _AccuracyPercent;
        /// <summary>Точность измерения параметра - в процентах от валидного диапазона измерения</summary>
        public Double? AccuracyPercent
        {
            get => _AccuracyPercent;
            set
            {
                // The non-short-circuit | binds tighter than ||, so the check reads v <= 0 || (v >
                // 100 | NaN). NaN and values of 0 or less throw, and 100 itself is accepted.
                // Example: 0.5 passes, 0 throws.
                if (value is Double v && (v <= 0 || v > 100 | Double.IsNaN(v)))
                    throw new ArgumentOutOfRangeException(nameof(AccuracyPercent), $"Точность выраженная в процентах должна быть в диапазоне > 0 и < 100, указано значение: {value}");

                _AccuracyPercent = value;
                if (value != null)
                    Accuracy = null;
            }
        }

        /// <summary>Получение допустимой дельты</summary>
        /// <returns>Дельта для сравнения значений параметра с его граничными значениями диапазона измерения</returns>
        private Double? GetAccuracyDelta() => Accuracy ?? (AccuracyPercent is not null && Accuracy is null && MaximumValidRange is Double max && MinimumValidRange is Double min
                ? (max - min) / 100 * AccuracyPercent
                : null);

        /// <summary>Минимум валидного диапазона с учетом точности измерений</summary>
        /// <param name="IncludeAccurancy">Истина - с учетом точности, ложь - без учета</param>
        /// <returns>Минимум валидного диапазона</returns>
        public Double? GetMinimumValidRange(Boolean IncludeAccurancy) => MinimumValidRange is Double min
            ? IncludeAccurancy && GetAccuracyDelta() is Double delta
                ? min - delta
                : min
            : null;

        /// <summary>Максимум валидного диапазона с учетом точности измерений</summary>
        /// <param name="IncludeAccurency">Истина - с учетом точности, ложь - без учета</param>
        /// <returns>Максимум валидного диапазона</returns>
        public Double? GetMaximumValidRange(bool IncludeAccurency) => MaximumValidRange is Double max
            ? IncludeAccurency && GetAccuracyDelta() is Double delta
                ? max + delta
                : max
            : null;

        /// <summary>Прочитан ли параметр</summary>
        [XmlIgnore]
        public Boolean WasAlreadyRead { get; private set; }

        /// <summary>Вид обработчика израних параметров</summary>
        public MathHandlerType MathHandler { get; set; }

        /// <summary>Отметка параметра</summary>
        public String Mark { get; set; }

        /// <summary>Данные для плоттера</summary>
        [XmlElement("plotDefault")]
        public PlotDefault PlotDefault { get; set; } = new PlotDefault();

        /// <summary>
        /// Names start as fixed placeholder text and the other strings as empty. An empty
        /// _PhUnitSelected makes PhUnitSelected fall back to PhUnit.
        /// </summary>
        String _NameRus = "Пустой", _NameEng = "Empty", _CommentRus = String.Empty, _CommentEng = String.Empty, _PhUnitRus = String.Empty, _PhUnitEng = String.Empty, _PhUnitSelected = String.Empty;
        /// <summary>
        /// The default frequency of one registration per second gives TimeStep = 1.
        /// </summary>
        Double _Frequency = 1;

        /// <summary>Создаёт новый пустой экземпляр описания параметра</summary>
        public Parameter() => _Values = new((float)Frequency, _NeedInterpolate);

        /// <summary>Создаёт экземпляр описания параметра по заданным значениям</summary>
        /// <param name="Id">Код параметра</param>
        /// <param name="Type">Тип параметра</param>
        /// <param name="Name">Название параметра</param>
        /// <param name="Comment">Комментарий к параметру</param>
        /// <param name="Unit">Единица измерения</param>
        public Parameter(int Id, ParameterType Type, string Name, string Comment, string Unit)
        {
            // Fields are assigned directly, bypassing the setters: no change events fire, and the
            // Type setter's side effects on NeedInterpolate and IsAUX are not applied.
            _ID = Id;
            _Type = Type;
            // Name must be non-null, because Trim is called on it. Comment and Unit are stored as
            // given, including null.
            _NameRus = Name.Trim();
            _NameEng = Name.Trim();
            _CommentRus = Comment;
            _CommentEng = Comment;
            _PhUnitRus = Unit;
            _PhUnitEng = Unit;
            // The sequence is built with the default frequency of 1 and _NeedInterpolate still
            // false. A later Frequency value reaches it only through LoadData(Tmax).
            _Values = new((float)Frequency, _NeedInterpolate);
        }

        /// <summary>Получение строкового представления значния</summary>
        /// <param name="Time">Время измерения</param>
        public String GetStringValue(Double Time)
        {
            // The value comes from the indexer, that is, from the sequence at that time.
            var val = this[Time];
            // A coefficient of 0 or 1 means no scaling. Any other value multiplies the recorded
            // value, so with K = 1000 a stored 0.5 becomes 500.
            if (PhUnitCoefficient is var K && !K.Equals(0) && !K.Equals(1)) val *= K;
            // The text-code lookup uses the scaled double as an exact key, so a code matches only
            // when the value is exactly equal to it. Otherwise the value is formatted with no
            // decimals for discrete parameters and two decimals for the rest, for example 12.345
            // becomes "12.35".
            return PlotDefault.TextCodedDictionary.TryGetValue(val, out var str) ? str : val.ToString(IsDiscrete ? "F00" : "F02");
        }

        public override String ToString() => Name;

        /// <summary>
        /// True when the offset from StartTime, taken modulo TimeStep, is at most dt, so only times
        /// just after a sample tick match. Example: start 0, frequency 4 (step 0.25), dt 0.06: time
        /// 1.3 leaves 0.05 and matches, while time 1.24 leaves 0.24 and does not.
        /// </summary>
        public Boolean IsRegistredTime(in Double time, Double dt) => (time - Values.StartTime) % TimeStep <= dt;

        /// <summary>
        /// Parses a comma-separated plot string positionally: colour first as "c=#RRGGBB", then
        /// "min=...", then "max=...". Example: "c=#FF8000, min=0, max=100" sets R 255, G 128, B 0,
        /// Min 0, Max 100 and clears both auto flags. A null string throws at Split.
        /// </summary>
        public void HandlePlot(in string plot)
        {
            // An empty string returns at once, leaving every plot setting, the auto flags
            // included, as it was.
            if (plot == String.Empty) return;

            string c = String.Empty, min = String.Empty, max = String.Empty;
            string[] parameters = plot.Split(',');
            // Errors while extracting the three tokens are only logged through Trace. Parsing then
            // continues with whatever tokens were already taken.
            try
            {
                if (plot.Contains("c=") && parameters.Length > 0)
                    c = parameters[ 0 ].Trim().Replace("c=#", String.Empty);
                if (plot.Contains("min=") && parameters.Length > 1)
                    min = parameters[ 1 ].Trim();
                if (plot.Contains("max=") && parameters.Length > 2)
                    max = parameters[ 2 ].Trim();
            }
            catch (Exception e) { Trace.TraceError("Parameter.HandlePlot error: {0}", e); }

            // The colour is applied only when exactly six characters remain. Non-hex characters
            // make byte.Parse throw FormatException, which is outside the try.
            if (c.Length == 6)
            {
                PlotDefault.Red = byte.Parse(c.Substring(0, 2), NumberStyles.HexNumber);
                PlotDefault.Green = byte.Parse(c.Substring(2, 2), NumberStyles.HexNumber);
                PlotDefault.Blue = byte.Parse(c.Substring(4, 2), NumberStyles.HexNumber);
            }
            // The token in the second position must itself contain "min=". If it does not, for
            // example when min is omitted and max sits in that slot, the lower bound switches to
            // automatic.
            if (min.Contains("min="))
            {
                PlotDefault.Min = SafeConverter.ToDoubleSafe(min.Replace("min=", String.Empty));
                PlotDefault.AutoMin = false;
            }
            else PlotDefault.AutoMin = true;
            // Same rule for the third token: anything else turns the upper bound back to
            // automatic.
            if (max.Contains("max="))
            {
                PlotDefault.Max = SafeConverter.ToDoubleSafe(max.Replace("max=", String.Empty));
                PlotDefault.AutoMax = false;
            }
            else PlotDefault.AutoMax = true;
        }

        #endregion

        /// <summary>Параметр корректный</summary>
        public Boolean IsValid => ID != ParametersContainer.EmptyParameterID;

        /// <summary>Копирование значений полей экземпляра параметра в текущий экземпляр</summary>
        /// <param name="parameter">Копируемый параметр</param>
        /// <returns>Текущий экземпляр параметра</returns>
        [NotNull]
        public virtual Parameter CopyFrom([NotNull] Parameter parameter)
        {
            // The copy goes through the setters, so change events fire on this instance, and Type
            // is assigned last. Example: if the source is Discrete with NeedInterpolate true and
            // this instance has a different type, the Type setter then forces NeedInterpolate back
            // to false. Samples, valid range, accuracy, MathHandler and IsSelected are not copied.
            if (parameter is null) throw new ArgumentNullException(nameof(parameter));
            ID = parameter.ID;
            GroupID = parameter.GroupID;
            NameRus = parameter.NameRus;
            NameEng = parameter.NameEng;
            CommentRus = parameter.CommentRus;
            CommentEng = parameter.CommentEng;
            NeedInterpolate = parameter.NeedInterpolate;
            // Only the property changes here; this instance's existing sequence keeps the
            // frequency it was built with until LoadData(Tmax) passes the new one.
            Frequency = parameter.Frequency;
            IsAUX = parameter.IsAUX;
            Mark = parameter.Mark;
            PhUnitRus = parameter.PhUnitRus;
            PhUnitEng = parameter.PhUnitEng;
            PhUnitCoefficient = parameter.PhUnitCoefficient;
            PhUnitSelected = parameter.PhUnitSelected;
            Type = parameter.Type;
            // The same PlotDefault object becomes shared, so a plot change made through either
            // parameter is seen by both.
            PlotDefault = parameter.PlotDefault;
            return this;
        }

        /// <summary>
        /// Marks the samples as loaded. Clear resets the mark.
        /// </summary>
        public virtual void ReadingComplete() => WasAlreadyRead = true;

        public virtual void Clear()
        {
            // The sequence is emptied in place, because _Values is readonly and is never replaced.
            _Values.Clear();
            WasAlreadyRead = false;
        }

        /// <summary>
        /// The explicit interface member forwards to the virtual Clone, so ICloneable callers get
        /// overrides too.
        /// </summary>
        object ICloneable.Clone() => Clone();

        /// <summary>
        /// Without an override, even a derived instance is cloned into a plain Parameter. It
        /// carries only what CopyFrom copies and has an empty sequence.
        /// </summary>
        [NotNull]
        public virtual Parameter Clone() => new Parameter().CopyFrom(this);

        /// <summary>Отображен ли параметр на графике</summary>
        [XmlIgnore]
        public Boolean IsSelected { get; set; }

        [NotNull]
        private readonly RegistrationSequence _Values;
        /// <summary>Последовательность зарегистрированных значений параметра</summary>
        [XmlIgnore, NotNull]
        public RegistrationSequence Values => _Values;

        /// <summary>Индексатор значения параметра</summary>
        /// <param name="time">Время</param>
        /// <returns>Значение параметра в заданный момент времени</returns>
        public Double this[Double time] => _Values.Value(in time);

        /// <summary>Время окончания регистрации</summary>
        public Double TotalRegistrationTime => _Values.EndTime;

        /// <summary>Загрузка данных из указанного хранилища</summary>
        /// <param name="Tmax">Максимальное время</param>
        /// <returns>Экземпляр накопительной коллекции данных параметра</returns>
        [NotNull]
        public RegistrationSequence.DataLoader LoadData(Double Tmax = 0)
        {
            // The interpolation flag is copied to the sequence only at load time, so changing
            // NeedInterpolate later has no effect on the loaded data.
            _Values.UseInterpolation = NeedInterpolate;
            // The caller gets the loader and fills it; WasAlreadyRead is not set here.
            return _Values.LoadData(Tmax, Frequency);
        }

        /// <summary>
        /// Loads from prepared index and registration arrays and then marks the parameter as read,
        /// unlike the public overload.
        /// </summary>
        internal void LoadData(Int32[] Indexes, Registration[] Registratipons, ParameterInfo Info)
        {
            _Values.UseInterpolation = NeedInterpolate;
            _Values.LoadData(Indexes, Registratipons, Info);
            ReadingComplete();
        }

        /// <summary>
        /// Max &lt;= Min is read as a range that wraps round: the samples from Min to the end,
        /// followed by those from the start up to Max. Example: (8, 2) returns [8, end] and then
        /// [start, 2]. Min == Max therefore returns everything.
        /// </summary>
        public IEnumerable<Registration> ValuesAtInterval((Double Min, Double Max) Time) => Time.Max > Time.Min
            ? ValuesAtInterval(Time.Min, Time.Max, true)
            : ValuesAtInterval(Time.Min, double.PositiveInfinity, true).Concat(ValuesAtInterval(double.NegativeInfinity, Time.Max, true));

        /// <summary>
        /// Same wrap rule for an Interval argument.
        /// </summary>
        public IEnumerable<Registration> ValuesAtInterval(Interval Time) => Time.Max > Time.Min
            ? ValuesAtInterval(Time.Min, Time.Max, true)
            : ValuesAtInterval(Time.Min, double.PositiveInfinity, true).Concat(ValuesAtInterval(double.NegativeInfinity, Time.Max, true));

        /// <summary>
        /// An iterator, so these checks run on the first MoveNext and not at the call. The request
        /// is clamped to the recorded span, and an empty or inverted range or a sequence with no
        /// indexes yields nothing.
        /// </summary>
        public IEnumerable<Registration> ValuesAtInterval(Double Tmin = double.NegativeInfinity, Double Tmax = double.PositiveInfinity, Boolean Strong = true)
        {
            if (Tmin >= Tmax || Values.IndexesCount == 0) yield break;
            var t_min = Math.Max(Tmin, _Values.StartTime);
            var t_max = Math.Min(Tmax, _Values.EndTime);
            var low_index = _Values.ValueIndexOf(t_min);

            var values = _Values.RegistredValues;
            var count = values.Count;
            var high_index = _Values.ValueIndexOf(t_max);
            // In strong mode a sample found outside the clamped bounds is replaced by the indexer
            // value at that bound, so the first and last items sit exactly at t_min and t_max.
            // Otherwise the raw samples between the two indexes are returned.
            if (Strong)
                for (var i = low_index; i <= high_index && i < count; i++)
                {
                    var v = values[ i ];
                    yield return v.Time < t_min ? new Registration(t_min, this[ t_min ]) : v.Time > t_max ? new Registration(t_max, this[ t_max ]) : v;
                }
            else
                for (var i = low_index; i <= high_index && i < count; i++)
                    yield return values[ i ];
        }

        /// <summary>
        /// Samples at the parameter's own step; a frequency of 0 gives an infinite step and only
        /// the value at Tmin.
        /// </summary>
        public IEnumerable<Registration> GetValues(Double Tmin, Double Tmax) => GetValues(Tmin, Tmax, TimeStep);

        public IEnumerable<Registration> GetValues(Double Tmin, Double Tmax, Double dt)
        {
            // Points run from Tmin in steps of dt while t <= Tmax; with 0, 0.5, 1 and dt 0.25 that
            // gives five points. dt must be positive, or the sequence never ends, and accumulated
            // rounding can drop the final point.
            for (double t = Tmin; t <= Tmax; t += dt)
                yield return new(t, this[ t ]);
        }

        public Registration GetMax(Double Tmin = double.NegativeInfinity, Double Tmax = double.PositiveInfinity)
        {
            // No data gives Registration.NaN instead of scanning.
            if (Values.IndexesCount == 0) return Registration.NaN;
            var res = ValuesAtInterval(Tmin, Tmax, true).GetMax(v => v.Value);
            // If the chosen sample falls outside the requested bounds, the sequence's value at the
            // nearer bound is returned instead.
            return res.Time < Tmin ? Values[ Tmin ] : res.Time > Tmax ? Values[ Tmax ] : res;
        }

        public Registration GetMin(Double Tmin = Double.NegativeInfinity, Double Tmax = double.PositiveInfinity)
        {
            if (Values.IndexesCount == 0) return Registration.NaN;
            var res = ValuesAtInterval(Tmin, Tmax, true).GetMin(v => v.Value);
            return res.Time < Tmin ? Values[ Tmin ] : res.Time > Tmax ? Values[ Tmax ] : res;
        }

        /// <summary>
        /// A plain mean over the samples, not weighted by time. DefaultIfEmpty makes an empty
        /// interval average one default element instead of letting Average throw.
        /// </summary>
        public Double GetMidValue(Double Tmin = Double.NegativeInfinity, Double Tmax = double.PositiveInfinity)
            => Values.IndexesCount == 0 ? double.NaN : ValuesAtInterval(Tmin, Tmax, true).DefaultIfEmpty().Average(v => v.Value);

        /// <summary>
        /// Finds both extremes in one pass over the strong interval, and each is corrected to the
        /// bound value in the same way as GetMax and GetMin.
        /// </summary>
        public (Registration Min, Registration Max) GetMinMax(Double Tmin = Double.NegativeInfinity, Double Tmax = double.PositiveInfinity)
        {
            if (Values.IndexesCount == 0) return (Registration.NaN, Registration.NaN);
            ValuesAtInterval(Tmin, Tmax, true).GetMinMax(v => v.Value, out var res_min, out _, out var res_max, out _);
            return (
                res_min.Time < Tmin ? Values[ Tmin ] : res_min.Time > Tmax ? Values[ Tmax ] : res_min,
                res_max.Time < Tmin ? Values[ Tmin ] : res_max.Time > Tmax ? Values[ Tmax ] : res_max);
        }

        /// <summary>
        /// Returns only the two values, as a NaN pair when there is no data.
        /// </summary>
        public (Double Min, Double Max) GetValuesRange(Double Tmin = Double.NegativeInfinity, Double Tmax = Double.PositiveInfinity)
            => Values.IndexesCount == 0
            ? ((Double)Registration.NaN, (Double)Registration.NaN)
            : GetMinMax(Tmin, Tmax) is (Registration Min, Registration Max)
            ? ((Double)Min.Value, (Double)Max.Value)
            : (0, 0);

        /// <summary>
        /// Builds the list eagerly and checks for cancellation on every step.
        /// </summary>
        public IEnumerable<Registration> GetRangeValues(Boolean OnlyRegistred, Double dt, Double Tmin, Double Tmax, CancellationToken Cancel = default)
        {
            if (Values.IndexesCount == 0) return Enumerable.Empty<Registration>();
            var data = new List<Registration>();
            for (var t = Tmin; t <= Tmax; t += dt)
            {
                Cancel.ThrowIfCancellationRequested();
                // Keeps a point only when t is an exact multiple of the period, counted from zero
                // and not from StartTime. Example: frequency 4, Tmin 0, dt 0.125 keeps 0, 0.25,
                // 0.5 and so on, while a dt such as 0.1 accumulates rounding errors and few points
                // match.
                if (!OnlyRegistred || t % (1 / Frequency) == 0)
                    data.Add(new(t, this[ t ]));
            }

            return data;
        }

        /// <summary>
        /// Initialization is only a reset: samples are emptied and the read flag is cleared.
        /// </summary>
        public virtual void Initialize() => Clear();

        public void SaveDataTo([NotNull] Stream stream) => _Values.SaveTo(stream);

        /// <summary>
        /// ConfigureAwait(false) keeps the continuation off the caller's synchronization context.
        /// </summary>
        public async Task SaveDataToAsync([NotNull] Stream stream, CancellationToken Cancel = default) => await _Values.SaveToAsync(stream, Cancel).ConfigureAwait(false);

        /// <summary>
        /// Supported registration rates in ascending order. The three converters below require
        /// exact values and throw for any other input.
        /// </summary>
        public enum RegistrationFrequency
        {
            /// <summary>1 раз в 4 секунды</summary>
            Frequency_0_25,
            /// <summary>1 раз в 2 секунды</summary>
            Frequency_0_5,
            /// <summary>1 раз в секунду</summary>
            Frequency_1,
            Frequency_2,
            Frequency_4,
            Frequency_8,
            Frequency_16
        }

        /// <summary>
        /// Returns the member's rate in registrations per second, for example Frequency_8 gives 8.
        /// </summary>
        public static double GetFrequencyByEnum(RegistrationFrequency frequency) => frequency switch
        {
            RegistrationFrequency.Frequency_0_25 => 0.25,
            RegistrationFrequency.Frequency_0_5 => 0.5,
            RegistrationFrequency.Frequency_1 => 1,
            RegistrationFrequency.Frequency_2 => 2,
            RegistrationFrequency.Frequency_4 => 4,
            RegistrationFrequency.Frequency_8 => 8,
            RegistrationFrequency.Frequency_16 => 16,
            _ => throw new ArgumentOutOfRangeException(nameof(frequency), "is not supported"),
        };

        /// <summary>
        /// The argument is the number of seconds between registrations: 4 gives Frequency_0_25 and
        /// 0.0625 gives Frequency_16. A value such as 0.2 throws.
        /// </summary>
        public static RegistrationFrequency GetFrequencyBySecond(double count) => count switch
        {
            4 => RegistrationFrequency.Frequency_0_25,
            2 => RegistrationFrequency.Frequency_0_5,
            1 => RegistrationFrequency.Frequency_1,
            0.5 => RegistrationFrequency.Frequency_2,
            0.25 => RegistrationFrequency.Frequency_4,
            0.125 => RegistrationFrequency.Frequency_8,
            0.0625 => RegistrationFrequency.Frequency_16,
            _ => throw new ArgumentOutOfRangeException(nameof(count), "is not supported"),
        };

        /// <summary>
        /// Here the argument equals the member's rate: 0.25 maps to Frequency_0_25 and 16 to
        /// Frequency_16.
        /// </summary>
        public static RegistrationFrequency GetFrequencyByPeriod(double period) => period switch
        {
            0.25 => RegistrationFrequency.Frequency_0_25,
            0.5 => RegistrationFrequency.Frequency_0_5,
            1 => RegistrationFrequency.Frequency_1,
            2 => RegistrationFrequency.Frequency_2,
            4 => RegistrationFrequency.Frequency_4,
            8 => RegistrationFrequency.Frequency_8,
            16 => RegistrationFrequency.Frequency_16,
            _ => throw new ArgumentOutOfRangeException(nameof(period), "is not supported"),
        };

        int _ID, _GroupID;
        /// <summary>
        /// Protected, so derived types can set the type without the setter's side effects or event.
        /// </summary>
        protected ParameterType _Type;
        bool _IsAUX, _NeedInterpolate;

        /// <summary>Код параметра</summary>
        public int ID { get => _ID; set => _ID = value; }

        /// <summary>Код группы параметров</summary>
        public int GroupID { get => _GroupID; set => _GroupID = value; }

        /// <summary>Частота регистрации параметра</summary>
        public Double Frequency { get => _Frequency; set => _Frequency = value < 0 ? throw new ArgumentOutOfRangeException(nameof(value), "Значение должно быть больше, либо равно 0") : value; }

        /// <summary>Время между измерениями параметра</summary>
        [XmlIgnore]
        public double TimeStep { get => 1 / _Frequency; set {
                // A step of zero or less throws. An infinite step stores frequency 0, which the
                // getter turns back into positive infinity, since 1 / 0.0 is infinity for doubles.
                if(value<=0) throw new ArgumentOutOfRangeException(nameof(value), "Значение должно быть больше 0");
                // Example: a step of 0.25 stores frequency 4.
                _Frequency = double.IsInfinity(value) ? 0 : 1/value;
            }
        }

        /// <summary>Тип параметра</summary>
        public ParameterType Type
        {
            get => _Type;
            set
            {
                // An unchanged type fires no event and reapplies no flags.
                if (_Type == value) return;
                // Discrete forces NeedInterpolate off, Binary forces it on, and Aux sets IsAUX.
                // Leaving Aux does not clear IsAUX, and other types leave both flags alone.
                switch (_Type = value)
                {
                    case ParameterType.Discrete: NeedInterpolate = false; break;
                    case ParameterType.Binary: NeedInterpolate = true; break;
                    case ParameterType.Aux: IsAUX = true; break;
                }
                // Raised after the flags are updated, so handlers see the final state.
                TypeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler TypeChanged;

        /// <summary>Необходимо ли интерполировать значения параметра между измерениями</summary>
        [XmlElement("bNeedInterpolate")]
        public bool NeedInterpolate
        {
            get => _NeedInterpolate;
            set
            {
                // Equal values return early, so NeedInterpolateChanged fires only on a real
                // change.
                if (_NeedInterpolate == value) return;
                _NeedInterpolate = value;
                NeedInterpolateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [PublicAPI]
        public event EventHandler NeedInterpolateChanged;

        /// <summary>Имя параметра</summary>
        [XmlIgnore]
        public string Name => CurrentLanguage.English ? NameEng : NameRus;

        [PublicAPI]
        public event EventHandler NameChanged;

        /// <summary>Имя параметра на русском языке</summary>        
        public String NameRus
        {
            get => _NameRus;
            set
            {
                // The comparison is ordinal and case-sensitive, so a change of case alone still
                // fires the events, even though Equals ignores case. The specific event fires
                // before the general NameChanged.
                if (String.Equals(_NameRus, value)) return;
                _NameRus = value;
                NameRusChanged?.Invoke(this, EventArgs.Empty);
                NameChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [PublicAPI]
        public event EventHandler NameRusChanged;

        /// <summary>Имя параметра на английском языке</summary>
        public string NameEng
        {
            get => _NameEng;
            set
            {
                // Same rule and event order as for the Russian name.
                if (string.Equals(_NameEng, value)) return;
                _NameEng = value;
                NameEngChanged?.Invoke(this, EventArgs.Empty);
                NameChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [PublicAPI]
        public event EventHandler NameEngChanged;

        /// <summary>Комментарий к параметру</summary>
        [XmlIgnore]
        public string Comment => CurrentLanguage.English ? CommentEng : CommentRus;

        /// <summary>Комментарий к параметру на русском языке</summary>        
        public string CommentRus { get => _CommentRus; set => _CommentRus = value; }

        /// <summary>Комментарий к параметру на английском языке</summary>        
        public string CommentEng { get => _CommentEng; set => _CommentEng = value; }

        /// <summary>Единицы измерения параметра</summary>
        [XmlIgnore]
        public String PhUnit => CurrentLanguage.English ? _PhUnitEng : _PhUnitRus;

        /// <summary>Единицы измерения параметра на русском языке</summary>        
        public String PhUnitRus { get => _PhUnitRus; set => _PhUnitRus = value; }

        /// <summary>Единицы измерения параметра на английском языке</summary>        
        public String PhUnitEng { get => _PhUnitEng; set => _PhUnitEng = value; }

        /// <summary>Выбранные единицы измерения параметра для модуля вывода</summary>
        public string PhUnitSelected
        {
            // A null or empty selection falls back to the unit of the current language, so
            // assigning an empty string restores the default.
            get => !string.IsNullOrEmpty(_PhUnitSelected) ? _PhUnitSelected : PhUnit;
            set => _PhUnitSelected = value;
        }

        /// <summary>Коэффициент преобразования выбранной единицы измерения и единицы измерения в записи</summary>
        /// <remarks>
        /// - 0 - преобразование не требуется
        /// - число - выбранная единица измерения худшего разрешения и визуализируется <see cref="Double.ToString()"/>
        /// - не число - выбранная единица измерения лучшего разрешения и визуализируется с заданной строковой маской
        /// </remarks>
        public double PhUnitCoefficient { get; set; }

        /// <summary>Является ли параметр вспомогательным</summary>
        public bool IsAUX
        {
            get => _IsAUX;
            set
            {
                // The event fires only when the flag actually changes.
                if (_IsAUX == value) return;
                _IsAUX = value;
                IsAUXChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [PublicAPI]
        public event EventHandler IsAUXChanged;

        /// <summary>Является ли параметр дискретным (1 - да, 0 - нет)</summary>
        public bool IsDiscrete => _Type == ParameterType.Discrete;

        /// <inheritdoc />
        public override bool Equals(object obj) => Equals(obj as Parameter);

            /// <inheritdoc />
        public bool Equals(Parameter other) => other != null && (ReferenceEquals(this, other) || _ID == other._ID && _Type == other._Type 
            && string.Equals(_NameRus, other._NameRus, StringComparison.OrdinalIgnoreCase)  && string.Equals(_NameEng, other._NameEng, StringComparison.OrdinalIgnoreCase));

            /// <inheritdoc />
        public override int GetHashCode()
        {
            // Unchecked lets the multiplications wrap on overflow instead of throwing.
            unchecked
            {
                var hashCode = _Type.GetHashCode();
                hashCode = (hashCode * 397) ^ _ID.GetHashCode();
                var cmp = StringComparer.OrdinalIgnoreCase;
                // Names are hashed case-insensitively to match Equals, so instances that compare
                // equal also hash equal. Changing ID, Type or a name while the instance sits in a
                // hashed collection changes its hash.
                hashCode = (hashCode * 397) ^ (_NameRus is null ? 0 : cmp.GetHashCode(_NameRus));
                hashCode = (hashCode * 397) ^ (_NameEng is null ? 0 : cmp.GetHashCode(_NameEng));
                return hashCode;
            }
        }

        /// <summary>
        /// The static object.Equals returns true for the same reference or two nulls and false when
        /// only one side is null. Otherwise it calls the virtual Equals, so the operator does not
        /// call itself.
        /// </summary>
        public static bool operator ==([CanBeNull] Parameter left, [CanBeNull] Parameter right) => Equals(left, right);

        /// <summary>Оператор не равно</summary>
        /// <param name="left">Левый элемент</param>
        /// <param name="right">Правый элемент</param>
        /// <returns>Результат проверки на неравенство</returns>
        public static bool operator !=([CanBeNull] Parameter left, [CanBeNull] Parameter right) => !Equals(left, right);
    }
}
