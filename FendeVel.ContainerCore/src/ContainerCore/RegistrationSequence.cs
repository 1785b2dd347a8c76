using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MathCore.Annotations;
using FendeVel.ContainerCore.Containers;

namespace FendeVel.ContainerCore
{
    /// <summary>Последовательность регистраций</summary>
    [DebuggerDisplay("Index:{IndexesCount} Values:{ValuesCount}({TimeInterval.Min}...{TimeInterval.Max} c)[{Amplitude.Min}-{Amplitude.Max}]")]
    public class RegistrationSequence : IReadOnlyCollection<Registration>
    {
        /// <summary>Значения регистраций</summary>
        [NotNull] private Registration[] _Values = Array.Empty<Registration>();

        /// <summary>Массив индексов</summary>
        [NotNull] private int[] _Index = Array.Empty<int>();

        /// <summary>Частота регистрации</summary>
        private double _Frequency;

        /// <summary>Приближённое значение</summary>
        private bool _UseInterpolation;

        private float _StartTime  = float.NaN;
        private float _EndTime    = float.NaN;
        private float _StartValue = float.NaN;
        private float _EndValue   = float.NaN;
        private float _MinValue     = float.NaN;
        private float _MinValueTime = float.NaN;
        private float _MaxValue     = float.NaN;
        private float _MaxValueTime = float.NaN;

        /// <summary>Частота регистрации</summary>
        public double Frequency => _Frequency;

        /// <summary>Временной шаг</summary>
        public double dt => 1 / _Frequency;

        /// <summary>Приближённое значение</summary>
        public bool UseInterpolation { get => _UseInterpolation; set => _UseInterpolation = value; }

        /// <summary>Значения регистраций</summary>
        [NotNull]
        public IReadOnlyList<Registration> RegistredValues => _Values;

        /// <summary>Массив индексов</summary>
        [NotNull]
        public IReadOnlyList<int> Indexes => _Index;
        /// <summary>Время первого отсчёта</summary>
        public float StartTime => _StartTime;
        /// <summary>Время последнего отсчёта</summary>
        public float EndTime => _EndTime;
        /// <summary>Интервал временных точек сигнала</summary>
        [NotNull] public MathCore.Interval TimeInterval => new MathCore.Interval(_StartTime, _EndTime);
        /// <summary>Перечисление времен регистрации</summary>
        [NotNull] public IEnumerable<float> Times => _Values.Select(v => v.Time);

        /// <summary>Значение в точке первого отсчёта</summary>
        public float StartValue => _StartValue;
        /// <summary>Значение в точке ппоследнего отсчёта</summary>
        public float EndValue => _EndValue;
        /// <summary>Минимальное значение ряда</summary>
        public float MinValue => _MinValue;
        /// <summary>Время минимальнго значения ряда</summary>
        public float MinValueTime => _MinValueTime;
        /// <summary>Регистрация минимального значения</summary>
        public Registration MinRegistration => new Registration(_MinValueTime, _MinValue);
        /// <summary>Максимальное значение ряда</summary>
        public float MaxValue => _MaxValue;
        /// <summary>Время максимального значения сигнала</summary>
        public float MaxValueTime => _MaxValueTime;
        /// <summary>Регистрация максимального значения</summary>
        public Registration MaxRegistration => new Registration(_MaxValueTime, _MaxValue);
        /// <summary>Ампилитуда сигнала</summary>
        [NotNull] public MathCore.Interval Amplitude => new MathCore.Interval(_MinValue, _MaxValue);
        /// <summary>Количество значений</summary>
        public int ValuesCount => _Values.Length;
        /// <summary>Количество индексов</summary>
        public int IndexesCount => _Index.Length;
        /// <summary>Перечисление всех значений регистраций по индексу</summary>
        public IEnumerable<Registration> AllValues
        {
            get
            {
                // This rebuilds one entry per index slot at uniform times from the start time.
                // Stored times are ignored, so repeated values come out at each slot they cover.
                var time_step    = 1 / _Frequency;
                var time = (double) _StartTime;
                foreach (var i in _Index)
                {
                    yield return new Registration(time, _Values[i].Value);
                    time += time_step;
                }
            }
        }

        /// <summary>Значение в заданный момент времени</summary>
        /// <param name="Time">Время</param>
        public Registration this[double Time] => Value(Time);

        /// <summary>Конструктор последовательности регистраций</summary>
        /// <param name="Frequency">Частота регистрации</param>
        /// <param name="UseInterpolation">Используется ли линейная интерполяция значений</param>
        public RegistrationSequence(double Frequency, bool UseInterpolation = false)
        {
            _Frequency = Frequency;
            _UseInterpolation = UseInterpolation;
        }

        /// <summary>Индекс отсчёта в заданный момент времени</summary>
        /// <param name="Time">Время</param>
        /// <returns>Индекс отсчёта в заданный момент времени</returns>
        public int IndexOf(double Time) => Math.Max(0, Math.Min(_Index.Length - 1, (int) (_Frequency * (Time - _StartTime))));
        /// <summary>Индекс значения в значении в заданный момент времени</summary>
        /// <param name="Time">Время</param>
        /// <returns>Индекс значения в значении в заданный момент времени</returns>
        public int ValueIndexOf(double Time) => _Index[IndexOf(Time)];

        /// <summary>Значение регистрации в заданый момент времени по точному времени записи</summary>
        /// <param name="Time">Время регистрации</param>
        /// <returns>Значение регистрации</returns>
        public Registration Registration(double Time) => _Values[ValueIndexOf(Time)];

        /// <summary>
        /// Поиск регистрации недостающего времениного отсчёта
        /// </summary>
        /// <param name="Time">Запрошенное время</param>
        /// <returns>Время регистрации предыдущей точки дискретизации</returns>
        public Registration GetRegistrationAtTimeDiscret(double Time)
        {
            var IndexOf = this.IndexOf(Time);
            // The time is snapped down to its sampling slot. Example: at 10 Hz with a start of 0,
            // t=0.37 gives slot 3 and time 0.3.
            return new Registration(_StartTime + (IndexOf / _Frequency), _Values[_Index[IndexOf]].Value);
        }

        /// <summary>Поиск следующей регистрации от указанного времени</summary>
        /// <param name="Time">Время, для которого осуществляется поиск следующей регистрации</param>
        /// <returns>Регистрация, первая после текущей позиции</returns>
        public Registration GetNextRegistredValue(double Time)
        {
            var indexes = _Index;
            if (indexes.Length == 0) return FendeVel.ContainerCore.Registration.NaN;
            if (Time < _StartTime) Time = _StartTime;
            // Past the end, the requested time is returned paired with the last value instead of a
            // stored registration.
            if (Time >= _EndTime) return new Registration(Time, _EndValue);
            var i_time    = IndexOf(Time);
            var i_index   = indexes[i_time];
            var regs = _Values;
            // The next stored value follows the current slot's value in _Values, because values
            // are appended in time order.
            return i_index + 1 < regs.Length ? regs[i_index + 1] : Value(EndTime);
        }


        /// <summary>Поиск последней регистрации до указанного времени</summary>
        /// <param name="Time">Время, для которого осуществляется поиск предшествующей регистрации</param>
        /// <returns>Регистрация, первая до текущей позиции</returns>
        public Registration GetPreviousRegistredValue(double Time)
        {
            var indexes = _Index;
            if (indexes.Length == 0) return FendeVel.ContainerCore.Registration.NaN;
            // At or before the start, and at or after the end, a synthesized registration is
            // returned with the query time.
            if (Time <= _StartTime) return new Registration(Time, _StartValue);
            if (Time >= _EndTime) return new Registration(Time, _EndValue);
            var i_time  = IndexOf(Time);
            var i_index = indexes[i_time];
            var regs    = _Values;
            return i_index - 1 > 0 ? regs[i_index - 1] : regs[0];
        }

        /// <summary>Значение в заданый момент времени</summary>
        /// <param name="Time">Время, в котором запрашивается значение сигнала</param>
        /// <returns>Значение сигнала в указанный момент времени</returns>
        public Registration Value(in double Time)
        {
            var indexes = _Index;
            if (indexes.Length == 0) return FendeVel.ContainerCore.Registration.NaN;
            var len = indexes.Length;
            if (len == 0) return FendeVel.ContainerCore.Registration.NaN;
            // Queries outside the recorded range return the boundary value stamped with the query
            // time.
            if (Time <= _StartTime) return new Registration(Time, _StartValue);
            if (Time >= _EndTime) return new Registration(Time, _EndValue);
            var i             = IndexOf(Time);
            var index         = indexes[i];

            // Without interpolation, at the last slot, or exactly on a sampling instant, the
            // stored value of that slot is returned.
            if (!_UseInterpolation || i == len - 1 || IsRegistered(Time)) return new Registration(Time, _Values[index].Value);

            var next_index = indexes[i + 1];
            // Two slots sharing one stored value lie on a flat stretch, so interpolation would
            // return the same number anyway.
            if (next_index == index) return new Registration(Time, _Values[index].Value);
            var (t2, v2) = _Values[next_index];
            // The left point is placed one step before the next stored sample, not at the actual
            // time of the current one, because the stored time of a repeated value may be many
            // steps earlier.
            var t1 = (float) (t2 - dt);
            var v1 = _Values[index].Value;
            // При этом мы линейно интерпонируем выборочные значения
            var v = LinearInterpolation(t1, v1, t2, v2, Time);
            return new Registration(Time, v);
        }

        /// <summary>Последнее по индексу значение</summary>
        /// <param name="Time">Время</param>
        public Registration GetLastRegistredValue(in double Time)
        {
            // NaN is returned at or before the start, unlike Value, which returns the start value
            // there.
            if (Time <= _StartTime || _Index.Length == 0) return FendeVel.ContainerCore.Registration.NaN;
            // From the end onward, the last stored registration is returned with its own time.
            if (Time >= _EndTime) { var reg = _Values; return reg[reg.Length - 1]; }
            var i         = IndexOf(Time);
            var index     = _Index[i];
            return _Values[index];
        }

        /// <summary>Сдвиг времени первой регистрации данных</summary>
        private double? _TimeShift;

        /// <summary>Сдвиг времени первой регистрации данных</summary>
        [NotNull]
        public double? TimeShift
        {
            // The shift is computed lazily, once, as the start time modulo one step, and is then
            // cached. A later change of start time or frequency through loading does not reset it.
            get => _TimeShift ?? (_TimeShift = _StartTime % dt);
            set => _TimeShift = value;
        }

        /// <summary>Проверка наличия индекса регистрации</summary>
        /// <param name="Time">Проверяемое время</param>
        /// <returns>Истина, если индекс зарегистрирован</returns>
        public bool IsRegistered(in double Time) => (((Time - TimeShift) % dt) is { } d && d == 0);

        /// <summary>Получение дискретных регистраций по заданному интервалу регистраций</summary>
        /// <param name="Tmin">Начало интервала</param>
        /// <param name="Tmax">Конец интервала</param>
        /// <param name="frequency">Частота дискретизации запрашиваемых значений</param>
        /// <returns>Дискретная последовательность регистраций</returns>
        [NotNull]
        public Registration[] GetRegistrationRange(double Tmin, double Tmax, double frequency)
        {
            if (_Index.Length == 0) return Array.Empty<Registration>();
            var dt              = 1 / _Frequency;
            var registrations = new List<Registration>();
            // Here the step between queried times is one period of the frequency argument. A
            // point is kept when its phase within dt is smaller than that step.
            var step = 1 / frequency;
            for (var i = Tmin; i <= Tmax; i += step)
                if ((i % dt) < step)
                    registrations.Add(RefValue(i));
            return registrations.ToArray();
        }

        /// <summary>Представление ссылки на запрашиваемый элемент регистрации</summary>
        /// <param name="Time">Время, для которого следует вернуть значение</param>
        /// <returns>Реф значения</returns>
        public ref Registration RefValue(in double Time)
        {
            var indexes = _Index;
            // Returns a reference into the stored array, so writing through it changes the
            // sequence itself.
            if (indexes.Length != 0) return ref _Values[indexes[IndexOf(Time)]];
            // With no data, the reference points into a new one-element array, so writes through
            // it reach nothing shared.
            return ref new Registration[] { FendeVel.ContainerCore.Registration.NaN }[0];
        }

        /// <summary>Получение последовательности значений</summary>
        /// <param name="times">Перечисление запрашиваемых моментов времени</param>
        /// <returns>Перечисление значений запрвашиваемых моментов времени</returns>
        [NotNull]
        public IEnumerable<double> GetValues([CanBeNull] IEnumerable<double> times)
        {
            if (times is null || _Index.Length == 0) yield break;
            foreach (var t in times)
                yield return Value(t).Value;
        }

        /// <summary>Перечисление регистраций на временном интервале</summary>
        /// <param name="Time">Интервал времени</param>
        /// <returns>Перечисление значений регистраций</returns>
        public IEnumerable<Registration> ValuesAtInterval((double Tmin, double Tmax) Time) => !(Time.Tmax > Time.Tmin)
                                                                                                  ? ValuesAtInterval(Time.Tmin, double.PositiveInfinity).Concat(ValuesAtInterval(double.NegativeInfinity, Time.Tmax))
                                                                                                  : ValuesAtInterval(Time.Tmin, Time.Tmax);

        /// <summary>Перечисление регистраций на временном интервале</summary>
        /// <param name="Time">Интервал времени</param>
        /// <returns>Перечисление значений регистраций</returns>
        public IEnumerable<Registration> ValuesAtInterval(MathCore.Interval Time) => !(Time.Max > Time.Min)
                                                                                          ? ValuesAtInterval(Time.Min, double.PositiveInfinity).Concat(ValuesAtInterval(double.NegativeInfinity, Time.Max))
                                                                                          : ValuesAtInterval(Time.Min, Time.Max);

        /// <summary>Перечисление регистраций на временном интервале</summary>
        /// <param name="Tmin">Левая граница интервала</param>
        /// <param name="Tmax">Правай граница интервала</param>
        /// <param name="Strong">Строго на границах клипировать значения регистраций</param>
        /// <returns>Перечисление значений регистраций</returns>
        public IEnumerable<Registration> ValuesAtInterval(double Tmin = double.NegativeInfinity, double Tmax = double.PositiveInfinity, bool Strong = true)
        {
            // An empty or inverted range yields nothing, and so does a sequence with no data.
            if (Tmin >= Tmax || _Index.Length == 0) yield break;
            var t_min          = Math.Max(Tmin, _StartTime);
            var t_max          = Math.Min(Tmax, _EndTime);
            var i_low_index    = ValueIndexOf(t_min);
            var regs   = RegistredValues;
            var count = regs.Count;
            var i_high_index   = ValueIndexOf(t_max);
            if (Strong)
            {
                for (var i = i_low_index; i <= i_high_index && i < count; i++)
                {
                    var reg = regs[i];
                    // With Strong set, registrations outside the range keep their values but have
                    // their times clamped to the nearest bound.
                    if (reg.Time    < t_min) yield return new Registration(t_min, reg.Value);
                    else if (reg.Time > t_max) yield return new Registration(t_max, reg.Value);
                    else yield return reg;
                }
            }
            else
                for (var i = i_low_index; i <= i_high_index && i < count; i++)
                    yield return regs[i];
        }

        /// <summary>Вычисление значения по линейной интерполяции</summary>
        /// <param name="t1">Время предыдущей регистрации</param>
        /// <param name="v1">Значение предыдущей регистрации</param>
        /// <param name="t2">Время следующей регистрации</param>
        /// <param name="v2">Значение следующей регистрации</param>
        /// <param name="Time">Искомое время</param>
        /// <returns>Значение expected value</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static float LinearInterpolation(float t1, float v1, float t2, float v2, double Time) => (float) ((((double) v2 - v1) / (t2 - t1) * (Time - t1)) + v1);

        /// <summary>Загрузка данных в объект регистраций</summary>
        /// <param name="Tmax">Максимально возможное время регистрации</param>
        /// <param name="Frequency">Частота регистраций</param>
        /// <returns>Загрузчик данных</returns>
        [NotNull]
        public DataLoader LoadData(double Tmax, double Frequency)
        {
            return new DataLoader(this, Frequency, Tmax);
        }
        /// <summary>Загрузка данных в объект регистраций</summary>
        /// <param name="Tmax">Максимально возможное время регистрации</param>
        /// <returns>Загрузчик данных</returns>
        [NotNull]
        public DataLoader LoadData(double Tmax) => new DataLoader(this, _Frequency, Tmax);

        /// <summary>Загрузка данных</summary>
        /// <param name="Indexes">Массив индексов данных</param>
        /// <param name="Values">Значения регистраций</param>
        /// <param name="Info">Информация о параметре</param>
        internal void LoadData(int[] Indexes, Registration[] Values, ParameterInfo Info)
        {
            // The arrays are taken as given, without a copy, so the caller must not change them
            // afterwards.
            _Values = Values;
            _Index  = Indexes;
            // An empty value array resets every statistic to NaN through Clear.
            if (Values.Length == 0) { Clear(); return; }
            // The frequency is kept when the info does not give a positive value.
            if (Info.Frequency > 0) _Frequency = Info.Frequency;
            var values = Info.Values;
            (_StartTime, _StartValue) = values.Start;
            (_EndTime, _EndValue)     = values.End;
            (_MinValueTime, _MinValue) = values.Minimum;
            (_MaxValueTime, _MaxValue) = values.Maximum;
        }

        private void SetData([NotNull] Registration[] Values, [NotNull] int[] Index, double Frequency = -1)
        {
            _Values = Values;
            _Index  = Index;
            if (Values.Length == 0) { Clear(); return; }
            // A frequency of zero or less, including the default -1, keeps the current _Frequency.
            // This is how LoadFrom keeps the rate set in the constructor.
            if (Frequency > 0) _Frequency = Frequency;
            (_StartTime, _StartValue) = Values[0]                 ;
            _EndValue = Values[Values.Length - 1].Value;
            // The end time comes from the slot count, not from the last stored time, because
            // repeats of the last value add slots without adding values. Example: a start of 1, 11
            // slots at 10 Hz gives an end of 2.
            _EndTime  = (float) (_StartTime + ((Index.Length - 1) / _Frequency));
            _Values.GetMinMax(r => r.Value, out var min, out _, out var max, out _);
            (_MinValueTime, _MinValue) = min;
            (_MaxValueTime, _MaxValue) = max;
        }

        /// <summary>Сохранение данных регистраций в бинарном формате в поток</summary>
        /// <param name="stream">Выходной поток</param>
        /// <exception cref="ArgumentNullException">Если <paramref name="stream"/> равен null</exception>
        /// <exception cref="InvalidOperationException">Если <paramref name="stream"/> доступен только для чтения</exception>
        public void SaveTo([NotNull] Stream stream)
        {
            if (stream is null) throw new ArgumentNullException(nameof(stream));
            if (!stream.CanWrite) throw new InvalidOperationException("Невозможно сохранить данные. Поток только для чтения.");
            // The writer is opened with leaveOpen true, so the caller's stream stays open after
            // saving.
            using var writer = new BinaryWriter(stream, Encoding.Default, true);
            // Format: frequency (double), interpolation flag (bool), value count (int) followed by
            // time/value float pairs, then index count (int) followed by int indexes. LoadFrom
            // reads the fields in this same order.
            writer.Write(_Frequency);
            writer.Write(_UseInterpolation);
            writer.Write(_Values.Length);
            foreach (var (time, value) in _Values)
            {
                writer.Write(time);
                writer.Write(value);
            }

            writer.Write(_Index.Length);
            foreach (var i in _Index)
                writer.Write(i);
        }
        /// <summary>Сохранение данных регистраций в бинарном формате в поток</summary>
        /// <param name="stream">Выходной поток</param>
        public void SaveValuesTo([NotNull] Stream stream)
        {
            using var writer = new BinaryWriter(stream, Encoding.Default, true);
            foreach (var (time, value) in _Values)
            {
                writer.Write(time);
                writer.Write(value);
            }
        }
        /// <summary>Сохранение индексов регистраций в бинарном формате в поток</summary>
        /// <param name="stream">Выходной поток</param>
        public void SaveIndexesTo([NotNull] Stream stream)
        {
            // Each index is written as 4 raw bytes in the machine's byte order, with no count
            // prefix. The reader infers the count from the stream length.
            var indexbytes = new byte[_Index.Length * 4];
            Buffer.BlockCopy(_Index, 0, indexbytes, 0, indexbytes.Length);
               stream.Write(indexbytes, 0, indexbytes.Length);
        }

        /// <summary>Асинхронное сохранение данных регистраций в бинарном формате в поток</summary>
        /// <param name="stream">Выходной поток</param>
        /// <param name="Cancel">Токен асинхронной отмены процесса сохранения данных</param>
        /// <returns>Задача асинхронного сохранения данных в поток</returns>
        /// <exception cref="ArgumentNullException">Если <paramref name="stream"/> равен null</exception>
        /// <exception cref="InvalidOperationException">Если <paramref name="stream"/> доступен только для чтения</exception>
        public async Task SaveToAsync([NotNull] Stream stream, CancellationToken Cancel = default)
        {
            Cancel.ThrowIfCancellationRequested();
            if (stream is null) throw new ArgumentNullException(nameof(stream));
            if (!stream.CanWrite) throw new InvalidOperationException("Невозможно сохранить данные. Поток только для чтения.");
            using var writer = new BinaryWriter(stream, Encoding.Default, true);
            await writer.WriteAsync(_Frequency, Cancel).ConfigureAwait(false);
            await writer.WriteAsync(_UseInterpolation, Cancel).ConfigureAwait(false);
            await writer.WriteAsync(_Values.Length, Cancel).ConfigureAwait(false);
            foreach (var (time, value) in _Values)
            {
                Cancel.ThrowIfCancellationRequested();
                await writer.WriteAsync(time, Cancel).ConfigureAwait(false);
                await writer.WriteAsync(value, Cancel).ConfigureAwait(false);
            }

            await writer.WriteAsync(_Index.Length, Cancel).ConfigureAwait(false);
            foreach (var i in _Index)
            {
                Cancel.ThrowIfCancellationRequested();
                await writer.WriteAsync(i, Cancel).ConfigureAwait(false);
            }
        }

        /// <summary>Асинхронное сохранение данных регистраций в бинарном формате в поток</summary>
        /// <param name="stream">Выходной поток</param>
        /// <param name="Cancel">Токен асинхронной отмены процесса сохранения данных</param>
        public async Task SaveValuesToAsync([NotNull] Stream stream, CancellationToken Cancel = default)
        {
            using var writer = new BinaryWriter(stream, Encoding.Default, true);
            foreach (var (time, value) in _Values)
            {
                await writer.WriteAsync(time, Cancel).ConfigureAwait(false);
                await writer.WriteAsync(value, Cancel).ConfigureAwait(false);
            }
        }
        /// <summary>Асинхронное сохранение индексов регистраций в бинарном формате в поток</summary>
        /// <param name="stream">Выходной поток</param>
        /// <param name="Cancel">Токен асинхронной отмены процесса сохранения данных</param>
        public async Task SaveIndexesToAsync([NotNull] Stream stream, CancellationToken Cancel = default)
        {
            var indexbytes = new byte[_Index.Length * 4];
            Buffer.BlockCopy(_Index, 0, indexbytes, 0, indexbytes.Length);
            await stream.WriteAsync(indexbytes, 0, indexbytes.Length, Cancel).ConfigureAwait(false);
        }

        /// <summary>Загрузка данных код бинарную последовательность в потоке</summary>
        /// <param name="stream">Входной поток загрузчика данных в бинарном формате</param>
        /// <exception cref="ArgumentNullException">Если <paramref name="stream"/> равен null</exception>
        /// <exception cref="InvalidOperationException">Если <paramref name="stream"/> доступен только для записи</exception>
        public void LoadFrom([NotNull] Stream stream)
        {
            if (stream is null) throw new ArgumentNullException(nameof(stream));
            if (!stream.CanRead) throw new InvalidOperationException("Невозможно прочитать данные данные. Поток только для записи.");

            using var reader     = new BinaryReader(stream, Encoding.Default, true);
            // The stored frequency and flag are read only to advance past them. The instance keeps
            // its own settings.
            reader.ReadDouble();
            reader.ReadBoolean();
            var    values_count = reader.ReadInt32();
            // The capacity is checked against the remaining stream bytes, so a corrupted count
            // fails before a huge allocation.
            var    values       = new List<Registration>(GetCapacity(values_count, 8, stream));
            for (var i = 0; i < values_count; i++)
            {
                var time  = reader.ReadSingle();
                var value = reader.ReadSingle();
                values.Add(new Registration(time, value));
            }

            var index_count = reader.ReadInt32();
            var index       = new List<int>(GetCapacity(index_count, 4, stream));
            for (var i = 0; i < index_count; i++)
                index.Add(reader.ReadInt32());
            var index_array = index.ToArray();
            // Indexes are validated before anything is replaced, so bad data throws and leaves the
            // current state unchanged.
            CheckIndexes(index_array, values.Count);
            SetData(values.ToArray(), index_array);
        }

        /// <summary>Определение начальной ёмкости буфера для заданного в потоке числа элементов</summary>
        /// <param name="Count">Число элементов, указанное в потоке</param>
        /// <param name="ItemSize">Размер элемента в байтах</param>
        /// <param name="stream">Поток данных</param>
        /// <returns>Начальная ёмкость буфера</returns>
        private static int GetCapacity(int Count, int ItemSize, [NotNull] Stream stream)
        {
            if (Count < 0) throw new InvalidDataException("Некорректный формат данных: отрицательное число элементов.");
            // Streams that cannot seek have no known length. Capacity 0 lets the list grow as
            // items are actually read.
            if (!stream.CanSeek) return 0;
            // The product is taken in long so that a large count times the item size cannot
            // overflow int.
            if ((long) Count * ItemSize > stream.Length - stream.Position)
                throw new InvalidDataException("Некорректный формат данных: число элементов превышает размер потока.");
            return Count;
        }

        /// <summary>Проверка соответствия индексов массиву значений</summary>
        /// <param name="Index">Массив индексов</param>
        /// <param name="ValuesCount">Число значений</param>
        private static void CheckIndexes([NotNull] int[] Index, int ValuesCount)
        {
            // With no values, index checking is skipped and SetData then clears the sequence.
            if (ValuesCount == 0) return;
            foreach (var i in Index)
                if (i < 0 || i >= ValuesCount)
                    throw new InvalidDataException("Некорректный формат данных: индекс за пределами массива значений.");
        }

        /// <summary>Загрузка данных из двух бинарных потоков (отдельно для значений и отдельно для индексов)</summary>
        /// <param name="ValuesStream">Поток значений регистраций</param>
        /// <param name="IndexesStream">Поток индексов отсчётов</param>
        public void LoadFrom([NotNull] Stream ValuesStream, [NotNull] Stream IndexesStream)
        {
            // The counts come from the stream lengths: 8 bytes per time/value pair and 4 per
            // index. Trailing partial bytes are ignored.
            var values = new Registration[ValuesStream.Length / 8];
            var index  = new int[IndexesStream.Length / 4];
            {
                using var values_reader = new BinaryReader(ValuesStream, Encoding.Default, true);
                for (var i = 0; i < values.Length; i++)
                {
                    var time  = values_reader.ReadSingle();
                    var value = values_reader.ReadSingle();
                    values[i] = new Registration(time, value);
                }
            }

            var index_bytes = IndexesStream.ToArray();
            Buffer.BlockCopy(index_bytes, 0, index, 0, index.Length * 4);

            CheckIndexes(index, values.Length);
            SetData(values, index);
        }

        /// <summary>Загрузка данных код бинарную последовательность в потоке</summary>
        /// <param name="stream">Входной поток загрузчика данных в бинарном формате</param>
        /// <param name="Cancel">Токен отмены асинхронного задания</param>
        /// <returns>Задача ассинхронной загрузки данных из потока</returns>
        /// <exception cref="ArgumentNullException">Если <paramref name="stream"/> равен null</exception>
        /// <exception cref="InvalidOperationException">Если <paramref name="stream"/> доступен только для записи</exception>
        /// <exception cref="OperationCanceledException">Если задача была отменена токеном <paramref name="Cancel"/></exception>
        public async Task LoadFromAsync([NotNull] Stream stream, CancellationToken Cancel = default)
        {
            if (stream is null) throw new ArgumentNullException(nameof(stream));
            if (!stream.CanRead) throw new InvalidOperationException("Невозможно прочитать данные данные. Поток только для записи.");
            Cancel.ThrowIfCancellationRequested();

            using var reader = new BinaryReader(stream, Encoding.Default, true);
            await reader.ReadDoubleAsync(Cancel).ConfigureAwait(false);
            await reader.ReadBooleanAsync(Cancel).ConfigureAwait(false);
            var values_length = await reader.ReadInt32Async(Cancel).ConfigureAwait(false);
            Cancel.ThrowIfCancellationRequested();
            var values = new List<Registration>(GetCapacity(values_length, 8, stream));
            for (var i = 0; i < values_length; i++)
            {
                Cancel.ThrowIfCancellationRequested();
                var time  = await reader.ReadSingleAsync(Cancel).ConfigureAwait(false);
                var value = await reader.ReadSingleAsync(Cancel).ConfigureAwait(false);
                values.Add(new Registration(time, value));
            }

            var index_count = await reader.ReadInt32Async(Cancel).ConfigureAwait(false);
            Cancel.ThrowIfCancellationRequested();
            var index = new List<int>(GetCapacity(index_count, 4, stream));
            for (var i = 0; i < index_count; i++)
            {
                Cancel.ThrowIfCancellationRequested();
                index.Add(await reader.ReadInt32Async(Cancel).ConfigureAwait(false));
            }
            Cancel.ThrowIfCancellationRequested();
            var index_array = index.ToArray();
            CheckIndexes(index_array, values.Count);
            SetData(values.ToArray(), index_array);
        }

        /// <summary>Загрузка данных из двух бинарных потоков (отдельно для значений и отдельно для индексов)</summary>
        /// <param name="ValuesStream">Поток значений регистраций</param>
        /// <param name="IndexesStream">Поток индексов отсчётов</param>
        /// <param name="Cancel">Токен отмены задачи асинхронной загрузки данных из потоков</param>
        public async Task LoadFromAsync([NotNull] Stream ValuesStream, [NotNull] Stream IndexesStream, CancellationToken Cancel = default)
        {
            var values = new Registration[ValuesStream.Length / 8];
            var index  = new int[IndexesStream.Length  / 4];
            var bytes  = new byte[8];
            for (var i = 0; i < values.Length; i++)
            {
                // The count returned by ReadAsync is not checked. Each iteration decodes whatever
                // the 8-byte buffer holds.
                await ValuesStream.ReadAsync(bytes, 0, 8, Cancel).ConfigureAwait(false);
                var time  = BitConverter.ToSingle(bytes, 0);
                var value = BitConverter.ToSingle(bytes, 4);
                values[i] = new Registration(time, value);
            }

            bytes = await IndexesStream.ToArrayAsync(Cancel).ConfigureAwait(false);
            Buffer.BlockCopy(bytes, 0, index, 0, index.Length * 4);
            CheckIndexes(index, values.Length);
            SetData(values, index);
        }

        /// <summary>Очистка данных регистраций</summary>
        public void Clear()
        {
            _Values = Array.Empty<Registration>();
            _Index  = Array.Empty<int>();
            // The start and end values are not reset here.
            _StartTime = _EndTime = _MinValue = _MinValueTime = _MaxValue = _MaxValueTime = float.NaN;
        }

        /// <summary>Перечисление значений регистраций</summary>
        /// <returns>Перечисление значений регистраций</returns>
        public IEnumerator<Registration> GetEnumerator() => ((IEnumerable<Registration>) _Values).GetEnumerator();

        /// <summary>Получение значения реального интеграла в заданном временном интервале</summary>
        /// <param name="Tmin">Начало интервала</param>
        /// <param name="Tmax">Конец интервала</param>
        /// <param name="dt">Шаг дискретизации значений подинтегрального выражения</param>
        /// <returns>Значение интеграла</returns>
        public double GetIntegralValue(double Tmin = Double.NegativeInfinity, double Tmax = Double.PositiveInfinity, double dt = 0)
        {
            if (_Index.Length == 0) return Double.NaN;
            if (double.IsNegativeInfinity(Tmin)) Tmin = _StartTime;
            if (double.IsPositiveInfinity(Tmax)) Tmax = _EndTime;
            // A zero step means the native sampling step.
            if (Math.Abs(dt) < double.Epsilon) dt = 1 / _Frequency;
            // An interval shorter than one step integrates to 0.
            if (Math.Abs(Tmax - Tmin) < dt) return 0;
            var value = 0d;
            // The last sub-interval ends at t+dt, so the loop stops one step early to stay within
            // Tmax.
            Tmax -= dt;
            for (var t = Tmin; t <= Tmax; t += dt)
                value += (float) this[t] + (float) this[t + dt];
            return value * dt / 2;
        }

        /// <summary>Расчёт интеграла</summary>
        /// <param name="Tmin">Начало интервала интегрирования</param>
        /// <param name="Tmax">Конец интервала интегрирования</param>
        /// <param name="dt">Шаг дискретизации</param>
        /// <returns>Интегральное последовательность</returns>
        [NotNull]
        public RegistrationSequence GetIntegral(double Tmin = double.NegativeInfinity, double Tmax = double.PositiveInfinity, double dt = 0)
        {
            var integral = new RegistrationSequence(_Frequency, _UseInterpolation);
            if (_Index.Length == 0) return integral;
            if (double.IsNegativeInfinity(Tmin)) Tmin = _StartTime;
            if (double.IsPositiveInfinity(Tmax)) Tmax = _EndTime;
            if (Math.Abs(dt) < double.Epsilon) dt = 1 / _Frequency;
            if (Math.Abs(Tmax - Tmin) < dt) return integral;
            Tmax -= dt;
            using var loader = integral.LoadData(_EndTime);
            var    value = 0d;
            for (var t = Tmin; t <= Tmax; t += dt)
            {
                // A running trapezoid sum, recorded at the left edge t of each sub-interval.
                value += (((float) this[t]) + (float) this[t + dt]) * dt / 2;
                loader.Add(t, value);
            }

            return integral;
        }

        /// <summary>Дифференциал</summary>
        /// <param name="Tmin">Начало интервала распространения дифференциальной последовательности</param>
        /// <param name="Tmax">Конец интервала распространения дифференциалъной последовательности</param>
        /// <param name="dt">Шаг дискретизации</param>
        /// <returns>Последовательность дифференциалов</returns>
        [NotNull]
        public RegistrationSequence GetDifferential(double Tmin = double.NegativeInfinity, double Tmax = double.PositiveInfinity, double dt = 0)
        {
            var der = new RegistrationSequence(_Frequency, _UseInterpolation);
            if (_Index.Length == 0) return der;
            if (double.IsNegativeInfinity(Tmin)) Tmin = _StartTime;
            if (double.IsPositiveInfinity(Tmax)) Tmax = _EndTime;
            // Unlike the integral, a negative dt is also replaced by the native step here.
            if (dt < double.Epsilon) dt = 1 / _Frequency;
            if (Math.Abs(Tmax - Tmin) < dt) return der;
            using var loader = der.LoadData(_EndTime);
            if (_UseInterpolation)
            {
                Tmax -= dt;
                for (var t = Tmin; t <= Tmax; t += dt)
                    loader.Add(t, ((float) this[t + dt] - (float) this[t]) / dt);
            }
            else
            {
                // Without interpolation, each slope is taken between neighbouring stored values
                // and placed at their midpoint time. Long flat stretches therefore give one slope
                // spread over their whole span.
                for (var i = 0; i < _Values.Length - 1; i++)
                {
                    var (t1, v1) = _Values[i];
                    var (t2, v2) = _Values[i + 1];
                    loader.Add((t1 + t2) / 2, (v2 - v1) / (t2 - t1));
                }
            }

            return der;
        }

        /// <summary>Сложение последовательностей</summary>
        /// <param name="X">Первая последовательность</param>
        /// <param name="Y">Вторая последовательность</param>
        /// <returns>Сумма двух последовательностей</returns>
        [NotNull]
        public static RegistrationSequence operator +([NotNull] RegistrationSequence X, [NotNull] RegistrationSequence Y)
        {
            // The result uses the lower rate of the two, over the overlap of both time ranges
            // only.
            var frq    = Math.Min(X._Frequency, Y._Frequency);
            var seq    = new RegistrationSequence(frq, X._UseInterpolation || Y._UseInterpolation);
            var end    = Math.Min(X._EndTime, Y._EndTime);
            var step   = 1 / frq;
            using var loader = seq.LoadData(end);
            for (double t = Math.Max(X._StartTime, Y._StartTime); t <= end; t += step)
                loader.Add(t, (float) X[t] + (float) Y[t]);
            return seq;
        }
        /// <summary>Разность двух последовательностей</summary>
        /// <param name="X">Первая последовательность</param>
        /// <param name="Y">Вторая последовательность</param>
        /// <returns>Разность двух последовательностей</returns>
        [NotNull]
        public static RegistrationSequence operator -([NotNull] RegistrationSequence X, [NotNull] RegistrationSequence Y)
        {
            var frq    = Math.Min(X._Frequency, Y._Frequency);
            var seq    = new RegistrationSequence(frq, X._UseInterpolation || Y._UseInterpolation);
            var end    = Math.Min(X._EndTime, Y._EndTime);
            var step   = 1 / frq;
            using var loader = seq.LoadData(end);
            // Same grid and overlap rule as addition.
            for (double t = Math.Max(X._StartTime, Y._StartTime); t <= end; t += step)
                loader.Add(t, (float) X[t] - (float) Y[t]);
            return seq;
        }

        /// <summary>Сложение последовательности с заданным значенем</summary>
        /// <param name="Sequence">Последовательность регистраций</param>
        /// <param name="value">Добавляемое значени</param>
        /// <returns>Сумма последовательности и заданного значения</returns>
        [NotNull]
        public static RegistrationSequence operator +([NotNull] RegistrationSequence Sequence, double value)
        {
            var seq = new RegistrationSequence(Sequence._Frequency, Sequence._UseInterpolation);
            using var loader = seq.LoadData(Sequence._EndTime);
            // The result keeps the source times, but the loader rebuilds the index, so equal
            // results merge and gaps are refilled.
            foreach (var (time, v) in Sequence._Values) loader.Add(time, v + value);
            AddTail(loader, Sequence);
            return seq;
        }
        /// <summary>Сложение последовательности с заданным значенем</summary>
        /// <param name="value">Добавляемое значени</param>
        /// <param name="Sequence">Последовательность регистраций</param>
        /// <returns>Сумма последовательности и заданного значения</returns>
        [NotNull]
        public static RegistrationSequence operator +(double value, [NotNull] RegistrationSequence Sequence)
        {
            var seq = new RegistrationSequence(Sequence._Frequency, Sequence._UseInterpolation);
            using var loader = seq.LoadData(Sequence._EndTime);
            foreach (var (time, v) in Sequence._Values) loader.Add(time, v + value);
            AddTail(loader, Sequence);
            return seq;
        }
        /// <summary>Вычитание из последовательности заданного значения</summary>
        /// <param name="Sequence">Последовательность регистраций</param>
        /// <param name="value">Добавляемое значени</param>
        /// <returns>Разность последовательности и заданного значения</returns>
        [NotNull]
        public static RegistrationSequence operator -([NotNull] RegistrationSequence Sequence, double value)
        {
            var seq = new RegistrationSequence(Sequence._Frequency, Sequence._UseInterpolation);
            using var loader = seq.LoadData(Sequence._EndTime);
            foreach (var (time, v) in Sequence._Values) loader.Add(time, v - value);
            AddTail(loader, Sequence);
            return seq;
        }
        /// <summary>Вычитание из заданного значения значений последовательности</summary>
        /// <param name="value">Добавляемое значени</param>
        /// <param name="Sequence">Последовательность регистраций</param>
        /// <returns>Сумма последовательности и заданного значения</returns>
        [NotNull]
        public static RegistrationSequence operator -(double value, [NotNull] RegistrationSequence Sequence)
        {
            var seq = new RegistrationSequence(Sequence._Frequency, Sequence._UseInterpolation);
            using var loader = seq.LoadData(Sequence._EndTime);
            foreach (var (time, v) in Sequence._Values) loader.Add(time, value - v);
            AddTail(loader, Sequence);
            return seq;
        }
        /// <summary>Умножение последовательности на заданное значение</summary>
        /// <param name="Sequence">Последовательность регистраций</param>
        /// <param name="value">Добавляемое значени</param>
        /// <returns>Результат умножения последовательности на заданное значение</returns>
        [NotNull]
        public static RegistrationSequence operator *([NotNull] RegistrationSequence Sequence, double value)
        {
            var seq = new RegistrationSequence(Sequence._Frequency, Sequence._UseInterpolation);
            using var loader = seq.LoadData(Sequence._EndTime);
            foreach (var (time, v) in Sequence._Values) loader.Add(time, v * value);
            AddTail(loader, Sequence);
            return seq;
        }
        /// <summary>Умножение заданного значения на последовательность</summary>
        /// <param name="value">Добавляемое значени</param>
        /// <param name="Sequence">Последовательность регистраций</param>
        /// <returns>Сумма последовательности и заданного значения</returns>
        [NotNull]
        public static RegistrationSequence operator *(double value, [NotNull] RegistrationSequence Sequence)
        {
            var seq = new RegistrationSequence(Sequence._Frequency, Sequence._UseInterpolation);
            using var loader = seq.LoadData(Sequence._EndTime);
            foreach (var (time, v) in Sequence._Values) loader.Add(time, v * value);
            AddTail(loader, Sequence);
            return seq;
        }
        /// <summary>Деление последовательности на заданное значение</summary>
        /// <param name="Sequence">Последовательность регистраций</param>
        /// <param name="value">Добавляемое значени</param>
        /// <returns>Результат деления последовательности на заданное значение</returns>
        [NotNull]
        public static RegistrationSequence operator /([NotNull] RegistrationSequence Sequence, double value)
        {
            var seq = new RegistrationSequence(Sequence._Frequency, Sequence._UseInterpolation);
            using var loader = seq.LoadData(Sequence._EndTime);
            foreach (var (time, v) in Sequence._Values) loader.Add(time, v / value);
            AddTail(loader, Sequence);
            return seq;
        }
        /// <summary>Деление заданного значения на последовательность</summary>
        /// <param name="value">Добавляемое значени</param>
        /// <param name="Sequence">Последовательность регистраций</param>
        /// <returns>Сумма последовательности и заданного значения</returns>
        [NotNull]
        public static RegistrationSequence operator /(double value, [NotNull] RegistrationSequence Sequence)
        {
            var seq = new RegistrationSequence(Sequence._Frequency, Sequence._UseInterpolation);
            using var loader = seq.LoadData(Sequence._EndTime);
            // Each stored value becomes value/v, so a stored zero gives an infinity or NaN as
            // float arithmetic dictates.
            foreach (var (time, v) in Sequence._Values) loader.Add(time, value / v);
            AddTail(loader, Sequence);
            return seq;
        }

        /// <summary>Продление последнего значения загрузчика до последнего отсчёта исходной последовательности</summary>
        /// <param name="loader">Загрузчик данных</param>
        /// <param name="Sequence">Исходная последовательность</param>
        private static void AddTail([NotNull] DataLoader loader, [NotNull] RegistrationSequence Sequence)
        {
            var index = Sequence._Index;
            // Only repeats of the last value after its own slot are missing from the loader; without
            // them the loader already ends on the source's last slot.
            if (index.Length < 2 || index[index.Length - 1] != index[index.Length - 2]) return;
            loader.Add(Sequence._StartTime + ((index.Length - 0.5) / Sequence._Frequency), loader.LastValue);
        }

        IEnumerator IEnumerable.GetEnumerator() => _Values.GetEnumerator();

        int IReadOnlyCollection<Registration>.Count => _Values.Length;

        /// <summary>Загрузчик данных</summary>
        public sealed class DataLoader : IDisposable
        {
            /// <summary>Ссылка на объект регистраций</summary>
            private readonly RegistrationSequence _RegistrationSequence;
            /// <summary>Частота регистрации</summary>
            private readonly double _Frequency;
            /// <summary>Список добавленных регистраций</summary>
            private readonly List<Registration> _Values;
            /// <summary>Индексы регистраций значений</summary>
            private readonly List<int> _Index;
            /// <summary>Время первой регистрации</summary>
            private double _StartTime;
            /// <summary>Последнее зафиксированное значение</summary>
            private float _LastValue = float.NaN;
            /// <summary>Время последнего зарегистрированного значения</summary>
            private double  _LastTime  = double.NaN;

            /// <summary>Значение по индексу</summary>
            /// <param name="time">Время регистрации</param>
            public double this[double time] { [DebuggerStepThrough] set => Add(time, value); }

            /// <summary>Последнее зафиксированное значение</summary>
            public float LastValue  => _LastValue;

            /// <summary>Время последнего зарегистрированного значения</summary>
            public double  LastTime   => _LastTime;


            /// <summary>Конструктор загрузчика данных</summary>
            /// <param name="RegistrationSequence">Экземпляр последовательности</param>
            /// <param name="Frequency">Частота регистрации</param>
            /// <param name="Tmax">Конец интервала регистрации</param>
            internal DataLoader(RegistrationSequence RegistrationSequence, double Frequency, double Tmax)
            {
                _RegistrationSequence = RegistrationSequence;
                _Frequency            = Frequency;
                // Capacity covers the time range from zero to Tmax at the given rate. Example:
                // Tmax 2 s at 100 Hz gives 201 slots. It is only a starting size, and the lists
                // grow past it.
                var capacity = (int) (Tmax * Frequency) + 1;
                _Values               = new List<Registration>(capacity);
                _Index                = new List<int>(capacity);
            }


            /// <summary>Добавление логического значения</summary>
            /// <param name="Time">Время регистрации</param>
            /// <param name="Value">Значение</param>
            [DebuggerStepThrough]
            public void Add(double Time, bool Value) => Add(Time, Value ? 1.0f : 0);

            /// <summary>Добавление значения в загрузчик данных</summary>
            /// <param name="Time">Время регистрации</param>
            /// <param name="Value">Добавляемое значение</param>
            [DebuggerStepThrough]
            public void Add(double Time, double Value) => Add(Time, (float) Value);

            /// <summary>Индекс отсчёта для заданного времени регистрации</summary>
            /// <param name="Time">Время регистрации</param>
            /// <returns>Индекс отсчёта относительно первой регистрации</returns>
            [DebuggerStepThrough]
            private int IndexOf(double Time) => (int) (_Frequency * (Time - _StartTime));

            /// <summary>Добавление регистрации в загрузчик данных</summary>
            /// <param name="Time">Время регистрации</param>
            /// <param name="Value">Добавляемое значение</param>
            public void Add(double Time, float Value)
            {
                // Repeated times are dropped. Only an exact repeat of the last added time is
                // caught, so an earlier time is not rejected here and goes through the index
                // calculation below.
                if (_LastTime.Equals(Time)) return;
                var index_count = _Index.Count;
                if (index_count == 0)
                {
                    // The first sample fixes the time origin for every later IndexOf call in this
                    // loader.
                    _Index.Add(0);
                    _Values.Add(new Registration((_LastTime = Time), (_LastValue = Value)));
                    _StartTime = Time;
                    return;
                }

                var last_value_index = _Values.Count - 1;
                var time_index       = IndexOf(Time);
                // Fills each skipped sampling slot with the last stored value. Example: at 10 Hz
                // with a start at 0, adding t=0.35 after one slot gives time_index 3, so slots 1
                // and 2 reuse the previous value before slot 3 is appended.
                for (; (time_index - index_count) > 0; index_count++) _Index.Add(last_value_index);

                // Если новое значенние идентично предыдущему , то просто сохраняем точку для предыдущего индекса
                if (Value.Equals(_LastValue))
                {
                    _Index.Add(last_value_index);
                    return;
                }
                _Values.Add(new Registration((_LastTime = Time), (_LastValue = Value)));
                // The new value always lands right after the previous one, so indexes in _Index
                // never decrease and each step is by zero or one.
                _Index.Add(last_value_index + 1);
            }

            /// <summary>Освобождение ресурсов процесса загрузки</summary>
            public void Dispose() => _RegistrationSequence.SetData(_Values.ToArray(), _Index.ToArray(), _Frequency);
        }
    }
}
